/*
 * Adds jockey silks to the base competitor view. Once the base has drawn number, name and icon, it
 * fetches the horse record for the competitor key, resolves shirt and cap colours and a silks
 * mask, and writes them into the coloration material. Each lookup that fails logs a warning and
 * keeps a fallback: white for either colour, or no new stencil texture.
 */
using UnityEngine;

using strange.extensions.mediation.impl;

using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

using BelnoRix;

public class InplayJumpingCompetitorView : InplayCompetitorViewBase
{
    protected override void UpdateView(ICompetitorInfo competitorInfo)
    {
        // The base runs first so colorationMaterial is already set before the silks are written
        // into it.
        base.UpdateView(competitorInfo);

        // Stops here for a null competitor, after the base has switched to the placeholder.
        if (Tables == null || competitorInfo == null)
            return;

        HorseCompetitorRecord.Info horse = Tables.GetRecord<HorseCompetitorRecord.Info>(competitorInfo.Key);

        if (horse != null)
        {
            var shirtColor = Color.white;
            var capColor = Color.white;
            var colorMaskTexture = default(Texture);
            // The shirt record's Id drives the mask choice below. It keeps -1 when that record is
            // absent, so the normal mask is used.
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
                // Falls back to the texture's material when the base found no coloration record
                // and so captured none.
                Material m = colorationMaterial ?? colorationTexture.material;

                if (m != null)
                {
                    // Colours are written even without a mask, so a missing silks record still
                    // tints the previous stencil.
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
