/*
 * Activates the selected tab and deactivates the rest, switching when a tab's button is clicked or
 * an index is selected. An active tab shows its objects and disables its button. Each tab runs its
 * onActivated or onDeactivated delegates on its first assignment and whenever its state changes.
 * Init subscribes each tab once and is also called lazily from public entry points, so selection
 * works even before Awake runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityLibrary.Additions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.Gui
{
	public class TabView : MonoBehaviour, IGuiWindow
	{
		[Serializable]
		public class Tab
		{
			public event Action<Tab> Clicked;
			
			[SerializeField]
			private EventButton button;
			
			private bool isInitialized = false;
			private bool isActive = false;
			private bool isReady = false;
			
			[SerializeField]
			private List<GameObject> showObjects = new List<GameObject>();
			
			[SerializeField]
			private List<EventDelegate> onActivated = new List<EventDelegate>();

			[SerializeField]
			private List<EventDelegate> onDeactivated = new List<EventDelegate>();
			
			/// <summary>
			/// The finalizer removes the button subscription made in Init.
			/// </summary>
			~Tab()
			{
				if (isInitialized && button != null)
					button.Clicked -= OnButtonClicked;
			}
			
			public void Init()
			{
				if (isInitialized)
					return;
				
				if (button != null)
					button.Clicked += OnButtonClicked;
				
				isInitialized = true;
			}
			
			private void OnButtonClicked()
			{
				Clicked.SendEvent(this);
			}
			
			public bool IsActive
			{
				set
				{
					foreach (var obj in showObjects)
					{
						GameObjectHelper.SetActive(obj, value);
					}
					if (button != null)
					{
						button.IsEnabled = !value;
					}
					// isReady makes the first assignment fire its delegates even when the value
					// matches the default false.
					if (isActive != value || !isReady)
					{
						if (value)
							EventDelegate.Execute(onActivated);
						if (!value)
							EventDelegate.Execute(onDeactivated);
					}
					isActive = value;
					isReady = true;
				}
			}
		}
		
		private bool initialized = false;
		
		[SerializeField]
		private List<Tab> tabs = new List<Tab>();
		
		public event Action Hidden;
		
		private void Init()
		{
			if (initialized)
				return;
			
			foreach (var tab in tabs)
			{
				if (tab == null)
					continue;

				tab.Init();
				tab.Clicked += OnTabClicked;
			}

			initialized = true;
		}
		
		private void Awake()
		{
			Init();
		}
		
		private void OnDestroy()
		{
			if (!initialized)
				return;

			foreach (var tab in tabs)
			{
				if (tab == null)
					continue;

				tab.Clicked -= OnTabClicked;
			}
		}
		
		private void OnTabClicked(Tab tab)
		{
			if (tab == null || !tabs.Contains(tab))
				return;
			
			int tabIndex = tabs.IndexOf(tab);

			SetTabSelected(tabIndex);
		}
		
		/// <summary>
		/// Returns false for an index past the end or a null tab; a negative index changes nothing
		/// and returns true. The other tabs are deactivated before the chosen one is activated, so
		/// onDeactivated delegates run before onActivated.
		/// </summary>
		public bool SetTabSelected(int tabIndex)
		{
			if (tabIndex >= tabs.Count)
				return false;

			Init();
			
			Tab activeTab = null;
			if (tabIndex >= 0)
			{
				activeTab = tabs[tabIndex];
				if (activeTab == null)
					return false;

				foreach (var tab in tabs)
				{
					if (tab == null || tab == activeTab)
						continue;
					
					tab.IsActive = false;
				}
				activeTab.IsActive = true;
			}
			
			return true;
		}

		public void Hide()
		{
			Init();
			// Deactivates the object first, then every tab, and then raises Hidden.
			gameObject.SetActive(false);
			foreach (var tab in tabs)
			{
				if (tab != null)
					tab.IsActive = false;
			}
			Hidden.SendEvent();
		}

		public void Show()
		{
			ShowTab(0);
		}

		public void ShowTab(int tabIndex)
		{
			gameObject.SetActive(true);
			SetTabSelected(tabIndex);
		}
	}
}
