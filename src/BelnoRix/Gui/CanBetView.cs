using BelnoRix;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	/// <summary>
	/// Shows text indicating that the player can bet on the next race.
	/// </summary>
	public class CanBetView : strange.extensions.mediation.impl.View
	{
		/// <summary>
		/// Gets the label.
		/// </summary>
		[SerializeField]
		private UILabel label;

		public UILabel Label
		{
			get
			{
				return this.label;
			}
		}

		/// <summary>
		/// Displayed when this is a regular race (X1 multiplier).
		/// </summary>
		private string regularRaceText = "BET";

		/// <summary>
		/// Displayed when this is a race of the day (not X1 multiplier).
		/// </summary>
		[SerializeField]
		private string raceOfTheDayTemplate = "{0}xBET";

		protected override void Awake ()
		{
			base.Awake ();
			this.Check ("label", this.label != null, LogType.Warning);
			this.Check ("regularRaceText", !string.IsNullOrEmpty (this.regularRaceText), LogType.Warning);
			if (this.Check ("raceOfTheDayTemplate", !string.IsNullOrEmpty (this.raceOfTheDayTemplate), LogType.Warning))
			{
				// Inspector text holds a typed backslash-n, so it is turned into a real line break
				// once here, and only for a non-empty template.
				this.raceOfTheDayTemplate = this.raceOfTheDayTemplate.Replace ("\\n", System.Environment.NewLine);
			}
		}

		/// <summary>
		/// Hides the view.
		/// </summary>
		public void Hide ()
		{
			this.gameObject.SetActive (false);
		}

		/// <summary>
		/// Shows the view.
		/// </summary>
		/// <param name="multiplier">Multiplier of the next race.</param>
		public void Show (
			int multiplier
		)
		{
			// Show appropriate text based on if this race is multiplied or not
			if (multiplier != 1)
			{
				// Any multiplier other than 1, including 0 or negatives, uses the template; with
				// the default template, 3 gives "3xBET".
				this.label.SetLabel (string.Format (this.raceOfTheDayTemplate, multiplier));
			}
			else
			{
				this.label.SetLabel (this.regularRaceText);
			}

			// Activated after the text is set, so the view appears already showing this race's
			// text.
			this.gameObject.SetActive (true);
		}
	}
}
