/*
 * Fills one description label and a list of multiplier labels by formatting two templates with the
 * multiplier passed to Show. Awake runs once and turns each literal backslash-n pair in a
 * non-empty template into a real line break, so a template typed on one line can span several.
 * Show calls the base Show first and then sets every label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
    public class WelcomeToBingoView : SimpleView
    {
        [SerializeField]
        private List<UILabel> bingoMultiplierLabels;

        [SerializeField]
        private UILabel descriptionLabel;

        [SerializeField]
        private string descriptionTemplate = "Play Racing BINGO\\nwin x{0}!";

        [SerializeField]
        private string bingoMultiplierTemplate = "x{0}";

        private void Awake()
        {
            this.Check("descriptionLabel", descriptionLabel != null);

            if (this.Check("descriptionTemplate", !string.IsNullOrEmpty(descriptionTemplate)))
            {
                // Example: "Play Racing BINGO\\nwin x{0}!" becomes two lines, and Show(5) then
                // yields "win x5!" on the second.
                descriptionTemplate = descriptionTemplate.Replace("\\n", Environment.NewLine);
            }

            if (this.Check("bingoMultiplierTemplate", !string.IsNullOrEmpty(bingoMultiplierTemplate)))
            {
                bingoMultiplierTemplate = bingoMultiplierTemplate.Replace("\\n", Environment.NewLine);
            }
        }

        public void Show(long multiplier)
        {
            base.Show();
            NGUIHelper.SetLabel(descriptionLabel, string.Format(descriptionTemplate, multiplier));

            // Each label gets the same text, for example "x5" from the default template.
            foreach (var bingoMultiplierLabel in bingoMultiplierLabels)
            {
                NGUIHelper.SetLabel(bingoMultiplierLabel, string.Format(bingoMultiplierTemplate, multiplier));
            }
        }
    }
}
