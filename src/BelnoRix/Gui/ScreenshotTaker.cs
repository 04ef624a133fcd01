/*
 * Captures a rectangle of this camera's rendered image and hands it to a caller's callback as a
 * Texture2D. A caller queues a request with TakeScreenshot, and that request sits in a single
 * field until Unity calls OnPostRender after this camera renders. OnPostRender then reads the
 * pixels and clears the field. Only one request is pending at a time, so a second call before the
 * next render replaces the first. RenderScreenshot is a separate path that renders the camera
 * again into a temporary full-screen RenderTexture before reading.
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
  [RequireComponent(typeof(Camera))]
  public class ScreenshotTaker : MonoBehaviour
  {
    /// <summary>
    /// Pairs the pixel rectangle to read with the callback that receives the resulting texture.
    /// </summary>
    private class ScreenshotData
    {
      public ScreenshotData(Rect screenRect, Action<Texture2D> takeScreenshotCallback)
      {
        ScreenRect = screenRect;
        TakeScreenshotCallback = takeScreenshotCallback;
      }

      public Action<Texture2D> TakeScreenshotCallback { get; private set; }
      public Rect ScreenRect { get; private set; }
    }

    private ScreenshotData screenshotData;
    private Camera cam;

    public Camera Camera
    {
      get { return cam; }
    }

    /// <summary>
    /// Queues a capture for the next render of this camera; the callback is not called here but
    /// later, from OnPostRender.
    /// </summary>
    public void TakeScreenshot(Rect screenRect, Action<Texture2D> callback)
    {
      screenshotData = new ScreenshotData(screenRect, callback);
    }

    void OnPostRender()
    {
      if (screenshotData != null)
      {
        CreateScreenshot(screenshotData);
        // Clearing the request after the capture makes each request produce exactly one callback.
        screenshotData = null;
      }
    }

    bool RenderScreenshot(ScreenshotData screenshotData)
    {
      RenderTexture renderTexture = null;

      // The texture is sized to the whole screen so that a rect given in screen pixels falls
      // inside it.
      renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
      renderTexture.antiAliasing = 1;
      renderTexture.depth = 16;
      renderTexture.format = RenderTextureFormat.ARGB32;
      renderTexture.useMipMap = false;
      renderTexture.filterMode = FilterMode.Bilinear;

      Texture2D outputTexture2D = null;

      // A side under one pixel would round to a zero-size texture, so the texture stays null; for
      // example, a 0.4 x 300 rect only logs a warning.
      if (screenshotData.ScreenRect.width >= 1f && screenshotData.ScreenRect.height >= 1f)
      {
        outputTexture2D = new Texture2D(Mathf.RoundToInt(screenshotData.ScreenRect.width),
                                        Mathf.RoundToInt(screenshotData.ScreenRect.height),
                                        TextureFormat.RGB24, false);
      }
      else
      {
        Debug.LogWarningFormat("ScreenshotTaker failed to take screenshot due to [{0} x {1}] viewport is to small",
                               screenshotData.ScreenRect.width, screenshotData.ScreenRect.height);
      }

      if (!CaptureScreenshot(cam, renderTexture, screenshotData.ScreenRect, outputTexture2D))
        return false;

      EventSender.SendEvent(screenshotData.TakeScreenshotCallback, outputTexture2D);

      return true;
    }

    bool CaptureScreenshot(Camera targetCamera, RenderTexture outputTexture, Rect viewport, Texture2D outputTexture2D)
    {
      if (targetCamera == null || outputTexture == null)
        return false;

      // The active render texture and the camera target are both swapped and then restored, so
      // other rendering is unaffected; ReadPixels reads from RenderTexture.active.
      RenderTexture oldActiveRenderTexture = RenderTexture.active;
      RenderTexture.active = outputTexture;

      RenderTexture oldTargetTexture = targetCamera.targetTexture;

      targetCamera.targetTexture = outputTexture;
      targetCamera.Render();
      targetCamera.targetTexture = oldTargetTexture;
      targetCamera.ResetAspect();

      if (outputTexture2D != null)
      {
        outputTexture2D.Resize(Mathf.RoundToInt(viewport.width), Mathf.RoundToInt(viewport.height));
        outputTexture2D.ReadPixels(viewport, 0, 0);
        outputTexture2D.Apply();
      }

      RenderTexture.active = oldActiveRenderTexture;

      return true;
    }

    void CreateScreenshot(ScreenshotData screenshotData)
    {
      if (screenshotData != null)
      {
        Texture2D outputTexture2D = null;

        if (screenshotData.ScreenRect.width >= 1f && screenshotData.ScreenRect.height >= 1f)
        {
          outputTexture2D = new Texture2D(Mathf.RoundToInt(screenshotData.ScreenRect.width),
                                          Mathf.RoundToInt(screenshotData.ScreenRect.height),
                                          TextureFormat.RGB24, false);


          // ReadPixels copies from the currently active render target, which inside OnPostRender
          // holds what this camera just drew, and places it at the texture's origin.
          outputTexture2D.ReadPixels(screenshotData.ScreenRect, 0, 0);
          outputTexture2D.Apply();
        }
        else
        {
          Debug.LogWarningFormat("ScreenshotTaker failed to take screenshot due to [{0} x {1}] viewport is to small",
                                 screenshotData.ScreenRect.width, screenshotData.ScreenRect.height);
        }

        // The callback is sent even when the texture is null, so callers receive null for rects
        // that are too small.
        EventSender.SendEvent(screenshotData.TakeScreenshotCallback, outputTexture2D);
      }
    }

    System.Collections.IEnumerator TakeScreenshot(ScreenshotData screenshotData)
    {
      // Waiting for the end of the frame lets the read happen after all rendering for that frame
      // is done.
      yield return new WaitForEndOfFrame();

      CreateScreenshot(screenshotData);
    }

    #region Unity Events

    void Awake()
    {
      cam = GetComponent<Camera>();

      this.Check("camera", cam != null, LogType.Warning);
    }

    #endregion Unity Events
  }
}
