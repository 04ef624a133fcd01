// The game's own bingo card thumbnail view (missing from the sources): only its Data, which the
// grid mediator fills, is used.
using System.Collections.Generic;
using strange.extensions.mediation.impl;

namespace BelnoRix.Gui
{
	public class BingoCardThumbnailView : View
	{
		/// <summary>
		/// One card and the view state of each of its races, in card order.
		/// </summary>
		public class Data
		{
			public IBingoCard BingoCard;
			public List<RaceViewState> RaceViewStates = new List<RaceViewState>();
		}
	}
}
