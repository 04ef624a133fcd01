/*
 * Holds eight boolean flags describing the race and betting state of a stage, and renders them as
 * either a multi-line or a single-line string; the class only stores the values and computes
 * nothing from them.
 */
using System.Text;

using UnityEngine;

namespace BelnoRix
{
    /// <summary>
    /// Data class representing stage summary.
    /// </summary>
    public class AWStageSummary : IAWStageSummary
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AWStageSummary()
        {
        }

        /// <summary>
        /// Every flag is a plain auto-property that starts false, since the constructor sets
        /// nothing, and the class does not keep the flags consistent with each other; for example,
        /// HasWonRace and HasLostRace may both be true.
        /// </summary>
        public bool HasLostRace {
            get;
            set;
        }

        public bool HasCancelledRace {
            get;
            set;
        }

        public bool HasWaitingBet {
            get;
            set;
        }

        public bool HasWonRace {
            get;
            set;
        }

        public bool CanPlaceBet {
            get;
            set;
        }

        public bool HasAnyBet {
            get;
            set;
        }

        public bool CanBeRestarted {
            get;
            set;
        }

        public bool IsStageComplete {
            get;
            set;
        }

        /// <summary>
        /// Writes one flag per line as "label = value", with no newline after the final COMPLETE
        /// line.
        /// </summary>
        public string ToStringLong() {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Has LOST Race = {0}\n", HasLostRace);
            builder.AppendFormat("Has CANCELLED Race = {0}\n", HasCancelledRace);
            builder.AppendFormat("Has WAITING Bet = {0}\n", HasWaitingBet);
            builder.AppendFormat("Has WON Race = {0}\n", HasWonRace);
            builder.AppendFormat("Can PLACE BET = {0}\n", CanPlaceBet);
            builder.AppendFormat("Has ANY BET = {0}\n", HasAnyBet);
            builder.AppendFormat("Can be RESTARTED = {0}\n", CanBeRestarted);
            builder.AppendFormat("Is COMPLETE = {0}", IsStageComplete);
            return builder.ToString();
        }

        /// <summary>
        /// Uses the same flag order as ToStringLong, joined by ", " on one line, such as
        /// "LOST=False, CANCELLED=False, ..., COMPLETE=True"; a new flag should be added to both
        /// methods.
        /// </summary>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("LOST={0}, ", HasLostRace);
            builder.AppendFormat("CANCELLED={0}, ", HasCancelledRace);
            builder.AppendFormat("WAITING={0}, ", HasWaitingBet);
            builder.AppendFormat("WON={0}, ", HasWonRace);
            builder.AppendFormat("CAN_BET={0}, ", CanPlaceBet);
            builder.AppendFormat("HAS_BET={0}, ", HasAnyBet);
            builder.AppendFormat("CAN_RESTART={0}, ", CanBeRestarted);
            builder.AppendFormat("COMPLETE={0}", IsStageComplete);
            
            return builder.ToString();
        }
    }
}
