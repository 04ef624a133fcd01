// Stand-in for NGUI's UISpriteAnimation (cycles a sprite through the atlas names sharing a prefix).
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] protected int mFPS = 30;
	[SerializeField] protected string mPrefix = "";
	[SerializeField] protected bool mLoop = true;
	[SerializeField] protected bool mSnap = true;

	protected UISprite mSprite;
	protected float mDelta;
	protected int mIndex;
	protected bool mActive = true;
	protected List<string> mSpriteNames = new List<string>();

	public bool loop
	{
		get { return mLoop; }
		set { mLoop = value; }
	}

	public bool isPlaying
	{
		get { return mActive; }
	}

	protected virtual void Start()
	{
		RebuildSpriteList();
	}

	/// <summary>Shows the next name every 1/FPS seconds (unscaled); wraps when looping, else stops.</summary>
	protected virtual void Update()
	{
		if (!mActive || mSpriteNames.Count < 2 || mFPS <= 0)
		{
			return;
		}
		mDelta += RealTime.deltaTime;
		float rate = 1f / mFPS;
		if (mDelta <= rate)
		{
			return;
		}
		mDelta -= rate;
		mIndex = (mIndex + 1) % mSpriteNames.Count;
		if (mIndex == 0)
		{
			mActive = mLoop;
		}
		if (mActive)
		{
			ShowFrame();
		}
	}

	/// <summary>Collects the atlas's sprite names that start with the prefix, in name order.</summary>
	public void RebuildSpriteList()
	{
		if (mSprite == null)
		{
			mSprite = GetComponent<UISprite>();
		}
		mSpriteNames.Clear();
		if (mSprite != null && mSprite.atlas != null)
		{
			foreach (UISpriteData sd in mSprite.atlas.spriteList)
			{
				if (string.IsNullOrEmpty(mPrefix) || sd.name.StartsWith(mPrefix, System.StringComparison.Ordinal))
				{
					mSpriteNames.Add(sd.name);
				}
			}
			mSpriteNames.Sort(string.CompareOrdinal);
		}
	}

	public void Play()
	{
		mActive = true;
	}

	public void Pause()
	{
		mActive = false;
	}

	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		if (mSprite != null && mSpriteNames.Count > 0)
		{
			ShowFrame();
		}
	}

	void ShowFrame()
	{
		mSprite.spriteName = mSpriteNames[mIndex];
		if (mSnap)
		{
			mSprite.MakePixelPerfect();
		}
	}
}
