/*
 * Paints jockey silks on top of the base competitor view. It takes the horse record for the
 * competitor's key, then looks up shirt colour, cap colour and the silks mask, and sets them on
 * the coloration material as _StencilTex1, _Color1 and _Color2. Missing records only log warnings:
 * colours default to white and the stencil stays as it was.
 */
using UnityEngine;

using strange.extensions.mediation.impl;

using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

using BelnoRix;

public class InplayTrottingCompetitorView : InplayCompetitorViewBase
{
    protected override void UpdateView(ICompetitorInfo competitorInfo)
    {
        // Calling the base first handles the placeholder and may capture colorationMaterial, which
        // the silks code below reuses.
        base.UpdateView(competitorInfo);

        // With no tables or no competitor there is nothing to paint; the base has already handled
        // the null case.
        if (Tables == null || competitorInfo == null)
            return;

        HorseCompetitorRecord.Info horse = Tables.GetRecord<HorseCompetitorRecord.Info>(competitorInfo.Key);

        if (horse != null)
        {
            var shirtColor = Color.white;
            var capColor = Color.white;
            var colorMaskTexture = default(Texture);
            // Holds the shirt colour record's Id for the mask choice; -1 marks that no shirt
            // colour was found.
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
                // The base's captured material is preferred; without a coloration record the
                // texture's own material is used instead.
                Material m = colorationMaterial ?? colorationTexture.material;

                if (m != null)
                {
                    if (colorMaskTexture != null)
                        m.SetTexture("_StencilTex1", colorMaskTexture);
                    m.SetColor("_Color1", shirtColor);
                    m.SetColor("_Color2", capColor);
                }

                // Refreshes the texture after the material changes so the new colours are drawn.
                colorationTexture.Update();
            }
        }
        else
            Debug.LogWarning(string.Format("Runner failed to get competitor with ID={0}", competitorInfo.Key));
    }
}
