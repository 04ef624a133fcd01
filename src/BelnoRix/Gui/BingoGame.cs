/*
 * Bingo game controller paired with BingoGameView. It reports BetType.Bingo and decides race
 * availability through BingoGameView.IsRaceEnabled, using the race record, all bet records and
 * injected services. It clears the bingo card table when the game is freed. The serialized friends
 * loader is handed to the view just before it is shown, unless the view already has one.
 */
using System;

using UnityEngine;

using strange.extensions.context.api;

using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
    public class BingoGame : GameBase<BingoGameView>
    {
        [SerializeField]
        private FriendsLoader friendsLoader;

        protected override void Awake()
        {
            base.Awake();

            this.Check("friendsLoader", this.friendsLoader != null, LogType.Warning);

        }

        protected override void ShowGame(float updateDelay)
        {
			if (this.friendsLoader != null && this.gameView != null && this.gameView.FriendsLoader == null)
			{
				this.gameView.FriendsLoader = this.friendsLoader;
			}

			base.ShowGame(updateDelay);
        }

        public override BetType BetType
        {
            get { return BetType.Bingo; }
        }

		public override bool IsRaceEnabled(ISportEventKey eventKey)
		{
			return BingoGameView.IsRaceEnabled(
				Tables.GetRecord<IRaceInfo>(eventKey),
                Tables.GetRecords<BetRecord.Info>(),
                this.RacecourseContextsManager,
				DateTimeProvider,
				Constants
			);
		}

        public override void ShowAndResetView(Action onFinish)
        {
            if (gameView != null)
            {
                gameView.ShowAndResetView(onFinish);
            }
        }

        public override void Free(bool otherGameActivated)
        {
            base.Free(otherGameActivated);

            // Cards are dropped on every Free, including when another game is being activated.
            Tables.GetTable<BingoCardTable>().Clear();
        }
    }
}
