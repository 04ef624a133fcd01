/*
 * Root view whose Awake creates a _MainContext around itself.
 */
using UnityEngine;
using strange.extensions.context.impl;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using UnityLibrary;
using Assets.Scripts.MVCS;

namespace BelnoRix
{
    public class StrangeTestRoot : ContextView
    {
        void Awake()
        {
            context = new _MainContext(this);
        }
    }
}
