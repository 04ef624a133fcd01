/*
 * Grid cell that keeps a race's data and holds a RaceView2 from a static pool shared per prefab
 * only while it is unclipped. Setting IsClipped to true returns that view to the pool, and setting
 * it to false takes one and shows the stored race; the first assignment always acts. Clicks on the
 * held view are forwarded as Clicked.
 */
namespace BelnoRix.Gui
{
	using System;

	using UnityEngine;

	using strange.extensions.mediation.impl;

	using UnityLibrary.Additions;
	using UnityLibrary.Extensions;
	using UnityLibrary.Helpers;

	public class RaceView : View
	{
		private static ViewPool<RaceView2, RaceView> raceviewPoolPool = new ViewPool<RaceView2, RaceView>();

		[SerializeField]
		private RaceView2 viewPrefab;

		[SerializeField]
		private UIWidget widget;

		private RaceView2 view;

		private IRaceInfo raceInfo;

		private bool clipped = false;

		private bool clippingInitialized = false;

		private Transform m_transform;

		private int viewPrefabInstanceId;

		private bool isInitialized;

		public event Action<IRaceInfo> Clicked;

		public Transform TargetHint
		{
			get
			{
				return view != null ? view.TargetHint : null;
			}
		}

		public Transform Transform
		{
			get
			{
				if (m_transform == null)
				{
					m_transform = transform;
				}

				return transform;
			}
		}

		public bool IsClipped
		{
			get
			{
				return this.clipped;
			}
			set
			{
				if (value)
				{
					if(!this.clipped || !this.clippingInitialized)
					{
						FreeView();
					}
				}
				else
				{
					if (this.clipped || !this.clippingInitialized)
					{
						OccupyView(this.raceInfo);
					}
				}

				this.clipped = value; 

				this.clippingInitialized = true;
			}
		}

		/// <summary>
		/// Falls back to the widget's size while no inner view is held, so the grid can measure
		/// clipped cells.
		/// </summary>
		public Vector2 BoundsSize
		{
			get
			{
				if (view != null)
				{
					return view.BoundsSize;
				}

				return widget != null ? widget.localSize : Vector2.zero;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			if (this.Check("RaceViewPrefab", viewPrefab != null))
			{
				viewPrefabInstanceId = viewPrefab.GetInstanceID();
			}
			
			this.Check("UIWidget Component", widget != null);
		}

		public void Show(IRaceInfo raceInfo, bool isClipped)
		{
			gameObject.SetActive(true);

			this.raceInfo = raceInfo;

			// The first Show of an instance, and any cell still at the world origin, starts
			// clipped, so no view is taken until the grid has placed the cell and clipping has
			// been computed.
			IsClipped = isClipped || Transform.position == Vector3.zero || !isInitialized;

			if (!IsClipped)
			{
				OccupyView(raceInfo);
			}

			isInitialized = true;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			raceInfo = null;

			FreeView();
		}

		protected override void OnDestroy()
		{
			// Destroying any cell clears the shared pool entries for its prefab id.
			raceviewPoolPool.ClearPool(viewPrefabInstanceId);
			base.OnDestroy();
		}

		private void OccupyView(IRaceInfo raceInfo)
		{
			if (view == null && viewPrefab != null)
			{
				view = raceviewPoolPool.MallocView(viewPrefab, this, this.Transform, true);

				if (view != null)
				{
					view.Clicked += OnViewClicked;
				}
			}

			if (view != null)
			{
				view.Show(raceInfo);
			}
		}

		private void FreeView()
		{
			if (view != null)
			{
				view.Hide();
				view.Clicked -= OnViewClicked;

				raceviewPoolPool.FreeView(this.viewPrefabInstanceId, view);

				view = null;
			}
		}

		private void OnViewClicked(IRaceInfo raceInfo)
		{
			if (raceInfo != null)
			{
				Clicked.SendEvent(raceInfo);
			}
		}

		/// <summary>
		/// Asks the prefab, so the URL is known before any pooled view is taken.
		/// </summary>
		public string RequiredUrl(Constants constants, RacecourseContextsManager racecourseContextsManager, IRaceInfo raceInfo)
		{
			return viewPrefab != null 
				? viewPrefab.RequiredUrl(constants, racecourseContextsManager , raceInfo) 
					: null;
		}
	}
}
