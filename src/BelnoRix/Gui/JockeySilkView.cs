/*
 * Colors a jockey's cap, shirt and shirt pattern from table records. Show stores the competitor
 * key, turns the object on and calls UpdateView. UpdateView finds the competitor, then looks up
 * the cap and shirt color ids among the color records and the silks id with its sport type among
 * the shirt records. Any value it cannot find falls back to invalidColor or the pattern sprite
 * name saved in Awake. Static lists shared by all instances remember failed ids, so most warnings
 * are logged once per id.
 */
using System.Collections.Generic;
using UnityEngine;
using strange.extensions.mediation.impl;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class JockeySilkView : View 
	{ 
		[Inject] public IHPTablesManager Tables {get; set;}

		/// <summary>
		/// Used for the pattern when the shirt comes out pure white, so the pattern stays visible
		/// against it.
		/// </summary>
		private static readonly Color AlternativePatternColor = Color.black;

		[SerializeField] private UISprite capSprite;
		[SerializeField] private UISprite shirtSprite;
		[SerializeField] private UISprite shirtPatternSprite;

		/// <summary>
		/// Fallback cap and shirt color when there is no key, no competitor or no color record.
		/// </summary>
		[SerializeField] private Color invalidColor = Color.white;
		private Color defaultPatternColor = Color.white;

		private ISportEventItemKey competitorId;

		string defaultShirtPattern; 

		/// <summary>
		/// These lists are static, so an id that failed in one instance also mutes the warning in
		/// every other instance. The shown code never clears them.
		/// </summary>
		static List<int> invalidJockeyCapColorIdList = new List<int>();
		static List<int> invalidJockeyShirtColorIdList = new List<int>();
		static List<int> invalidJockeySilksIdList = new List<int>();

		protected override void Awake() 
		{
			base.Awake();
			
			// Saved before any UpdateView, so it holds the prefab's pattern and serves as the
			// fallback.
			defaultShirtPattern = this.Check("shirtPatternSprite", shirtPatternSprite != null, LogType.Assert) ? shirtPatternSprite.spriteName : string.Empty;
			this.Check("capSprite", capSprite != null, LogType.Assert);
			this.Check("shirtSprite", shirtSprite != null, LogType.Assert);

			if (shirtPatternSprite != null)
			{
				defaultPatternColor = shirtPatternSprite.color;
			}
		}

		void UpdateView()
		{	
			// Start from the fallbacks; each lookup that succeeds overwrites one of them.
			Color capColor = invalidColor;
			Color shirtColor = invalidColor;
			string patternSprite = defaultShirtPattern;
			
			// With no tables or no key, everything is drawn with the fallbacks and no warning is
			// logged.
			if (Tables != null && competitorId != null)
			{
				// Check if competitor exists
				var competitor = Tables.GetRecord<HorseCompetitorRecord.Info>(competitorId);
				if (competitor != null) 
				{
					// Show cap color
					var capColorRecord = Tables.GetRecord<ColorRecord.Info>(competitor.JockeyCapColorId);
					if (capColorRecord != null)
					{	
						capColor = capColorRecord.Color;
					}
					else if (!(invalidJockeyCapColorIdList.Contains(competitor.JockeyCapColorId)))
					{
						if (!invalidJockeyCapColorIdList.Contains(competitor.JockeyCapColorId))
						{
							invalidJockeyCapColorIdList.Add(competitor.JockeyCapColorId);
						}

						Debug.LogWarning(string.Format("JockeySilkView failed to show '{0}' ID competitor cap color due to failed to get color with '{1}' ID", competitorId, competitor.JockeyCapColorId));
					}

					// Show shirt color
					var shirtColorRecord = Tables.GetRecord<ColorRecord.Info>(competitor.JockeyShirtColorId);
					if (shirtColorRecord != null)
					{	
						shirtColor = shirtColorRecord.Color;
					}
					else if (!(invalidJockeyShirtColorIdList.Contains(competitor.JockeyShirtColorId)))
					{
						if (!invalidJockeyShirtColorIdList.Contains(competitor.JockeyShirtColorId))
						{
							invalidJockeyShirtColorIdList.Add(competitor.JockeyShirtColorId);
						}

						Debug.LogWarning(string.Format("JockeySilkView failed to show '{0}' ID competitor shirt color due to failed to get color with '{1}' ID", competitorId, competitor.JockeyShirtColorId));
					}
					
					// Show shirt pattern
					var silksRecord = Tables.GetRecord<JockeyShirtRecord.Info>(competitor.JockeySilksId, competitor.SportEventType);
					// Shirt records are keyed by both the silks id and the sport event type.
					if (silksRecord != null)
					{	
						patternSprite = silksRecord.SpriteName;
					}			
					else if (DebugManager.IsDebugMode || !(invalidJockeySilksIdList.Contains(competitor.JockeySilksId)))
					{
						if (!invalidJockeySilksIdList.Contains(competitor.JockeySilksId))
						{
							invalidJockeySilksIdList.Add(competitor.JockeySilksId);
						}

						Debug.LogWarning(string.Format("JockeySilkView failed to show '{0}' ID competitor shirt pattern due to failed to get shit with '{1}' ID", competitorId, competitor.JockeySilksId));
					}
				}
				else
				{
					Debug.LogWarning(string.Format("JockeySilkView failed to show competitor with '{0}' ID due to it is null", competitorId));
				}
			}
			
			// Show color
			if (capSprite != null)
			{
				capSprite.color = capColor;
			}

			// Show color
			if (shirtSprite != null)
			{	
				shirtSprite.color = shirtColor;
			}
			
			// Show sprite
			NGUIHelper.SetSprite(shirtPatternSprite, patternSprite, defaultShirtPattern);

			// Show color
			if (shirtPatternSprite != null)
			{	
				// Example: when the shirt color lookup fails and invalidColor keeps its white
				// default, the shirt is white and the pattern turns black. Any other shirt color
				// puts back the pattern color saved in Awake.
				shirtPatternSprite.color = shirtColor == Color.white ? AlternativePatternColor : defaultPatternColor;
			}
		}

		public void Show(ISportEventItemKey competitorKey)
		{
			competitorId = competitorKey;

			gameObject.SetActive(true);
			// The lookup runs right after the key is stored, so the view reflects the new
			// competitor at once.
			UpdateView();
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			competitorId = null;
		}
	}
}
