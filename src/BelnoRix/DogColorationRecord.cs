/*
 * Dog coloration records, adding nothing to CompetitorColorationRecord but their own type.
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;

namespace BelnoRix
{
    [Serializable]
    public class DogColorationRecord : CompetitorColorationRecord
    {
    }
}
