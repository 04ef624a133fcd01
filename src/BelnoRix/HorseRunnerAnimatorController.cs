/*
 * Drives the jockey's whip animation in timed batches. StartWhipBatch starts a loop that waits a
 * random interval and then fires a random number of whips, waiting for each whip animation before
 * the next. Update switches to the finish batch once the remaining distance drops below a distance
 * chosen in Awake. StopWhipBatch ends the loop, and isWhipping keeps whip sequences from
 * overlapping.
 */
using System.Collections;
using UnityLibrary.Extensions;
using UnityEngine;

namespace BelnoRix
{
	public class HorseRunnerAnimatorController : RunnerAnimatorController
	{
		[SerializeField] private string whipParameterName = "Whip";
		[SerializeField] private string whipStateName = "Whip";
		[SerializeField] private string whipLayerName = "Jockey";
		[SerializeField] private float minFinishWhipDistance = 100f;
		[SerializeField] private float maxFinishWhipDistance = 200f;
		[SerializeField] private WhipBatch startWhipBatch;
		[SerializeField] private WhipBatch finishWhipBatch;

		private int whipStateNameHash = -1;
		private int whipLayerIndex = -1;
		private bool isWhippingInitialized;
		private bool isWhipping;
		private float finishWhipDistance;
		private float lastBatchWhipTime;
		private Coroutine batchWhippingCoroutine;
		private bool isFinishBatchWhippingInitialized;

		/// <see cref="RunnerAnimatorController.Awake"/>
		protected override void Awake()
		{
			base.Awake();

			this.Check("whipParameterName", !string.IsNullOrEmpty(whipParameterName), LogType.Warning);
			this.Check("whipStateName", !string.IsNullOrEmpty(whipStateName), LogType.Warning);
			this.Check("whipLayerName", !string.IsNullOrEmpty(whipLayerName), LogType.Warning);

			if (animator != null)
			{
				whipStateNameHash = Animator.StringToHash(whipStateName);
				whipLayerIndex = animator.GetLayerIndex(whipLayerName);
				// Mathf.Max keeps the range valid when the max is set below the min, collapsing it
				// to the min.
				finishWhipDistance = Random.Range(minFinishWhipDistance, Mathf.Max(minFinishWhipDistance, maxFinishWhipDistance));
			}
		}

		protected override void Update()
		{
			base.Update();

			// This fires once per run, because the flag is never reset. It also runs only while
			// RemainingDistance is positive and between StartWhipBatch and StopWhipBatch.
			if (!isFinishBatchWhippingInitialized && finishWhipDistance > 0 && RemainingDistance > 0 && RemainingDistance <= finishWhipDistance && isWhippingInitialized)
			{
				isFinishBatchWhippingInitialized = true;
				// Zeroing lastBatchWhipTime sends BatchWhipping into its first-delay branch for
				// the finish batch.
				lastBatchWhipTime = 0;
				// Stops the running start batch through its stored handle before the finish batch begins.
				if (batchWhippingCoroutine != null) StopCoroutine(batchWhippingCoroutine);
				batchWhippingCoroutine = StartCoroutine(BatchWhipping(finishWhipBatch));
			}
		}

		private Coroutine BatchWhip(int minCount, int maxCount)
		{
			if (animator != null && !isWhipping && minCount > 0 && maxCount >= minCount)
			{
				// Int Random.Range excludes its upper bound, so maxCount + 1 makes maxCount itself
				// possible.
				int count = Random.Range(minCount, maxCount + 1);

				return StartCoroutine(BatchWhip(count));
			}

			// A null return makes the caller's yield wait only one frame.
			return null;
		}

		private IEnumerator BatchWhip(int count)
		{
			if (animator != null && !isWhipping && count > 0)
			{
				isWhipping = true;

				for (int i = 0; i < count; i++)
				{
					while (animator.GetCurrentAnimatorStateInfo(whipLayerIndex).shortNameHash == whipStateNameHash) yield return null;

					// Break if whip is not needed
					if (!isWhippingInitialized || Velocity.magnitude <= 0.1f) break;

					// The check above ends the batch early once StopWhipBatch has cleared
					// isWhippingInitialized or speed is 0.1 or less.
					Whip();

					// To prevent batch whipping without waiting between each whip
					if (i < count - 1)
					{
						while (animator.GetCurrentAnimatorStateInfo(whipLayerIndex).shortNameHash != whipStateNameHash) yield return null;
					}
				}

				isWhipping = false;
			}
		}

		private void Whip()
		{
			if (animator != null)
			{
				if (Velocity.magnitude > 0.1f) animator.SetTrigger(whipParameterName);
			}
		}

		private IEnumerator BatchWhipping(WhipBatch batch)
		{
			while (animator != null && batch != null)
			{
				float delay;

				// Later passes wait between MinInterval and MaxInterval seconds. The start batch's
				// first pass waits anywhere from 0, so whipping can begin soon after Go.
				if (lastBatchWhipTime > 0) delay = Random.Range(batch.MinInterval, Mathf.Max(batch.MinInterval, batch.MaxInterval));
				else if (isFinishBatchWhippingInitialized) delay = Random.Range(0, Mathf.Max(batch.MinInterval, batch.MaxInterval)) - (Time.realtimeSinceStartup - lastBatchWhipTime);
				else delay = Random.Range(0, Mathf.Max(batch.MinInterval, batch.MaxInterval));

				lastBatchWhipTime = Time.realtimeSinceStartup;

				yield return new WaitForSeconds(delay);

				yield return BatchWhip(batch.MinWhipCount, Mathf.Max(batch.MinWhipCount, batch.MaxWhipCount) + 1);
			}
		}

		public void StartWhipBatch()
		{
			isWhippingInitialized = true;

			if (batchWhippingCoroutine != null) StopCoroutine(batchWhippingCoroutine);
			batchWhippingCoroutine = StartCoroutine(BatchWhipping(startWhipBatch));
		}

		public void StopWhipBatch()
		{
			if (batchWhippingCoroutine != null) StopCoroutine(batchWhippingCoroutine);
			batchWhippingCoroutine = null;
			// Clearing this flag also makes a whip sequence already in progress stop at its next
			// check.
			isWhippingInitialized = false;
		}

		[System.Serializable]
		private class WhipBatch
		{
			[SerializeField] private int minWhipCount = 1;
			[SerializeField] private int maxWhipCount = 5;
			[SerializeField] private float minInterval = 10;
			[SerializeField] private float maxInterval = 20;

			public int MinWhipCount { get { return minWhipCount; } }
			public int MaxWhipCount { get { return maxWhipCount; } }
			public float MinInterval { get { return minInterval; } }
			public float MaxInterval { get { return maxInterval; } }
		}
	}
}
