/*
 * After the base view draws the number, name and icon, this looks up the horse record by
 * competitor key and paints jockey silks into the coloration material: shirt colour, cap colour
 * and a stencil mask taken from the silks record. Colour and silks lookups go through
 * TablesManager.Instance, while the horse record comes from the injected Tables. A missing record
 * logs a warning and falls back to white or to no mask.
 */
using UnityEngine;

using strange.extensions.mediation.impl;

using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

using BelnoRix;

public class InplayHorseCompetitorView : InplayCompetitorViewBase
{
	protected override void UpdateView(ICompetitorInfo competitorInfo)
	{
		base.UpdateView(competitorInfo);

		if (Tables == null || competitorInfo == null)
			return;

		HorseCompetitorRecord.Info horse = Tables.GetRecord<HorseCompetitorRecord.Info>(competitorInfo.Key);

		if (horse != null)
		{
			var shirtColor = Color.white;
			var capColor = Color.white;
			var colorMaskTexture = default(Texture);
			// Stays -1 when the shirt colour record is missing, which selects the normal mask.
			// Only a shirt colour record with Id 2 picks the inverted mask.
			long colorId = -1;

			var shirtColorRecored = TablesManager.Instance.GetRecord<ColorRecord.Info>(horse.JockeyShirtColorId);
			if (shirtColorRecored != null)
			{
				shirtColor = shirtColorRecored.Color;
				colorId = shirtColorRecored.Id;
			}
			else
				Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for shirt", horse.JockeyShirtColorId));

			var capColorRecored = TablesManager.Instance.GetRecord<ColorRecord.Info>(horse.JockeyCapColorId);
			if (capColorRecored != null)
				capColor = capColorRecored.Color;
			else
				Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for cap", horse.JockeyCapColorId));

			var shirtRecord = TablesManager.Instance.GetRecord<JockeyShirtRecord.Info>(horse.JockeySilksId, horse.SportEventType);

			if (shirtRecord != null)
				colorMaskTexture = colorId != 2 ? shirtRecord.IconMaskTexture : shirtRecord.InvertedIconMaskTexture;
			else
				Debug.LogWarning(string.Format("Runner failed to get color with ID={0} for shirt", horse.JockeyShirtColorId));

			if (colorationTexture != null)
			{
				// colorationMaterial is the copy the base captured when a coloration record was
				// found; otherwise the texture's current material is used.
				Material m = colorationMaterial ?? colorationTexture.material;

				if (m != null)
				{
					if (colorMaskTexture != null)
						m.SetTexture("_StencilTex1", colorMaskTexture);
					m.SetColor("_Color1", shirtColor);
					m.SetColor("_Color2", capColor);
				}

                colorationTexture.Update();
            }
		}
        else
		    Debug.LogWarning(string.Format("Runner failed to get competitor with ID={0}", competitorInfo.Key));
	}
}
