/*
 * Points the parade camera at whichever runner is nearest to it. After Init receives the runner
 * list, each LateUpdate picks the runner whose HUD target is closest and raises
 * ChangeTargetOnAction when that runner changes. It then sets the field of view from the distance
 * and eases the rotation toward the runner.
 */
using BelnoRix.Gui;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ParadeCameraController : MonoBehaviour
{
	[SerializeField]
	private ParadeRunnerInfoView paradeRannerView;

	[SerializeField]
	private List<BelnoRix.RunnerDetails> runnerList;

	public Action<BelnoRix.RunnerDetails> ChangeTargetOnAction = (BelnoRix.RunnerDetails runner) => { };
	private Camera paradeCamera;

	[SerializeField]
	public BelnoRix.RunnerDetails looketRunner;
	private GameObject targetLookAt;

	private void Awake()
	{
		this.paradeCamera = GetComponent<Camera>();

		// A child object at the camera's position is aimed at the runner each frame, and its
		// rotation is the target the camera lerps toward.
		this.targetLookAt = new GameObject("targetLookAt");
		this.targetLookAt.transform.parent = this.paradeCamera.transform;
		this.targetLookAt.transform.position = this.paradeCamera.transform.position;
	}


	private void LateUpdate()
	{
		// Skips frames that have no target, such as those before Init.
		if (this.looketRunner == null)
		{
			return;
		}

		var newLookedHorse = this.GetNearRunnerToCamera();
		if (newLookedHorse != this.looketRunner)
		{
			this.looketRunner = newLookedHorse;
			this.ChangeTargetOnAction(this.looketRunner);
		}
		this.paradeCamera.fieldOfView = this.GetCameraFov();
		this.LookOnRunner();
	}

	public void Init(List<BelnoRix.RunnerDetails> runnerList)
	{
		this.runnerList = runnerList;
		this.looketRunner = this.GetNearRunnerToCamera();

		ChangeTargetOnAction(this.looketRunner);
	}

	private BelnoRix.RunnerDetails GetNearRunnerToCamera()
	{
		// Squared distance gives the same order as distance; First needs a non-empty list.
		return this.runnerList.OrderBy(i => Vector3.SqrMagnitude(i.Runner.HudTarget.transform.position - this.paradeCamera.transform.position)).First();
	}

	private float GetCameraFov()
	{
		var dist = Vector3.Distance(this.paradeCamera.transform.position, this.looketRunner.Runner.transform.position);
		// The FOV is 41 at distance 7 and falls by 1.68 per unit farther, bottoming out at 22.8
		// from about 17.8 on. Closer than 7 it rises above 41, for example to 44.36 at distance 5.
		float x = Math.Min(130f, 12f * (dist - 7f));
		return x * (-0.14f) + 41f;
	}

	private void LookOnRunner()
	{
		this.targetLookAt.transform.LookAt(this.looketRunner.Runner.HudTarget.transform);

		// With deltaTime as the factor, each frame closes a fraction of the remaining angle, so
		// the camera trails its target.
		this.paradeCamera.transform.rotation = Quaternion.Lerp(this.paradeCamera.transform.rotation, this.targetLookAt.transform.rotation, 1.0f * Time.deltaTime);
	}
}
