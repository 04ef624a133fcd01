/*
 * Horse coloration records, a distinct type with no members beyond CompetitorColorationRecord.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;

namespace BelnoRix
{
    [Serializable]
    public class HorseColorationRecord : CompetitorColorationRecord
    {
    }
}
