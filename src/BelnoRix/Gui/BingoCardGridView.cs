// The game's own bingo card grid view (missing from the sources): implements IBingoCardGridView for BingoCardGridMediator.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
	/// <summary>
	/// A grid of card thumbnails, each showing the state of its races; clicking one selects the
	/// card, and a frame marks the selected one.
	/// </summary>
	public class BingoCardGridView : strange.extensions.mediation.impl.View, IBingoCardGridView
	{
		[SerializeField]
		private BingoCardThumbnailView thumbnailPrefab;

		[SerializeField]
		private UIGrid grid;

		[SerializeField]
		private GameObject selectionFrame;

		private IBingoCardGridMediator mediator;

		private readonly List<BingoCardThumbnailView> thumbnails = new List<BingoCardThumbnailView>();
		private readonly List<IBingoCard> cards = new List<IBingoCard>();

		protected override void Awake()
		{
			base.Awake();

			this.Check("thumbnailPrefab", thumbnailPrefab != null, LogType.Warning);
			this.Check("grid", grid != null, LogType.Warning);
		}

		/// <summary>
		/// Before the mediator is registered the call waits for it, as BingoCardView does.
		/// </summary>
		public void Show(long currentBingoCardId)
		{
			gameObject.SetActive(true);

			if (mediator != null)
			{
				mediator.Show(currentBingoCardId);
			}
			else
			{
				StartCoroutine(DelayedShow(currentBingoCardId));
			}
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		private IEnumerator DelayedShow(long currentBingoCardId)
		{
			while (mediator == null)
			{
				yield return null;
			}
			mediator.Show(currentBingoCardId);
		}

		void IBingoCardGridView.Init(IBingoCardGridMediator mediator)
		{
			this.mediator = mediator;
		}

		/// <summary>
		/// Thumbnails are pooled: new ones are made as needed, surplus ones are hidden.
		/// </summary>
		void IBingoCardGridView.UpdateGrid(List<BingoCardThumbnailView.Data> thumbnailsDataList, IBingoCard activeCard)
		{
			cards.Clear();
			for (var i = 0; i < thumbnailsDataList.Count; i++)
			{
				if (i == thumbnails.Count && !AddThumbnail())
				{
					break;
				}

				var data = thumbnailsDataList[i];
				cards.Add(data.BingoCard);
				GameObjectHelper.SetActive(thumbnails[i], true);

				// The thumbnail's race cells show the card's races in order.
				var raceCells = thumbnails[i].GetComponentsInChildren<BingoRaceThumbnailView>(true);
				for (var j = 0; j < raceCells.Length; j++)
				{
					GameObjectHelper.SetActive(raceCells[j], j < data.RaceViewStates.Count);
					if (j < data.RaceViewStates.Count)
					{
						raceCells[j].Show(data.RaceViewStates[j]);
					}
				}
			}

			for (var i = cards.Count; i < thumbnails.Count; i++)
			{
				GameObjectHelper.SetActive(thumbnails[i], false);
			}

			if (grid != null)
			{
				grid.Reposition();
			}

			((IBingoCardGridView)this).SelectBingoCard(activeCard);
		}

		void IBingoCardGridView.SelectBingoCard(IBingoCard activeCard)
		{
			var index = activeCard != null ? cards.IndexOf(activeCard) : -1;
			if (selectionFrame == null)
			{
				return;
			}

			selectionFrame.SetActive(index >= 0);
			if (index >= 0)
			{
				selectionFrame.transform.parent = thumbnails[index].transform;
				selectionFrame.transform.ResetLocal();
			}
		}

		private bool AddThumbnail()
		{
			if (thumbnailPrefab == null)
			{
				return false;
			}

			var thumbnail = Instantiate(thumbnailPrefab);
			thumbnail.transform.parent = grid != null ? grid.transform : transform;
			thumbnail.transform.ResetLocal();

			var index = thumbnails.Count;
			var button = thumbnail.GetComponent<UIButton>();
			if (button == null)
			{
				button = thumbnail.gameObject.AddComponent<UIButton>();
			}
			EventDelegate.Add(button.onClick, () => OnThumbnailClicked(index));

			thumbnails.Add(thumbnail);
			return true;
		}

		private void OnThumbnailClicked(int index)
		{
			if (mediator != null && index < cards.Count)
			{
				mediator.OnThumbnailClicked(cards[index]);
			}
		}
	}
}
