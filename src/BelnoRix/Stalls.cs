/*
 * Abstract base for starting-gate objects: Awake checks the optional open effect, and Open plays
 * that effect only when one is assigned.
 */
using UnityEngine;

using UnityLibrary.Effects;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    public abstract class Stalls : MonoBehaviour
    {
        [SerializeField]
        private Effect openEffect;

        protected virtual void Awake()
        {
            this.Check ("openEffect", openEffect != null);
            
        }

        public virtual void Open()
        {
            if (openEffect != null){
                openEffect.Play();
            }
        }

    }
}
