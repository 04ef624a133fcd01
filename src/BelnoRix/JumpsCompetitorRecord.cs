/*
 * Competitor record for jumping events that reuses all the horse competitor data and
 * serialization. It only reports Jumping as its sport type, which also changes which silks and
 * coloration records its debug line looks up.
 */
using System;
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
    [System.Serializable]
    public sealed class JumpsCompetitorRecord: HorseCompetitorRecord
    {
        #region Constructors
        public JumpsCompetitorRecord()
        {
        }
        #endregion

        #region Methods
        protected override SportEventType SportEventType
        {
            get { return BelnoRix.SportEventType.Jumping; }
        }
        #endregion
    }
}
