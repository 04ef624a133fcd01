/*
 * Displays a racecourse's name and country flag, looked up by id in the injected tables. Show can
 * be called before Start: the id is stored and the lookup is deferred until Start sets initialized
 * and replays it. Hide deactivates the object and hides the flag.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class RacecourseView : strange.extensions.mediation.impl.View
	{

		[SerializeField]
		UILabel nameLabel;

		[SerializeField]
		UITexture texture;

        [SerializeField]
        FlagView flagView;

		bool initialized = false;
		bool showOnStart = false;
		string defaultName = string.Empty;
		string racecourseId = string.Empty;

		[Inject]
		public IHPTablesManager Tables { get; set; }


		protected override void Start()
		{
			base.Start();
			
			this.Check("Tables", Tables != null, LogType.Warning);
			this.Check("flagView", flagView != null, LogType.Warning);

			initialized = true;
			if (showOnStart)
			{
				Show(racecourseId);
			}
			else
			{
				racecourseId = "-1";
			}
		}

		public void Show(string racecourseId)
		{
			// Activating first lets Start run, and replay the stored id, even when Show is the
			// first call on an inactive object.
			gameObject.SetActive(true);

			if (initialized == false)
			{
				this.racecourseId = racecourseId;
				showOnStart = true;
				return;
			}

			RacecourseRecord.Info racecourseInfo = null;
			if (Tables != null)
			{
				racecourseInfo = Tables.GetRecord<RacecourseRecord.Info>(racecourseId);
			}

			// An id missing from the tables, or no tables at all, shows defaultName (empty) and
			// passes "-1" to the flag as its country code.
			nameLabel.SetLabel(racecourseInfo != null ? racecourseInfo.Name: defaultName);

			if (flagView != null)
			{
				string countryCode = racecourseInfo != null ? racecourseInfo.CountryId : "-1";
				flagView.Show(countryCode);
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);

			if (flagView != null)
			{
				flagView.Hide();
			}
		}
	}
}
