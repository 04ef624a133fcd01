/*
 * Fills a dog competitor view from its table record. On registration it initializes the view and
 * keeps the view's original dog name. Show looks the dog up by key and sets its name, icon and
 * jacket.
 */
using strange.extensions.mediation.impl;
using UnityEngine;

namespace BelnoRix.Gui
{
    public class DogCompetitorMediator : Mediator, IDogCompetitorMediator
    {
        private string defaultDogName;
        
        [Inject] public IDogCompetitorView CompetitorView { get; set; }
        [Inject] public IHPTablesManager Tables { get; set; }

        public override void OnRegister()
        {
            base.OnRegister();
            if (CompetitorView != null)
            {
                CompetitorView.Init(this);
                // Read once, so dogs with an empty name fall back to the original label text.
                defaultDogName = CompetitorView.DogName;
            }
            else
            {
                Debug.LogWarningFormat("DogCompetitorMediator : DogCompetitorView == null");
            }
        }

        public void Show(ISportEventItemKey dogCompetitorId, int runnerCount, float stake, int winMultiplier, bool selected, bool forceShowEstWin)
        {
            var dog = Tables.GetRecord<DogCompetitorTable, DogCompetitorRecord.Info>(dogCompetitorId);
            // The record is looked up first; an inactive object, a missing view or an absent
            // record leave the view unchanged.
            if (!gameObject.activeInHierarchy || CompetitorView == null || dog == null) return;

            CompetitorView.DogName = !string.IsNullOrEmpty(dog.Name) ? dog.Name : defaultDogName;
            // The icon depends on both the dog's sport event type and its coloration id.
            CompetitorView.ShowIcon(dog.SportEventType, dog.ColorationId);
            CompetitorView.ShowJacket(dog.JacketId);
        }
    }
}
