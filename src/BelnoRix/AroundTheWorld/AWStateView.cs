/*
 * Renders one stage of the around-the-world route as a numbered block holding one icon slot per
 * race. Icons are borrowed from a pool that every instance shares through a static field. Show
 * resizes that pool to the requested slot count, switches the GameObjects configured for the given
 * state and fills the slots with the races in sorted order. It then measures the result to size
 * and shift the click collider. Size and MyRightSideOffset expose the measured width so a caller
 * can place stages side by side through SetOffset, and clicks are passed on through OnCliked.
 */
using BelnoRix.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix.AroundTheWorld
{
    public class AWStateView : OptimizedMonoBehaviour
    {
        [SerializeField]
        private AWRaceIconView awRaceIconPrefab;

        [SerializeField]
        private UIGrid grid;

        [SerializeField]
        private UIWidget widget;

        [SerializeField]
        private UILabel numberLabel;

        [SerializeField]
        private BoxCollider2D boxCollider;

        [SerializeField]
        private List<StateDependedObjects> showOnState = new List<StateDependedObjects>();

        [SerializeField]
        private List<StateDependedObjects> hideOnState = new List<StateDependedObjects>();

        /// <summary>
        /// Key passed to FreeView when icons are returned, read from the prefab in Awake.
        /// </summary>
        private int awRaceIconViewPrefabInstanceId;

        /// <summary>
        /// Collider offset as set in the scene, kept as the left anchor to which UpdateSize adds
        /// half the measured width.
        /// </summary>
        private Vector3 startColliderOffset;

        private List<AWRaceIconView> awRaceIcons = new List<AWRaceIconView>();

        private int stageNumber;

        private float size;

        private float offset;

        /// <summary>
        /// Static, so icons freed by one stage can be reused by another.
        /// </summary>
        private static ViewPool<AWRaceIconView, AWStateView> awRaceIconViewPool = new ViewPool<AWRaceIconView, AWStateView>();

        public event Action<AWStateView> OnCliked;

        public int StageNumber
        {
            get
            {
                return this.stageNumber;
            }
        }

        public float Size
        {
            get
            {
                return this.size;
            }
        }

        public float MyRightSideOffset
        {
            get
            {
                // Right edge in the caller's layout; with an offset of 50 and a measured width of
                // 200 it is 250.
                return this.offset + this.size;
            }
        }

        private void Awake()
        {
            if (this.Check("awRaceIconPrefab", this.awRaceIconPrefab != null, LogType.Warning))
            {
                this.awRaceIconViewPrefabInstanceId = this.awRaceIconPrefab.GetInstanceID();
            }

            this.Check("grid", this.grid != null, LogType.Warning);
            this.Check("numberLabel", this.numberLabel != null, LogType.Warning);
            this.Check("buttonCollider", this.boxCollider != null, LogType.Warning);
            this.Check("showOnState", this.showOnState != null, LogType.Warning);
            this.Check("hideOnState", this.hideOnState != null, LogType.Warning);
            this.startColliderOffset = this.boxCollider.offset;
        }

        private void OnDestroy()
        {
            // Returns every icon to the shared pool before this object goes away.
            this.UpdatePool(0);
        }

        public void Show(int stageNumber, AWState state, IEnumerable<IRaceInfo> races, int lenght, bool isGameTimedOut)
        {
            this.gameObject.SetActive(true);

            // A locked stage cannot be clicked because its collider is switched off.
            bool isLocked = state == AWState.Locked;
            if (this.boxCollider != null)
            {
                this.boxCollider.enabled = !isLocked;
            }

            this.UpdatePool(lenght);

            this.UpdateGameObjects(state);

            List<IRaceInfo> sortedRaces = null;
            if (races != null)
            {
                // Copies before sorting so the caller's collection is not reordered; Sort relies
                // on the race objects' own comparison.
                sortedRaces = races.ToList();
                sortedRaces.Sort();
            }

            for (int i = 0; i < this.awRaceIcons.Count; i++)
            {
                var icon = this.awRaceIcons[i];
                // Slots beyond the number of races get null; for example, 3 slots with 2 races
                // leave the third slot empty.
                var raceInfo = sortedRaces != null ? sortedRaces.ElementAtOrDefault(i) : null;
                icon.Show(raceInfo, state);
            
                // && binds tighter than ||, so a slot is locked when the whole stage is locked, or
                // when the slot is empty and the game has timed out. In the 3-slot, 2-race example
                // the third slot locks only after the time-out.
                icon.Locked = raceInfo == null && isGameTimedOut || isLocked;
            }

            this.numberLabel.SetLabel(stageNumber);
            this.stageNumber = stageNumber;

            this.UpdateSize();
        }

        private void UpdateGameObjects(AWState state)
        {
            // Only the first entry for this state that has a list is used. Hide entries are
            // applied after show entries, so an object listed in both ends up inactive.
            StateDependedObjects dependedObjects = this.showOnState.FirstOrDefault(m => m.Key == state && m.Value != null);

            if (dependedObjects != null)
            {
                List<GameObject> list = dependedObjects.Value;
                if (list != null)
                {
                    foreach (GameObject obj in list)
                    {
                        GameObjectHelper.SetActive(obj, true);
                    }
                }
            }

            dependedObjects = this.hideOnState.FirstOrDefault(m => m.Key == state && m.Value != null);

            if (dependedObjects != null)
            {
                List<GameObject> list = dependedObjects.Value;
                if (list != null)
                {
                    foreach (GameObject obj in list)
                    {
                        GameObjectHelper.SetActive(obj, false);
                    }
                }
            }
        }

        private void UpdatePool(int count)
        {
            if (this.awRaceIconPrefab == null)
            {
                return;
            }

            // Grows by taking icons from the pool and parents them under the grid when there is
            // one, so the grid lays them out.
            while (this.awRaceIcons.Count < count)
            {
                var awRaceIconView = awRaceIconViewPool.MallocView(this.awRaceIconPrefab, this, this.grid != null ? this.grid.transform : this.transform, true);
                this.awRaceIcons.Add(awRaceIconView);
            }

            // Shrinks by hiding the extra icons and freeing them before dropping them from the
            // list; with 5 icons and a count of 3, indices 3 and 4 go back to the pool. A count of
            // 0 frees them all.
            for (int i = count; i < this.awRaceIcons.Count; i++)
            {
                var awRaceIconView = this.awRaceIcons.ElementAt(i);
                awRaceIconView.Hide();
                awRaceIconViewPool.FreeView(this.awRaceIconViewPrefabInstanceId, awRaceIconView);
            }

            this.awRaceIcons.RemoveRange(count, this.awRaceIcons.Count - count);
        }

        private void UpdateSize()
        {
            if (this.grid != null)
            {
                // Toggling enabled and then calling Reposition lays out the icons just added or
                // removed before the bounds are measured.
                this.grid.enabled = false;
                this.grid.enabled = true;
                this.grid.Reposition();

                if (this.boxCollider != null)
                {
                    // Measures every widget under this stage, so the collider covers the number
                    // label and all the icons.
                    this.boxCollider.size = NGUIMath.CalculateRelativeWidgetBounds(this.transform).size;
                    this.size = this.boxCollider.size.x;
                    // Adding half the width moves the collider's centre right so its left edge
                    // stays at the starting offset; a width of 200 shifts it by 100.
                    this.boxCollider.offset = this.startColliderOffset + Vector3.right * this.boxCollider.size.x / 2;
                }
            }
        }

        public void Hide()
        {
            this.UpdatePool(0);

            this.gameObject.SetActive(false);
        }

        public void SetOffset(float offset)
        {
            this.offset = offset;
        }

        public void OnClicked()
        {
            EventSender.SendEvent(this.OnCliked, this);
        }

        /// <summary>
        /// Serializable pair so the Inspector can map a state to the objects to show or hide.
        /// </summary>
        [Serializable]
        private class StateDependedObjects : UnityKeyValuePair<AWState, List<GameObject>>
        {
        }
    }
}
