/*
 * Trotting start point that adds a spawn Transform from the inspector, exposed read-only and
 * warned about in Awake when left unassigned.
 */
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Extensions;
using UnityLibrary.Tables;

namespace BelnoRix
{
    public class TrottingStartPoint : StartPoint2
    {
        [SerializeField] protected Transform spawnPoint;

        public Transform SpawnPoint
        {
            get { return spawnPoint; }
        }

        protected override void Awake()
        {
            base.Awake();

            this.Check("spawnPoint", spawnPoint != null);
        }
    }
}
