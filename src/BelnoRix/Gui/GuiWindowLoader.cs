/*
 * A base loader that instantiates a GUI window prefab on first Show, parents it under itself and
 * unloads it when the window reports Hidden. A freshly loaded window is handed to ShowGuiWindow
 * (through OnWindowInitialized) on a later frame by Update. An already loaded window is handed
 * over at once.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
	public abstract class GuiWindowLoader<T> : global::strange.extensions.mediation.impl.View where T : MonoBehaviour, IGuiWindow
	{
		protected T guiWindow;

		/// <summary>
		/// Set in Awake to ShowGuiWindow. It is invoked with the window once it is ready to be
		/// shown.
		/// </summary>
		protected Action<T> OnWindowInitialized;

		[SerializeField]
		protected string prefabPath = string.Empty;

		/// <summary>
		/// These two fields defer the first show of a newly loaded window: it is shown in the first
		/// Update whose frame differs from the frame it was loaded in.
		/// </summary>
		private bool callOnWindowInitialized;

		private int showFrameCount;

		protected override void Awake()
		{
			this.Check("prefabPath", !string.IsNullOrEmpty(this.prefabPath), LogType.Warning);
			this.OnWindowInitialized = new Action<T>(this.ShowGuiWindow);
		}

		public virtual void Show()
		{
			if (this.guiWindow == null)
			{
				T t;
				this.guiWindow = ResourceLoader<T>.LoadResource(this.PrefabPath, out t);
				if (this.guiWindow != null)
				{
					this.InitWindow(this.guiWindow);
					this.callOnWindowInitialized = true;
					this.showFrameCount = Time.frameCount;
				}
				return;
			}
			// A window that is already loaded skips the deferral and is shown at once.
			this.OnWindowInitialized(this.guiWindow);
		}

		public virtual void Hide()
		{
			if (this.guiWindow != null)
			{
				this.guiWindow.Hide();
				if (this.guiWindow != null)
				{
					this.UnloadWindow(this.guiWindow);
				}
				this.guiWindow = default(T);
			}
			// Cancels a deferred show that is still pending.
			this.callOnWindowInitialized = false;
		}

		protected virtual string PrefabPath
		{
			get
			{
				return this.prefabPath;
			}
		}

		protected void Update()
		{
			// Runs once, on the first frame after loading, and then clears the flag.
			if (this.callOnWindowInitialized && this.showFrameCount != Time.frameCount)
			{
				this.callOnWindowInitialized = false;
				this.OnWindowInitialized(this.guiWindow);
			}
		}

		private void OnHidden()
		{
			this.UnloadWindow(this.guiWindow);
		}

		protected virtual void InitWindow(T guiWindow)
		{
			guiWindow.transform.SetParent(base.transform);
			guiWindow.transform.ResetLocal();
			// The loader unloads the window when the window raises Hidden.
			guiWindow.Hidden += this.OnHidden;
		}

		protected virtual void UnloadWindow(T guiWindow)
		{
			if (guiWindow == null)
			{
				return;
			}
			// Unsubscribes before destroying, then unloads unused assets.
			guiWindow.Hidden -= this.OnHidden;
			UnityEngine.Object.Destroy(guiWindow.gameObject);
			guiWindow = default(T);
			ResourcesHelper.UnloadUnusedAssets();
		}

		protected abstract void ShowGuiWindow(T guiWindow);
	}
}
