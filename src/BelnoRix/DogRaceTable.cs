/*
 * Race table for greyhound events; it sets only its debug title and sport event type on the shared
 * race table.
 */
using System;
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;
using UnityLibrary;

namespace BelnoRix
{
    [Serializable]
    public sealed class DogRaceTable : RaceTable<DogRaceRecord, DogRaceRecord.Info>
    {
        protected override string GuiTableName { get { return "Dog Races"; } }

        protected override SportEventType SportEventType { get { return SportEventType.Greyhounds; } }
    }
}
