/*
 * Every frame, in the editor too, finds the active label with the largest finalFontSize among the
 * configured pairs. All other labels are made almost fully transparent, and only the chosen pair's
 * GameObject stays active. With equal sizes the first pair listed wins, because the comparison is
 * strict. Fewer than two pairs leaves everything unchanged.
 */
using System;
using UnityEngine;

namespace UnityLibrary.Helpers.NGUI
{
    [ExecuteInEditMode]
    public class SelectLabelWithMaxFonSize : MonoBehaviour 
    {
        [SerializeField]
        private LableContentPair[] labels;
        private UILabel selectedLabel;

        void Update()
        {
            // With a single pair there is nothing to choose between, so nothing is changed.
            if (labels == null || labels.Length < 2) return;
            UILabel max = null;
            foreach (var pair in labels)
            {
                // Inactive labels are never chosen, but they are still faded below.
                if (pair != null && pair.Key != null && pair.Key.gameObject.activeSelf)
                {
                    if (max == null || pair.Key.finalFontSize > max.finalFontSize)
                    {
                        max = pair.Key;
                    }
                }
            }
            selectedLabel = max;
            foreach (var pair in labels)
            {
                if (pair != null && pair.Key != null)
                {
                    // The chosen label gets alpha 1 and the others 0.004. The RGB values are kept.
                    pair.Key.color = new Color(pair.Key.color.r, pair.Key.color.g, pair.Key.color.b, pair.Key == selectedLabel ? 1f : 0.004f);
                    // A chosen pair marked IsDuplicated keeps its main colour opaque, but its
                    // gradient colours stay at alpha 0.004.
                    pair.Key.gradientTop = new Color(pair.Key.gradientTop.r, pair.Key.gradientTop.g, pair.Key.gradientTop.b, pair.Key == selectedLabel && !pair.IsDuplicated ? 1f : 0.004f);
                    pair.Key.gradientBottom = new Color(pair.Key.gradientBottom.r, pair.Key.gradientBottom.g, pair.Key.gradientBottom.b, pair.Key == selectedLabel && !pair.IsDuplicated ? 1f : 0.004f);

                    // If no label is active, max is null, so every pair's content is hidden and
                    // every label faded.
                    GameObjectHelper.SetActive(pair.Value, pair.Key == selectedLabel);
                }
            }
        }

        /// <summary>
        /// Links a label to the content shown when that label is chosen. IsDuplicated keeps the
        /// gradient colours faded even when the label is chosen.
        /// </summary>
        [Serializable]
        class LableContentPair 
        {
            [SerializeField]
            private UILabel key;
            [SerializeField]
            private GameObject val;
            [SerializeField]
            private bool isDuplicated;

            public LableContentPair()
                :this(null, null)
            {
            }

            public LableContentPair(UILabel key, GameObject value)
            {
                this.key = key;
                this.val = value;
            }

            public UILabel Key
            {
                get { return key; }
                set { key = value; }
            }

            public GameObject Value
            {
                get { return val; }
                set { val = value; }
            }

            public bool IsDuplicated
            {
                get { return isDuplicated; }
                set { isDuplicated = value; }
            }
        }
    }
}
