/*
 * Shows a coin sum on an NGUI label and toggles the view's GameObject on or off. Awake prepares
 * the multiplier template and stores the label's starting text as a fallback. Show then writes the
 * plain sum, the fallback, or the sum alongside its multiplied value through the template.
 */
using System;
using NGUITools = NGUITools;
using strange.extensions.signal.impl;
using UnityEngine;
using Extensions = UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	internal class CurrencyView : strange.extensions.mediation.impl.View
	{
		[SerializeField]
		private UILabel sumLabel;

		private string defaultValue;

		[SerializeField]
		private string winMultiplyTemplate = "[s] {0} [/s]\\n[ff0000]{1}[-]";

		protected override void Awake()
		{
			base.Awake();
			if(Extensions.MonoBehaviourExtensions.Check(this, "winMultiplyTemplate", !String.IsNullOrEmpty(winMultiplyTemplate), LogType.Warning))
			{
				// A template without {1} is dropped, so Show falls back to the plain sum.
				// Otherwise the literal backslash-n pair is turned into a real line break.
				if(winMultiplyTemplate.Contains("{1}"))
				{
					winMultiplyTemplate = winMultiplyTemplate.Replace("\\n", Environment.NewLine);
				}
				else
				{
					winMultiplyTemplate = null;
				}
			}
			if(Extensions.MonoBehaviourExtensions.Check(this, "sumLabel", (bool)sumLabel, LogType.Warning))
			{
				// The label's starting text becomes the fallback used whenever the sum formats to
				// an empty string.
				defaultValue = sumLabel.text;
			}
			else
			{
				defaultValue = String.Empty;
			}
		}

		public void Show(double sum, int currencyId, int multiplier = 1)
		{
			gameObject.SetActive(true);

			String sumString = OddsHelper.CoinsToString(sum);
			String multipliedSumString = OddsHelper.CoinsToString(sum * multiplier);

			if(String.IsNullOrEmpty(sumString))
			{
				sumString = defaultValue;
				NGUIHelper.SetLabel(sumLabel, sumString);
			}
			else if(multiplier == 1 || sum == 0)
			{
				NGUIHelper.SetLabel(sumLabel, sumString);
			}
			else
			{
				// For example, with sum 5 and multiplier 3, the template receives the formatted 5
				// and the formatted 15.
				NGUIHelper.SetLabel(sumLabel, !String.IsNullOrEmpty(winMultiplyTemplate)
												? String.Format(winMultiplyTemplate, sumString, multipliedSumString)
												: sumString);
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
