namespace UnityLibrary.Debugging
{
	using UnityEngine;
	using UnityLibrary.Extensions;

	/// <summary>
	/// Shows application version stored in file.
	/// </summary>
	public sealed class VersionIndicator : MonoBehaviour
	{
		/// <summary>
		/// File with version.
		/// </summary>
		[SerializeField]
		private TextAsset file;

		/// <summary>
		/// File max length.
		/// </summary>
		private const int maxLength = 100;

		/// <summary>
		/// Default version text.
		/// </summary>
		[SerializeField]
		private string defaultVersion = "---";

		/// <summary>
		/// Version label pattern.
		/// </summary>
		[SerializeField]
		private string versionTemplate = "Version {0}";

		/// <summary>
		/// Font size.
		/// </summary>
		[SerializeField]
		private int fontSize = 13;

		/// <summary>
		/// Font.
		/// </summary>
		[SerializeField]
		public Font font;

		/// <summary>
		/// Font color.
		/// </summary>
		[SerializeField]
		public Color textColor = Color.white;

		/// <summary>
		/// Font style.
		/// </summary>
		[SerializeField]
		public FontStyle fontStyle = FontStyle.Bold;

		/// <summary>
		/// Text aligment.
		/// </summary>
		[SerializeField]
		private TextAnchor anchor = TextAnchor.LowerRight;

		/// <summary>
		/// Version label shift from edge.
		/// </summary>
		[SerializeField]
		private Vector2 shift = new Vector2(-4f, -17f);

		/// <summary>
		/// If shadow is enabled.
		/// </summary>
		[SerializeField]
		public bool shadow = true;

		/// <summary>
		/// Shadow color.
		/// </summary>
		[SerializeField]
		public Color shadowColor = new Color(0f, 0f, 0f, 0.65f);
	
		/// <summary>
		/// Shadow distance.
		/// </summary>
		[SerializeField]
		public Vector2 shadowDistance = new Vector2(0f, 2f);

		/// <summary>
		/// Version string.
		/// </summary>
		private string version = string.Empty;

		/// <summary>
		/// Overridens method.
		/// </summary>
		private void Awake()
		{
			// Outside debug mode nothing is prepared and OnGUI draws nothing.
			if (!DebugManager.IsDebugMode)
			{
				return;
			}

			this.fontSize = System.Math.Max(1, this.fontSize);

			string versionText = this.defaultVersion;
			
			if (this.file != null)
			{
				string fileData = this.file.text;
				
				if (fileData.Length > 0)
				{
					// The version text is cut to 100 characters, so a large file cannot flood the
					// label.
					versionText = fileData.Substring(0, System.Math.Min(fileData.Length, maxLength));
				}
				else
				{
					this.LogWarning(string.Format("VersionIndicator failed to read '{0}' version file due to file is empty", this.file.name));
				}
			}
			
			this.version = string.IsNullOrEmpty(this.versionTemplate) ? versionText : string.Format(this.versionTemplate, versionText);
			
			// Only trailing newline characters are trimmed; a carriage return stays.
			this.version = this.version.TrimEnd('\n');
		}

		/// <summary>
		/// IMGUI method.
		/// </summary>
		private void OnGUI()
		{
			if (!DebugManager.IsDebugMode)
			{
				return;
			}

			GUIStyle style = new GUIStyle(GUI.skin.label)
			{
				alignment = this.anchor,
				fontSize = this.fontSize,
				fontStyle = fontStyle
			};

			if (this.font != null)
			{
				style.font = this.font;
			}

			// The skin label style is swapped in and restored afterwards, so other IMGUI code
			// keeps its own style.
			GUIStyle oldStyle = GUI.skin.label;
			GUI.skin.label = style;
			
			if (this.shadow)
			{
				// The shadow is drawn first so the main text is painted on top of it.
				this.DrawLabel(this.version, this.shadowColor, this.shadowDistance);
			}
			
			this.DrawLabel(this.version, this.textColor, Vector2.zero);

			GUI.skin.label = oldStyle;
		}
		
		/// <summary>
		/// Draws label
		/// </summary>
		/// <param name="text">Text.</param>
		/// <param name="color">Text color.</param>
		/// <param name="displacement">Displacement.</param>
		private void DrawLabel(string text, Color color, Vector2 displacement)
		{
			TextAnchor prevAnchor = GUI.skin.label.alignment;
			GUI.skin.label.alignment = this.anchor;
			GUI.color = color;
			// The rect covers the whole screen, so the anchor places the text at a screen edge and
			// the shift nudges it from there.
			GUI.Label(new Rect(this.shift.x + displacement.x, this.shift.y + displacement.y, Screen.width, Screen.height), text);
			GUI.skin.label.alignment = prevAnchor;
		}
	}
}
