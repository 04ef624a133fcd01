/*
 * Requests the money box coin count when regularGame finishes initializing and, when it exceeds
 * 100, fills the hint text and calls base.Start again.
 */
using System;
using BelnoRix.Gui;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Network;

namespace BelnoRix.Hint
{
	public class MoneyBoxHint : ButtonHint
	{
		[SerializeField]
		RegularGame regularGame;

		const int AmountOfCoinsToShowHint = 100;
		const int AditionalBonus = 400;
		const string DefaultText = "Tap here to open MoneyBox! \nMoney Box lets you recover all the " +
			"coins you spend, and get an additional {0} You can get {1} coins NOW!";

		#region Signals

		[Inject]
		public GetMoneyBoxCoinCountSignal GetMoneyBoxCoinCountSignal { get; set; }

		#endregion

		#region HintBase implementation

		protected override void Start()
		{
			base.Start();
			if (regularGame != null)
			{
				// Removed before adding because Start can run again through ResetHint, keeping one
				// handler.
				regularGame.Initialized -= GetCoinsCount;
				regularGame.Initialized += GetCoinsCount;
			}
		}

		protected override void OnDestroy()
		{
			if (regularGame != null)
				regularGame.Initialized -= GetCoinsCount;
			base.OnDestroy();
		}

		void  GetCoinsCount()
		{
			if (this.Check("regularGame", regularGame, LogType.Warning))
				GetMoneyBoxCoinCountSignal.Dispatch(CheckRequirement, error => OnError());
		}

		protected override bool Activate(Action onFinish)
		{
			return base.Activate(onFinish);
		}

		void OnError()
		{
			Debug.LogWarning("Wasnt able to reicive money box coins amount");
		}

		void CheckRequirement(long coins)
		{
			// For example, 150 coins gives the text with 400 as the bonus and 150 as the count;
			// exactly 100 coins leaves the text unchanged.
			if (coins > AmountOfCoinsToShowHint)
			{
				text = string.Format(DefaultText, AditionalBonus, coins);
				base.Start();
			}
		}

		#endregion
	}
}
