/*
 * Provides an in-game panel for editing Unity's QualitySettings, holding the edits in private
 * fields until the user confirms them. The constructor copies the live settings into those fields
 * through Reset and builds combo boxes that map each allowed value to a label. Each UpdateGui call
 * draws a captioned scroll view in which GUIExtensions helpers edit the fields by reference. Below
 * it sit an Apply button, which writes the fields back, and a Cancel button, which re-reads them;
 * both are enabled only in a pass where some helper returned true. The fields are the state shared
 * between drawing, Apply and Reset.
 */
using UnityEngine;
using UnityLibrary.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace UnityLibrary.Debuging
{
    /// <summary>
    /// Quality settings graphical interface
    /// </summary>
    public class QualitySettingsGui : IGuiDebug
    {
        /// <summary>
        /// Gets the GUI size hint.
        /// </summary>
        /// <value>The size hint.</value>
        public Vector2 GuiSizeHint
        {
            // The size is only reported to callers; the drawing code sizes itself from the
            // viewport it is handed.
            get { return guiSizeHint; }
        }

        /// <summary>
        /// Gets or sets the caption of the gui
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
        {
            // The caption is also measured in GuiWindowFunction to set the minimum content width,
            // so a long caption widens the scroll content.
            get { return caption; }
            set { caption = value; }
        }

        #region QualitySettings values
        /// <summary>
        /// The quality level.
        /// </summary>
        private int qualityLevel;

        /// <summary>
        /// The pixel light count.
        /// </summary>
        private int pixelLightCount;

        /// <summary>
        /// The anisotropic filtering.
        /// </summary>
        private AnisotropicFiltering anisotropicFiltering;

        /// <summary>
        /// The anti aliasing.
        /// </summary>
        private int antiAliasing;

        /// <summary>
        /// The master texture limit.
        /// </summary>
        private int masterTextureLimit;

        /// <summary>
        /// The realtime reflection probes.
        /// </summary>
        private bool realtimeReflectionProbes;

        /// <summary>
        /// The billboards face camera position.
        /// </summary>
        private bool billboardsFaceCameraPosition;

        /// <summary>
        /// The shadow projection.
        /// </summary>
        private ShadowProjection shadowProjection;

        /// <summary>
        /// The shadow distance.
        /// </summary>
        private float shadowDistance;

        /// <summary>
        /// The shadow cascades.
        /// </summary>
        private int shadowCascades;

        /// <summary>
        /// The blend weights.
        /// </summary>
        private BlendWeights blendWeights;

        /// <summary>
        /// The v sync count.
        /// </summary>
        private int vSyncCount;

        /// <summary>
        /// The lodBias.
        /// </summary>
        private float lodBias;

        /// <summary>
        /// The maximum lod level.
        /// </summary>
        private int maximumLODLevel;

        /// <summary>
        /// The particle raycast budget.
        /// </summary>
        private int particleRaycastBudget;

        /// <summary>
        /// The soft vegetation.
        /// </summary>
        private bool softVegetation;

        /// <summary>
        /// The maximum of queued frames.
        /// </summary>
        private int maxQueuedFrames;
        #endregion

        #region render settings
        /// <summary>
        /// The quality level cb box.
        /// </summary>
        private GuiComboBox<int> qualityLevelCBox;

        /// <summary>
        /// The texture limit cb box.
        /// </summary>
        private GuiComboBox<int> textureLimitCBox;

        /// <summary>
        /// The anisotropic filtering c box.
        /// </summary>
        private GuiComboBox<AnisotropicFiltering> anisotropicFilteringCBox;

        /// <summary>
        /// The anti aliasing c box.
        /// </summary>
        private GuiComboBox<int> antiAliasingCBox;

        /// <summary>
        /// The shadow projection c box.
        /// </summary>
        private GuiComboBox<ShadowProjection> shadowProjectionCBox;

        /// <summary>
        /// The shadow cascades c box.
        /// </summary>
        private GuiComboBox<int> shadowCascadesCBox;

        /// <summary>
        /// The blend weights c box.
        /// </summary>
        private GuiComboBox<BlendWeights> blendWeightsCBox;

        /// <summary>
        /// The v sync count c box.
        /// </summary>
        private GuiComboBox<int> vSyncCountCBox;
        #endregion

        /// <summary>
        /// The gui caption.
        /// </summary>
        private string caption = "Quality";

        /// <summary>
        /// The size of the GUI window.
        /// </summary>
        private Vector2 guiSizeHint = new Vector2(200, 300);

        /// <summary>
        /// The content height.
        /// </summary>
        private float contentHeight = 0;

        /// <summary>
        /// The scroll vector.
        /// </summary>
        private Vector2 scrollVector = Vector2.zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="QualitySettingsGui"/> class.
        /// </summary>
        public QualitySettingsGui()
        {
            // The fields must hold the live settings before the first draw, because each row
            // starts from its field's value.
            Reset();

            // create quality level combobox
            Dictionary<int, GUIContent> qualityLevels = new Dictionary<int, GUIContent>();
            // Combo keys are positions in QualitySettings.names, the same indices that
            // GetQualityLevel returns and SetQualityLevel takes, so a chosen key can be applied as
            // it is.
            string[] names = QualitySettings.names;
            for (int i = 0; i < names.Count(); ++i)
                qualityLevels.Add(i, new GUIContent(names[i]));
            qualityLevelCBox = new GuiComboBox<int>(qualityLevels);

            // create texture limit combobox
            Dictionary<int, GUIContent> textureLimits = new Dictionary<int, GUIContent>
            {
                { 0, new GUIContent("Full Res") },
                { 1, new GUIContent("Half Res") },
                { 2, new GUIContent("Quarter Res") },
                { 3, new GUIContent("Eighth Res") }
            };
            // Keys are masterTextureLimit values, where each step halves texture resolution, so 2
            // means a quarter of full size.
            textureLimitCBox = new GuiComboBox<int>(textureLimits);

            // create anisotropic filtering combobox
            Dictionary<AnisotropicFiltering, GUIContent> anisotropicFiltering = new Dictionary<AnisotropicFiltering, GUIContent>
            {
                { AnisotropicFiltering.Disable, new GUIContent("Disabled") },
                { AnisotropicFiltering.Enable, new GUIContent("Per Texture") },
                { AnisotropicFiltering.ForceEnable, new GUIContent("Forced On") }
            };
            // Enable leaves anisotropic filtering to each texture's own setting, while ForceEnable
            // turns it on for all textures.
            anisotropicFilteringCBox = new GuiComboBox<AnisotropicFiltering>(anisotropicFiltering);

            // create anti aliasing combobox
            Dictionary<int, GUIContent> antiAliasing = new Dictionary<int, GUIContent>
            {
                { 0, new GUIContent("Disabled") },
                { 2, new GUIContent("2x") },
                { 4, new GUIContent("4x") },
                { 8, new GUIContent("8x") }
            };
            // Keys are MSAA sample counts rather than positions, so only 0, 2, 4 and 8 can be
            // picked here.
            antiAliasingCBox = new GuiComboBox<int>(antiAliasing);

            // create shadow projection combobox
            Dictionary<ShadowProjection, GUIContent> shadowProjection = new Dictionary<ShadowProjection, GUIContent>
            {
                { ShadowProjection.CloseFit, new GUIContent("Close Fit") },
                { ShadowProjection.StableFit, new GUIContent("Stable Fit") }
            };
            shadowProjectionCBox = new GuiComboBox<ShadowProjection>(shadowProjection);

            // create shadow cascades combobox
            Dictionary<int, GUIContent> shadowCascades = new Dictionary<int, GUIContent>
            {
                { 1, new GUIContent("No Cascades") },
                { 2, new GUIContent("Two Cascades") },
                { 4, new GUIContent("Four Cascades") }
            };
            // Keys are the cascade counts that shadowCascades takes, not list indices.
            shadowCascadesCBox = new GuiComboBox<int>(shadowCascades);

            // create blend weights combobox
            Dictionary<BlendWeights, GUIContent> blendWeights = new Dictionary<BlendWeights, GUIContent>
            {
                { BlendWeights.OneBone, new GUIContent("1 Bone") },
                { BlendWeights.TwoBones, new GUIContent("2 Bone") },
                { BlendWeights.FourBones, new GUIContent("4 Bone") }
            };
            // The value is the number of bones that may influence each skinned vertex.
            blendWeightsCBox = new GuiComboBox<BlendWeights>(blendWeights);

            // create vsync combobox
            Dictionary<int, GUIContent> vSyncCount = new Dictionary<int, GUIContent>
            {
                { 0, new GUIContent("Don't Sync") },
                { 1, new GUIContent("Every V Blank") },
                { 2, new GUIContent("Every Second V Blank") }
            };
            // 0 turns vertical sync off; 1 and 2 wait for one or two vertical blanks per frame.
            vSyncCountCBox = new GuiComboBox<int>(vSyncCount);
        }

        ///<see cref="IGuiDebug.UpdateGui"/>
        public void UpdateGui(Rect viewport)
        {
            // draw background
            GUI.Box(viewport, string.Empty);
            // The background box is drawn first so the caption, scroll view and buttons lie on top
            // of it.
            GuiWindowFunction(viewport);
        }

        /// <summary>
        /// Resets QualitySettings
        /// </summary>
        private void Reset()
        {
            // Copies every setting the panel edits from QualitySettings and so discards unapplied
            // edits. It runs at construction, on Cancel and after a quality level switch.
            qualityLevel = QualitySettings.GetQualityLevel();
            pixelLightCount = QualitySettings.pixelLightCount;
            masterTextureLimit = QualitySettings.masterTextureLimit;
            anisotropicFiltering = QualitySettings.anisotropicFiltering;
            antiAliasing = QualitySettings.antiAliasing;
            realtimeReflectionProbes = QualitySettings.realtimeReflectionProbes;
            billboardsFaceCameraPosition = QualitySettings.billboardsFaceCameraPosition;
            shadowProjection = QualitySettings.shadowProjection;
            shadowDistance = QualitySettings.shadowDistance;
            shadowCascades = QualitySettings.shadowCascades;
            blendWeights = QualitySettings.blendWeights;
            vSyncCount = QualitySettings.vSyncCount;
            lodBias = QualitySettings.lodBias;
            maximumLODLevel = QualitySettings.maximumLODLevel;
            particleRaycastBudget = QualitySettings.particleRaycastBudget;
            softVegetation = QualitySettings.softVegetation;
            maxQueuedFrames = QualitySettings.maxQueuedFrames;
        }

        /// <summary>
        /// Applies all changes
        /// </summary>
        private void Apply()
        {
            // Switching level installs that level's whole preset, so any other pending edits are
            // dropped in this branch. To change both, apply the level first and then the
            // individual rows.
            if (qualityLevel != QualitySettings.GetQualityLevel())
            {
                QualitySettings.SetQualityLevel(qualityLevel);
                // Re-reading loads the preset values the new level just set, so the rows show what
                // is now in effect.
                Reset();
            }
            else
            {
                // With the level unchanged, every field is written back, including untouched ones,
                // which still hold what Reset last read.
                QualitySettings.pixelLightCount = pixelLightCount;
                QualitySettings.masterTextureLimit = masterTextureLimit;
                QualitySettings.anisotropicFiltering = anisotropicFiltering;
                QualitySettings.antiAliasing = antiAliasing;
                QualitySettings.realtimeReflectionProbes = realtimeReflectionProbes;
                QualitySettings.billboardsFaceCameraPosition = billboardsFaceCameraPosition;
                QualitySettings.shadowProjection = shadowProjection;
                QualitySettings.shadowDistance = shadowDistance;
                QualitySettings.shadowCascades = shadowCascades;
                QualitySettings.blendWeights = blendWeights;
                QualitySettings.vSyncCount = vSyncCount;
                QualitySettings.lodBias = lodBias;
                QualitySettings.maximumLODLevel = maximumLODLevel;
                QualitySettings.particleRaycastBudget = particleRaycastBudget;
                QualitySettings.softVegetation = softVegetation;
                QualitySettings.maxQueuedFrames = maxQueuedFrames;
            }
        }

        /// <summary>
        /// Gui window function.
        /// </summary>
        /// <param name="viewport">Viewport.</param>
        private void GuiWindowFunction(Rect viewport)
        {
            // width of scroll content and height of contents in window
            Rect screenRect = new Rect(0, 0, Mathf.Max(80, GUI.skin.label.CalcSize(new GUIContent(Caption)).x), contentHeight);

            // draw caption
            float width = viewport.width - 4, height = viewport.height - 4 - 22 - 25 - 2;
            // The caption is centred in a 22-unit strip, and the previous alignment is put back
            // right away because GUI.skin is shared with all other GUI code.
            TextAnchor tempAnchor = GUI.skin.label.alignment;
            GUI.skin.label.alignment = TextAnchor.UpperCenter;
            GUI.Label(new Rect(viewport.x + 2, viewport.y + 2, width, 22), Caption);
            GUI.skin.label.alignment = tempAnchor;

            // The scroll area height is the viewport minus 2-unit margins at top and bottom, the
            // 22-unit caption, the 25-unit button row and a 2-unit gap; a 300-unit viewport gives
            // 245. The 17 units for a vertical scrollbar are reserved only when the content is
            // taller than that.
            int scrollThickness = height < contentHeight ? 17 : 0;
            // Content is made at least as wide as the scroll area, then narrowed by the scrollbar
            // width so that rows do not slide under the bar.
            screenRect.width = Mathf.Max(screenRect.width, width);
            screenRect.width -= scrollThickness;
            // The scroll offset is kept in a field so the scroll position carries over from one
            // pass to the next.
            scrollVector = GUI.BeginScrollView(new Rect(viewport.x + 2, viewport.y + 2 + 22, width, height), 
                                                scrollVector, 
                                                screenRect);

            // here comes window value layout implementation

            bool changed = false;
            // Rows are laid out bottom-up: pos starts near the bottom of the content and drops 30
            // units per row. So the first row drawn, Max Queued Frames, appears lowest and Quality
            // Level appears at the top.
            float pos = contentHeight - 30;

            // Each helper takes the field by reference plus the live QualitySettings value; a true
            // return marks this pass as changed, which enables Apply and Cancel below.
            if (GUIExtensions.GetInt(new Rect(10, pos, screenRect.width - 10, 25), "Max Queued Frames", ref maxQueuedFrames, QualitySettings.maxQueuedFrames))
                changed = true;

            pos -= 30;
            if (GUIExtensions.GetToggle(new Rect(10, pos, screenRect.width - 10, 25), "Soft Vegetation", ref softVegetation, QualitySettings.softVegetation))
                changed = true;

            pos -= 30;
            if (GUIExtensions.GetInt(new Rect(10, pos, screenRect.width - 10, 25), "Soft Particles", ref particleRaycastBudget, QualitySettings.particleRaycastBudget))
                changed = true;

            pos -= 30;
            if (GUIExtensions.GetInt(new Rect(10, pos, screenRect.width - 10, 25), "Maximum LOD Level", ref maximumLODLevel, QualitySettings.maximumLODLevel))
                changed = true;
         
            pos -= 30;
            if (GUIExtensions.GetFloat(new Rect(10, pos, screenRect.width - 10, 25), "LOD Bias", ref lodBias, QualitySettings.lodBias))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetPopup(vSyncCountCBox, new Rect(10, pos, screenRect.width - 10, 25), "V Sync Count", ref vSyncCount, QualitySettings.vSyncCount))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetPopup(blendWeightsCBox, new Rect(10, pos, screenRect.width - 10, 25), "Blend Weights", ref blendWeights, QualitySettings.blendWeights))
                changed = true;
            
            // A heading is drawn after the rows it labels, so in this bottom-up order it sits
            // above them; this one heads Blend Weights down to Max Queued Frames.
            pos -= 30;
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            GUI.skin.label.fontStyle = FontStyle.Italic;
            GUI.Label(new Rect(0, pos, screenRect.width, 25), "Other:");
            pos -= 30;
            GUI.skin.label.fontStyle = FontStyle.Normal;

            if (GUIExtensions.GetPopup(shadowCascadesCBox, new Rect(10, pos, screenRect.width - 10, 25), "Shadow Cascades", ref shadowCascades, QualitySettings.shadowCascades))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetFloat(new Rect(10, pos, screenRect.width - 10, 25), "Shadow Distance", ref shadowDistance, QualitySettings.shadowDistance))
                changed = true;

            pos -= 30;
            if (GUIExtensions.GetPopup(shadowProjectionCBox, new Rect(10, pos, screenRect.width - 10, 25), "Shadow Projection", ref shadowProjection, QualitySettings.shadowProjection))
                changed = true;

            // Heads Shadow Projection, Shadow Distance and Shadow Cascades, which are drawn just
            // before it.
            pos -= 30;
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            GUI.skin.label.fontStyle = FontStyle.Italic;
            GUI.Label(new Rect(0, pos, screenRect.width, 25), "ShowShadows:");
            pos -= 30;
            GUI.skin.label.fontStyle = FontStyle.Normal;

            if (GUIExtensions.GetToggle(new Rect(10, pos, screenRect.width - 10, 25), "Billboards Face Camera Pos.", ref billboardsFaceCameraPosition, QualitySettings.billboardsFaceCameraPosition))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetToggle(new Rect(10, pos, screenRect.width - 10, 25), "Realtime Reflection Probes", ref realtimeReflectionProbes, QualitySettings.realtimeReflectionProbes))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetPopup(antiAliasingCBox, new Rect(10, pos, screenRect.width - 10, 25), "Anti Aliasing", ref antiAliasing, QualitySettings.antiAliasing))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetPopup(anisotropicFilteringCBox, new Rect(10, pos, screenRect.width - 10, 25), "Anisotropic Textures", ref anisotropicFiltering, QualitySettings.anisotropicFiltering))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetPopup(textureLimitCBox, new Rect(10, pos, screenRect.width - 10, 25), "Texture Quality", ref masterTextureLimit, QualitySettings.masterTextureLimit))
                changed = true;
            
            pos -= 30;
            if (GUIExtensions.GetInt(new Rect(10, pos, screenRect.width - 10, 25), "Pixel Light Count", ref pixelLightCount, QualitySettings.pixelLightCount))
                changed = true;

            // Heads Pixel Light Count down to Billboards Face Camera Pos., which are drawn just
            // before it.
            pos -= 30;
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            GUI.skin.label.fontStyle = FontStyle.Italic;
            GUI.Label(new Rect(0, pos, screenRect.width, 25), "Rendering:");
            pos -= 30;
            GUI.skin.label.fontStyle = FontStyle.Normal;

            // Unlike the indented rows, this row starts at x 0 and spans the full content width.
            // It compares against GetQualityLevel because the level is read through a method
            // rather than a property.
            if (GUIExtensions.GetPopup(qualityLevelCBox, new Rect(0, pos, screenRect.width, 25), "Quality Level", ref qualityLevel, QualitySettings.GetQualityLevel(), 190))
                changed = true;
            
            pos -= 30;

            // contentHeight becomes the distance pos moved in this pass: 20 steps of 30, so 600.
            // On the first pass it starts at 0 and rows land between -30 and -600, out of view.
            // From the next pass on they run from 0 (Quality Level) to 570 (Max Queued Frames).
            contentHeight = Mathf.Abs(pos - (contentHeight - 30));

            // here ends
            GUI.EndScrollView();

            bool oldState = GUI.enabled;
            // The buttons are disabled unless a row reported a change in this same pass. The
            // earlier enabled state is restored afterwards so that later GUI code is unaffected.
            GUI.enabled = changed;

            // The two buttons share the content width with a 5-unit gap; for example, a width of
            // 196 gives 95.5 each.
            float buttonWidth = ((width) - 5) / 2;
            // The buttons sit 2 units below the scroll area, which is the gap already reserved
            // when height was computed.
            if (GUI.Button(new Rect(viewport.x + 2, viewport.y + 2 + 22 + height + 2, buttonWidth, 25), "Apply"))
                Apply();
            // Cancel drops pending edits by re-reading every setting from QualitySettings.
            if (GUI.Button(new Rect(viewport.x + 2 + buttonWidth + 5, viewport.y + 2 + 22 + height + 2, ((width) - 5) / 2, 25), "Cancel"))
                Reset();

            GUI.enabled = oldState;
        }
    }
}
