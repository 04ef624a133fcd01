/*
 * Sets up and drives a horse runner for jump races. JumpsRunner.Init looks up the competitor's
 * record, then its shirt color, cap color, silks and horse coloration through TablesManager. It
 * writes the resulting colors, mask texture, horse texture and a number cell into the runner
 * mesh's material. Awake caches the animator controller and reports missing parts through Check.
 * Go and SetFinished start and stop the whip batch, and trigger colliders tagged Hurdle or Chase
 * fire the low or high jump on JumpsRunnerAnimatorController. JumpsNavMeshRunner is the concrete
 * runner and passes Walk requests to a JumpsNavMeshMovingAgent on the same object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

namespace BelnoRix
{
    /// <summary>
    /// RequireComponent makes Unity add a JumpsNavMeshMovingAgent when this runner is added in the
    /// editor, so the lookup in Awake normally finds one.
    /// </summary>
    [RequireComponent(typeof(JumpsNavMeshMovingAgent))]
    public class JumpsNavMeshRunner : JumpsRunner
    {
        private JumpsNavMeshMovingAgent jumpsNavMeshMovingAgent;
        /// <summary>
        /// Falls back to GetComponent while the cached field is still null, for example before
        /// Awake has run, as when the controller reads AreaMask from the runner prefab.
        /// </summary>
        public override IRunnerMovingAgent RunnerMovingAgent
        {
            get
            {
                return jumpsNavMeshMovingAgent ?? GetComponent<JumpsNavMeshMovingAgent>();
            }
        }
        protected override void Awake()
        {
            // Cached before base.Awake so the field is already set while the base Awake runs.
            jumpsNavMeshMovingAgent = GetComponent<JumpsNavMeshMovingAgent>();
            this.Check("jumpsNavMeshMovingAgent", jumpsNavMeshMovingAgent != null, LogType.Error);
            base.Awake();
        }
        /// <summary>
        /// Does nothing when the agent is missing; Awake has already logged that as an error.
        /// </summary>
        public override void Walk(IEnumerable<Vector3> waypoints, float speed)
        {
            if (jumpsNavMeshMovingAgent != null)
            {
                jumpsNavMeshMovingAgent.Walk(waypoints, speed);
            }
        }
    }

    /// <summary>
    /// Base for jump-race runners: owns the skinned mesh whose material shows the competitor's
    /// colors and number, and the animator controller used for whipping and jumping. Subclasses
    /// supply movement through Walk and RunnerMovingAgent.
    /// </summary>
    public abstract class JumpsRunner : NavRunner
    {
        [SerializeField]
        protected SkinnedMeshRenderer mesh;
        private JumpsRunnerAnimatorController runnerAnimatorController;
        public abstract void Walk(IEnumerable<Vector3> waypoints, float speed);
        protected override RunnerAnimatorController RunnerAnimatorController { get { return runnerAnimatorController; } }

        public Color JockeyShirtColor { get; private set; }
        public override Color MainColor { get { return JockeyShirtColor; } }
        /// <summary>
        /// Set from outside; IsInStalls measures the runner's distance to this point.
        /// </summary>
        public Vector3 PositionInStalls { get; set; }

        protected override void Awake()
        {
            base.Awake();

            this.Check("mesh", mesh != null, LogType.Error);

            runnerAnimatorController = GetComponent<JumpsRunnerAnimatorController>();
            this.Check("JumpsRunnerAnimatorController component", runnerAnimatorController != null, LogType.Error);
        }

        /// <summary>
        /// Colors start at white and textures at null, so an invalid id or a missing competitor
        /// record leaves the runner white with its prefab textures. Each failed lookup only logs a
        /// warning and the remaining lookups still run. When the record is found, its Number
        /// replaces the number passed in.
        /// </summary>
        public override void Init(ISportEventItemKey competitorId, int number)
        {
            base.Init(competitorId, number);

            JockeyShirtColor = Color.white;
            var jockeyShirtColorId = -1L;
            var capJockeyColor = Color.white;
            Texture jockeyShirtTexture = null;
            Texture horseTexture = null;

            if (competitorId != null && competitorId.IsValid)
            {
                var competitorInfo = TablesManager.Instance.GetRecord<JumpsCompetitorTable, HorseCompetitorRecord.Info>(competitorId);
                CompetitorInfo = competitorInfo;
                if (CompetitorInfo != null)
                {
                    this.number = CompetitorInfo.Number;

                    var jockeyShirtColorRecord = TablesManager.Instance.GetRecord<ColorTable, ColorRecord.Info>(competitorInfo.JockeyShirtColorId);
                    if (jockeyShirtColorRecord != null)
                    {
                        JockeyShirtColor = jockeyShirtColorRecord.Color;
                        jockeyShirtColorId = jockeyShirtColorRecord.Id;
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for shirt", competitorInfo.JockeyShirtColorId));
                    }

                    var jockeyCapColorRecord = TablesManager.Instance.GetRecord<ColorTable, ColorRecord.Info>(competitorInfo.JockeyCapColorId);
                    if (jockeyCapColorRecord != null)
                    {
                        capJockeyColor = jockeyCapColorRecord.Color;
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for cap", competitorInfo.JockeyCapColorId));
                    }

                    var jockeyShirtRecord = TablesManager.Instance.GetRecord<TrottingJockeyShirtTable, JockeyShirtRecord.Info>(competitorInfo.JockeySilksId);
                    if (jockeyShirtRecord != null)
                    {
                        // A shirt color record whose Id is 2 selects the silks' inverted mask
                        // instead of the normal one; jockeyShirtColorId stays -1 when the color
                        // lookup fails, so the normal mask is used then.
                        jockeyShirtTexture = jockeyShirtColorId == 2 ? jockeyShirtRecord.InvertedMaskTexture : jockeyShirtRecord.MaskTexture;
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for shirt", competitorInfo.JockeyShirtColorId));
                    }

                    var horseColorRecord = TablesManager.Instance.GetRecord<CompetitorColorationRecord.Info>(competitorInfo.ColorationId, competitorInfo.SportEventType);
                    if (horseColorRecord != null)
                    {
                        horseTexture = horseColorRecord.Texture;
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Runner failed to get TrottingHorseColorationRecord with ID={0}", competitorInfo.ColorationId));
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("Runner failed to get competitor with ID={0}", competitorId));
                }
            }

            if (mesh != null)
            {
                // Renderer.material gives this renderer its own material instance, so the colors
                // set here affect only this runner.
                var material = mesh.material;

                material.SetColor("_Color1", JockeyShirtColor);
                material.SetColor("_Color2", capJockeyColor);
                if (jockeyShirtTexture != null)
                {
                    material.SetTexture("_StencilTex1", jockeyShirtTexture);
                }
            }

            // Runs even without a competitor record, using the number passed to Init.
            SetupNumber(horseTexture, this.number);
        }

        /// <summary>
        /// Picks one cell of an 8 by 8 number grid, counted row by row from the top left, and
        /// writes its offset to _SourceX and _SourceY. For number 10: m = 9 / 8 = 1, n = 10 - 8 - 1
        /// = 1, so _SourceX = 0.125 and _SourceY = (8 - 1 - 1) / 8 = 0.75. Only 1 to 64 fit the
        /// grid: 0 gives n = -1 and 65 gives m = 8, and both leave the offsets unchanged.
        /// </summary>
        private void SetupNumber(Texture horseTexture, int number)
        {
            if (mesh != null)
            {
                var material = mesh.material;
                if (material == null)
                {
                    return;
                }

                if (horseTexture != null)
                {
                    material.mainTexture = horseTexture;
                }

                var mapLength = 8;

                int m = Mathf.FloorToInt((number - 1) / mapLength);
                int n = number - m * mapLength - 1;

                if (m >= 0 && m < mapLength && n >= 0 && n < mapLength)
                {
                    var numberOnTextureLength = 1f / mapLength;
                    float sourceX = n * numberOnTextureLength;
                    float sourceY = (mapLength - m - 1) * numberOnTextureLength;

                    material.SetFloat("_SourceX", sourceX);
                    material.SetFloat("_SourceY", sourceY);
                }
            }
        }

        /// <summary>
        /// Whipping starts after the base Go; SetFinished stops it before the base finishing logic
        /// runs.
        /// </summary>
        public override void Go()
        {
            base.Go();
            if (runnerAnimatorController != null)
            {
                runnerAnimatorController.StartWhipBatch();
            }
        }

        protected override void SetFinished()
        {
            if (runnerAnimatorController != null)
            {
                runnerAnimatorController.StopWhipBatch();
            }
            base.SetFinished();
        }

        public bool IsInStalls
        {
            get
            {
                // True within twice the agent's stopping distance of PositionInStalls; for
                // example, a stopping distance of 0.5 accepts anything within 1 unit.
                return RunnerMovingAgent != null && Vector3.Distance(transform.position, PositionInStalls) <= RunnerMovingAgent.StoppingDistance * 2f;
            }
        }

        /// <summary>
        /// Hurdle colliders fire the low jump and Chase colliders the high jump; any other tag gets
        /// only the base handling.
        /// </summary>
        public override void OnTriggerEnter(Collider collider)
        {
            base.OnTriggerEnter(collider);

            if (collider.tag == "Hurdle" )
            {
                if (runnerAnimatorController != null)
                {
                    runnerAnimatorController.JumpLow();
                }
            }
            else if (collider.tag == "Chase")
            {
                if (runnerAnimatorController != null)
                {
                    runnerAnimatorController.JumpHigh();
                }
            }
        }

        private void PrepareToJump(JumpingObstacle jumpingObstacle)
        {
        }
    }

    /// <summary>
    /// Adds two jump triggers on top of HorseRunnerAnimatorController. The trigger names come from
    /// the inspector, and Awake logs an error when either name is empty.
    /// </summary>
    public class JumpsRunnerAnimatorController : HorseRunnerAnimatorController
    {
        [SerializeField]
        private string lowJumpParameterName = "LowJump";
        [SerializeField]
        private string highParameterName = "HighJump";

        protected override void Awake()
        {
            base.Awake();
            this.Check("lowJumpParameterName", string.IsNullOrEmpty(lowJumpParameterName) == false, LogType.Error);
            this.Check("highParameterName", string.IsNullOrEmpty(highParameterName) == false, LogType.Error);
        }

        /// <summary>
        /// Does nothing when the base controller has no animator.
        /// </summary>
        public void JumpLow()
        {
            if (animator != null)
            {
                animator.SetTrigger(lowJumpParameterName);
            }
        }

        public void JumpHigh()
        {
            if (animator != null)
            {
                animator.SetTrigger(highParameterName);
            }
        }
    }
}
