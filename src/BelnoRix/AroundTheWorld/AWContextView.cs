/*
 * Scene root for the StrangeIoC context: Awake warns if the earth controller is unassigned, then
 * creates an AWContext bound to this view.
 */
using UnityEngine;
using strange.extensions.context.impl;
using UnityLibrary.Extensions;

namespace BelnoRix.AroundTheWorld
{
    public class AWContextView : ContextView
    {
        [SerializeField]
        private AWEarthController awEarthController;
        public AWEarthController AwEarthController { get { return awEarthController; } }

        private void Awake()
        {
            this.Check("awEarthController", awEarthController != null, LogType.Warning);
            context = new AWContext(this);
        }
    }
}
