/*
 * Runs the configured tutorial stages one after another. StartTutorial is reached through
 * StartTutorialSignal, through Show, or from Start when the static isStarted flag is set. It calls
 * Init(true) to show the content and skip button, then TryToStartNextStage, which stops the
 * current stage and starts the next with itself as that stage's finished callback, so each
 * finished stage advances the chain. Past the last stage it calls StopTutorial, which hides
 * everything through Init(false), and the stoppingStage flag keeps a stage that reports completion
 * while being stopped from starting another.
 */
namespace BelnoRix.Tutorial
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using UnityLibrary.Extensions;
    using UnityLibrary.Helpers;

    public class SimpleTutorialController : TutorialController
    {
        /// <summary>
        /// Static, so it is shared by every controller and outlives this instance; Init writes it
        /// on each start and stop.
        /// </summary>
        public static bool isStarted = false;

        [SerializeField] private GameObject content;
        [SerializeField] private List<TutorialStage> tutStages = new List<TutorialStage>();
        [SerializeField] private UIButton skipButton;

        /// <summary>
        /// Index of the running stage, -1 before the first; TryToStartNextStage pre-increments it,
        /// so -1 becomes 0.
        /// </summary>
        private int currStage = -1;
        private TutorialStage currTutStage;
        private bool stoppingStage;

        #region Init
        [Inject]
        public StartTutorialSignal StartTutorialSignal { get; set; }

        [Inject]
        public StopTutorialSignal StopTutorialSignal { get; set; }

        public override bool InProgress { get; protected set; }
        #endregion

        #region MonoBehaviour
        protected override void Awake()
        {
            base.Awake();
            this.Check("content", content != null, LogType.Warning);
            this.Check("tutStages", !tutStages.Contains(null), LogType.Warning);
        }

        protected override void Start()
        {
            base.Start();
            if (this.Check("StartTutorialSignal", StartTutorialSignal != null, LogType.Warning))
                StartTutorialSignal.AddListener(StartTutorial);
            if (this.Check("StopTutorialSignal", StopTutorialSignal != null, LogType.Warning))
                StopTutorialSignal.AddListener(StopTutorial);   

            // A controller created while the flag is still true starts the tutorial at once from
            // stage 0.
            if(isStarted)
                StartTutorial();
        }

        protected override void OnDestroy()
        {
            if (StartTutorialSignal != null)
            {
                StartTutorialSignal.RemoveListener(StartTutorial);
            }
            if (StopTutorialSignal != null)
            {
                StopTutorialSignal.RemoveListener(StopTutorial);
            }
            base.OnDestroy();
        }
        #endregion

        #region Logic
        private void TryToStartNextStage()
        {
            if (stoppingStage)
                return;
            StopCurrStage();
            // A null entry ends the tutorial even if later stages exist. With three stages and
            // currStage 2, 2 + 1 < 3 fails and StopTutorial runs.
            if (currStage + 1 < tutStages.Count && tutStages[currStage + 1] != null)
            {
                TutorialStage stage = tutStages[++currStage];
                currTutStage = stage;
                stage.StartStage(TryToStartNextStage);
            }
            else
            {
                StopTutorial();
            }
        }

        private void Init(bool activate)
        {
            isStarted = activate;
            InProgress = activate;
            GameObjectHelper.SetActive(content, activate);
            // An inactive skip button is turned on a frame later by the coroutine, which reads
            // isStarted again, so a tutorial stopped within that frame leaves the button hidden.
            if (activate && skipButton != null && !skipButton.gameObject.activeSelf)
            {
                StartCoroutine(DelayedActivateSkipButton());
            }
            else
            {
                 GameObjectHelper.SetActive(skipButton, isStarted);
            }
   
            currStage = -1;
        }

        private IEnumerator DelayedActivateSkipButton()
        {
            yield return null;
            GameObjectHelper.SetActive(skipButton, isStarted);
        }

        private void StopCurrStage()
        {
            if (currTutStage != null)
            {
                // Set before StopStage so that a callback into TryToStartNextStage during the stop
                // returns at once; finally clears it even if StopStage throws.
                stoppingStage = true;
                try
                {
                    currTutStage.StopStage(TryToStartNextStage);
                }
                finally
                {
                    stoppingStage = false;
                }
                currTutStage = null;
            }
        }
        #endregion

        #region ITutorialController
        [ContextMenu("StartStage")]
        public override void Show()
        {
            StartTutorial();
        }

        public override void StartTutorial()
        {
            if (InProgress)
            {
                Debug.LogWarning("Tutorial is in progress");
                return;
            }
            Init(true);
            TryToStartNextStage();
        }

        [ContextMenu("Stop")]
        public override void StopTutorial()
        {
            if (!InProgress)
            {
                Debug.LogWarning("Tutorial is not in progress");
                return;
            }

            StopCurrStage();
            Init(false);
        }

        public override void SkipTutorial()
        {
            if (!InProgress)
            {
                Debug.LogWarning("Tutorial is not in progress");
                return;
            }
            // Only the current stage stops here; InProgress and the content stay as they are.
            StopCurrStage();
        }

        #endregion
    }
}
