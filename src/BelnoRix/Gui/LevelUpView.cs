/*
 * Shows the level-up popup for the current player and lets them share it. Show looks up the level
 * record in Tables, fills the labels, opens a coin-adding transaction on the top bar for the level
 * bonus and remembers the player's id. Hide closes that transaction with the LevelUp source and
 * clears both values. When the client state changes to Connected, an open popup is hidden unless
 * it was shown for the same player id. The share button asks the user to log in if needed;
 * otherwise it posts a screenshot through the publisher.
 */
using System;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.SocialService;
using Debug = UnityEngine.Debug;

namespace BelnoRix.Gui
{
	public class LevelUpView : strange.extensions.mediation.impl.View
	{
		[SerializeField] private UILabel NumLevel;
		[SerializeField] private UILabel LevelBonus;
		[SerializeField] private UILabel MaxBet;
		[SerializeField] private UILabel dailyBonus;
		[SerializeField] private TopBarView topBarView;

		[SerializeField] private UnityLibrary.Effects.Effect appearEffect;

		[SerializeField] private EventButton shareButton;
		[SerializeField] private SocialServicePublisher socialServicePublisher;

		[Inject] public IPlayer Player { get; set; }
		[Inject] public IHPTablesManager Tables { get; set; }
		[Inject] public IGuiSocialService SocialService { get; set; }
		[Inject] public BelnoRix.Networking.IBelnoRixClient BelnoRixClient { get; set; }

		/// <summary>
		/// Share passes Player.Level into the {0} slot of the link template.
		/// </summary>
		private string shareCaption = "LEVEL UP on 'BelnoRix'";
		private string shareLinkTextTemplate = "I just had a LEVEL UP {0} on the BelnoRix App!";

		/// <summary>
		/// -1 means no coin transaction is open. Hide calls EndAddCoins only when this holds a real
		/// id, and then resets it, so each bonus is finished once.
		/// </summary>
		private int addCoinTrId = -1;
		/// <summary>
		/// "-1" means no level-up is showing. Show stores the id of the player it was shown for,
		/// and OnStateChanged compares the current Player.Id against it.
		/// </summary>
		private string playerId = "-1";

		protected override void Awake()
		{
			base.Awake();

			this.Check("NumLevel", NumLevel != null, LogType.Warning);
			this.Check("LevelBonus", LevelBonus != null, LogType.Warning);
			this.Check("MaxBet", MaxBet != null, LogType.Warning);
			this.Check("dailyBonus", dailyBonus != null, LogType.Warning);
			this.Check("topBarView", topBarView != null, LogType.Warning);
			this.Check("appearEffect", appearEffect != null, LogType.Warning);


			this.Check("socialServicePublisher", socialServicePublisher != null, LogType.Warning);

			if (this.Check("shareButton", shareButton != null, LogType.Warning))
			{
				shareButton.Clicked += OnShareButtonClicked;
			}
		}

		protected override void Start()
		{
			base.Start();

			this.Check("IGuiSocialService", SocialService != null, LogType.Warning);
			if (this.Check("BelnoRixClient", BelnoRixClient != null, LogType.Warning))
			{
				BelnoRixClient.StateChanged += OnStateChanged;
			}

			this.Check("Tables", Tables != null, LogType.Warning);
			this.Check("Player", Player != null, LogType.Warning);
		}

		protected override void OnDestroy()
		{
			if (shareButton != null)
			{
				shareButton.Clicked -= OnShareButtonClicked;
			}
			if (BelnoRixClient != null)
			{
				BelnoRixClient.StateChanged -= OnStateChanged;
			}
			base.OnDestroy();
		}

		public void OnShareButtonClicked()
		{
			if (SocialService == null)
			{
				return;
			}
			// When the user is not logged in, this click only requests Login. Share runs on a
			// later click.
			if (SocialService.IsLoggedIn)
			{
				Share();
			}
			else
			{
				SocialService.Login();
			}
		}

		private void OnStateChanged(ClientState clientState)
		{
			// The popup is hidden only on Connected, and only when no player was recorded or the
			// current Player.Id differs. A reconnect by the same player keeps it open.
			if (clientState == ClientState.Connected
				&& Player != null
				&& (playerId == "-1" || playerId != Player.Id))
			{
				if (gameObject.activeSelf)
				{
					Hide();
				}
			}
		}

		[ContextMenu("Show")]
		public void Show()
		{
			if (Player == null)
			{
				return;
			}
			var info = this.Tables.GetRecord<PlayerLevelRecord.Info>(Player.Level);
			if (info != null)
			{
				NGUIHelper.SetLabel(NumLevel, Player.Level);
				NGUIHelper.SetLabel(LevelBonus, info.LevelBonus.CoinsToString());
				NGUIHelper.SetLabel(MaxBet, info.MaxStake.CoinsToString());
				NGUIHelper.SetLabel(dailyBonus, info.DailyBonus.CoinsToString());
				// This is reset first so that, without a topBarView, Hide has no transaction id to
				// end.
				addCoinTrId = -1;
				playerId = Player.Id;
				if (topBarView != null)
				{
					addCoinTrId = topBarView.BeginAddCoins(info.LevelBonus);
				}
				gameObject.SetActive(true);
				if (appearEffect != null)
				{
					appearEffect.Play();
				}
				if (shareButton != null)
				{
					shareButton.IsEnabled = this.SocialService != null && this.SocialService.IsLoggedIn && this.SocialService.IsSharingPermitted;
				}
			}
			else
			{
				Debug.LogWarning(string.Format("LevelUpView failed to get PlayerLevelRecord '{0}'", Player.Level));
				playerId = "-1";
			}
		}

		public void Hide()
		{
			if (addCoinTrId != -1 && topBarView != null)
			{
				topBarView.EndAddCoins(addCoinTrId, PlayerCoinsSource.LevelUp, null);
			}
			addCoinTrId = -1;
			playerId = "-1";
			gameObject.SetActive(false);
		}

		public void Share()
		{
			if (Player == null)
			{
				return;
			}
			if (socialServicePublisher == null)
			{
				Debug.LogWarning("LevelUpView failed to share due to SocialServicePublisher is null");
				return;
			}
			ShareScreenshot("level_up", null, null, shareCaption, string.Format(shareLinkTextTemplate, Player.Level), null);
		}

		private void ShareScreenshot(string textureName, string pictureUrl, string linkUrl, string caption, string linkText, Action<bool> onFinish)
		{
			if (socialServicePublisher == null)
			{
				EventSender.SendEvent(onFinish, false);
				return;
			}

			// The first callback is empty; the second receives whether the share succeeded.
			socialServicePublisher.ShareScreenshot(pictureUrl, linkUrl, textureName, caption, linkText, delegate
			{ }, delegate(bool ok)
			{
				if (this.shareButton != null)
				{
					// When ok is true the button turns off. On failure it follows the same login
					// and permission rule as Show.
					shareButton.IsEnabled = !ok && this.SocialService != null && this.SocialService.IsLoggedIn && this.SocialService.IsSharingPermitted;
				}
				EventSender.SendEvent(onFinish, ok);
			});
		}
	}
}
