/*
 * Draws a debug overlay with Unity's immediate-mode GUI, and does so only while DebugManager
 * reports debug mode. A "Debug" toggle opens a panel that shows the player view, a menu of
 * injected services and tables, and a console. While the panel is open, the HUD's box collider and
 * the GUI-layer UICamera are turned off so clicks don't reach the scene's other UI. The scale is
 * worked out from screen DPI in Awake, in Start and whenever OnGUI sees the DPI change, and the
 * GUI camera is looked up again after every scene load. Init runs from Start because it builds the
 * menu from the injected services.
 */
using BelnoRix.Networking;
using strange.extensions.mediation.impl;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityLibrary;
using UnityLibrary.AssetBundles;
using UnityLibrary.Audio;
using UnityLibrary.Additions;
using UnityLibrary.Attributes;
using UnityLibrary.Debuging;
using UnityLibrary.Debugging;
using UnityLibrary.Extensions;
using UnityLibrary.SocialService;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
	/// <summary>
	/// Makes sure the three components that Init fetches with GetComponent are present on the same
	/// object.
	/// </summary>
	[RequireComponent(typeof(ConsoleGui), typeof(SceneGuiLoader), typeof(SceneSelectionMenu))]
	public class HUD : View
	{
		[Inject] public IPlayer Player { get; set; }
		[Inject] public IGuiSocialService SocialService { get; set; }
		[Inject] public IBelnoRixClient BelnoRixClient { get; set; }
		[Inject] public Constants Constants { get; set; }
		[Inject] public IMiscData MiscData { get; set; }
		[Inject] public IAWData AWData { get; set; }
		[Inject] public IHPTablesManager Tables { get; set; }
		[Inject] public IAssetBundlesManager AssetBundlesManager { get; set; }
		[Inject] public IAnalyticsManager AnalyticsManager { get; set; }

		/// <summary>
		/// Shared by all instances: Start adds one and OnDestroy removes one, so Exists reports
		/// whether any started HUD is still alive.
		/// </summary>
		static int instanceCount = 0;
		public static bool Exists { get { return instanceCount > 0; } }

		[SerializeField] bool visible = false;
		/// <summary>
		/// Maps screen DPI to a GUI scale: 2 at DPI 0 and 1 at DPI 500, so with the default flat
		/// tangents DPI 250 gives 1.5.
		/// </summary>
		[SerializeField] AnimationCurve dpiCurve = new AnimationCurve(new Keyframe(0, 2), new Keyframe(500, 1));
		[SerializeField] float minScale = 1;
		[SerializeField] float maxScale = 1.5f;

		BoxCollider boxCollider;
		UICamera uiCamera;
		SceneSelectionMenu sceneSelectionMenu;
		TableGui tableGui;
		ConsoleGui consoleGui;
		SceneGuiLoader _sceneGuiLoader;
		QualitySettingsGui qualitySettingsGui;

		/// <summary>
		/// DPI seen at the last scale update; OnGUI compares it with Screen.dpi to notice a change.
		/// </summary>
		float lastDpi;

		float scale = 1;

		/// <summary>
		/// Layout values in scaled GUI units, not raw screen pixels.
		/// </summary>
		const int top = 20;
		const int border = 10;
		const int buttonWidth = 60;
		const int buttonHeight = 30;

		protected override void Awake()
		{
			base.Awake();
			// Keeps the bounds valid for the clamp in UpdateScale: minScale is never below 0.5 and
			// maxScale is never below minScale.
			minScale = Mathf.Max(0.5f, minScale);
			maxScale = Mathf.Max(minScale, maxScale);

			UpdateScale();

			// Paired with the removal in OnDestroy, so a destroyed HUD gets no later scene-load
			// callbacks.
			SceneManager.sceneLoaded += OnLevelLoaded;
		}

		protected override void Start()
		{
			base.Start();

			// Each check only logs an error for a missing injection; Start carries on and still
			// calls Init.
			this.Check("Tables", Tables != null, LogType.Error);
			this.Check("AssetBundlesManager", AssetBundlesManager != null, LogType.Error);
			this.Check("Player", Player != null, LogType.Error);
			this.Check("Constants", Constants != null, LogType.Error);
			this.Check("MiscData", MiscData != null, LogType.Error);
			this.Check("AWData", AWData != null, LogType.Error);
			this.Check("IBelnoRixClient", BelnoRixClient != null, LogType.Error);
			this.Check("ISocialService", SocialService != null, LogType.Error);
			this.Check("IAnalyticsManager", AnalyticsManager != null, LogType.Error);

			instanceCount++;
			enabled = false;
			enabled = true;

			UpdateScale();

			Init();
		}

		protected override void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnLevelLoaded;
			instanceCount--;

			base.OnDestroy();
		}

		//Regulates text size according to screen dpi
		private void UpdateScale()
		{
			// On WebGL the upper bound is capped at 1, so the GUI is never enlarged there.
			if (Application.platform == RuntimePlatform.WebGLPlayer)
				maxScale = Mathf.Min(maxScale, 1);

			// Stored so that OnGUI calls this again only when the DPI differs.
			lastDpi = Screen.dpi;
			scale = Mathf.Clamp(dpiCurve.Evaluate(lastDpi), minScale, maxScale);
			scale = 1;
		}

		/// <summary>
		/// For GUI to work with auto-login on startup need to update UiCamera after scene load
		/// </summary>
		private void OnLevelLoaded(Scene scene, LoadSceneMode mode)
		{
			UpdateUiCamera();
		}

		private void UpdateUiCamera()
		{
			// Searches every UICamera; the last one found on the "GUI" layer wins, and if none is
			// found the previous reference is kept.
			var uiCameras = FindObjectsOfType<UICamera>();
			foreach (var camera in uiCameras)
			{
				if (camera != null && camera.gameObject.layer == LayerMask.NameToLayer("GUI"))
					uiCamera = camera;
			}
		}

		private void Init()
		{
			consoleGui = GetComponent<ConsoleGui>();
			this.Check("consoleGui", consoleGui != null, LogType.Error);
			_sceneGuiLoader = GetComponent<SceneGuiLoader>();
			this.Check("SceneGuiLoader", _sceneGuiLoader != null, LogType.Error);
			sceneSelectionMenu = GetComponent<SceneSelectionMenu>();
			// Hides the debug panel as soon as the scene menu starts loading a scene.
			if(this.Check("sceneSelectionMenu", sceneSelectionMenu != null, LogType.Error))
				sceneSelectionMenu.LoadingStarted += SetInvisible;
			boxCollider = GetComponent<BoxCollider>();
			UpdateUiCamera();

			qualitySettingsGui = new QualitySettingsGui();
			// Each entry pairs a debug GUI with its menu label; fixed entries come first, then
			// every table that implements IGuiDebug, sorted by ToString and given an empty label.
			var menu = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<IGuiDebug, string>>();
			if(sceneSelectionMenu != null)
				menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(sceneSelectionMenu, "Scenes"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(qualitySettingsGui, "Quality"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(BelnoRixClient, "Client"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(SocialService, "SocialService"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(Constants, "Constants"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(AssetBundlesManager, "AssetBundlesManager"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(MiscData, "MiscData"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(AWData, "ATWData"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(AnalyticsManager, "AnalyticsManager"));
			menu.Add(new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(MonoBehaviourSingletone<AudioStreamListener>.Instance, "AudioStreamListener"));
			menu.AddRange(Tables.GetTables<IGuiDebug>().OrderBy(t => t.ToString()).Select(t => new System.Collections.Generic.KeyValuePair<IGuiDebug, string>(t, string.Empty)));

			tableGui = new TableGui(menu);
		}

		private void SetInvisible()
		{
			visible = false;
		}

		/// <summary>
		/// Draws a fixed-size button at x = 10 and raises onClicked only in the GUI pass where it
		/// was pressed.
		/// </summary>
		void ShowButton(float y, string text, Action onClicked)
		{
			if (GUI.Button(new Rect(10, y, buttonWidth, buttonHeight), text))
			{
				onClicked.SendEvent();
			}
		}

		void OnGUI()
		{
			// Nothing is drawn and the collider and camera are left untouched outside debug mode.
			if (!DebugManager.IsDebugMode)
				return;

			// Detect screen dpi changing
			if (Screen.dpi != lastDpi)
				UpdateScale();

			// Scales all GUI drawing by scale, so the screen size has to be divided by it; for
			// example, 1920x1080 at scale 1.5 gives 1280x720 GUI units.
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);

			int guiWidth = Mathf.RoundToInt(Screen.width / scale);
			int guiHeight = Mathf.RoundToInt(Screen.height / scale);

			GUI.skin.label.fontStyle = FontStyle.Normal;

			// Used as the panel width, with panels starting at x = 80; for example, a GUI width of
			// 1280 gives 1280 - 60 - 30 = 1190.
			int posX = guiWidth - buttonWidth - buttonHeight;

			if (visible)
			{
				//Z order
				var rect = new Rect(0, 0, Screen.width, Screen.height);
				GUI.Box(rect, string.Empty);
				GUI.Box(rect, string.Empty);
				GUI.Box(rect, string.Empty);
			}

			//Disable box collider and click events on other uiCameras to avoid overlap clicking
			if (boxCollider != null && boxCollider.enabled == visible)
			{
				boxCollider.enabled = !visible;
				boxCollider.size = new Vector3(Screen.width, Screen.height, boxCollider.size.z);
			}

			if (uiCamera != null)
				uiCamera.enabled = !visible;

			// The toggle's return value becomes the new state; the collider and camera follow it
			// on the next OnGUI pass.
			visible = GUI.Toggle(new Rect(10, 115, buttonWidth, buttonHeight), visible, "Debug");
			if (!visible)
				return;

			// Height of the console strip that sits at the bottom.
			int interval = 122;

			// Three stacked areas: the player strip is 60 units high at the top, the table menu
			// fills the middle, and the console sits at the bottom. For example, a GUI height of
			// 720 gives a menu 720 - 90 - 122 - 20 = 488 high and puts the console at y = 588.
			if (!consoleGui.IsMaximized)
			{
				ShowGuiDebug(new Rect(80, top, posX, 60), Player);
				ShowGuiDebug(new Rect(80, 90, posX, guiHeight - 90 - interval - top), tableGui);
				ShowGuiDebug(new Rect(80, guiHeight - interval - border, posX, interval), consoleGui);
			}
			else
			{
				// A maximized console takes the full height except the top and border margins.
				ShowGuiDebug(new Rect(80, top, posX, guiHeight - top - border), consoleGui);
			}

			// Restores the unscaled matrix after drawing the panel.
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
		}

		/// <summary>
		/// Skips drawing for a null GUI, such as a player that was not injected.
		/// </summary>
		private void ShowGuiDebug(Rect rect, IGuiDebug gui)
		{
			if (gui != null)
				gui.UpdateGui(rect);
		}
	}
}
