/*
 * Lays out a pool of RaceView items in an NGUI grid inside a scroll view, one item per race passed
 * to Show, and keeps each item's clip state in step with the visible area. Show grows the pool and
 * binds each pooled view to a race's event key. Views whose texture URL is not loaded yet stay
 * hidden while the downloads start, and Show runs again once every pending URL has loaded. Each
 * clip move of the scroll panel recomputes its screen corners and marks each bound view as clipped
 * or not, and RaceView frees or takes its inner view in response. A Show call made before Start is
 * replayed in Start, and Shown fires two frames after the first complete display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using strange.extensions.mediation.impl;

using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Network;

namespace BelnoRix.Gui
{
	public class RaceGridView : View
	{
		[SerializeField]
		private UIGrid grid;

		[SerializeField]
		private UIScrollView scrollView;

		[SerializeField]
		private RaceView raceViewPrefab;

		[SerializeField]
		private ProgressIndicator loadingIndicatorPrefab;

		[SerializeField]
		private ProgressIndicator loadingIndicator;

		[SerializeField]
		private UIRoot uiRoot;

		/// <summary>
		/// Number of spare views added beyond the race count each time the pool grows;
		/// UpdateRaceViewPool treats negative values as zero.
		/// </summary>
		[SerializeField]
		private int updatePoolStep = 10;

		/// <summary>
		/// Each pooled view is paired with the event key it currently shows; a null key marks a
		/// free or hidden view, and GetRaceView and UpdateClipping skip those views.
		/// </summary>
		private List<UnityKeyValuePair<RaceView, ISportEventKey>> raceViewPool = new List<UnityKeyValuePair<RaceView, ISportEventKey>>();

		private IEnumerable<IRaceInfo> races;

		private bool initialized = false;

		/// <summary>
		/// Set when Show is called before Start; Start then calls Show again with the stored races.
		/// </summary>
		private bool showOnStart = false;

		/// <summary>
		/// Ratio of screen height to the UI root's active height, recomputed on each clip move;
		/// GetClippingFor uses it to turn view heights into screen pixels.
		/// </summary>
		private float screenScale = 1.0f;

		/// <summary>
		/// Panel width at the last enabled reposition; Update repositions with a scroll reset
		/// whenever the live width differs from it.
		/// </summary>
		private float panelWidth;

		private UIPanel scrollViewPanel;

		private Camera mCam;

		/// <summary>
		/// Panel corners in screen space, filled on the first clip move; until then the clipping
		/// checks return early.
		/// </summary>
		private Vector2[] screenCorners;

		private List<string> requiredUrls = new List<string>();

		/// <summary>
		/// Becomes true after the first Show in which no texture was missing. Before that, Show
		/// runs the URL pre-check and Reposition ignores IsRepositionEnabled.
		/// </summary>
		private bool wasShown;

		private bool isRepositionEnabled = true;

		private bool isShowing;

		/// <summary>
		/// Maps each event key to the texture URL requested for it. An entry means the load was
		/// already started, and keys that share one URL trigger only one download.
		/// </summary>
		private Dictionary<ISportEventKey, string> startedLoadingUrlRaceIdList = new Dictionary<ISportEventKey, string>();

		public event Action<IRaceInfo> RaceSelected;
		public event Action Shown;
		public event Action Hiden;

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public Constants Constants { get; set; }

		[Inject]
		public RacecourseContextsManager RacecourseContextsManager { get; set; }

		public bool IsRepositionEnabled
		{
			get
			{
				return isRepositionEnabled;
			}
			set
			{
				isRepositionEnabled = value;
			}
		}

		public bool IsShowing { get { return isShowing; } }

		/// <summary>
		/// Takes the UI root on this layer when none is assigned and creates the loading indicator
		/// from its prefab if none is set. It also subscribes to clip moves of the scroll view's
		/// panel, falling back to a UIPanel on the same object.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (uiRoot == null)
			{
				uiRoot = UIRoot.list != null ? UIRoot.list.FirstOrDefault(r => r.gameObject.layer == gameObject.layer) : null; 
			}

			this.Check("uiRoot", uiRoot != null);

			this.Check("grid", grid != null);

			this.Check("raceViewPrefab", raceViewPrefab != null);
			
			if (loadingIndicator == null && this.Check("loadingIndicatorPrefab", loadingIndicatorPrefab != null))
			{
				this.loadingIndicator = Instantiate<ProgressIndicator>(this.loadingIndicatorPrefab);
				this.loadingIndicator.transform.parent = this.transform;
				this.loadingIndicator.transform.ResetLocal();
			}

			if (this.loadingIndicator != null)
			{
				this.loadingIndicator.Hide();
			}

			if (this.Check("scrollView", scrollView != null))
			{
				scrollViewPanel = scrollView.panel != null ? scrollView.panel : scrollView.GetComponent<UIPanel>();

				if (this.Check("scrollView.panel", scrollViewPanel != null))
				{
					scrollViewPanel.ClipMoved += OnClipMoved;
				}
			}

			mCam = NGUITools.FindCameraForLayer(gameObject.layer);
			this.Check("UICamera", mCam != null);
		}

		protected override void Start()
		{
			base.Start();

			this.initialized = true;

			if (this.showOnStart)
			{
				Show(races);
			}

			showOnStart = false;
		}

		/// <summary>
		/// A change in panel width, such as after a resize, triggers a reposition with a scroll
		/// reset.
		/// </summary>
		private void Update()
		{
			if (scrollViewPanel != null && scrollViewPanel.width != panelWidth)
			{
				Reposition(true);
			}
		}

		/// <summary>
		/// Unsubscribes from every pooled view and from the panel before the pool list is dropped.
		/// </summary>
		protected override void OnDestroy()
		{
			foreach (var pair in raceViewPool)
			{
				if (pair.Key != null)
				{
					pair.Key.Clicked -= OnRaceViewClicked;
				}
			}

			if (scrollViewPanel != null)
			{
				scrollViewPanel.ClipMoved -= OnClipMoved;
			}
			scrollViewPanel = null;
			raceViewPool.Clear();

			base.OnDestroy();
		}

		/// <summary>
		/// Repositions without a scroll reset when the application regains focus while this object
		/// is active.
		/// </summary>
		private void OnApplicationFocus(bool focusStatus)
		{
			if (!focusStatus)
			{
				return;
			}

			if (!gameObject.activeSelf)
			{
				return;
			}

			Reposition(false);
		}

		/// <summary>
		/// Pre-creates count views with no spare step and hides all of them.
		/// </summary>
		public void Init(int count)
		{
			UpdateRaceViewPool(count, 0, true);
		}

		/// <summary>
		/// Marks the grid as showing only when races is non-empty; isShowing is never cleared here.
		/// </summary>
		public void Show(IEnumerable<IRaceInfo> races)
		{
			gameObject.SetActive(true);

			if (races != null && races.Any())
			{
				isShowing = true;
			}

			this.races = races;

			if (!this.initialized)
			{
				this.showOnStart = true;
				return;
			}

			// empty counts the views actually displayed in this pass; when it stays zero, the
			// loading indicator is shown.
			var differentSize = false;
			var empty = 0;
			var mustReload = false;

			if (this.races != null)
			{
				UpdateRaceViewPool(races.Count(), updatePoolStep, false);

				differentSize = !this.wasShown;

				// Before the first complete display, one texture that is still missing sets
				// mustReload, which keeps every view hidden so the grid never appears half-filled.
				if (!this.wasShown)
				{

#region Check load new imegers list

					for (int i = 0; i < races.Count() && i < raceViewPool.Count(); i++)
					{
						if (raceViewPool[i].Key != null)
						{
							var info = races.ElementAt(i);
							var pair = raceViewPool.ElementAt(i);

							string requiredUrl;
							if (!startedLoadingUrlRaceIdList.TryGetValue(info.EventKey, out requiredUrl))
							{
								requiredUrl = pair.Key.RequiredUrl(Constants, RacecourseContextsManager, info);
							}

							if (!string.IsNullOrEmpty(requiredUrl) && !WWWLoader<Texture2D>.WasLoad(requiredUrl))
							{
								mustReload = true;
							}
						}
					}
#endregion
				}

				for (int i = 0; i < races.Count() && i < raceViewPool.Count(); i++)
				{
					if (raceViewPool[i].Key != null)
					{
						var info = races.ElementAt(i);
						var pair = raceViewPool.ElementAt(i);

						// Binds the pooled view to the race here, even if the view stays hidden
						// below.
						pair.Value = info.EventKey;

						string requiredUrl;
						if (!startedLoadingUrlRaceIdList.TryGetValue(info.EventKey, out requiredUrl))
						{
							requiredUrl = pair.Key.RequiredUrl(Constants, RacecourseContextsManager, info);
						}

						// Races that need no texture, or whose texture is already loaded, are
						// shown at once unless the pre-check found a missing one.
						if (string.IsNullOrEmpty(requiredUrl) || WWWLoader<Texture2D>.WasLoad(requiredUrl))
						{
							if (!mustReload)
							{
								pair.Key.Show(info, GetClippingFor(pair.Key));
								empty++;
							}
							else
							{
								pair.Key.Hide();
							}
						}
						else
						{
							var hidden = false;

							// Only the first request for an event key registers it; a later Show
							// for the same key goes straight to hiding the view until the rerun.
							if (!startedLoadingUrlRaceIdList.ContainsKey(info.EventKey))
							{
								if (!wasShown)
								{
									this.requiredUrls.Add(requiredUrl);
								}

								// A URL that was already requested for another key is not
								// downloaded again.
								var needLoad = !startedLoadingUrlRaceIdList.ContainsValue(requiredUrl);

								startedLoadingUrlRaceIdList.Add(info.EventKey, requiredUrl);
								if (needLoad)
								{
									// When a texture arrives and the grid is still active, Show
									// runs again only once every registered URL has loaded. For
									// example, three races that share two URLs trigger the rerun
									// only after both URLs arrive.
									WWWLoader<Texture2D>.LoadFromBufferOrDownload(requiredUrl, delegate(Texture2D t) {
										if (!hidden && gameObject.activeSelf)
										{
											if (startedLoadingUrlRaceIdList.Values.All(WWWLoader<Texture2D>.WasLoad))
											{
												Show(this.races);
												hidden = true;
											}
										}
									});
								}
							}
							// hidden is set only inside the load callback; if that callback
							// already ran and showed the grid again during this call, this view is
							// shown too, and otherwise it stays hidden until the rerun.
							if (hidden && !mustReload && gameObject.activeSelf)
							{
								pair.Key.Show(info, GetClippingFor(pair.Key));
								empty++;
							}
							else
							{
								pair.Key.Hide();
							}
						}
					}
				}
			}
			else
			{
				// With a null race list, every pooled view is unbound and hidden.
				UpdateRaceViewPool(0, updatePoolStep, true);
			}

			Reposition(differentSize);

			if (this.loadingIndicator != null)
			{
				if (races == null || empty == 0)
				{
					this.loadingIndicator.Show();
				}
				else
				{
					this.loadingIndicator.Hide();
				}
			}

			// A display counts as complete only when races is non-empty and no texture was missing
			// in the pre-check.
			var isCompleteShowing = !mustReload && races != null && races.Any();
			if (isCompleteShowing && !wasShown)
			{
				StartCoroutine(DelayedEmitUpdated());
			}

			if (isCompleteShowing)
			{
				this.wasShown = isCompleteShowing;
			}
		}

		/// <summary>
		/// Deactivates the grid, turns repositioning back on and unbinds every pooled view before
		/// raising Hiden.
		/// </summary>
		public void Hide()
		{
			gameObject.SetActive(false);
			IsRepositionEnabled = true;
			foreach (var pair in raceViewPool)
			{
				pair.Key.Hide();
				pair.Value = null;
			}
			Hiden.SendEvent();
		}

		/// <summary>
		/// Matches the pooled pair whose key is the same reference as eventKey; returns null when
		/// none matches.
		/// </summary>
		public RaceView GetRaceView(ISportEventKey eventKey)
		{
			if (eventKey == null)
			{
				return null;
			}

			var result = raceViewPool.FirstOrDefault(v => v.Value == eventKey);
			return result != null ? result.Key : null;
		}

		/// <summary>
		/// Candidates are bound, unclipped views whose race has no lobby bet that is still open.
		/// With exactly two candidates it returns the first, with three or more the second, and
		/// with fewer than two it returns null.
		/// </summary>
		public RaceView GetUnclipedRaceView()
		{
			var bets = Tables.GetRecords<BetRecord.Info>().Where(b => b.BetType == BetType.Lobby && b.BetStatus != BetStatus.Closed);
			var validPairs = raceViewPool
				.Where(p => p.Value != null && !p.Key.IsClipped && !bets.Any(b => b.IsPlacedOnRace(p.Value)))
				.ToList()
			;

			validPairs.OrderBy(pair => pair.Key.Transform.position.y);


			if (validPairs.Any() && validPairs.Count() > 1)
			{
				if (validPairs.Count() > 2)
				{
					return validPairs.ElementAt(1).Key;
				}
				else
				{
					return validPairs.First().Key;
				}					
			}
			return null;
		}

		/// <summary>
		/// Arranges the grid when repositioning is enabled or no complete display has happened yet.
		/// For a horizontal grid it fits as many columns as the panel allows: a 600-wide panel and
		/// 190-wide views give a cell of 199.5, 3 per line and a cell width of 200.
		/// </summary>
		private void Reposition(bool reset)
		{
			if (IsRepositionEnabled || !wasShown)
			{
				if (grid != null)
				{
					if (grid.arrangement == UIGrid.Arrangement.Horizontal && scrollView != null)
					{
						if (raceViewPool.Any(r => r.Key != null))
						{
							var splashSize = raceViewPool.FirstOrDefault(r => !(r == null)).Key.BoundsSize.x * 1.05f;

							// A size of 1 or less, such as from a view with no bounds yet, leaves
							// maxPerLine and cellWidth unchanged.
							if (splashSize > 1.0f)
							{
								grid.maxPerLine = Mathf.Max(1, Mathf.FloorToInt(scrollView.panel.width / splashSize));

								grid.cellWidth  = scrollView.panel.width / grid.maxPerLine;
							}
						}
					}

					grid.Reposition();

					UpdateClipping();					
				}
			}	

			// The scroll reset and the stored panel width apply only while repositioning is
			// enabled, so Update keeps retrying until it is enabled.
			if (IsRepositionEnabled && scrollView != null)
			{
				if (reset)
				{
					scrollView.ResetPosition();
				}

				panelWidth = scrollView.panel.width;
			}
		}

		/// <summary>
		/// Converts the panel's four world corners to screen space and refreshes the scale before
		/// re-evaluating each view's clip state.
		/// </summary>
		private void OnClipMoved(UIPanel panel)
		{
			if (panel == null || mCam == null || !gameObject.activeSelf)
			{
				return;
			}

			if (screenCorners == null)
			{
				screenCorners = new Vector2[4];
			}

			Vector3[] worldCorners = panel.worldCorners;
			for (int i = 0; i < 4; ++i)
			{
				screenCorners[i] = mCam.WorldToScreenPoint(worldCorners[i]);
			}

			screenScale = uiRoot != null && uiRoot.activeHeight > 0
				? (float)Screen.height / uiRoot.activeHeight
				: 1.0f;

			UpdateClipping();
		}

		/// <summary>
		/// All views that left the visible area are marked clipped first, returning their inner
		/// views to the shared pool before the second pass marks visible views unclipped and takes
		/// views from it.
		/// </summary>
		private void UpdateClipping()
		{
			if (scrollViewPanel == null || mCam == null || screenCorners == null)
			{
				return;
			}

			foreach (var pair in raceViewPool)
			{
				if (pair != null && pair.Key != null && pair.Value != null && pair.Value.IsValid && GetClippingFor(pair.Key))
				{
					pair.Key.IsClipped = true;
				}
			}

			foreach (var pair in raceViewPool)
			{
				if (pair != null && pair.Key != null && pair.Value != null && pair.Value.IsValid && !GetClippingFor(pair.Key))
				{
					pair.Key.IsClipped = false;
				}
			}
		}

		/// <summary>
		/// A view counts as clipped when its centre is more than two thirds of its screen height
		/// below the panel's bottom corner or above its top corner; a height of 150 at scale 1
		/// gives a 100-pixel margin.
		/// </summary>
		private bool GetClippingFor(RaceView raceView)
		{
			if (scrollViewPanel == null || mCam == null || screenCorners == null)
			{
				return false;
			}

			var screenPoint = mCam.WorldToScreenPoint(raceView.Transform.position);

			var threshold = raceView.BoundsSize.y / 1.5f * screenScale;

			if (screenPoint.y + threshold < screenCorners[0].y || screenPoint.y - threshold > screenCorners[1].y)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Shown is raised only after the end of two frames have passed.
		/// </summary>
		private IEnumerator DelayedEmitUpdated()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			this.Shown.SendEvent();
		}

		/// <summary>
		/// Grows the pool to raceCount plus the step when it is too small. It then unbinds and
		/// hides views from index raceCount on, or all views when hide is set. For example, 12
		/// races with a step of 10 on an 8-view pool create 14 new views, for 22 in total.
		/// </summary>
		private void UpdateRaceViewPool(int raceCount, int updatePoolStep, bool hide)
		{
			if (raceViewPrefab == null || grid == null)
			{
				return;
			}

			if (raceViewPool.Count < raceCount)
			{
				var preferalCount = raceCount + Mathf.Max(0, updatePoolStep);
				while (raceViewPool.Count < preferalCount)
				{
					var raceView = Instantiate(this.raceViewPrefab);

					raceView.Transform.parent = grid.transform;

					raceView.Transform.ResetLocal();

					// Each new view is placed a million units up, outside the panel, until the
					// grid positions it.
					raceView.Transform.position = Vector3.up * 1e6f;

					raceView.Clicked += OnRaceViewClicked;

					// Appends the view's 1-based pool index to its object name.
					raceView.name += raceViewPool.Count + 1;

					raceViewPool.Add(new UnityKeyValuePair<RaceView, ISportEventKey>(raceView, null));
				}
			}

			for (int i = hide ? 0 : raceCount; i < raceViewPool.Count; i++)
			{
				if (raceViewPool.ElementAt(i).Key != null)
				{
					var pair = raceViewPool[i];
					pair.Value = null;
					pair.Key.Hide();
				}
			}
		}

		private void OnRaceViewClicked(IRaceInfo raceInfo)
		{
			if (raceInfo != null)
			{
				this.RaceSelected.SendEvent(raceInfo);
			}
		}
	}
}
