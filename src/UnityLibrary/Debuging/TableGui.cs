namespace UnityLibrary.Debuging
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityLibrary.Additions;
	
	/// <summary>
	/// Gui implementation for multiple data tables.
	/// </summary>
	public class TableGui : IGuiDebug
	{
		/// <summary>
		/// Gets inner tables.
		/// </summary>
		private Dictionary<IGuiDebug, UnityKeyValuePair<string, bool>> tablesToggles;

		/// <summary>
		/// Inits a new instance of the <see cref="TableGui"/> class.
		/// </summary>
		/// <param name="guiDebugs">Tables to show.</param>
		public TableGui(IEnumerable<KeyValuePair<IGuiDebug, string>> guiDebugs = null)
		{
			this.guiDebugs = guiDebugs;
		}

		/// <summary>
		/// Gets preffered GUI size on viewport.
		/// </summary>
		private Vector2 guiSizeHint = new Vector2(800f, 300f);
	
		/// <summary>
		/// Gets preffered GUI size on viewport.
		/// </summary>
		Vector2 IGuiDebug.GuiSizeHint
		{
			get
			{
				return this.guiSizeHint;
			}
		}
		
		/// <summary>
		/// Gets tables to show.
		/// </summary>
		IEnumerable<KeyValuePair<IGuiDebug, string>> guiDebugs = null;

		/// <summary>
		/// Sets tables to show.
		/// </summary>
		public IEnumerable<KeyValuePair<IGuiDebug, string>> GuiDebugs
		{
			set
			{
				this.guiDebugs = value;
			}
		}

		/// <summary>
		/// Draws GUI on viewport.
		/// </summary>
		/// <param name="viewport">Viewport</param>
		void IGuiDebug.UpdateGui(Rect viewport)
		{
			// Set viewport
			this.viewportSize = viewport.size;
			
			// Draw gui window
			GUI.Window(200, viewport, GuiWindowFunction, "Data:");
		}
		
		/// <summary>
		/// Gets scrolling vector.
		/// </summary>
		private Vector2 scrollVector = Vector2.zero;

		/// <summary>
		/// Gets toggle scrolling view vector.
		/// </summary>
		private Vector2 toggleScrollVector = Vector2.zero;

		/// <summary>
		/// Gets viewport size.
		/// </summary>
		private Vector2 viewportSize = Vector2.zero;

		/// <summary>
		/// Gets thoggle scrollbar width.
		/// </summary>
		private int barWidth = 70;

		/// <summary>
		/// Gets GUI window function.
		/// </summary>
		/// <param name="windowID"></param>
		private void GuiWindowFunction(int windowID)
		{
			// The toggles are built once, on the first window draw, because GUI.skin is only
			// available inside OnGUI. Changing GuiDebugs later has no effect.
			if (this.tablesToggles == null)
			{
				GUIContent gui = new GUIContent();

				this.tablesToggles = new Dictionary<IGuiDebug, UnityKeyValuePair<string, bool>>();
				if (this.guiDebugs != null)
				{
					foreach (var pair in this.guiDebugs)
					{
						// Null keys and duplicate keys are skipped; the first name given for a
						// table wins.
						if (pair.Key != null && !this.tablesToggles.ContainsKey(pair.Key))
						{
							var name = pair.Value;

							if (string.IsNullOrEmpty(name))
							{
								// With no name given, the first word of ToString is used. For
								// example, "Stats (Foo)" becomes "Stats".
								var lines = pair.Key.ToString().Split(new[] { ' ', '(' }, System.StringSplitOptions.RemoveEmptyEntries);
								name = lines.FirstOrDefault();
							}

							this.tablesToggles.Add(pair.Key, new UnityKeyValuePair<string, bool>(name, false));

							gui.text = name;
							// The bar widens to fit the longest name plus 25 px and never shrinks
							// below 70.
							this.barWidth = Mathf.CeilToInt(Mathf.Max(this.barWidth, GUI.skin.toggle.CalcSize(gui).x + 25f));
						}
					}
				}
			}
			
			// data toggles
			const float xOffset = 2f;
			const float yOffset = 20f;
			this.toggleScrollVector = GUI.BeginScrollView
				(
					new Rect(xOffset, yOffset, this.barWidth, this.viewportSize.y - yOffset - xOffset),
					this.toggleScrollVector,
					new Rect(0f, 0f, this.barWidth - 25, 30 * this.tablesToggles.Count())
				);
			
			float barLineYCounter = 0f;
			foreach (var pair in this.tablesToggles)
			{
				if (pair.Key != null)
				{
					if (GUI.Toggle(new Rect(0f, barLineYCounter, this.barWidth, 20f), pair.Value.Value, pair.Value.Key) != pair.Value.Value)
					{
						this.tablesToggles[pair.Key].Value = !pair.Value.Value;
						// The loop breaks because a dictionary value changed during enumeration;
						// only one toggle changes per draw.
						break;
					}

					barLineYCounter += 30f;
				}
			}

			GUI.EndScrollView();
			
			// data
			float yOffset2 = this.viewportSize.y - yOffset - xOffset - 25f;
			// Each enabled table takes a 310 px column. For example, 3 enabled tables make the
			// content 930 px wide.
			Rect position = new Rect(0f, 0f, 310 * this.tablesToggles.Count(p => p.Value.Value), yOffset2);
			
			int enabledCount = 0;
			this.guiSizeHint = Vector2.zero;
			foreach (var pair in this.tablesToggles)
			{
				if (pair.Key != null && pair.Value.Value)
				{
					this.guiSizeHint.x += pair.Key.GuiSizeHint.x + 10f;
					this.guiSizeHint.y = Mathf.Max(position.height, pair.Key.GuiSizeHint.y);
					
					++enabledCount;
				}
			}
			
			// The size hint never falls below 800 by 300.
			this.guiSizeHint.x = Mathf.Max(800f, this.guiSizeHint.x);
			this.guiSizeHint.y = Mathf.Max(300f, this.guiSizeHint.y);

			float viewportXSize = this.viewportSize.x - this.barWidth - 6f;
			this.scrollVector = GUI.BeginScrollView(
				new Rect(this.barWidth + 4, yOffset, viewportXSize, this.viewportSize.y - yOffset - xOffset),
				this.scrollVector,
				position);

			// draw enabled tables
			float tableXCounter = 5f;
			foreach (var pair in this.tablesToggles)
			{
				if (pair.Key != null && pair.Value.Value)
				{
					// A single enabled table fills the whole view width; with more than one, each
					// gets 304 px.
					pair.Key.UpdateGui(new Rect(tableXCounter, 0f, enabledCount > 1 ? 304f : viewportXSize - 10f, this.viewportSize.y - 2f - 20f - 20f));
					tableXCounter += 310f;
				}
			}
			
			GUI.EndScrollView();
		}
	}
}
