/*
 * Popup that grants the welcome bonus, the social login bonus, or both in one collect. Show adds
 * the two amounts into coinCount, picks the matching message and records in result which bonuses
 * were present. Collect passes the sum to Player and closes the popup. Close raises Closed with
 * that result before Hide resets both fields, and only while the popup is active.
 */
using System;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class WelcomeBonusView : strange.extensions.mediation.impl.View
	{
		/// <summary>
		/// Values are combined with |, so when both bonuses apply result is 3, which matches no
		/// single member; listeners need to test each bit.
		/// </summary>
		public enum Result
		{
			None = 0,
			WelcomeBonus = 1,
			LoginBonus = 2
		}

		public event Action<Result> Closed;

		[SerializeField] private UILabel coinCountLevel, dailyBonusLabel;
		/// <summary>
		/// {0:0.##} receives Constants.DailyBonusInterval divided by 60; for example, 90 gives
		/// "1.5" and 1440 gives "24".
		/// </summary>
		[SerializeField] private string dailyBonusTemplate = "Come back for your Daily Bonus every {0:0.##} hours!";
		[SerializeField] private EventButton collectButton;
		[SerializeField] private TopBarView topBarView;
		[SerializeField] private UnityLibrary.Effects.Effect appearEffect;
		[SerializeField] private UnityLibrary.Effects.Effect addCoinsEffect;
		[SerializeField] private UILabel textLabel;
		[SerializeField] private string welcomeBonusText;
		[SerializeField] private string loginBonusText;
		[SerializeField] private string welcomeAndLoginBonusText;
		[Inject] public IPlayer Player { get; set; }
		[Inject] public Constants Constants { get; set; }
		private long coinCount;
		private Result result;

		protected override void Awake()
		{
			base.Awake();
			if (this.Check("welcomeBonusText", !string.IsNullOrEmpty(welcomeBonusText), LogType.Warning))
			{
				// Inspector strings contain a literal backslash-n, which is turned into a real
				// line break once here.
				welcomeBonusText = welcomeBonusText.Replace("\\n", Environment.NewLine);
			}
			if (this.Check("loginBonusText", !string.IsNullOrEmpty(loginBonusText), LogType.Warning))
			{
				loginBonusText = loginBonusText.Replace("\\n", Environment.NewLine);
			}
			if (this.Check("welcomeAndLoginBonusText", !string.IsNullOrEmpty(welcomeAndLoginBonusText), LogType.Warning))
			{
				welcomeAndLoginBonusText = welcomeAndLoginBonusText.Replace("\\n", Environment.NewLine);
			}

			this.Check("textLabel", textLabel != null, LogType.Warning);
			this.Check("topBarView", topBarView != null, LogType.Warning);

			this.Check("coinCountLevel", coinCountLevel != null, LogType.Warning);
			this.Check("appearEffect", appearEffect != null, LogType.Warning);
			this.Check("addCoinsEffect", addCoinsEffect != null, LogType.Warning);
			this.Check("dailyBonusLabel", dailyBonusLabel != null, LogType.Warning);
			this.Check("dailyBonusTemplate", !string.IsNullOrEmpty(dailyBonusTemplate), LogType.Warning);

			if (this.Check("collectButton", collectButton != null, LogType.Warning))
			{
				collectButton.Clicked += OnCollectButtonClicked;
			}
		}

		protected override void Start()
		{
			base.Start();
			this.Check("Player", Player != null, LogType.Warning);
		}

		protected override void OnDestroy()
		{
			if (collectButton != null)
			{
				collectButton.Clicked -= OnCollectButtonClicked;
			}
			base.OnDestroy();
		}

		public void OnCollectButtonClicked()
		{
			if (Player == null)
			{
				return;
			}
			// coinCount is the sum set by Show, so both bonuses are collected in one call.
			Player.CollectWellcomeBonus(coinCount);
			if (addCoinsEffect != null)
			{
				addCoinsEffect.Play();
			}
			Close();
		}

		public void Show(long welcomeCoinCount, long socialLoginCoinCount)
		{
			// This is read before activation so the appear effect plays only when the popup was
			// hidden.
			var wasShown = gameObject.activeSelf;
			gameObject.SetActive(true);
			result = Result.None;
			if (welcomeCoinCount > 0)
			{
				result |= Result.WelcomeBonus;
			}
			if (socialLoginCoinCount > 0)
			{
				result |= Result.LoginBonus;
			}
			string str;
			if (welcomeCoinCount > 0 && socialLoginCoinCount > 0)
			{
				str = welcomeAndLoginBonusText;
			}
			else if (welcomeCoinCount > 0)
			{
				str = welcomeBonusText;
			}
			else if (socialLoginCoinCount > 0)
			{
				str = loginBonusText;
			}
			else
			{
				// When neither amount is positive, the text is a placeholder and result stays
				// None.
				str = "---";
			}
			// Example: Show(1000, 500) gives coinCount 1500, result 3 and
			// welcomeAndLoginBonusText.
			coinCount = welcomeCoinCount + socialLoginCoinCount;

			if (!wasShown && appearEffect != null)
			{
				appearEffect.Play();
			}

			coinCountLevel.SetLabel(coinCount.CoinsToString());
			textLabel.SetLabel(str);
			dailyBonusLabel.SetLabel(string.Format(dailyBonusTemplate, Constants.DailyBonusInterval / 60f));
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			coinCount = 0;
			result = Result.None;
		}

		public void Close()
		{
			if (!gameObject.activeSelf)
			{
				return;
			}
			// The event is sent before Hide because Hide resets result to None.
			EventSender.SendEvent(Closed, result);
			Hide();
		}

	}
}
