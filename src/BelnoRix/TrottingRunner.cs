/*
 * Sets up a trotting horse and its jockey for one race and drives the runner's animator at the
 * race milestones. Init looks up the competitor record in the tables and derives the shirt and cap
 * colors, the silks mask and the horse texture from it. It writes these onto the skinned mesh's
 * material and picks the race number tile from an 8 by 8 atlas on the horse texture. Start begins
 * the jockey's pulling, Go starts the whip, and SetFinished stops it. A static flag shared by all
 * trotting runners lets only the first finisher greet, and every Init clears that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public abstract class TrottingRunner : NavRunner
    {
        /// <summary>
        /// Static, so it is shared by every trotting runner: the first runner whose SetFinished
        /// reaches the greeting sets it, and any runner's Init clears it again.
        /// </summary>
        private static bool finished = false;

        protected override RunnerAnimatorController RunnerAnimatorController
        {
            get { return runnerAnimatorController;  }
        }

        /// <summary>
        /// Looked up on the same object in Awake. It may be null, so every use below is guarded.
        /// </summary>
        private TrottingRunnerAnimatorController runnerAnimatorController;

        public Color JockeyShirtColor { get; private set; }
        public override Color MainColor { get { return JockeyShirtColor; } }

        [SerializeField]
        protected SkinnedMeshRenderer mesh;

        /// <summary>
        /// Pool of cart colors. Init picks one at random for each runner, and an empty list leaves
        /// the material's _Color3 as it is.
        /// </summary>
        [SerializeField]
        private List<Color> cartColors = new List<Color>();

        /// <summary>
        /// The controller calls this every update interval with a single waypoint while the runners
        /// follow the starting gate vehicle.
        /// </summary>
        public abstract void Walk(IEnumerable<Vector3> waypoints, float speed);

        protected override void Awake()
        {
            base.Awake();
            this.Check("mesh", mesh != null, LogType.Warning);

            runnerAnimatorController = GetComponent<TrottingRunnerAnimatorController>();
            this.Check("TrottingRunnerAnimatorController component", runnerAnimatorController != null, LogType.Warning);
        }

        /// <summary>
        /// StartPulling ignores repeated calls, so the pulling and noise coroutines run only once
        /// per controller.
        /// </summary>
        protected virtual void Start()
        {
            if(runnerAnimatorController != null)
            {
                runnerAnimatorController.StartPulling();
            }
        }

        /// <summary>
        /// Each value starts at a default: white shirt and cap, no stencil mask and no horse
        /// texture. Every failed table lookup logs a warning and keeps that default, so a null or
        /// invalid competitorId gives a plain white runner.
        /// </summary>
        public override void Init(ISportEventItemKey competitorId, int number)
        {
            base.Init(competitorId, number);

            finished = false;

            Color jockeyCapColor = Color.white;
            // Stays -1 when no shirt color record is found; otherwise it takes the shirt color
            // record's Id, which picks the silks mask below.
            long shirtColor2Id = -1;

            Texture stencilMask = null;

            Texture horseTexture = null;

            JockeyShirtColor = Color.white;

            // get record
            if (competitorId != null && competitorId.IsValid)
            {
                var competitor = TablesManager.Instance.GetRecord<TrottingCompetitorTable, HorseCompetitorRecord.Info>(competitorId);
                CompetitorInfo = competitor;

                if (CompetitorInfo != null)
                {
                    int raceNumber = CompetitorInfo.Number;
                    // The record's Number replaces the number argument, and SetupNumber later uses
                    // this replaced value.
                    this.number = raceNumber;

                    // color1 (shirt)
                    var color1Record = TablesManager.Instance.GetRecord<ColorTable, ColorRecord.Info>(competitor.JockeyShirtColorId);
                    if (color1Record != null)
                    {
                        // get colors only if record exists
                        JockeyShirtColor = color1Record.Color;
                        shirtColor2Id = color1Record.Id;
                    }
                    else
                        Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for shirt", competitor.JockeyShirtColorId));

                    // cap
                    var colorCap = TablesManager.Instance.GetRecord<ColorTable, ColorRecord.Info>(competitor.JockeyCapColorId);
                    if (colorCap != null)
                    {
                        jockeyCapColor = colorCap.Color;
                    }
                    else
                        Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for cap", competitor.JockeyCapColorId));

                    // shirt image
                    var shirtRecord = TablesManager.Instance.GetRecord<TrottingJockeyShirtTable, JockeyShirtRecord.Info>(competitor.JockeySilksId);
                    // Uses the inverted mask only when the shirt color record's Id equals 2; any
                    // other Id, including -1 when the color lookup failed, uses the normal mask.
                    if (shirtRecord != null)
                    {
                        // also set inversed mask

                        stencilMask = shirtColor2Id != 2 ? shirtRecord.MaskTexture : shirtRecord.InvertedMaskTexture;
                    }
                    else
                        Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for shirt", competitor.JockeyShirtColorId));

                    // horse coloration
                    var coloration = TablesManager.Instance.GetRecord<CompetitorColorationRecord.Info>(competitor.ColorationId, competitor.SportEventType);
                    // This lookup is keyed by both the coloration Id and the competitor's sport
                    // event type.
                    if (coloration != null)
                    {
                        horseTexture = coloration.Texture;
                    }
                    else
                        Debug.LogWarning(string.Format("Runner failed to get TrottingHorseColorationRecord with ID={0}", competitor.ColorationId));
                }
                else
                    Debug.LogWarning(string.Format("Runner failed to get competitor with ID={0}", competitorId));
            }

            // change mesh colors using shader keywords: check and apply
            {
                // Renderer.material gives this renderer its own material instance, so the colors
                // and mask set here change only this runner.
                if (mesh != null)
                {
                    // apply colors and stencil only if mesh exists
                    var material = mesh.material;

                    // apply shirt and cap colors for mesh
                    material.SetColor("_Color1", JockeyShirtColor);
                    material.SetColor("_Color2", jockeyCapColor);

                    // set random cart color
                    if(cartColors.Count > 0)
                    {
                        // The integer Random.Range excludes its upper bound, so the index runs
                        // from 0 to Count - 1.
                        material.SetColor("_Color3", cartColors.ElementAt(UnityEngine.Random.Range(0, cartColors.Count)));
                    }
                    
                    // set stencil
                    if (stencilMask != null)
                    {
                        material.SetTexture("_StencilTex1", stencilMask);
                    }
                }
            }

            SetupNumber(horseTexture, this.number);
        }

        /// <summary>
        /// Maps a race number from 1 to 64 onto one tile of an 8 by 8 grid on the horse texture.
        /// For number 10: row = (10 - 1) / 8 = 1 and column = 10 - 8 - 1 = 1, so u = 0.125 and v =
        /// (8 - 1 - 1) * 0.125 = 0.75. Numbers outside 1 to 64 fail the range check and leave
        /// _SourceX and _SourceY unchanged.
        /// </summary>
        private void SetupNumber(Texture horseTexture, int number)
        {
            if (mesh != null)
            {
                var material = mesh.material;

                if (material == null)
                    return;

                // apply texture only if it exists
                if (horseTexture != null)
                {
                    material.mainTexture = horseTexture;
                }

                int _barFrame = 8;

                // The division is integer division and truncates toward zero before FloorToInt
                // sees it. Number 0 therefore gives row 0 and column -1, which the range check
                // rejects.
                int frameRow = Mathf.FloorToInt((number - 1) / _barFrame);
                int frameCol = (number - frameRow * _barFrame) - 1;

                //-------------------------------------------
                // map number text on texture
                if (frameRow >= 0 && frameRow < _barFrame && frameCol >= 0 && frameCol < _barFrame)
                {
                    float frameSize = 1.0f / _barFrame;
                    float u = frameCol * frameSize;

                    // Rows are flipped because v counts from the bottom of the texture, so row 0
                    // gets v = 0.875, the top tile row.
                    float v = (_barFrame - frameRow - 1) * frameSize;

                    //=== send it to GPU!
                    material.SetFloat("_SourceX", u);
                    material.SetFloat("_SourceY", v);
                }
            }
        }

        public override void Go()
        {
            base.Go();

            if (runnerAnimatorController != null)
            {
                runnerAnimatorController.StartWhipBatch();
            }
        }

        /// <summary>
        /// The whip stops for every runner that finishes, but only the first one across all runners
        /// greets. A runner without an animator controller does not set the flag, so the next
        /// finisher that has one greets instead.
        /// </summary>
        protected override void SetFinished()
        {
            if (runnerAnimatorController != null)
            {
                runnerAnimatorController.StopWhipBatch();
            }

            if (!finished && runnerAnimatorController != null)
            {
                runnerAnimatorController.Greet();
                finished = true;
            }

            base.SetFinished();
        }
    }
}
