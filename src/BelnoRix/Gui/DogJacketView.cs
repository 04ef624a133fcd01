/*
 * Shows a dog jacket sprite looked up by id in the injected tables. A Show that arrives before
 * Start only stores the id and a flag, and Start replays it. Start also saves the sprite's
 * starting name as the fallback for an id of -1 or a failed lookup.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using strange.extensions.mediation.impl;

namespace BelnoRix.Gui
{
	public class DogJacketView : View 
	{ 
		[SerializeField] private UISprite sprite;

		[Inject] public IHPTablesManager Tables { get; set; }

		private string defaultSpriteName;

		int jacketId = -1;
		bool initialized;
		bool showOnStart;

		protected override void Start()
		{
			base.Start();

			this.Check("Tables", Tables != null, LogType.Assert);
			// The prefab's sprite name is saved here, before any Show changes it.
			defaultSpriteName = this.Check("sprite", sprite != null, LogType.Assert) ? sprite.spriteName : string.Empty;

			initialized = true;

			if (showOnStart)
			{
				Show(jacketId);
			}
		}

		public void Show(int jacketId)
		{
			gameObject.SetActive(true);

			// Before Start the tables and fallback sprite are not ready. Only the most recent id
			// is kept for the replay.
			if (!initialized)
			{	
				this.jacketId = jacketId;
				showOnStart = true;
				return;
			}

			DogJacketRecord.Info record = null;

			if (Tables != null && jacketId != -1)
			{
				record = Tables.GetRecord<DogJacketRecord.Info>(jacketId);
			}

			// The warning covers only a real id with no record; -1 falls back to the default
			// sprite without logging.
			if (Tables != null && record == null && jacketId != -1)
			{
				Debug.LogWarning(string.Format("DogJacketView failed to find jacket with '{0}' ID", jacketId));
			}

			// Show jacket
			NGUIHelper.SetSprite(sprite, record != null ? record.SpriteName : defaultSpriteName);
		}

		public void Hide()
		{
			// Resetting to -1 leaves no stale id behind once the jacket is hidden.
			jacketId = -1;
			gameObject.SetActive(false);
		}
	}
}
