/*
 * Fills an NGUI label and sprite with a horse's name and icon, reverting to the scene's original
 * text and sprite when no record exists. A Show call made before Start is deferred and replayed
 * once Start captures those defaults.
 */
using static BelnoRix.HorseRecord;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class HorseView : strange.extensions.mediation.impl.View
	{
		[Inject]
		public IHPTablesManager Tables { get; set; }

		[SerializeField]
		private UILabel nameLabel;

		[SerializeField]
		private UISprite sprite;

		private string defaultName;
		private string defaultSpriteName;

		private string horseId;
		private bool initialized;
		private bool showOnStart;

		protected override void Start()
		{
			base.Start();

			defaultName = nameLabel != null ? nameLabel.text : string.Empty;
			defaultSpriteName = this.Check("image", sprite != null, LogType.Warning) ? sprite.spriteName : string.Empty;
			initialized = true;

			if (showOnStart)
			{
				Show(horseId);
			}
			else
			{
				horseId = "-1";
			}
		}

		public void Show(string horseId)
		{
			gameObject.SetActive(true);

			// Defaults are not captured yet, so only remember the id; Start replays this call.
			if (!initialized)
			{
				this.horseId = horseId;
				showOnStart = true;
				return;
			}

			// A missing Tables or unmatched id leaves horse null, restoring both defaults.
			var horse = Tables != null ? Tables.GetRecord<Info>(horseId) : null;
			nameLabel.text = (horse != null) ? horse.Name : defaultName;
			string url = (horse != null) ? horse.IconUrl : defaultSpriteName;
			sprite.SetSprite(url, false);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
