/*
 * Static, null-tolerant entry points to the read and write serializer interfaces, plus conversion
 * of date-times to and from the server's pairs of numbers. The wrappers that navigate, load or
 * save return false for a null serializer instead of calling it; the typed Read calls pass
 * straight through. Dates and times are packed into decimal digits, e.g. yyyyMMdd, and
 * PairToDateTime unpacks the same digits from strings, checks their ranges and builds a UTC
 * DateTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityLibrary.Serialization
{
    /// <summary>
    /// Static forms of the serializer calls, plus the date and time pairs the server uses: a date
    /// "yyyyMMdd" with a time "HHmm", "HHmmss" (Sec) or "HHmmssfff" (MSec), all UTC.
    /// </summary>
    public static class DataSerializableHelper
    {
        public static bool ContainsKey(IReadDataSerializer serializer, string name)
        {
            // A null serializer reads as having no key.
            return serializer != null && serializer.ContainsKey(name);
        }

        public static bool ContainsNotNullValueForKey(IReadDataSerializer serializer, string name)
        {
            return serializer != null && serializer.ContainsNotNullValueForKey(name);
        }

        public static bool GoInto(IReadDataSerializer serializer, int index, string debugName)
        {
            return serializer != null && serializer.GoInto(index, debugName);
        }

        public static bool GoOut(IReadDataSerializer serializer, string debugName)
        {
            return serializer != null && serializer.GoOut(debugName);
        }

        public static bool Load(IReadDataSerializer serializer, string name, Func<IReadDataSerializer, bool> load)
        {
            return serializer != null && serializer.Load(name, load);
        }

        public static bool Load(IReadDataSerializer serializer, IReadDataSerializable serializable, string name)
        {
            return serializer != null && serializer.Load(serializable, name);
        }

        public static bool Load(IReadDataSerializer serializer, int index, IReadDataSerializable serializable, string debugName)
        {
            // A null serializable also gives false. Otherwise the element at index is loaded by
            // passing the serializer to the serializable's Load.
            return serializer != null && serializable != null && serializer.LoadSerializable(index, s => serializable.Load(s), debugName);
        }

        public static bool LoadSerializable(IReadDataSerializer serializer, string name, Func<IDataSerializer, bool> load)
        {
            return serializer != null && serializer.LoadSerializable(name, load);
        }

        public static bool LoadSerializable(IReadDataSerializer serializer, int index, Func<IDataSerializer, bool> load, string debugName)
        {
            return serializer != null && serializer.LoadSerializable(index, load, debugName);
        }

        public static bool Save(IDataSerializer serializer, string name, Func<IDataSerializer, bool> save)
        {
            return serializer != null && serializer.Save(name, save);
        }

        public static bool Save(IDataSerializer serializer, IEnumerable<IDataSerializable> serializables, string name)
        {
            return serializer != null && serializer.Save(serializables, name);
        }

        public static bool WriteToSerializer<T>(IDataSerializer serializer, string name, T value, ref bool success)
        {
            // With no serializer, success is set to false and that false is the result; otherwise
            // the serializer updates success itself.
            return serializer != null ? serializer.WriteToSerializer(name, value, ref success) : success = false;
        }

        public static T ReadFromSerializer<T>(IReadDataSerializer serializer, string name, ref bool success, bool throwExceptionIfMissing = false)
        {
            return serializer.ReadFromSerializer<T>(name, ref success, throwExceptionIfMissing);
        }

        public static int ReadIntFromSerializer(IReadDataSerializer serializer, string name, ref bool success, bool isOptional = false, int defaultValue = 0)
        {
            return serializer.ReadIntFromSerializer(name, ref success, isOptional, defaultValue);
        }

        public static uint ReadUIntFromSerializer(IReadDataSerializer serializer, string name, ref bool success, bool isOptional = false, uint defaultValue = 0)
        {
            return serializer.ReadUIntFromSerializer(name, ref success, isOptional, defaultValue);
        }

        public static long ReadLongFromSerializer(IReadDataSerializer serializer, string name, ref bool success, bool isOptional = false, long defaultValue = 0)
        {
            return serializer.ReadLongFromSerializer(name, ref success, isOptional, defaultValue);
        }

        public static float ReadFloatFromSerializer(IReadDataSerializer serializer, string name, ref bool success, bool isOptional = false, float defaultValue = 0)
        {
            return serializer.ReadFloatFromSerializer(name, ref success, isOptional, defaultValue);
        }

        public static string ReadStringFromSerializer(IReadDataSerializer serializer, string name, ref bool success, bool isOptional = false, string defaultValue = null)
        {
            return serializer.ReadStringFromSerializer(name, ref success, isOptional, defaultValue);
        }

        public static bool ReadBoolFromSerializer(IReadDataSerializer serializer, string name, ref bool success, bool isOptional = false, bool defaultValue = false)
        {
            // Calls ReadBool; each of the other Read wrappers calls the method of the same name.
            return serializer.ReadBool(name, ref success, isOptional, defaultValue);
        }

        #region Date and time pairs
        public static bool DateTimeToIntPair(DateTime dateTime, out int date, out int time)
        {
            date = DateToInt(dateTime);
            // Hours and minutes as HHmm, e.g. 13:45 gives 1345. The components are used as given,
            // with no conversion to UTC.
            time = dateTime.Hour * 100 + dateTime.Minute;
            return true;
        }

        public static bool DateTimeToSecIntPair(DateTime dateTime, out int date, out int time)
        {
            date = DateToInt(dateTime);
            // HHmmss, e.g. 13:45:01 gives 134501.
            time = (dateTime.Hour * 100 + dateTime.Minute) * 100 + dateTime.Second;
            return true;
        }

        public static bool DateTimeToMSecIntPair(DateTime dateTime, out int date, out int time)
        {
            date = DateToInt(dateTime);
            // HHmmssfff, e.g. 13:45:01.250 gives 134501250. The largest value, 235959999, still
            // fits in an int.
            time = ((dateTime.Hour * 100 + dateTime.Minute) * 100 + dateTime.Second) * 1000 + dateTime.Millisecond;
            return true;
        }

        /// <summary>
        /// emptyValue (e.g. "0"), when given, marks an unset date: a null or equal date gives
        /// DateTime.MinValue and true.
        /// </summary>
        public static bool StringPairToDateTime(string date, string time, out DateTime dateTime, string emptyValue = null)
        {
            // Scales of 1 read the time as plain HHmm, with no seconds.
            return PairToDateTime(date, time, 1, 1, emptyValue, out dateTime);
        }

        public static bool StringSecPairToDateTime(string date, string time, out DateTime dateTime, string emptyValue = null)
        {
            return PairToDateTime(date, time, 100, 1, emptyValue, out dateTime);
        }

        public static bool StringMSecPairToDateTime(string date, string time, out DateTime dateTime, string emptyValue = null)
        {
            return PairToDateTime(date, time, 100, 1000, emptyValue, out dateTime);
        }

        private static int DateToInt(DateTime dateTime)
        {
            // E.g. 31 January 2024 gives 20240131.
            return (dateTime.Year * 100 + dateTime.Month) * 100 + dateTime.Day;
        }

        /// <summary>
        /// The time is HHmm followed by seconds (secScale 100) and milliseconds (msScale 1000) when
        /// present; e.g. "20240131" with "134501250" at MSec gives 2024-01-31 13:45:01.250.
        /// </summary>
        private static bool PairToDateTime(string date, string time, int secScale, int msScale, string emptyValue, out DateTime dateTime)
        {
            // MinValue is the result on every false return and for an unset date.
            dateTime = DateTime.MinValue;
            // A missing or equal date is accepted only when emptyValue is given; without it, a
            // null date fails at parsing below.
            if (emptyValue != null && (date == null || date == emptyValue))
            {
                return true;
            }
            long d, t;
            // NumberStyles.None accepts digits only, so a sign, spaces or a decimal point fail.
            // Leading zeros are optional, e.g. 930 and 0930 both read as 09:30.
            if (!long.TryParse(date, NumberStyles.None, CultureInfo.InvariantCulture, out d) ||
                !long.TryParse(time, NumberStyles.None, CultureInfo.InvariantCulture, out t))
            {
                return false;
            }
            // Takes digits from the right. At MSec, 134501250 gives ms 250, then 134501 gives s 1
            // and hm 1345. With both scales at 1, ms and s are 0 and hm is the whole number.
            long ms = t % msScale, s = t / msScale % secScale, hm = t / msScale / secScale;
            long h = hm / 100, m = hm % 100;
            // Seconds are checked only when the format has them; after the modulo, milliseconds
            // stay below the scale, so at most 999.
            if (h > 23 || m > 59 || (secScale > 1 && s > 59))
            {
                return false;
            }
            try
            {
                // The date digits split as yyyy, MM and dd; an impossible date such as 20230230
                // makes the constructor throw, and the exception is caught below.
                dateTime = new DateTime((int)(d / 10000), (int)(d / 100 % 100), (int)(d % 100), (int)h, (int)m, (int)s, (int)ms, DateTimeKind.Utc);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }
        #endregion
    }
}
