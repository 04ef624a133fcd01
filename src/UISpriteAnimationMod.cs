using UnityEngine;
using System;

/// <summary>
/// Simple sprite animation. Attach to a sprite and specify a common prefix such as "idle" and it will cycle through them.
/// It assumes that the sprites are named consistently, such as "idle0001", "idle0002", etc.
/// </summary>

public class UISpriteAnimationMod : UISpriteAnimation
{
	public event Action Finished;

	public bool ignoreTimeScale;

	override protected void Update()
	{
		if (mActive && mSpriteNames.Count > 1 && Application.isPlaying && mFPS > 0)
		{
			mDelta += ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;

			float rate = 1f / mFPS;

			if (rate < mDelta)
			{
				mDelta = (rate > 0f) ? mDelta - rate : 0f;

				// Finished is raised at every wrap, so a looping animation raises it once per
				// cycle.
				if (++mIndex >= mSpriteNames.Count)
				{
					mIndex = 0;
					mActive = mLoop;

					if (Finished != null)
					{
						Finished();
					}
				}

				// When not looping the last frame stays shown instead of jumping back to the
				// first.
				if (mActive)
				{
					mSprite.spriteName = mSpriteNames[mIndex];

					if (mSnap)
					{
						mSprite.MakePixelPerfect();
					}
				}
			}
		}
	}
}
