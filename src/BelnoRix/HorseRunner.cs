/*
 * Sets up a horse runner's appearance and its whipping. Awake swaps the jockey shader and caches
 * the HorseRunnerAnimatorController. Init reads the competitor's shirt, cap, silk and coloration
 * records from TablesManager, or picks random records when no colour record is found. It then
 * writes the colours and mask into the jockey material and selects the number tile on the horse
 * material. Go starts the whip batches and SetFinished stops them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Tables;

namespace BelnoRix
{
	/// <summary>
	/// Represents an horse runner.
	/// </summary>
	[RequireComponent(typeof(RunnerAnimatorController))]
	public abstract class HorseRunner : NavRunner
	{
		/// <summary>
		/// Awake finds this shader by name and puts it on the jockey mesh's shared material, so
		/// every renderer that shares that material gets it.
		/// </summary>
		[SerializeField] private string jockeyShaderName = "Custom/MaskedColorMix";
		[SerializeField] protected SkinnedMeshRenderer jockeyMesh;
		[SerializeField] private SkinnedMeshRenderer horseMesh;

		private HorseRunnerAnimatorController runnerAnimatorController;

		#region Properties

		/// <summary>
		/// Returns the animator controller of the runner.
		/// </summary>
		protected override RunnerAnimatorController RunnerAnimatorController { get { return runnerAnimatorController; } }

		/// <summary>
		/// The shirt color of the jockey.
		/// </summary>
		public Color JockeyShirtColor { get; private set; }

		public override Color MainColor { get { return JockeyShirtColor; } }

		/// <summary>
		/// CreateRunner in HorseRunnerController sets this to the runner's stall slot; IsInStalls
		/// and the walk-in both use it.
		/// </summary>
		public Vector3 PositionInStalls { get; set; }

		#endregion

		/// <summary>
		/// Moves the runner along the waypoints with the given speed.
		/// </summary>
		public abstract void Walk(IEnumerable<Vector3> waypoints, float speed);

		protected override void Awake()
		{
			base.Awake();

			this.Check("horseMesh", horseMesh != null, LogType.Warning);
			runnerAnimatorController = GetComponent<HorseRunnerAnimatorController>();
			this.Check("HorseRunnerAnimatorController component", runnerAnimatorController != null, LogType.Warning);

			// This changes sharedMaterial, not a per-renderer copy; Init later sets _Color1,
			// _Color2 and _StencilTex1 on this runner's own material.
			if (jockeyMesh != null && jockeyMesh.sharedMaterial != null) jockeyMesh.sharedMaterial.shader = Shader.Find(jockeyShaderName);
		}

		/// <see cref="Runner.Init"/>
		public override void Init(ISportEventItemKey competitorId, int number)
		{
			base.Init(competitorId, number);

			// These defaults stand if lookups fail: white shirt and cap, no mask or horse texture,
			// and mode -1 so the plain mask is chosen.
			JockeyShirtColor = Color.white;
			long shirtInterpolationMode = -1;
			Color capColor = Color.white;
			Texture maskTexture = null;
			bool isRecordsFound = false;
			Texture horseTexture = null;

			if (competitorId != null && competitorId.IsValid)
			{
				var horseCompetitorInfo = TablesManager.Instance.GetRecord<ICompetitorInfo>(competitorId) as HorseCompetitorRecord.Info;
				CompetitorInfo = horseCompetitorInfo;
				if (CompetitorInfo != null)
				{
					// The record's number replaces the number passed in, and SetupNumber uses it.
					this.number = CompetitorInfo.Number;

					// If competitor info found then set up shirt colors from related competitor

					ColorRecord.Info colorInfo = TablesManager.Instance.GetRecord<ColorRecord.Info>(horseCompetitorInfo.JockeyShirtColorId);

					if (colorInfo != null)
					{
						JockeyShirtColor = colorInfo.Color;
						shirtInterpolationMode = colorInfo.Id;
						// Only a found shirt or cap colour sets isRecordsFound; a found silk or
						// coloration alone still lets the random fallback below replace
						// everything.
						isRecordsFound = true;
					}
					else Debug.LogWarning("Runner failed to get color with ID=" + horseCompetitorInfo.JockeyShirtColorId + " for shirt");

					colorInfo = TablesManager.Instance.GetRecord<ColorRecord.Info>(horseCompetitorInfo.JockeyCapColorId);

					if (colorInfo != null)
					{
						capColor = colorInfo.Color;
						isRecordsFound = true;
					}
					else Debug.LogWarning("Runner failed to get color with ID=" + horseCompetitorInfo.JockeyCapColorId + " for cap");

					var jockeySilk = TablesManager.Instance.GetRecord<JockeyShirtRecord.Info>(horseCompetitorInfo.JockeySilksId, horseCompetitorInfo.SportEventType);
					// The inverted mask is used when the shirt colour record's Id is 2, otherwise
					// the plain mask.
					if (jockeySilk != null) maskTexture = shirtInterpolationMode != 2 ? jockeySilk.MaskTexture : jockeySilk.InvertedMaskTexture;
					else Debug.LogWarning("Runner failed to get color with ID=" + horseCompetitorInfo.JockeyShirtColorId + " for shirt");

					var horseColoration = TablesManager.Instance.GetRecord<CompetitorColorationRecord.Info>(horseCompetitorInfo.ColorationId, SportEventType.HorseRacing);
					if (horseColoration != null) horseTexture = horseColoration.Texture;
					else Debug.LogWarning("Runner failed to get HorseColorationRecord with ID=" + horseCompetitorInfo.ColorationId);
				}
				else Debug.LogWarning("Runner failed to get competitor with ID=" + competitorId);
			}

			// If no records found we should use random values

			if (!isRecordsFound)
			{
				// Ordering by a fresh Guid shuffles the records, so FirstOrDefault picks one at
				// random; the shirt Id, shirt colour and cap colour come from separate shuffles.
				var horseColoration = TablesManager.Instance.GetRecords<CompetitorColorationRecord.Info>(SportEventType.HorseRacing).OrderBy(x => System.Guid.NewGuid()).FirstOrDefault();
				if (horseColoration != null) horseTexture = horseColoration.Texture;
				shirtInterpolationMode = TablesManager.Instance.GetRecords<ColorRecord.Info>().OrderBy(x => System.Guid.NewGuid()).FirstOrDefault().Id;
				JockeyShirtColor = TablesManager.Instance.GetRecords<ColorRecord.Info>().OrderBy(x => System.Guid.NewGuid()).FirstOrDefault().Color;
				capColor = TablesManager.Instance.GetRecords<ColorRecord.Info>().OrderBy(x => System.Guid.NewGuid()).FirstOrDefault().Color;

				var jockeySilk = TablesManager.Instance.GetRecords<JockeyShirtRecord.Info>(SportEventType.HorseRacing).OrderBy(x => System.Guid.NewGuid()).FirstOrDefault();
				if (jockeySilk != null) maskTexture = shirtInterpolationMode != 2 ? jockeySilk.MaskTexture : jockeySilk.InvertedMaskTexture;
			}

			if (jockeyMesh != null)
			{
				// Renderer.material gives this renderer its own material instance, so these
				// colours stay per runner.
				Material material = jockeyMesh.material;
				material.SetColor("_Color1", JockeyShirtColor);
				material.SetColor("_Color2", capColor);
				if (maskTexture != null) material.SetTexture("_StencilTex1", maskTexture);
			}

			SetupNumber(horseTexture, this.number);
		}

		private void SetupNumber(Texture horseTexture, int number)
		{
			if (horseMesh != null)
			{
				Material mat = horseMesh.material;

				if (mat == null) return;

				if (horseTexture != null) mat.mainTexture = horseTexture;

				// The number texture is treated as an 8 by 8 grid, covering numbers 1 to 64.
				int tilesInRow = 8;

				// Manage horse number
				int currentRow = Mathf.FloorToInt((number - 1) / tilesInRow);
				// For number 10: row = 9 / 8 = 1 and column = 10 - 8 - 1 = 1. Number 0 gives
				// column -1 and number 65 gives row 8; the check below rejects both and leaves the
				// offsets as they were.
				int currentColumn = number - (currentRow * tilesInRow) - 1;

				if (currentRow >= 0 && currentRow < tilesInRow &&
				currentColumn >= 0 && currentColumn < tilesInRow)
				{
					float thickness = 1.0f / tilesInRow;

					// Offsets count back from the far end of the grid, and the row drives X while
					// the column drives Y: number 1 gives (0.875, 0.875) and number 10 gives
					// (0.75, 0.75).
					var numberX = (tilesInRow - currentRow - 1) * thickness;
					var numberY = (tilesInRow - currentColumn - 1) * thickness;

					mat.SetFloat("_SourceX", numberX);
					mat.SetFloat("_SourceY", numberY);
				}
			}
		}

		/// <see cref="Runner.Go"/>
		public override void Go()
		{
			base.Go();

			if (runnerAnimatorController != null) runnerAnimatorController.StartWhipBatch();
		}

		protected override void SetFinished()
		{
			base.SetFinished();

			if (runnerAnimatorController != null) runnerAnimatorController.StopWhipBatch();
		}

		/// <summary>
		/// False without a moving agent; otherwise true within twice the agent's stopping distance
		/// of PositionInStalls.
		/// </summary>
		public bool IsInStalls { get { return RunnerMovingAgent != null && Vector3.Distance(transform.position, PositionInStalls) <= RunnerMovingAgent.StoppingDistance * 2; } }
	}
}
