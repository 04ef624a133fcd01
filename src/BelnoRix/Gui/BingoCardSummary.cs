/*
 * Holds eight independently settable flags describing a bingo card's state, with two text forms
 * for display or logging. ToStringLong writes every flag as a labelled true/false line, with no
 * newline after the last one. ToString lists only the flags that are true, each prefixed by a
 * slash, and returns an empty string when none is set.
 */
using System.Text;

namespace BelnoRix.Gui
{
    public class BingoCardSummary : IBingoCardSummary
    {
        public bool HasLostRace     { get; set; }
        public bool HasCancelledRace{ get; set; }
        public bool HasWaitingBet   { get; set; }
        public bool HasWonRace      { get; set; }
        public bool HasRacesToBetOn { get; set; }
        public bool HasAnyBet       { get; set; }
        public bool CanBeCollected  { get; set; }
        /// <summary>
        /// Nothing in this class ties the flags to each other; whoever sets them decides how they
        /// combine.
        /// </summary>
        public bool IsWinning       { get; set; }

        public string ToStringLong()
        {
            var cardInfo = new StringBuilder();
            cardInfo.AppendFormat("Has LOST Race = {0}\n", HasLostRace);
            cardInfo.AppendFormat("Has CANCELLED Race = {0}\n", HasCancelledRace);
            cardInfo.AppendFormat("Has WAITING Bet = {0}\n", HasWaitingBet);
            cardInfo.AppendFormat("Has WON Race = {0}\n", HasWonRace);
            cardInfo.AppendFormat("Has Races TO BET ON = {0}\n", HasRacesToBetOn);
            cardInfo.AppendFormat("Has ANY BET = {0}\n", HasAnyBet);
            cardInfo.AppendFormat("Can be COLLECTED = {0}\n", CanBeCollected);
            cardInfo.AppendFormat("Is WINNING = {0}", IsWinning);

            return cardInfo.ToString();
        }

        public override string ToString()
        {
            var cardInfo = new StringBuilder();

            // The flags are always appended in this fixed order; for example, with only
            // HasWaitingBet and HasAnyBet true the result is "/ WAITING / HAS BET " with a
            // trailing space.
            if (HasLostRace) { cardInfo.Append("/ LOST "); }
            if (HasCancelledRace) { cardInfo.Append("/ CANCELLED "); }
            if (HasWaitingBet) { cardInfo.Append("/ WAITING "); }
            if (HasWonRace) { cardInfo.Append("/ WON "); }
            if (HasRacesToBetOn) { cardInfo.Append("/ CAN BET "); }
            if (HasAnyBet) { cardInfo.Append("/ HAS BET "); }
            if (CanBeCollected) { cardInfo.Append("/ CAN COLLECT "); }
            if (IsWinning) { cardInfo.Append("/ WINNING "); }

            return cardInfo.ToString();
        }
    }
}
