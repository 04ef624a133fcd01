namespace UnityLibrary.Debugging
{
	using UnityEngine;
	using UnityLibrary.Extensions;
	using UnityLibrary.Helpers;
	
	/// <summary>
	/// NGUI-supported scene loader.
	/// </summary>
	public class SceneNGUILoader : AssetBundleSceneLoader
	{
		/// <summary>
		/// Bundle downloading NGUI slider.
		/// </summary>
		[SerializeField]
		private UISlider downloadingSlider;
		
		/// <summary>
		/// Bundle downloading NGUI label.
		/// </summary>
		[SerializeField]
		private UILabel downloadingLabel;
		
		/// <summary>
		/// Bundle downloading label pattern (e.g. 'Downloading... ({0}%)').
		/// </summary>
		[SerializeField]
		protected string downloadingTemplate = "DOWNLOADING... ({0}%)";
		
		/// <summary>
		/// Prepare to stream NGUI slider.
		/// </summary>
		[SerializeField]
		private UISlider loadingSlider;
		
		/// <summary>
		/// Prepare to stream NGUI label.
		/// </summary>
		[SerializeField]
		private UILabel loadingLabel;
		
		/// <summary>
		/// Prepare to stream label pattern (e.g. 'Stream... ({0}%)').
		/// </summary>
		[SerializeField]
		protected string loadingTemplate = "LOADING... ({0}%)";
		
		/// <summary>
		/// Enables when loading begins.
		/// </summary>
		[SerializeField]
		private GameObject enableOnLoad;
		
		/// <summary>
		/// Disables after bundle downloading is finished.
		/// </summary>
		[SerializeField]
		private GameObject disableOnDownloaded;
		
		/// <summary>
		/// Cached visibility state.
		/// </summary>
		private bool isVisible = false;
		
		/// <summary>
		/// Awake is called when the script instance is being loaded.
		/// </summary>
		protected override void Awake()
		{
			this.Check("loadingTemplate", !string.IsNullOrEmpty(this.loadingTemplate), LogType.Warning);
			base.Awake();
		}

		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		private void Update()
		{
			// Update also draws on the frame after loading ends, because isVisible still holds the
			// last loading value; that frame hides the widgets.
			if (this.IsLoading || this.isVisible)
			{
				this.Draw();
			}
		}
		
		/// <summary>
		/// Draws progress.
		/// </summary>
		protected override void Draw()
		{
			GameObjectHelper.SetActive(this.enableOnLoad, this.IsLoading);
			// The download slider shows only while a download runs and is not finished; otherwise
			// the loading slider takes its place.
			GameObjectHelper.SetActive(this.downloadingSlider, this.IsLoading && this.DownloadInProgress && this.DownloadProgress < 1f);
			GameObjectHelper.SetActive(this.loadingSlider, this.IsLoading && !this.DownloadInProgress);
			
			if (this.IsLoading && this.DownloadProgress >= 1f)
			{
				GameObjectHelper.SetActive(this.disableOnDownloaded, false);
			}
			
			if (this.loading)
			{
				if (!string.IsNullOrEmpty(this.downloadingTemplate) && this.downloadingLabel != null)
				{
					this.downloadingLabel.text = string.Format(this.downloadingTemplate, Mathf.RoundToInt(this.DownloadProgress * 100f));
				}
				
				if (this.downloadingSlider != null)
				{
					// The lower clamp of 0.005 keeps the slider from showing empty at zero
					// progress.
					this.downloadingSlider.value = Mathf.Clamp(this.DownloadProgress, 0.005f, 1f);
				}
				
				if (!string.IsNullOrEmpty(this.loadingTemplate) && this.loadingLabel != null)
				{
					this.loadingLabel.text = string.Format(this.loadingTemplate, Mathf.RoundToInt(this.progress * 100f));
				}
				
				if (this.loadingSlider != null)
				{
					this.loadingSlider.value = Mathf.Clamp(this.progress, 0.005f, 1f);
				}
			}
			
			// This stores the state for the next frame's Update check, giving one final Draw after
			// loading stops.
			this.isVisible = this.loading;
		}
	}
}
