/*
 * Base greyhound runner that dresses its dog model for a competitor. Awake caches the animator
 * controller and checks the mesh. Init resolves the competitor record from the tables, then its
 * coloration texture and jacket record, and writes both textures into the dog mesh material. The
 * jacket's main colour is exposed as MainColor. Missing records log warnings and fall back to
 * defaults rather than failing.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[RequireComponent (typeof (GreyhoundRunnerAnimatorController))]
	public abstract class GreyhoundRunner : NavRunner
	{
		[SerializeField]
		SkinnedMeshRenderer dogMesh;

		GreyhoundRunnerAnimatorController greyhoundRunnerAnimatorController;

	    Color mainColor = Color.white;

		protected override RunnerAnimatorController RunnerAnimatorController
		{
			get
			{
				return greyhoundRunnerAnimatorController;
			}
		}

	    public override Color MainColor
	    {
	        get { return this.mainColor; }
	    }

	    protected override void Awake()
		{
			base.Awake();
			greyhoundRunnerAnimatorController = GetComponent<GreyhoundRunnerAnimatorController>();
			this.Check("GreyhoundRunnerAnimatorController component", greyhoundRunnerAnimatorController != null);
            this.Check("dogMesh", dogMesh != null);
		}
				
        public override void Init(ISportEventItemKey competitorId, int number)
        {
            base.Init(competitorId, number);
            // Reset on every Init, so a runner initialized again without a jacket record reports
            // white instead of an earlier jacket colour.
            mainColor = Color.white;
            Texture2D colorationTexture = null;
            Texture2D jacketTexture = null;

            // The jacket defaults to the start number and is replaced by the competitor's JacketId
            // only when the competitor record is found.
            var jacketId = number;
            if (competitorId != null && competitorId.IsValid)
			{
                var competitorInfo = TablesManager.Instance.GetRecord<DogCompetitorTable, DogCompetitorRecord.Info>(competitorId);
                CompetitorInfo = competitorInfo;
			    if (CompetitorInfo != null)
			    {
			        this.number = CompetitorInfo.Number;
                    var coloration = TablesManager.Instance.GetRecord<CompetitorColorationRecord.Info>(competitorInfo.ColorationId, SportEventType.Greyhounds);
			        if (coloration != null)
			        {
                        colorationTexture = coloration.Texture;
			        }
			        else
			        {
                        Debug.LogWarning(string.Format("Runner failed to get DogColorationRecord with ID={0}", competitorInfo.ColorationId));
			        }
			        jacketId = competitorInfo.JacketId;
			    }
			    else
			    {
			        Debug.LogWarning(string.Format("Runner failed to get competitor with ID={0}", competitorId));
			    }
			    
			}
			var jacket = TablesManager.Instance.GetRecord<DogJacketRecord.Info>(jacketId);
			if (jacket != null)
			{
				jacketTexture = jacket.Texture;
                mainColor = jacket.MainColor;
			}
			else 
			{
                Debug.LogWarning(string.Format("Runner failed to get jacket with ID={0}", jacketId));
			}		
			
			if (jacketTexture == null) {
                Debug.LogWarning(string.Format("Runner failed to get jacket Texture with ID={0}", jacketId));				
			}

            // Without a coloration record the mesh keeps its current main texture, which is then
            // written back unchanged.
            if (colorationTexture == null && dogMesh != null && dogMesh.material != null)
		    {
                colorationTexture = dogMesh.material.mainTexture as Texture2D;
		    }

			if (dogMesh != null)
			{
				// Reading Renderer.material gives this renderer its own material instance, so
				// texture changes here do not alter other runners sharing the material asset.
				var material = dogMesh.material;	

                if (colorationTexture != null)
                    material.SetTexture("_MainTex", colorationTexture);
                 if (jacketTexture != null)
                    material.SetTexture("_SourceTex", jacketTexture);
			}
        }
	}
}
