/*
 * Shows a country flag on a sprite by looking up the country ID in the injected tables and falling
 * back to the sprite name captured at Start. Calls to Show before Start only store the ID, and
 * Start replays that request once initialization is done.
 */
namespace BelnoRix.Gui
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityLibrary.Extensions;
	using UnityLibrary.Helpers.NGUI;
	using strange.extensions.mediation.impl;

	public class FlagView : View
	{
		[SerializeField]
		private UISprite sprite;
		
		private string defaultSpriteName;
		
		private string countryId;
		
		private bool initialized;
		
		private bool showOnStart;
		
		/// <summary>
		/// Static, so it is shared by all FlagView instances and each unknown ID is warned about
		/// only once.
		/// </summary>
		private static List<string> invalidCountryIdList = new List<string>();

		public FlagView()
		{ }
		
		#region Dependencies

		[Inject]
		public IHPTablesManager Tables { get; set; }

		#endregion // Dependencies
		
		protected override void Start()
		{
			base.Start();
			this.Check("Tables", this.Tables != null, LogType.Warning);
			this.defaultSpriteName = this.Check("image", this.sprite != null, LogType.Warning) ? this.sprite.spriteName : string.Empty;
			this.initialized = true;
			if (this.showOnStart)
			{
				this.Show(this.countryId);
			}
			else
			{
				// "-1" means no country: Show skips the lookup and uses the default sprite.
				this.countryId = "-1";
			}
		}
		
		public void Show(string countryId)
		{
			this.gameObject.SetActive(true);
			// Before Start, defaultSpriteName is still unset, so the request is deferred.
			if (!initialized)
			{
				this.countryId = countryId;
				this.showOnStart = true;
				return;
			}
			CountryRecord.Info record = null;
			if (this.Tables != null && countryId != "-1")
			{
				record = this.Tables.GetRecord<CountryTable, CountryRecord.Info>(countryId);
			}
			if (this.Tables != null && record == null && countryId != "-1" && !invalidCountryIdList.Contains(countryId))
			{
				invalidCountryIdList.Add(countryId);
				Debug.LogWarning(string.Format("FlagView failed to find country with '{0}' ID", countryId), this);
			}
			// A missing record or an ID of "-1" falls back to the default sprite.
			string spriteName = record != null ? record.SpriteName : this.defaultSpriteName;
			NGUIHelper.SetSprite(this.sprite, spriteName, false);
		}
		
		public void Hide()
		{
			this.gameObject.SetActive(false);
		}
	}
}
