/*
 * Plays its touch effect whenever any collider enters its trigger, without checking what entered;
 * being public, the method can also be called directly.
 */
using UnityEngine;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;

namespace BelnoRix
{ 
    public class OnTriggerEnterEffect : MonoBehaviour
    {
        [SerializeField]
        private Effect touchEffect;

        private void Awake()
        {
            this.Check("touchEffect", touchEffect != null, LogType.Warning);
        }

        public void OnTriggerEnter(Collider collider)
        {
            if (touchEffect != null)
            {
                touchEffect.Play();
            }

        }
    }
}
