/*
 * Shows the current race's timed name in the label at the top of the race screen. The name is read
 * once in Start from the injected RaceController. Awake only logs warnings for unassigned
 * serialized references and does not stop later use.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class RaceTopView : strange.extensions.mediation.impl.View
	{
		[SerializeField]
		FlagView flagView;

        [SerializeField]
        UILabel raceNameLabel;

		[Inject]
		public RaceController RaceController { get; set; }

        protected override void Awake()
        {
            base.Awake();

            this.Check("flagView", flagView != null, LogType.Warning);
            this.Check("raceNameLabel", raceNameLabel != null, LogType.Warning);
        }

		protected override void Start()
		{
			base.Start();

            // Without an injected controller, Start leaves the label unchanged. A null RaceInfo
            // does the same.
            if (RaceController == null)
            {
                return;
            }

            var raceInfo = RaceController.RaceInfo;

            if (raceInfo != null)
            {
                raceNameLabel.SetLabel(raceInfo.NameTimed);
            }
		}
    }
}
