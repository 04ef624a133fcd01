/*
 * Shows a sliding panel with a race's name, country and flag. Show fills the labels and texture
 * and marks the view as shown; until then ChangeView ignores open and close requests. Opening
 * plays tweenPosition forward to minus the content width, and closing plays it back, with movable
 * hidden again by OnAnimationFinished once closed. Open and Toggle mark the panel as opened by
 * hand. That stops InitDemo from opening it and stops FinishDemo or the demo timer from closing
 * it. Hide clears all three flags.
 */
using System.Collections;
using BelnoRix;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

public class RaceDetailsView : View
{
	#region Injected

	[Inject]
	public IHPTablesManager Tables { get; set; }

	#endregion

	#region Fields

	[SerializeField]
	private GameObject content;

	[SerializeField]
	private GameObject movable;

	[SerializeField]
	private UILabel raceNameLabel;

	[SerializeField]
	private UILabel countryNameLabel;

	[SerializeField]
	private UITexture countryFlagTexture;

	[SerializeField]
	private string countryFlagTextureName = "_MainTex";

	[SerializeField]
	private TweenPosition tweenPosition;

	[SerializeField]
	private UIWidget contentWidget;

	private Texture defaultCountryFlagTexture;

	private bool isOpen;

	private bool isShown;

	private bool wasShown;

	#endregion

	#region Unity callbacks

	protected override void Awake()
	{
		base.Awake();

		if (this.Check("content", content != null))
			content.SetActive(false);

		if (this.Check("movable", movable != null))
			movable.SetActive(false);

		this.Check("raceNameLabel", raceNameLabel != null);
		this.Check("countryNameLabel", countryNameLabel != null);
		this.Check("countryFlagTextureName", !string.IsNullOrEmpty(countryFlagTextureName));

		if (this.Check("countryFlagTexture", countryFlagTexture != null))
		{
			// The starting flag texture is kept so it can be restored when Show gets no race info.
			defaultCountryFlagTexture = countryFlagTexture.mainTexture;
		}

		this.Check("tweenPosition", tweenPosition != null);
		this.Check("contentWidget", contentWidget != null);
	}

	private void Update()
	{
		// Width changes are tracked each frame. If the widget grows to 300, to.x becomes -300, and
		// an open panel replays forward to the new edge.
		if ((tweenPosition != null) && (contentWidget != null) &&
		    !tweenPosition.to.x.Equals(-contentWidget.width))
		{
			UpdateTweenPositionTo();

			if (isOpen)
				ChangeView(true);
		}
	}

	private void UpdateTweenPositionTo()
	{
		if ((tweenPosition != null) && (contentWidget != null))
			tweenPosition.to.x = -contentWidget.width;
	}
	#endregion

	#region Public methods

	public void Show(IRaceInfo raceInfo)
	{
		if (raceInfo != null)
		{
			CountryRecord.Info countryInfo = null;

			// A CountryId of "-1" skips the lookup, so the panel shows "---" and no texture.
			if ((Tables != null) && (raceInfo.CountryId != "-1"))
				countryInfo = Tables.GetRecord<CountryTable, CountryRecord.Info>(raceInfo.CountryId);

			Texture texture = countryInfo != null ? countryInfo.Texture : null;

			countryNameLabel.SetLabel(countryInfo != null ? countryInfo.Key : "---");

			raceNameLabel.SetLabel(raceInfo.NameTimed);

			SetTexture(texture);
		}
		else
		{
			raceNameLabel.SetLabel("---");
			countryNameLabel.SetLabel("---");

			SetTexture(defaultCountryFlagTexture);
		}

		GameObjectHelper.SetActive(content, true);

		isShown = true;
	}

	public void Hide()
	{
		// Stopping coroutines cancels any pending demo close.
		StopAllCoroutines();

		GameObjectHelper.SetActive(content, false);

		GameObjectHelper.SetActive(movable, false);

		if (tweenPosition != null)
			tweenPosition.ResetToBeginning();

		isShown = false;
		isOpen = false;
		// Clearing wasShown lets the next InitDemo run again.
		wasShown = false;
	}

	#endregion

	#region Private methods

	private void SetTexture(Texture texture)
	{
		countryFlagTexture.SetTexture(texture);

		// The material's named texture property is set as well as the widget's texture.
		if (countryFlagTexture != null)
		{
			Material material = countryFlagTexture.material;

			if (material != null)
			{
				material.SetTexture(countryFlagTextureName, texture);
			}
		}
	}

	#endregion

	#region Debug

	[ContextMenu("Open")]
	public void Open()
	{
		ChangeView(true);
		wasShown = true;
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

		if (isOpen)
			wasShown = true;
	}

	[ContextMenu("InitDemo")]
	public void InitDemo(float duration)
	{
		// A panel already opened by Open or Toggle is left untouched.
		if (wasShown)
			return;

		ChangeView(true);

		// Because this runs after ChangeView, it cancels an earlier demo timer. A duration of 0 or
		// less keeps the panel open until FinishDemo or Close.
		StopAllCoroutines();

		if (duration > 0f)
			StartCoroutine(DelayedFinishDemo(duration));
	}

	[ContextMenu("FinishDemo")]
	public void FinishDemo()
	{
		StopAllCoroutines();

		if (wasShown)
			return;

		Close();
	}

	private void ChangeView(bool open)
	{
		if (!isShown)
			return;

		if (tweenPosition != null)
		{
			if (open)
			{
				UpdateTweenPositionTo();

				tweenPosition.PlayForward();
			}
			else
			{
				tweenPosition.PlayReverse();
			}
		}

		// movable is activated for closing too, so the reverse slide stays visible.
		GameObjectHelper.SetActive(movable, true);

		isOpen = open;
	}

	private IEnumerator DelayedFinishDemo(float delay)
	{
		yield return new WaitForSeconds(delay);

		// Closes only if the panel is still open and was not opened by hand in the meantime.
		if (isOpen && !wasShown)
			Close();
	}

	#endregion

	#region Animations callbacks

	public void OnAnimationFinished()
	{
		if (!isOpen)
			GameObjectHelper.SetActive(movable, false);
	}

	#endregion
}
