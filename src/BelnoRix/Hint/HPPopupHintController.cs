/*
 * Game-specific hint controller that turns the lobby's active game into hint groups. For each
 * activated game it switches on the group among "lobby", "bingo" and "atw" that matches the game's
 * bet type, if any, and switches the others off, so tagged hints appear only in their own game.
 */
using UnityEngine;
using UnityLibrary.Hint;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using BelnoRix.Gui;

namespace BelnoRix.Hint
{
    public class HPPopupHintController : PopupHintController<HPPopupHintController>
    {
        [SerializeField]
        private Lobby lobby;

        protected override void Awake()
        {
            base.Awake();
            InitSingletone(this);
            if (this.Check("lobby", lobby != null, LogType.Warning))
                lobby.GameActivated += OnGameActivated;
        }

        private void OnDestroy()
        {
            if (lobby != null)
                lobby.GameActivated -= OnGameActivated;
        }

        private void OnGameActivated(IGame game)
        {
            // A null game leaves the current groups as they are.
            if (game == null)
                return;
            SetGroupActivity("lobby", game != null && game.BetType == BetType.Lobby);
            SetGroupActivity("bingo", game != null && game.BetType == BetType.Bingo);
            SetGroupActivity("atw", game != null && game.BetType == BetType.AroundTheWorld);
        }
    }
}
