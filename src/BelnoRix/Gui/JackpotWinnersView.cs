/*
 * Slides in a panel listing jackpot winners for an event, then slides it back out. Show fills a
 * pool of SocialUserView instances under the grid, sets the caption and amount labels, picks a
 * widget height from the winner count, and opens the panel. Opening plays the position tween
 * forward and closing plays it in reverse. OnAnimationFinished, when the tween ends, either hides
 * the movable part or schedules an automatic Close after showDuration seconds. Whenever the scroll
 * panel's clip moves, each pooled view's screen position is tested against the panel's screen
 * edges to mark it clipped or not.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.SocialService;

using Random = UnityEngine.Random;

namespace BelnoRix.Gui
{
	public class JackpotWinnersView : MonoBehaviour
	{
		#region Contants
		/// <summary>
		/// Seconds the panel stays open before DelayedClose closes it.
		/// </summary>
		private float showDuration = 5f;
		/// <summary>
		/// {0} receives the event name and local start time; a literal backslash-n is turned into a
		/// newline in Awake.
		/// </summary>
		private string captionTemplate = "at '{0}'";
		#endregion

		#region Inspector
		[SerializeField]
		private SocialUserView socialUserViewPrefab;
		[SerializeField]
		private UIGrid grid;
		[SerializeField]
		private UIScrollView scrollView;
		[SerializeField]
		private UILabel captionLabel;
		[SerializeField]
		private UILabel jackpotAmountLabel;
		/// <summary>
		/// Winner count from which scrolling is enabled; 0 or less always enables it.
		/// </summary>
		[SerializeField]
		private int enableScrollChildCount;
		[SerializeField]
		private TweenPosition tweenPosition;
		[SerializeField]
		private GameObject content;
		[SerializeField]
		private GameObject movable;
		[SerializeField]
		private UIWidget widget;
		/// <summary>
		/// Height indexed by winner count minus one; a count beyond the list falls back to
		/// defaultWidgetHeight.
		/// </summary>
		[SerializeField]
		List<int> widgetHeights = new List<int>();
		private UIPanel scrollViewPanel;

		#endregion

		#region Variables
		private Camera mCam;
		private Vector2[] screenCorners;
		private int defaultWidgetHeight;

		/// <summary>
		/// Keys are pooled views and values are the users they currently show, or null when idle;
		/// UpdatePool and UpdateView address entries by position through ElementAt.
		/// </summary>
		private Dictionary<SocialUserView, ISocialUser> friendViewPool = new Dictionary<SocialUserView, ISocialUser>();
		private IEnumerable<ISocialUser> winners;
		private bool isOpen;
		private bool isShown;
		/// <summary>
		/// Converts item bounds into the screen space used by UpadateClipping.
		/// </summary>
		private float screenScale = 1f;
		#endregion

		#region Unity events
		private void Awake()
		{
			this.Check("socialUserViewPrefab", socialUserViewPrefab != null);
			this.Check("grid", grid != null);
			this.Check("scrollView", scrollView != null);
			this.Check("captionLabel", captionLabel != null);
			this.Check("jackpotAmountLabel", jackpotAmountLabel != null);
			if(this.Check("widget", widget != null))
			{
				// Captured before UpdateView changes the height, so it can be restored for
				// unmatched counts.
				defaultWidgetHeight = widget.height;
			}
			this.Check("tweenPosition", tweenPosition != null);
			if(this.Check("content", content != null))
			{
				content.SetActive(false);
			}
			if(this.Check("movable", movable != null))
			{
				movable.SetActive(false);
			}
			if(this.Check("captionTemplate", !string.IsNullOrEmpty(captionTemplate)))
			{
				captionTemplate = captionTemplate.Replace("\\n", Environment.NewLine);
			}
			if(this.Check("scrollView", scrollView != null))
			{
				if(scrollView.panel == null)
				{
					scrollViewPanel = scrollView.GetComponent<UIPanel>();
				}
				else
				{
					scrollViewPanel = scrollView.panel;
				}
				if(this.Check("scrollView.panel", scrollViewPanel != null))
				{
					scrollViewPanel.ClipMoved += OnClipMoved;
				}
			}
			mCam = NGUITools.FindCameraForLayer(gameObject.layer);
			this.Check("UICamera", mCam != null);
		}
		#endregion

		#region Public

		#region Methods
		public void Show(ISportEventKey sportEventKey, string eventName, DateTime startTime, long jackpotAmount, long payoff, IEnumerable<ISocialUser> winners, string myId)
		{
			gameObject.SetActive(true);

			// Stored before UpdatePool, because Reposition reads winners to decide whether
			// scrolling is enabled.
			this.winners = winners;
			var count = winners != null ? winners.Count() : 0;
			UpdatePool(count);
			UpdateView(sportEventKey, eventName, startTime, jackpotAmount, myId);

			GameObjectHelper.SetActive(content, true);
			isShown = true;
			Open();
		}

		public void Hide()
		{
			gameObject.SetActive(false);

			StopAllCoroutines();

			GameObjectHelper.SetActive(content, false);
			GameObjectHelper.SetActive(movable, false);
			if(tweenPosition != null)
			{
				tweenPosition.ResetToBeginning();
			}
			isShown = false;
			isOpen = false;
			winners = null;

			// Hides every pooled view and clears its user; the instances are kept for reuse.
			UpdatePool(0);
		}

		[ContextMenu("Open")]
		public void Open()
		{
			ChangeView(true);
		}

		[ContextMenu("Close")]
		public void Close()
		{
			ChangeView(false);
		}

		[ContextMenu("Toggle")]
		public void Toggle()
		{
			ChangeView(!isOpen);
		}

		private void ChangeView(bool open)
		{
			// Does nothing outside a Show/Hide cycle.
			if(!isShown) return;
			if(tweenPosition != null)
			{
				if(open)
				{
					tweenPosition.PlayForward();
				}
				else
				{
					tweenPosition.PlayReverse();
				}
			}
			// The movable part stays active while closing so the reverse tween is visible;
			// OnAnimationFinished hides it afterwards.
			GameObjectHelper.SetActive(movable, true);
			isOpen = open;
		}

		public void OnAnimationFinished()
		{
			if(!isOpen)
			{
				GameObjectHelper.SetActive(movable, false);
			} 
			else
			{ 
				// Each forward finish schedules a close; the isOpen check below skips it if the
				// panel was already closed.
				StartCoroutine(DelayedClose(showDuration));
			}
		}

		private IEnumerator DelayedClose(float delay)
		{
			yield return new WaitForSeconds(delay);
			if(isOpen)
			{
				Close();
			}
		}
		#endregion
		#endregion

		#region Private
		private void OnClipMoved(UIPanel panel)
		{
			if(panel == null || mCam == null || !gameObject.activeSelf) return;
			if(screenCorners == null)
			{
				screenCorners = new Vector2[4];
			}

			Vector3[] v = panel.worldCorners;
			for(int i = 0; i < 4; ++i)
			{
				screenCorners[i] = mCam.WorldToScreenPoint(v[i]);
			}
			// Uses corners 0 and 1, the bottom-left and top-left corners in NGUI order, to get
			// world height per screen pixel; a zero pixel span falls back to 1.
			screenScale = screenCorners[1].y != screenCorners[0].y ? (v[1].y - v[0].y) / (screenCorners[1].y - screenCorners[0].y) : 1f;
			screenScale *= transform.InverseTransformVector(Vector3.up).y;

			UpadateClipping();
		}

		private void UpadateClipping()
		{
			if(scrollViewPanel == null || mCam == null || screenCorners == null) return;

			foreach(var socialUserViewToIdPair in friendViewPool)
			{
				if(socialUserViewToIdPair.Key != null && socialUserViewToIdPair.Value != null)
				{
					var screenPos = mCam.WorldToScreenPoint(socialUserViewToIdPair.Key.transform.position);
					float offset = socialUserViewToIdPair.Key.BoundsSize.y / 1.5f * screenScale;
					// A view stays unclipped while its centre, widened by offset in both
					// directions, overlaps the span between the bottom and top screen edges.
					if((screenPos.y + offset >= screenCorners[0].y) && (screenPos.y - offset <= screenCorners[1].y))
					{
						socialUserViewToIdPair.Key.IsClipped = false;
					}
					else
					{
						socialUserViewToIdPair.Key.IsClipped = true;
					}
				}
			}
		}

		private void UpdatePool(int count)
		{
			if(socialUserViewPrefab == null) return;

			var needReposition = false;
			// Grows the pool up to count; new views start hidden, parented under the grid and
			// reset locally.
			while(friendViewPool.Count < count)
			{
				var newView = Instantiate(socialUserViewPrefab);
				newView.Hide();
				newView.transform.parent = grid != null ? grid.transform : transform;
				newView.transform.ResetLocal();
				friendViewPool.Add(newView, null);
				needReposition = true;
			}

			// Views past count are hidden and freed; the pool never shrinks.
			for(int i = count; i < friendViewPool.Count; i++)
			{
				var entry = friendViewPool.ElementAt(i);
				entry.Key.Hide();
				friendViewPool[entry.Key] = null;
			}

			if(needReposition)
			{
				Reposition(false);
			}
		}

		private void Reposition(bool reset)
		{
			if(grid != null)
			{
				grid.Reposition();
			}
			if(scrollView != null)
			{
				scrollView.enabled = true;
				if(reset)
				{
					scrollView.ResetPosition();
				}
				// Example: with enableScrollChildCount at 4 and 3 winners, scrolling is disabled
				// and the scrollbar is made transparent.
				var canScroll = (enableScrollChildCount <= 0 || ((winners != null && winners.Count() >= enableScrollChildCount)));
				scrollView.enabled = canScroll;
				if(!canScroll && scrollView.verticalScrollBar != null)
				{
					scrollView.verticalScrollBar.alpha = 0;
				}
			}
		}

		private void UpdateView(ISportEventKey sportEventKey, string eventName, DateTime startTime, long jackpotAmount, string myId)
		{
			// Example: the name "Final" with a start time of 18:30 gives "at 'Final 18:30'"; an
			// empty name shows "---".
			var captionInfo = string.Format("{0} {1}", string.IsNullOrEmpty(eventName) ? "---" : eventName, startTime.ToLocalTime().ToString("HH:mm"));
			NGUIHelper.SetLabel(captionLabel, string.Format(captionTemplate, captionInfo));
			NGUIHelper.SetLabel(jackpotAmountLabel, (float)jackpotAmount);

			var count = winners != null ? winners.Count() : 0;

			for(int i = 0; winners != null && i < count; i++)
			{
				var entry = friendViewPool.ElementAt(i);
				var value = winners.ElementAt(i);
				friendViewPool[entry.Key] = value;
				// With a single winner, "-1" is passed instead of myId.
				entry.Key.Show(value, count > 1 ? myId : "-1");
			}

			if(widget != null)
			{
				// Example: 2 winners and three listed heights selects widgetHeights[1].
				if(count > 0 && widgetHeights.Count >= count)
				{
					widget.height = widgetHeights[count - 1];
				}
				else
				{
					widget.height = defaultWidgetHeight;
				}
			}

			Reposition(false);
		}
		#endregion
	}
}
