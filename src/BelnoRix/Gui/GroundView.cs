/*
 * Shows a ground sprite looked up by ID in the injected tables, falling back to the sprite's
 * starting image. Calls to Show made before Start only store the ID, and Start replays them once
 * the default image is captured.
 */
using UnityEngine;
using BelnoRix;
using UnityLibrary.Tables;
using UnityLibrary;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public class GroundView : strange.extensions.mediation.impl.View
	{
        #region inspector variables

		[SerializeField]
		private UISprite sprite;
		
        #endregion

		
        #region injected variables

		[Inject]
		public IHPTablesManager Tables { get; set; }
		
		#endregion
		
		
        #region private variables
		private string defaultSpriteName = string.Empty;
		private int groundId = -1;
		private bool initialized = false;
		private bool showOnStart = false;

		#endregion



		#region MonoBehaviour callbacks
	
		protected override void Start()
		{
			base.Start();
	
			this.Check("Tables", Tables != null, LogType.Error);
			// The sprite name set in the inspector becomes the fallback image; it is empty if the
			// sprite is missing.
			defaultSpriteName = this.Check("image", sprite != null, LogType.Error) ? sprite.spriteName : string.Empty;
	
			initialized = true;
	
			if(showOnStart)
			{
				Show(groundId);
			}
			else
			{
				groundId = -1;
			}
		}
	
		#endregion
	
	
		#region Results methods
	
		public void Show(int groundId)
		{
			gameObject.SetActive(true);
			
			if(initialized == false)
			{
				this.groundId = groundId;
				showOnStart = true;
				return;
			}
			
			// An ID of -1 means no ground, so no lookup runs and the default image is used.
			var info = Tables != null && groundId != -1 ? Tables.GetRecord<GroundRecord.Info>(groundId) : null;	
	
			// Warns only when a real lookup ran and found nothing.
			if(Tables != null && info == null && groundId != -1)
			{
				Debug.LogWarning(string.Format("GroundView failed to find ground with '{0}' ID", groundId));
			}
			
			string image = info != null ? info.SpriteName : defaultSpriteName;

			NGUIHelper.SetSprite(sprite, image);
		}
	
		public void Hide()
		{
			gameObject.SetActive(false);
		}

		#endregion
	}
}
