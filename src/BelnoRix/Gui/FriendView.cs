/*
 * Shows one row of a social-user list, with its rank, game stats, medal and selection toggle set
 * by a ViewMode. Show stores the mode, index and selection, then calls UpdateView. UpdateView
 * returns early if the object is inactive or clipped. Otherwise it calls UpdateLevel, which fills
 * and shows the stat labels only in Simple mode, and then sets the button, toggle and medals for
 * the mode. SetSelection changes only Invitable rows. OnClick, the NGUI click message, raises
 * Clicked for all rows except Invited ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.SocialService;
using SocialUser = UnityLibrary.SocialService.ISocialUser;

namespace BelnoRix.Gui
{
    public class FriendView : SocialUserView
    {
        /// <summary>
        /// Format for the rank label. It receives the place, or index + 1, so "{0}." with index 0
        /// gives "1.".
        /// </summary>
        [SerializeField]
        private string indexTemplate = "{0}.";
        [SerializeField]
        private UILabel indexLabel;
        [SerializeField]
        private UIToggle selectedToggle;
        [SerializeField]
        private UILabel levelLabel;
        [SerializeField]
        private UILabel coinsLabel;
        [SerializeField]
        private UILabel winRatioLabel;
        /// <summary>
        /// Wins over bets with a rounded percentage, e.g. 3 wins of 4 bets gives "3/4 = 75%".
        /// </summary>
        private readonly string winRatioTemplate = "{0}/{1} = {2}%";
        [SerializeField]
        private UILabel bingoWinCountLabel;
        [SerializeField]
        private UILabel awScoreLabel;
        [SerializeField]
        private UILabel awStageLabel;
        [SerializeField]
        private List<GameObject> medals = new List<GameObject>();

        /// <summary>
        /// Label text as set in the scene, saved in Awake and shown again when the user has no
        /// matching score.
        /// </summary>
        private string defaultLevelValue;
        private string defaulCoinsValue;
        private UIButton button;

        /// <summary>
        /// Invitable rows enable the button and show the toggle. Invited rows ignore clicks. Only
        /// Simple rows show stats and medals.
        /// </summary>
        public enum ViewMode
        {
            Invitable,
            Invited,
            Simple
        }

        public event Action<FriendView> Clicked;

        protected override void Awake()
        {
            base.Awake();

            // Saved before any Show overwrites the labels, so the scene text stays available as a
            // fallback.
            defaultLevelValue = levelLabel != null ? levelLabel.text : string.Empty;
            defaulCoinsValue = coinsLabel != null ? coinsLabel.text : string.Empty;

            this.Check("indexTemplate", !string.IsNullOrEmpty(indexTemplate), LogType.Error);

            // This can be null, and every use below checks for that.
            button = GetComponent<UIButton>();
        }

        private ViewMode viewMode;
        private bool selected;
        /// <summary>
        /// Stays -1 until Show supplies a real position.
        /// </summary>
        private int index = -1;

        public void Show(SocialUser user, ViewMode viewMode, int index, bool selected, string myId)
        {
            // The object must be active first, because UpdateView returns early on an inactive
            // object.
            gameObject.SetActive(true);
            base.Show(user, myId);

            this.viewMode = viewMode;
            this.index = index;
            this.selected = selected;

            UpdateView();
        }

        public override void Hide()
        {
            base.Hide();

			// Clears the check so a hidden row does not keep a selected state on its toggle.
			if (selectedToggle != null)
				selectedToggle.value = false;
        }

        public void SetSelection(bool selected)
        {
            // Selection only counts for Invitable rows. For other modes the stored flag is left
            // unchanged and nothing is redrawn.
            if (viewMode != ViewMode.Invitable)
                return;
            this.selected = selected;
            UpdateView();
        }

        private void OnClick()
        {
            // Invited rows swallow the click. Invitable and Simple rows raise Clicked.
            if (viewMode == ViewMode.Invited)
                return;
            UnityLibrary.Additions.EventSender.SendEvent(Clicked, this);
        }

        /// <summary>
        /// Reads each named integer score from the user and sets the matching labels. It returns
        /// whether a place is known, which UpdateView uses to decide whether a medal may be shown.
        /// Only Simple mode reads scores; other modes hide every stat label and return false.
        /// </summary>
        private bool UpdateLevel(int index)
        {
            // Despite its name, this flag is set when the user has a "score" value. That value
            // feeds the level label.
            bool hasIndex = false;
            long level = 0;
            bool hasCoins = false;
            long coins = 0;
            // This is set when either "betCount" or "winCount" exists, so the ratio label appears
            // if only one of them is present.
            bool hasWintCount = false;
            long betCount = 0;
            long winCount = 0;
            bool hasBingoWinCount = false;
            long bingoWinCount = 0;
            bool hasAwScore = false;
            long awScore = 0;
            bool hasAwStage = false;
            long awStage = 0;
            bool hasPlace = false;
            long place = 0;

            if (viewMode == ViewMode.Simple)
            {
                if (user != null)
                {
                    bool hasLevel;
                    {
                        long tmp = user.GetIntScore("score", out hasLevel);
                        if (hasLevel)
                        {
                            hasIndex = true;
                            level = tmp;
                        }
                    }
                    {
                        long tmp = user.GetIntScore("coins", out hasCoins);
                        if (hasCoins)
                        {
                            hasCoins = true;
                            coins = tmp;
                        }
                    }
                    {
                        long tmp = user.GetIntScore("betCount", out hasWintCount);
                        if (hasWintCount)
                        {
                            hasWintCount = true;
                            betCount = tmp;
                        }
                    }
                    {
                        bool hasWinCount;
                        long tmp = user.GetIntScore("winCount", out hasWinCount);
                        if (hasWinCount)
                        {
                            hasWintCount = true;
                            winCount = tmp;
                        }
                    }
                    {
                        long tmp = user.GetIntScore("bingoWinCount", out hasBingoWinCount);
                        if (hasBingoWinCount)
                        {
                            hasBingoWinCount = true;
                            bingoWinCount = tmp;
                        }
                    }
                    {
                        long tmp = user.GetIntScore("awScore", out hasAwScore);
                        if (hasAwScore)
                        {
                            hasAwScore = true;
                            awScore = tmp;
                        }
                    }
                    {
                        long tmp = user.GetIntScore("awStage", out hasAwStage);
                        if (hasAwStage)
                        {
                            hasAwStage = true;
                            awStage = tmp;
                        }
                    }
                    {
                        // An explicit "place" score takes priority. Otherwise, if any of score,
                        // bet/win, bingo or aw stats was found, the place falls back to the list
                        // position, e.g. index 2 gives place 3. Coins alone does not produce a
                        // place.
                        long tmp = user.GetIntScore("place", out hasPlace);
                        if (hasPlace)
                        {
                            place = tmp;
                            hasPlace = true;
                        }
                        else if (hasPlace || hasIndex || hasWintCount || hasBingoWinCount || hasAwScore || hasAwStage)
                        {
                            place = index + 1;
                            hasPlace = true;
                        }
                    }

                }

                // Falls back to the scene text saved in Awake when no "score" exists.
                levelLabel.SetLabel(hasIndex ? level.ToString() : defaultLevelValue);
                coinsLabel.SetLabel(hasCoins ? OddsHelper.CoinsToString(coins) : defaulCoinsValue);

                // If betCount is 0, the percentage is written as 0, which avoids a division by
                // zero. Otherwise it is rounded, e.g. 2 of 3 gives 66.67 and shows 67.
                winRatioLabel.SetLabel(
                    string.Format(winRatioTemplate, winCount, betCount, 
                    betCount != 0 
                        ? Mathf.RoundToInt((float)winCount / betCount * 100f)
                        :0));

                bingoWinCountLabel.SetLabel(bingoWinCount);

                awScoreLabel.SetLabel(awScore);
                awStageLabel.SetLabel(awStage);

                // Shows the place when known, or index + 1 otherwise.
                indexLabel.SetLabel(string.Format(indexTemplate, hasPlace ? place : (index + 1)));

                // Visibility depends on the value, not on whether it exists, so a score of 0 hides
                // the level label.
                levelLabel.SetActive(level > 0);
                coinsLabel.SetActive(hasCoins);
                winRatioLabel.SetActive(hasWintCount);
                bingoWinCountLabel.SetActive(hasBingoWinCount);
                awScoreLabel.SetActive(hasAwScore);
                awStageLabel.SetActive(hasAwStage);
                indexLabel.SetActive(hasPlace);
            }
            else
            {
                levelLabel.SetActive(false);
                coinsLabel.SetActive(false);
                winRatioLabel.SetActive(false);
                bingoWinCountLabel.SetActive(false);
                awScoreLabel.SetActive(false);
                awStageLabel.SetActive(false);
                indexLabel.SetActive(false);
            }

            return hasPlace;
        }

        /// <summary>
        /// Runs the base redraw first. Label and medal work is then skipped for inactive or clipped
        /// rows. Any coroutines running on this component are stopped before the redraw.
        /// </summary>
        protected override void UpdateView()
        {
			base.UpdateView();
            if (!gameObject.activeSelf)
                return;

            StopAllCoroutines();
            if (IsClipped)
                return;

            // True when UpdateLevel found a place. That only happens in Simple mode.
            bool hasIndex = UpdateLevel(index);

            if (viewMode == ViewMode.Invitable)
            {
                if (button != null)
                    button.isEnabled = true;
                // Invitable rows show the toggle and hide every medal, so no rank decoration
                // appears.
                selectedToggle.SetActive(true);
                foreach (var medal in medals)
					GameObjectHelper.SetActive(medal, false);
                if (selectedToggle != null)
                    selectedToggle.value = selected;
            }
            else
            {
                if (button != null)
                    button.isEnabled = false;

                GameObject medal = null;
                // Medals go by list position: index 0 takes medals[0], and so on. Rows past the
                // end of the medal list, or with no known place, get none.
                if (viewMode == ViewMode.Simple && hasIndex && index >= 0 && index < medals.Count)
                    medal = medals[index];

				if (medal != null)
				{
                    // A medal replaces the number label, and only the chosen medal stays active.
                    indexLabel.SetActive(false);
					foreach (var medalItem in medals)
						GameObjectHelper.SetActive(medalItem, medalItem == medal);
				}
				else
				{
                    // Turns the number label back on even though UpdateLevel may have hidden it,
                    // because this step runs after it.
                    indexLabel.SetActive(true);
					foreach (var medalItem in medals)
						GameObjectHelper.SetActive(medalItem, false);
				}

                selectedToggle.SetActive(false);
            }
        }

    }
}
