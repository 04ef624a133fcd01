/*
 * Displays one competitor's number, name and coloration icon, and swaps to a placeholder object
 * when there is no competitor. Show may be called before Start. In that case the competitor is
 * parked in competitor and showOnInit, and Start draws it once the texture's material has been
 * replaced by a private copy. UpdateView is the one drawing path. Subclasses override it, call the
 * base first, then write more values into the material captured in colorationMaterial.
 */
using UnityEngine;

using strange.extensions.mediation.impl;

using UnityLibrary;
using UnityLibrary.Helpers;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;

using BelnoRix;

public class InplayCompetitorViewBase : View
{
	[Inject]
	public IHPTablesManager Tables { get; set; }

	public ICompetitorInfo MyCompetitorInfo
	{
		get { return myCompetitorInfo; }
	}

	private ICompetitorInfo myCompetitorInfo;

	[SerializeField]
	private UILabel numberLabel;

	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	protected UITexture colorationTexture;

	[SerializeField]
	private Transform defaultObject;

	[SerializeField]
	private UISprite dividerSprite;

	protected Material colorationMaterial;

	private bool showOnInit;
	private ICompetitorInfo competitor;
	/// <summary>
	/// Set only by Start. Until then, Show stores the competitor instead of drawing it.
	/// </summary>
	private bool isInitialised;

	protected override void Awake()
	{
		base.Awake();

		this.Check("nameLabel", nameLabel != null);
		this.Check("colorationTexture", colorationTexture != null);
		this.Check("cellEmptyTexture", defaultObject != null);
		this.Check("numberLabel", numberLabel != null);
		this.Check("dividerSprite", dividerSprite != null);
	}

	public virtual void Show(ICompetitorInfo competitor)
	{
		this.competitor = competitor;
		if (!isInitialised)
			showOnInit = true;
		else
			UpdateView(competitor);
	}

	private void SetInfoActive(bool active)
	{
		GameObjectHelper.SetActive(numberLabel, active);
		GameObjectHelper.SetActive(nameLabel, active);
		GameObjectHelper.SetActive(colorationTexture, active);
		GameObjectHelper.SetActive(dividerSprite, active);

		if (defaultObject != null)
			defaultObject.gameObject.SetActive(!active);
	}

	/// <summary>
	/// A null competitor hides the four info widgets, shows the placeholder and returns, leaving
	/// MyCompetitorInfo at its previous value. A non-null competitor turns the widgets back on only
	/// while the placeholder is active in the hierarchy; otherwise visibility is left unchanged.
	/// </summary>
	protected virtual void UpdateView(ICompetitorInfo competitor)
	{
		if (competitor != null && defaultObject.gameObject.activeInHierarchy)
			SetInfoActive(true);
		else if (competitor == null)
		{
			SetInfoActive(false);
			return;
		}

		numberLabel.text = competitor.Number.ToString();
		nameLabel.text = competitor.Name;
		myCompetitorInfo = competitor;

		// The coloration record is keyed by both coloration id and sport event type, and its icon
		// becomes the material's _MainTex.
		CompetitorColorationRecord.Info	coloration = Tables.GetRecord<CompetitorColorationRecord.Info>(myCompetitorInfo.ColorationId, myCompetitorInfo.SportEventType);

		if (coloration != null &&
			colorationTexture != null)
		{
            Material m = colorationTexture.material;
            if (m != null)
            {
                colorationMaterial = m;
                m.SetTexture("_MainTex", coloration.IconTexture);
            }
		}

        colorationTexture.Update();
    }

	protected override void Start()
	{
		base.Start();
		var mat = colorationTexture.material;
		// Copying the material first keeps this view's texture and colour writes from changing a
		// material shared with other widgets.
		colorationTexture.material = new Material(mat);
		isInitialised = true;
		if(showOnInit)
			UpdateView(competitor);
	}
}
