/*
 * Toggles this GameObject's active state; with hideOnAwake set, it hides itself in Awake unless
 * Show already ran.
 */
using UnityEngine;

namespace UnityLibrary.Helpers.NGUI
{
    public class HideGO : MonoBehaviour
    {
        [SerializeField]
        private bool hideOnAwake = false;

        private bool isShown = false;

        void Awake()
        {
            if (hideOnAwake && !isShown)
                Hide();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            // Set before activating, because first activation runs Awake, which then sees isShown
            // and skips hiding.
            isShown = true;
            gameObject.SetActive(true);
        }
    }
}
