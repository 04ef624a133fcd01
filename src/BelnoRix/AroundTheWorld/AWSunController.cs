/*
 * Turns the object and a sun transform to match the current UTC time. The object spins about Y by
 * 15 degrees per hour. The sun's X tilt swings between -23.5 and 23.5 degrees over the year. Time
 * comes from the injected provider when one is set, otherwise from the system clock. Start picks
 * the leap-year day count, and Update skips work until the clock has moved by at least a second.
 */
using System;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.Network;

namespace BelnoRix.AroundTheWorld
{
    public class AWSunController : View
    {
        [SerializeField]
        private Transform sun;
        
        /// <summary>
        /// These are the values for a 365-day year until Start replaces them from the current year.
        /// </summary>
        private float dayCount = 365;
        private float halfDayCount = 365 / 2f;
        
        private DateTime UtcNow => DateTimeProvider != null ? DateTimeProvider.UtcNow : DateTime.UtcNow;

        [Inject]
        public IDateTimeProvider DateTimeProvider { get; set; }
        
        protected override void Awake()
        {
            base.Awake();

            this.Check("sun", sun != null, LogType.Warning);
        }

        protected override void Start()
        {
            base.Start();

            var utcNow = UtcNow;

            // The year is read only here, so the day count stays as chosen at start for the rest
            // of the run.
            dayCount = DateTime.IsLeapYear(utcNow.Year) ? 366 : 365;
            halfDayCount = dayCount / 2f;
        }

        private DateTime lastDateTime = DateTime.MinValue;

        private void Update()
        {
            var utcNow = UtcNow;

            // lastDateTime starts at MinValue, so the first frame always runs. Because of
            // Math.Abs, a clock that jumps back by a second or more also triggers an update.
            if (Math.Abs((utcNow - lastDateTime).TotalSeconds) < 1f)
            {
                return;
            }

            // This gives hours as a fraction of the day. For example, 18:30:00 gives 18.5, which
            // turns the object to 277.5 degrees.
            var partOfDay = utcNow.Hour + utcNow.Minute / 60f + utcNow.Second / 3600f;
            transform.localEulerAngles = Vector3.up * partOfDay * 15;

            var partOfYear = utcNow.DayOfYear + partOfDay / dayCount;

            // Shifting by 10 days and wrapping puts the -23.5 minimum at day2 0. At midnight, day
            // 355 of 365 gives day2 0, and day 172 gives 182, close to halfDayCount 182.5 and so
            // near the 23.5 maximum.
            var day2 = (partOfYear + 10) % dayCount;

            float angle;
            if (day2 <= halfDayCount)
            {
                angle = Mathf.Lerp(-23.5f, 23.5f, day2 / halfDayCount);
            }
            else
            {
                angle = Mathf.Lerp(23.5f, -23.5f, (day2 - halfDayCount) / halfDayCount);
            }
            
            lastDateTime = utcNow;

            // Only the X angle changes here, so Y and Z set elsewhere on the sun are kept.
            var euler = sun.localEulerAngles;
            sun.localEulerAngles = new Vector3(angle, euler.y, euler.z);
        }
    }
}
