/*
 * Captures a region of the screen, can pad or shrink the captured texture, and posts it through
 * the injected social service. ShareScreenshot turns a viewport box, set in this transform's local
 * space, into a screen rectangle. It then hides, shows, moves and rescales the configured objects
 * so the capture shows the intended layout. The capture callback restores those objects, signals
 * onScreenshotTaken, checks and resizes the texture, and shares the texture or else the picture
 * URL, but only while the service is logged in. Failures found here report false through onFinish;
 * otherwise the service's result is passed on.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using strange.extensions.mediation.impl;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Additions;
using UnityLibrary.SocialService;

namespace BelnoRix.Gui
{
	public class SocialServicePublisher : View
	{
		/// <summary>
		/// If left unset, Start looks it up on the camera that draws this object's layer. While it
		/// is missing, both ShareScreenshot overloads report false.
		/// </summary>
		[SerializeField]
		private ScreenshotTaker screenshotTaker = null;

		/// <summary>
		/// Target width/height ratio for the shared image; a narrower capture is padded at the
		/// sides up to it, and zero or less turns padding off.
		/// </summary>
		[SerializeField]
		private float sharedCanvasAspect = 2f;

		[SerializeField]
		private Color resizeSharedCanvasColor = Color.white;

		/// <summary>
		/// Upper bound for the longer side of the capture before padding; larger captures are
		/// scaled down keeping their aspect.
		/// </summary>
		[SerializeField, Range(1, 4096)]
		private int maxTextureSize = 512;

		/// <summary>
		/// Size of the captured box in local units, centred on this transform's position plus
		/// shareViewportShift; the gizmo draws the same box.
		/// </summary>
		[SerializeField]
		private Vector2 shareViewportSize = new Vector2(100, 100);

		[SerializeField]
		private Vector2 shareViewportShift = new Vector2(0, 0);

		/// <summary>
		/// Switched off only for the capture; afterwards only the objects this call turned off are
		/// switched back on.
		/// </summary>
		[SerializeField]
		private List<GameObject> hideOnShare = new List<GameObject>();

		[SerializeField]
		private List<GameObject> showOnShare = new List<GameObject>();

		/// <summary>
		/// Each entry is moved and scaled before the capture and reversed afterwards, and the
		/// reversal divides by Scale.
		/// </summary>
		[SerializeField]
		private List<ShiftData> moveOnShare = new List<ShiftData>();

		/// <summary>
		/// Switched on when a share request is sent; nothing in this class switches them off again.
		/// </summary>
		[SerializeField]
		private List<GameObject> showAfterShare = new List<GameObject>();

		/// <summary>
		/// Visible from the moment a request is sent until the service calls back.
		/// </summary>
		[SerializeField]
		private List<GameObject> showWhileShare = new List<GameObject>();

		/// <summary>
		/// Side length of the grid of pixels TestTexture samples; below 1 the colour check is
		/// skipped.
		/// </summary>
		[SerializeField]
		private int testColorMatrixSize = 5;

		[SerializeField]
		private List<Color> testColors = new List<Color>();

		[Inject]
		public IGuiSocialService SocialService { get; set; }

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube(transform.position + transform.TransformVector(new Vector3(shareViewportShift.x, shareViewportShift.y)), transform.TransformVector(new Vector3(shareViewportSize.x, shareViewportSize.y)));
		}
		
		protected override void Start()
		{
			base.Start();
			// Falls back to the camera NGUI reports for this object's layer.
			if (screenshotTaker == null)
			{
				var camera = NGUITools.FindCameraForLayer(gameObject.layer);
				if (camera != null)
				{
					screenshotTaker = camera.GetComponent<ScreenshotTaker>();
				}
			}
			this.Check("screenshotTaker", screenshotTaker != null);
			this.Check("IGuiSocialService", SocialService != null);
		}
		
		private void OnApplicationFocus(bool focusStatus)
		{
			if (focusStatus || !gameObject.activeSelf)
				return;
		}
		
		/// <summary>
		/// Projects the box corners to screen pixels and forwards to the Rect overload. Example:
		/// corners at (100.4, 50.6) and (400.5, 350.2) give Rect(100, 51, 300, 300), since the
		/// width 300.1 and height 299.6 are each rounded.
		/// </summary>
		public void ShareScreenshot(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action onScreenshotTaken, Action<bool> onFinish)
		{
			if (screenshotTaker == null || screenshotTaker.Camera == null)
			{
				onFinish.SendEvent(false);
				return;
			}
			
			var position = transform.position + transform.TransformVector(new Vector3(shareViewportShift.x, shareViewportShift.y));
			var size = transform.TransformVector(new Vector3(shareViewportSize.x, shareViewportSize.y));

			// The width and height come out positive only if size projects to positive screen x
			// and y.
			var min = screenshotTaker.Camera.WorldToScreenPoint(position - size / 2f);
			var max = screenshotTaker.Camera.WorldToScreenPoint(position + size / 2f);

			var rect = new Rect(Mathf.RoundToInt(min.x), Mathf.RoundToInt(min.y), Mathf.RoundToInt(max.x - min.x), Mathf.RoundToInt(max.y - min.y));

			ShareScreenshot(rect, pictureUrl, linkUrl, textureName, caption, linkText, onScreenshotTaken, onFinish);
		}
		
		public void ShareScreenshot(Rect screenRect, string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action onScreenshotTaken, Action<bool> onFinish)
		{
			if (screenshotTaker == null)
			{
				Debug.LogWarning("SocialServicePublisher failed to publish picture due to screenshotTaker is null");
				onFinish.SendEvent(false);
				return;
			}

			// Records exactly the objects this call changes, skipping nulls, duplicates and
			// objects already off. The restore step in the private Share then touches only those
			// objects.
			List<GameObject> activeHideOnShareObjects = new List<GameObject>();
			foreach (var obj in hideOnShare)
			{
				if (obj == null || activeHideOnShareObjects.Contains(obj) || !obj.activeSelf)
					continue;
				
				activeHideOnShareObjects.Add(obj);
				GameObjectHelper.SetActive(obj, false);
			}
			
			List<GameObject> inactiveShowOnShareObjects = new List<GameObject>();
			foreach (var obj in showOnShare)
			{
				if (obj == null || inactiveShowOnShareObjects.Contains(obj) || obj.activeSelf)
					continue;
				
				inactiveShowOnShareObjects.Add(obj);
				GameObjectHelper.SetActive(obj, true);
			}
			
			// Shift is added to localPosition and the scale is multiplied per axis; the private
			// Share undoes both by subtracting and dividing.
			foreach (var moveData in moveOnShare)
			{
				if (moveData == null || moveData.Object == null)
					continue;
				
				if (moveData.Shift.magnitude > 0)
					moveData.Object.transform.localPosition += moveData.Shift;
				moveData.Object.transform.localScale = new Vector3(moveData.Object.transform.localScale.x * moveData.Scale.x, moveData.Object.transform.localScale.y * moveData.Scale.y, moveData.Object.transform.localScale.y * moveData.Scale.y);
			}

			// Control resumes in the private Share overload once the capture completes; the
			// texture may be null.
			screenshotTaker.TakeScreenshot(screenRect, t => 
				Share(t, pictureUrl, linkUrl, activeHideOnShareObjects, inactiveShowOnShareObjects, textureName, caption, linkText, onScreenshotTaken, onFinish)
			);
		}
		
		/// <summary>
		/// Shares only a picture URL, with no capture, no login check and no showAfterShare
		/// objects. The showWhileShare objects stay on until the service calls back.
		/// </summary>
		public void Share(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)
		{
			foreach (var obj in showWhileShare)
			{
				GameObjectHelper.SetActive(obj, true);
			}
            SocialService.Share(pictureUrl, linkUrl, textureName, caption, linkText, (bool ok) =>
            {
                foreach (var obj in showWhileShare)
                {
                    GameObjectHelper.SetActive(obj, false);
                }
                onFinish.SendEvent(ok);
            });
		}
		
		/// <summary>
		/// Returns false for a texture of 1 pixel or less on either side, or when every sampled
		/// grid point equals one of testColors. Example: with testColorMatrixSize 5 and width 600,
		/// the columns are sampled at x = 100, 200, 300, 400 and 500 (600/6 times 1 to 5); rows are
		/// spaced the same way by height.
		/// </summary>
		private bool TestTexture(Texture2D t)
		{
			if (t == null || t.width <= 1 || t.height <= 1)
				return false;
			
			if (!testColors.Any() || testColorMatrixSize < 1)
				return true;
			
			int testPassCount = 0;
			for (int i = 0; i < testColorMatrixSize; i++)
			{
				for (int j = 0; j < testColorMatrixSize; j++)
				{
					var pixel = t.GetPixel((t.width / (testColorMatrixSize + 1)) * (j + 1), (t.height / (testColorMatrixSize + 1)) * (i + 1));

					// Color.Equals compares the components exactly, so near matches do not count.
					if (testColors.Any(col => col.Equals(pixel)))
					{
						testPassCount++;
					}
				}
			}
			
			return testPassCount < testColorMatrixSize * testColorMatrixSize;
		}
		
		/// <summary>
		/// Scales down to fit maxTextureSize, then pads to sharedCanvasAspect; ref lets the padded
		/// copy replace the caller's texture. Example: 1024x768 with a max of 512 gives a scale of
		/// 0.5 and a size of 512x384. Its aspect of 1.33 against 2 yields a width of 768, with the
		/// image placed at x = 128 over a fill of resizeSharedCanvasColor.
		/// </summary>
		private void ScaleTexture(ref Texture2D t)
		{
			if (t == null)
				return;
			
			if (t.width > maxTextureSize || t.height > maxTextureSize)
			{
				float scale = t.width > t.height ? maxTextureSize / (float)t.width : maxTextureSize / (float)t.height;
				t.Bilinear(Mathf.RoundToInt(t.width * scale), Mathf.RoundToInt(t.height * scale));
			}
			
			if (sharedCanvasAspect > 0)
			{
				var origAspect = (float)t.width / (float)t.height;
				var deltaAspect = sharedCanvasAspect - origAspect;
				// Only a capture narrower than the target is padded, and a wider one is left
				// unchanged; the 0.01 margin ignores tiny differences.
				if (deltaAspect > 0.01f)
				{
					var newWidth = Mathf.RoundToInt(t.height * sharedCanvasAspect);
					
					var newMap = new Texture2D(newWidth, t.height, t.format, false);
					
					var newPixels = new Color[newMap.width * newMap.height];
					for (int i = 0; i < newPixels.Count(); i++)
						newPixels[i] = resizeSharedCanvasColor;

					newMap.SetPixels(newPixels);
					// Writes the full-height original into the centred block, over the fill
					// written just before.
					newMap.SetPixels(Mathf.FloorToInt((newMap.width - t.width) / 2f), 0, t.width, newMap.height, t.GetPixels());
					
					newMap.Apply();

					t= newMap;
				}
			}
		}
		
		/// <summary>
		/// Runs as the capture callback. It restores the objects changed for the capture before
		/// anything can fail, so the scene returns to normal on every path, and then signals
		/// onScreenshotTaken.
		/// </summary>
		private void Share(Texture2D t, string pictureUrl, string linkUrl, IEnumerable<GameObject> activeHideOnShareObjects, IEnumerable<GameObject> inactiveShowOnShareObjects,
			string textureName, string caption, string linkText, Action onScreenshotTaken, Action<bool> onFinish)
		{
			foreach (var obj in activeHideOnShareObjects)
			{
				GameObjectHelper.SetActive(obj, true);
			}
			
			foreach (var obj in inactiveShowOnShareObjects)
			{
				GameObjectHelper.SetActive(obj, false);
			}
			
			foreach (var moveData in moveOnShare)
			{
				if (moveData == null || moveData.Object == null)
					continue;
				
				if (moveData.Shift.magnitude > 0)
					moveData.Object.transform.localPosition -= moveData.Shift;
				moveData.Object.transform.localScale = new Vector3(moveData.Object.transform.localScale.x / moveData.Scale.x, moveData.Object.transform.localScale.y / moveData.Scale.y, moveData.Object.transform.localScale.y / moveData.Scale.y);
			}

			onScreenshotTaken.SendEvent();
			
			// An empty capture ends the share with false.
			if (t == null || t.width < 1 || t.height < 1)
			{
				Debug.LogWarning("SocialServicePublisher failed to publish picture due to texture is null");
				onFinish.SendEvent(false);
				return;
			}
			
			// A texture failing TestTexture is not an error: t becomes null, and pictureUrl is
			// shared instead.
			if (TestTexture(t))
			{
				ScaleTexture(ref t);
			}
			else
			{
				t = null;
			}

			// With no logged-in service, nothing is sent and onFinish receives false.
			if (SocialService != null &&
				SocialService.IsLoggedIn)
			{
				foreach (var obj in showWhileShare)
				{
					GameObjectHelper.SetActive(obj, true);
				}
				foreach (var obj in showAfterShare)
				{
					GameObjectHelper.SetActive(obj, true);
				}
				if (t != null)
				{
					SocialService.Share(t, linkUrl, textureName, caption, linkText, ok =>
						{
							foreach (var obj in showWhileShare)
							{
								GameObjectHelper.SetActive(obj, false);
							}
							onFinish.SendEvent(ok);
						});
				}
				else
				{
					SocialService.Share(pictureUrl, linkUrl, textureName, caption, linkText, ok =>
						{
							foreach (var obj in showWhileShare)
							{
								GameObjectHelper.SetActive(obj, false);
							}
							onFinish.SendEvent(ok);
						});
				}
			}
			else
			{
				onFinish.SendEvent(false);
			}
		}
		
		/// <summary>
		/// Inspector entry for moveOnShare holding the target object, a local position offset and a
		/// per-axis scale factor, all read-only at runtime.
		/// </summary>
		[Serializable]
		private class ShiftData
		{
			[SerializeField]
			private GameObject obj;
			[SerializeField]
			private Vector3 shift = Vector3.zero;
			[SerializeField]
			private Vector3 scale = Vector3.one;
			
			public GameObject Object
			{
				get { return obj; }
			}
			
			public Vector3 Shift
			{
				get { return shift; }
			}
			
			public Vector3 Scale
			{
				get { return scale; }
			}
		}
	}
}
