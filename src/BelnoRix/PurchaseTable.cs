/*
 * PurchaseRecord stores a price, a currency id and item ids for three stores, and its Info exposes
 * the price, the currency and, as StoreItemId, the googlePlayItemId value. PurchaseTable adds only
 * the "Purchases" table name to its base GUI table. The record's debug row prints id, name, price,
 * currency and that store id.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[Serializable]
	public class PurchaseRecord : BaseNamedRecord< PurchaseRecord, PurchaseRecord.Info>, IGuiDebug
	{
		public class Info : BaseNamedRecord< PurchaseRecord, PurchaseRecord.Info>.Info
		{
			public string StoreItemId
			{
				// Always returns the googlePlayItemId field; appStoreItemId and fbItemId are
				// serialized but no shown member reads them.
				get { return record.googlePlayItemId; }
			}

			public float Price
			{
				get { return record.price; }
			}

			public int CurrencyId
			{
				get { return record.currencyId; }
			}

			public Info(PurchaseRecord record) : base(record)
			{
			}
		}

		[SerializeField]
		protected float price;
		[SerializeField]
		protected int currencyId;
		[SerializeField]
		protected string googlePlayItemId = string.Empty;
		[SerializeField]
		protected string appStoreItemId = string.Empty;
		[SerializeField]
		protected string fbItemId = string.Empty;

		/// <summary>
		/// The width is replaced by the measured label width on each UpdateGui call; the height
		/// stays 20.
		/// </summary>
		private Vector2 guiSizeHint = new Vector2(300, 20);

		public PurchaseRecord()
		{
			info = new Info(this);
		}

		#region IGuiDebug implementation

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			GUIContent guiText = new GUIContent();
			guiText.text = string.Format("{0}) name = {1}; price = {2}; currency = {3}; storeItemId = {4}", id, name, price, currencyId, info.StoreItemId);
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiText).x);
			GUI.Label(viewport, guiText.text);
		}

		#endregion
	}

	[Serializable]
	public sealed class PurchaseTable : ScriptableObjectGUITable<PurchaseRecord, PurchaseRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "Purchases"; }
		}
	}
}
