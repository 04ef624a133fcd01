/*
 * WeatherRecord is a named record holding a sprite name and a skybox template name, both exposed
 * read-only through Info; WeatherTable only names its atlas-backed GUI table "Weathers".
 */
using System;
using UnityEngine;
using UnityLibrary.Tables;
using UnityLibrary.Debuging;

namespace BelnoRix
{
	[Serializable]
	public sealed class WeatherRecord : BaseNamedRecord<WeatherRecord, WeatherRecord.Info>, IGuiDebug
	{
		public class Info : BaseNamedRecord<WeatherRecord, Info>.Info
		{
			public string SpriteName
			{
				get { return record.spriteName; }
			}

			public string SkyboxTemplate
			{
				get { return record.skyboxTemplate; }
			}

			public Info(WeatherRecord record) : base(record)
			{
			}
		}

		[SerializeField]
		private string spriteName = string.Empty;
		[SerializeField]
		private string skyboxTemplate = string.Empty;

		/// <summary>
		/// The width follows the measured label text after each UpdateGui call; the height stays
		/// 20.
		/// </summary>
		private Vector2 guiSizeHint = new Vector2(300, 20);

		public WeatherRecord()
		{
			info = new Info(this);
		}

		#region IGuiDebug implementation

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			GUIContent guiText = new GUIContent();
			// Null names print as ---, but the string.Empty defaults print as empty quotes, since
			// only null is replaced.
			guiText.text = string.Format("{0}) name = '{1}'; icon = '{2}'; skyboxTemplate = '{3}'", id, name, (spriteName != null ? spriteName : "---"), (skyboxTemplate != null ? skyboxTemplate : "---"));
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiText).x);
			GUI.Label(viewport, guiText.text);
		}

		#endregion
	}

	public sealed class WeatherTable : ScriptableObjectGUITableWithAtlas<WeatherRecord, WeatherRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "Weathers"; }
		}
	}
}
