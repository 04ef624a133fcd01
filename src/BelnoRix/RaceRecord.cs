/*
 * Holds one horse race's data, copies it in from another record of the same type, and moves it to
 * and from a key/value serializer under the string keys declared below. The nested Info class
 * gives read-only access to the race's fields. The two load paths (Load, and the partial loads for
 * lists and in-play data) read everything into locals first. They assign fields only inside a
 * callback handed to AddTrSuccessHandler, so a failed read leaves the record unchanged. Update and
 * UpdatePartly copy from another record's Info and keep a previously known positive jackpot amount
 * when the new one is zero or less. The IGuiDebug part draws a one-line text summary that resolves
 * ids to names through TablesManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Networking;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;



namespace BelnoRix
{
    /// <summary>
    /// Represents a horserace.
    /// </summary>
    public abstract class RaceRecord<T, TInfo> : BaseNamedRecord<T, TInfo>, IComparable<T>, IGuiDebug
        where T : RaceRecord<T, TInfo>
        where TInfo : RaceRecord<T, TInfo>.Info, IComparable<TInfo>
    {

        #region fields

        /// <summary>
        /// Stays SportEventKey.InvalidKey until a load or Update assigns a real key; both load
        /// paths also set id from this key's CompositeIdHash.
        /// </summary>
        [SerializeField]
        private ISportEventKey eventKey = SportEventKey.InvalidKey;
        [SerializeField]
        private int distance;
        [SerializeField]
        private bool isHighlighted;
        /// <summary>
        /// Set by LoadPartly, and by UpdatePartly only when the incoming count is above zero;
        /// Update leaves it alone.
        /// </summary>
        [SerializeField]
        private int runnerCount;
        [SerializeField]
        private bool hasInfo;
        /// <summary>
        /// Null when the source had no jackpot data. Update paths store the incoming object by
        /// reference, so restoring an old amount writes into the same object the source record
        /// holds.
        /// </summary>
        [SerializeField]
        private IJackpotInfo jackpotInfo;
        /// <summary>
        /// True only after LoadInPlayPartly, or after UpdatePartly copies it;
        /// Info.InPlayRndBetAllowed further requires a Live or Finished status.
        /// </summary>
        [SerializeField]
        private bool inPlayRndBet;


        #region serialization names with exceptions

        /// <summary>
        /// Keys used in the serialized data. Save and Load read and write the record's name under
        /// RacecourseName rather than NameName.
        /// </summary>
        private const string NameName = "title";
        private const string RaceTypeName = "eventSubType";
        private const string GroundTypeName = "groundType";
        private const string RacecourseName = "raceCourse";
        private const string WeatherName = "weather";
        private const string RaceStatusName = "status";
        private const string DistanceName = "distance";

        /// <summary>
        /// Start time travels as two strings, a date part and a time part, joined again by
        /// StringPairToDateTime.
        /// </summary>
        private const string StartTimeName = "raceTime";
        private const string StartDateName = "raceDate";

        /// <summary>
        /// Finish keys are read only by the in-play partial load.
        /// </summary>
        private const string FinishTimeName = "finishTime";
        private const string FinishDateName = "finishDate";

        private const string CompetitorsName = "participants";

        private const string FavoriteCompIdName = "favoriteID";
        private const string FavoriteCompNameName = "favoriteName";
        private const string FavoriteCompColorIdName = "favoriteColor";

        private const string CountryIdName = "country";

        private const string IsHighlightedName = "highlighted";
        private const string RunnerCountName = "participantsCount";
        private const string HasInfoName = "preview";

        private const string StreamUrlIdName = "broadcastCode";
        private const string EventKeyName = "itemID";

        private const string JackpotInfoName = "jackpotData";

        #endregion


        /// <summary>
        /// -1 marks an id that has not been provided; UpdatePartly treats a groundTypeId of -1 as
        /// absent and keeps the current value.
        /// </summary>
        [SerializeField]
        private int raceTypeId = -1;
        [SerializeField]
        private int groundTypeId = -1;
        /// <summary>
        /// Assigned only by UpdatePartly; neither load path reads it.
        /// </summary>
        [SerializeField]
        private string racecourseId = "-1";
        [SerializeField]
        private int weatherId = -1;

        /// <summary>
        /// Favorite id is assigned only by UpdatePartly; LoadPartly fills the favorite's name and
        /// color but not its id.
        /// </summary>
        [SerializeField]
        private string favoriteCompId = "-1";
        [SerializeField]
        private string favoriteCompName = String.Empty;
        [SerializeField]
        private int favoriteCompColorId = -1;
        [SerializeField]
        private string countryId = "-1";
        /// <summary>
        /// Raw status code as received. It may hold a value that is not defined in RaceStatus.
        /// </summary>
        [SerializeField]
        private int raceStatusId = -1;
        /// <summary>
        /// Derived from raceStatusId by the RaceStatusId setter; it is assigned nowhere else, so
        /// always set the status through that property.
        /// </summary>
        private RaceStatus raceStatus = RaceStatus.Undefined;

        /// <summary>
        /// The list instance is never replaced, only cleared and refilled, so Info.CompetitorKeys
        /// hands out this same live list.
        /// </summary>
        [SerializeField]
        private List<ISportEventItemKey> competitorKeys = new List<ISportEventItemKey>();

        /// <summary>
        /// DateTime.MinValue until a load or update supplies a start time.
        /// </summary>
        [SerializeField]
        private DateTime startTime = DateTime.MinValue;
        /// <summary>
        /// Remains DateTime.MinValue except after an in-play partial load or an update that carries
        /// a finish time; the debug GUI prints "---" for MinValue.
        /// </summary>
        private DateTime finishTime = DateTime.MinValue;

        /// <summary>
        /// "-1" means no stream; Load substitutes "-1" when the stored value is null or empty.
        /// </summary>
        [SerializeField]
        private string streamUrlId = "-1";

        /// <summary>
        /// Set to the group argument of LoadPartly and copied by UpdatePartly; Update does not
        /// change it.
        /// </summary>
        [SerializeField]
        private string tag = String.Empty;

        // GUI-related
        private Vector2 guiSizeHint = new Vector2(300, 20);

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="RaceRecord{T, TInfo}"/> class.
        /// </summary>
        protected RaceRecord() { }
        
        /// <summary>
        /// Group label given at the last partial load or partial update; empty by default.
        /// </summary>
        public string Tag
        {
            get { return tag; }
        }

        #region IComparator

        /// <summary>
        /// A null argument returns 1, so null records sort before real ones. Otherwise the order is
        /// that of Info.Compare: finished or cancelled, then live, then the rest.
        /// </summary>
        public int CompareTo(T compareRecort)
        {
            if (compareRecort == null)
            {
                return 1;
            }
            return info.CompareTo((Info)compareRecort.info);
        }

        #endregion

        #region abstract BaseTable implementation

        /// <summary>
        /// Updates current object according to passed new object.
        /// </summary>
        /// <param name="record">Race object to update from.</param>
        public bool Update(T record)
        {
            // Overwrites identity, status, times, distance, type ids, stream id, competitors and
            // jackpot. Runner count, racecourse, favorite, country, highlight, preview, in-play
            // flag and tag are not touched. Returns false only when the record or its InfoData is
            // null.
            var updateInfo = (record != null) ? record.InfoData : null;
            if (updateInfo == null)
            {
                return false;
            }

            // Captured before id is overwritten; it decides below whether an old jackpot amount
            // may be carried over.
            var differentId = this.id != updateInfo.Id;

            this.id = updateInfo.Id;
            eventKey = updateInfo.EventKey;
            name = updateInfo.Name;
            RaceStatusId = updateInfo.RaceStatusId;
            startTime = updateInfo.StartTime;
            finishTime = updateInfo.FinishTime;
            distance = updateInfo.Distance;
            raceTypeId = updateInfo.RaceTypeId;
            groundTypeId = updateInfo.GroundTypeId;
            weatherId = updateInfo.WeatherId;
            streamUrlId = updateInfo.StreamUrlId;
            // The list is cleared even when the incoming list is null or empty, so after such an
            // update the race has no competitors.
            competitorKeys.Clear();
            if ((updateInfo.CompetitorKeys != null) && updateInfo.CompetitorKeys.Any())
            {
                competitorKeys.AddRange(updateInfo.CompetitorKeys);
            }

            // Example: the old amount is 5000, the same race arrives with amount 0, and the new
            // jackpot object is given 5000 back. If the id changed, the new amount is kept as it
            // is.
            var oldJackpot = (this.jackpotInfo != null) ? this.jackpotInfo.JackpotAmount : 0;
            this.jackpotInfo = updateInfo.JackpotInfo;
            if (!differentId && (oldJackpot > 0) && (this.jackpotInfo != null) &&
                (this.jackpotInfo.JackpotAmount <= 0))
            {
                this.jackpotInfo.JackpotAmount = oldJackpot;
            }

            return true;
        }
        /// <summary>
        /// Applies a partial update and refuses, returning false, when the record is null or has a
        /// different id. Fields with a no-value marker (empty competitor list, runner count or
        /// distance of zero or less, ground type -1) keep their current value; the others are
        /// overwritten. raceTypeId, weatherId and streamUrlId are left unchanged.
        /// </summary>
        public bool UpdatePartly(T record)
        {
            var updateInfo = (record != null) ? record.InfoData : null;
            if ((updateInfo == null) || (id != updateInfo.Id))
            {
                return false;
            }

            // Unlike Update, an empty or null incoming list keeps the current competitors.
            if ((updateInfo.CompetitorKeys != null) && updateInfo.CompetitorKeys.Any())
            {
                competitorKeys.Clear();
                competitorKeys.AddRange(updateInfo.CompetitorKeys);
            }

            if (updateInfo.RunnerCount > 0)
            {
                runnerCount = updateInfo.RunnerCount;
            }

            if (updateInfo.Distance > 0)
            {
                distance = updateInfo.Distance;
            }
            if (updateInfo.GroundTypeId != -1)
            {
                groundTypeId = updateInfo.GroundTypeId;
            }

            RaceStatusId = updateInfo.RaceStatusId;
            eventKey = updateInfo.EventKey;
            name = updateInfo.Name;
            startTime = updateInfo.StartTime;
            finishTime = updateInfo.FinishTime;

            racecourseId = updateInfo.RacecourseId;

            favoriteCompId = updateInfo.FavoriteCompId;
            favoriteCompName = updateInfo.FavoriteCompName;
            favoriteCompColorId = updateInfo.FavoriteCompColorId;

            countryId = updateInfo.CountryId;

            isHighlighted = updateInfo.IsHighlighted;
            hasInfo = updateInfo.HasInfo;

            inPlayRndBet = updateInfo.InPlayRndBet;

            // Same carry-over as in Update, but with no id check, because the guard above already
            // ensured the ids match.
            var oldJackpot = (this.jackpotInfo != null) ? this.jackpotInfo.JackpotAmount : 0;
            this.jackpotInfo = updateInfo.JackpotInfo;
            if ((oldJackpot > 0) && (this.jackpotInfo != null) && (this.jackpotInfo.JackpotAmount <= 0))
            {
                this.jackpotInfo.JackpotAmount = oldJackpot;
            }

            // Tag is read from the record itself rather than from its InfoData.
            tag = record.Tag;

            return true;
        }

        #endregion

        /// <summary>
        /// Keeps raceStatusId and the cached raceStatus enum in step.
        /// </summary>
        private int RaceStatusId
        {
            get { return raceStatusId; }
            set
            {
                // An unchanged value returns early. Setting the initial -1 therefore leaves
                // raceStatus at Undefined without calling Enum.IsDefined.
                if (value == raceStatusId)
                {
                    return;
                }

                // Example: 99 is stored as the raw id, but raceStatus becomes Undefined when 99 is
                // not a member of RaceStatus.
                if (Enum.IsDefined(typeof(RaceStatus), value))
                {
                    raceStatus = (RaceStatus)value;
                }
                else
                {
                    raceStatus = RaceStatus.Undefined;
                }
                raceStatusId = value;
            }
        }

        #region serialization

        /// <summary>
        /// Stores data fields to serializer.
        /// </summary>
        /// <param name="serializer">Serializer to write to.</param>
        /// <returns>True on success.</returns>
        public bool Save(IDataSerializer serializer)
        {
            // ok is passed by ref through every write and returned at the end; later writes still
            // run after an earlier one reports failure.
            bool ok = true;

            DataSerializableHelper.WriteToSerializer(serializer, EventKeyName, new SportEventKeyDTO(eventKey), ref ok);
            // The name goes under the racecourse key, matching where Load and LoadPartly read it
            // back.
            DataSerializableHelper.WriteToSerializer(serializer, RacecourseName, name, ref ok);

            DataSerializableHelper.WriteToSerializer(serializer, RaceTypeName, raceTypeId, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, GroundTypeName, groundTypeId, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, WeatherName, weatherId, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, RaceStatusName, RaceStatusId, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, DistanceName, distance, ref ok);

            DataSerializableHelper.WriteToSerializer(serializer, FavoriteCompIdName, favoriteCompId, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, FavoriteCompNameName, favoriteCompName, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, FavoriteCompColorIdName, favoriteCompColorId, ref ok);

            DataSerializableHelper.WriteToSerializer(serializer, CountryIdName, countryId, ref ok);

            DataSerializableHelper.WriteToSerializer(serializer, IsHighlightedName, isHighlighted, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, RunnerCountName, runnerCount, ref ok);

            int startDate, startTime;
            // The local startTime hides the field here, which is why the field is reached through
            // this.startTime.
            DataSerializableHelper.DateTimeToIntPair(this.startTime, out startDate, out startTime);
            // Date is zero-padded to eight digits and time to four, so a time value of 905 is
            // written as "0905".
            DataSerializableHelper.WriteToSerializer(serializer, StartDateName, startDate.ToString("00000000"), ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, StartTimeName, startTime.ToString("0000"), ref ok);
            // Only the participant id of each competitor key is written; Load rebuilds the full
            // key from the race's own event key.
            DataSerializableHelper.WriteToSerializer(serializer, CompetitorsName,
                competitorKeys.Select(k => new CompetitorDTO { participantID = k.ItemId }).ToArray(), ref ok);

            DataSerializableHelper.WriteToSerializer(serializer, HasInfoName, hasInfo, ref ok);
            DataSerializableHelper.WriteToSerializer(serializer, StreamUrlIdName, streamUrlId, ref ok);

            return ok;
        }

        /// <summary>
        /// Loads data fields from serializer.
        /// </summary>
        /// <param name="serializer">Serializer to read from from.</param>
        /// <returns>True on success.</returns>
        public bool Load(IReadDataSerializer serializer)
        {
            // Each read shares the ok flag. Values go into temp locals so that no field changes
            // before the success handler runs.
            bool ok = true;

            // all tables should be non-nullable
            SportEventKeyDTO temp_eventKeyDTO = DataSerializableHelper.ReadFromSerializer<SportEventKeyDTO>(
                serializer, EventKeyName, ref ok, false);
            string temp_name = DataSerializableHelper.ReadStringFromSerializer(
                serializer, RacecourseName, ref ok, true);
            int temp_raceTypeId = DataSerializableHelper.ReadIntFromSerializer(
                serializer, RaceTypeName, ref ok, true, -1);
            int temp_groundTypeId = DataSerializableHelper.ReadIntFromSerializer(
                serializer, GroundTypeName, ref ok, false);
            int temp_weatherId = DataSerializableHelper.ReadIntFromSerializer(
                serializer, WeatherName, ref ok, false);
            int temp_raceStatusId = DataSerializableHelper.ReadIntFromSerializer(
                serializer, RaceStatusName, ref ok, false);
            // Distance is read as a float and rounded to an int, for example 1609.6 becomes 1610.
            int temp_distance = Mathf.RoundToInt(DataSerializableHelper.ReadFloatFromSerializer(
                serializer, DistanceName, ref ok, false));

            string startDateString = DataSerializableHelper.ReadStringFromSerializer(
                serializer, StartDateName, ref ok, true);
            string startTimeString = DataSerializableHelper.ReadStringFromSerializer(
                serializer, StartTimeName, ref ok, true);

            CompetitorDTO[] temp_competitorIDs = DataSerializableHelper.ReadFromSerializer<CompetitorDTO[]>(
                serializer, CompetitorsName, ref ok, false);

            DateTime temp_startDateTime = DateTime.MinValue;
            // The date parse is attempted only if every earlier read succeeded; a parse failure
            // clears ok.
            if (ok && !DataSerializableHelper.StringPairToDateTime(
                startDateString, startTimeString, out temp_startDateTime))
            {
                ok = false;
            }

            string temp_streamUrlId = DataSerializableHelper.ReadStringFromSerializer(
                serializer, StreamUrlIdName, ref ok, true);
            // A missing or empty stream id is normalized to the "-1" marker.
            if (string.IsNullOrEmpty(temp_streamUrlId))
            {
                temp_streamUrlId = "-1";
            }

            // Returns null without reading when ok is already false or the jackpot key is absent
            // or null.
            JackpotInfo temp_jackpotInfo = JackpotInfo.LoadJackpotInfo(
                temp_eventKeyDTO,
                JackpotInfoName, serializer, ref ok);

            if (ok)
            {
                // The handler's registration result becomes the method's result. The id is derived
                // from the event key, so both must be set in this order.
                ok = serializer.AddTrSuccessHandler(() =>
                {
                    eventKey = new SportEventKey(temp_eventKeyDTO);
                    id = eventKey.CompositeIdHash;

                    name = temp_name;

                    raceTypeId = temp_raceTypeId;
                    groundTypeId = temp_groundTypeId;

                    weatherId = temp_weatherId;

                    RaceStatusId = temp_raceStatusId;
                    distance = temp_distance;

                    startTime = temp_startDateTime;

                    // Null DTO entries are skipped. Each remaining participant id is combined with
                    // this race's event key to form the competitor key.
                    competitorKeys.Clear();
                    if (temp_competitorIDs != null)
                    {
                        competitorKeys.AddRange(
                            temp_competitorIDs
                                .Where(d => d != null)
                                .Select(p => new SportEventItemKey(eventKey, p.participantID))
                                .Cast<ISportEventItemKey>());
                    }

                    streamUrlId = temp_streamUrlId;

                    this.jackpotInfo = temp_jackpotInfo;
                });
            }

            return ok;
        }

        /// <summary>
        /// Partial load that also reads finish date and time and marks the record as in-play.
        /// </summary>
        public bool LoadInPlayPartly(IReadDataSerializer serializer, string group)
        {
            return LoadPartly(serializer, true, group);
        }
        /// <summary>
        /// Partial load without finish data; inPlayRndBet is reset to false on commit.
        /// </summary>
        public bool LoadPartly(IReadDataSerializer serializer, string group)
        {
            return LoadPartly(serializer, false, group);
        }

        /// <summary>
        /// Reads the smaller field set used for race lists, and finish time only when inPlayRndBet
        /// is true. It commits through the same success-handler pattern as Load. Fields that are
        /// not read here, such as distance, competitors and type ids, keep their previous values.
        /// </summary>
        private bool LoadPartly(IReadDataSerializer serializer, bool inPlayRndBet, string group)
        {
            bool ok = true;

            // all tables should be non-nullable
            SportEventKeyDTO temp_eventKeyDTO = DataSerializableHelper.ReadFromSerializer<SportEventKeyDTO>(
                serializer, EventKeyName, ref ok, false);
            string temp_name = DataSerializableHelper.ReadStringFromSerializer(
                serializer, RacecourseName, ref ok, true);
            bool temp_isHighlighted = DataSerializableHelper.ReadBoolFromSerializer(
                serializer, IsHighlightedName, ref ok, true);
            int temp_raceStatusId = DataSerializableHelper.ReadIntFromSerializer(
                serializer, RaceStatusName, ref ok, false);

            string startDateString = DataSerializableHelper.ReadStringFromSerializer(
                serializer, StartDateName, ref ok, true);
            string startTimeString = DataSerializableHelper.ReadStringFromSerializer(
                serializer, StartTimeName, ref ok, true);

            DateTime temp_finishDateTime = DateTime.MinValue;
            if (ok && inPlayRndBet)
            {
                string finishDateString = DataSerializableHelper.ReadStringFromSerializer(
                    serializer, FinishDateName, ref ok, true);
                string finishTimeString = DataSerializableHelper.ReadStringFromSerializer(
                    serializer, FinishTimeName, ref ok, true);
                
                // Finish time uses StringSecPairToDateTime, a different helper from the one used
                // for the start time.
                if (ok && !DataSerializableHelper.StringSecPairToDateTime(
                    finishDateString, finishTimeString, out temp_finishDateTime))
                {
                    ok = false;
                }
            }

            DateTime temp_startDateTime = DateTime.UtcNow;
            if (ok && !DataSerializableHelper.StringPairToDateTime(
                startDateString, startTimeString, out temp_startDateTime))
            {
                ok = false;
            }

            string temp_favoriteCompName = DataSerializableHelper.ReadStringFromSerializer(
                serializer, FavoriteCompNameName, ref ok, true);
            int temp_favoriteCompColorId = DataSerializableHelper.ReadIntFromSerializer(
                serializer, FavoriteCompColorIdName, ref ok, true, -1);

            int temp_runnerCount = DataSerializableHelper.ReadIntFromSerializer(
                serializer, RunnerCountName, ref ok, false);

            // Country is read against its own copy of ok, so a missing or failed country leaves ok
            // unchanged and yields an empty string. If ok was already false, no country read is
            // attempted either.
            bool ok_country = ok;
            var temp_countryId = DataSerializableHelper.ReadFromSerializer<string>(
                serializer, CountryIdName, ref ok_country, false);
            if (temp_countryId == null)
            {
                temp_countryId = String.Empty;
            }

            // When the preview key is absent, hasInfo becomes false without touching ok; the read
            // runs only when the key exists.
            bool temp_hasInfo = ok && DataSerializableHelper.ContainsKey(serializer, HasInfoName)
                && DataSerializableHelper.ReadBoolFromSerializer(serializer, HasInfoName, ref ok, false);

            JackpotInfo temp_jackpotInfo = JackpotInfo.LoadJackpotInfo(
                temp_eventKeyDTO,
                JackpotInfoName, serializer, ref ok);

            if (ok)
            {
                ok = serializer.AddTrSuccessHandler(() =>
                {
                    eventKey = new SportEventKey(temp_eventKeyDTO);
                    id = eventKey.CompositeIdHash;

                    name = temp_name;

                    RaceStatusId = temp_raceStatusId;

                    startTime = temp_startDateTime;

                    favoriteCompName = temp_favoriteCompName;
                    favoriteCompColorId = temp_favoriteCompColorId;

                    countryId = temp_countryId ?? String.Empty;

                    isHighlighted = temp_isHighlighted;
                    runnerCount = temp_runnerCount;
                    hasInfo = temp_hasInfo;

                    jackpotInfo = temp_jackpotInfo;

                    // On a non-in-play load temp_finishDateTime stays MinValue, so any earlier
                    // finish time is cleared.
                    this.inPlayRndBet = inPlayRndBet;
                    finishTime = temp_finishDateTime;

                    tag = group;
                });
            }

            return ok;
        }

        /// <summary>
        /// Jackpot values for one event; JackpotAmount alone has a public setter so the update
        /// methods can restore an earlier amount.
        /// </summary>
        [Serializable]
        public class JackpotInfo : IJackpotInfo
        {
            public JackpotInfo(ISportEventKey key, long jackpotAmount, long payoff, int minLevelToBet)
            {
                Key = key;
                JackpotAmount = jackpotAmount;
                Payoff = payoff;
                MinLevelToBet = minLevelToBet;
            }

            #region IJackpotInfo implementation

            [SerializeField]
            public ISportEventKey Key { get; private set; }

            [SerializeField]
            public long JackpotAmount { get; set; }

            [SerializeField]
            public long Payoff { get; private set; }
            
            [SerializeField]
            public int MinLevelToBet { get; private set; }

            #endregion

            public override string ToString()
            {
                return String.Format("'jackpotAmount = {0}; payoff = {1}; ", JackpotAmount, Payoff);
            }


            /// <summary>
            /// Returns null when ok is already false or the key has no non-null value. Otherwise it
            /// reads totalAmount, payoff and minLevelToBet from the nested object and builds the
            /// result only if all three reads succeed. ok takes the result of LoadSerializable. The
            /// jackpot's key comes from the outer event key, not from the nested data.
            /// </summary>
            public static JackpotInfo LoadJackpotInfo(
                SportEventKeyDTO eventKey, string name, IReadDataSerializer serializer, ref bool ok)
            {
                if (ok && DataSerializableHelper.ContainsNotNullValueForKey(serializer, name))
                {
                    JackpotInfo temp_jackpotInfo = null;
                    ok = DataSerializableHelper.LoadSerializable(serializer, name, (IDataSerializer s) =>
                    {
                        bool internalOk = true;
                        long jackpot = DataSerializableHelper.ReadIntFromSerializer(
                            s, "totalAmount", ref internalOk, false);
                        long payoff = DataSerializableHelper.ReadIntFromSerializer(
                            s, "payoff", ref internalOk);
                        int minLevelToBet = DataSerializableHelper.ReadIntFromSerializer(
                            s, "minLevelToBet", ref internalOk);
                        if (internalOk)
                        {
                            temp_jackpotInfo = new JackpotInfo(new SportEventKey(eventKey), jackpot, payoff, minLevelToBet);
                        }
                        return internalOk;
                    });
                    return temp_jackpotInfo;
                }
                return null;
            }

        }

        /// <summary>
        /// Field name matches the serialized participant key; -1 is the default when the value is
        /// absent.
        /// </summary>
        private class CompetitorDTO
        {
            public long participantID = -1;
        }

        #endregion




        #region info

        /// <summary>
        /// Represents race record info.
        /// Used to compare, and get reed-only data from game records in game collections.
        /// </summary>
        public abstract class Info : BaseNamedRecord<T, TInfo>.Info, IComparable<Info>, IRaceInfo, IComparable<IRaceInfo>
        {
            /// <summary>
            /// Each getter reads the owning record on every call, so an Info reflects later updates
            /// and loads of that record.
            /// </summary>
            public Info(T record)
                : base(record) { }

            public ISportEventKey EventKey
            {
                get { return record.eventKey; }
            }

            public SportEventType SportEventType
            {
                // Falls back to Undefined when no event key is set.
                get { return (record.eventKey != null) ? record.eventKey.EventType : SportEventType.Undefined; }
            }

            public string NameTimed
            {
                // Start time is shown in local time as hours and minutes, for example "Name
                // 14:05".
                get { return String.Format("{0} {1}", Name, StartTime.ToLocalTime().ToString("HH:mm")); }
            }

            public int RaceTypeId
            {
                get { return record.raceTypeId; }
            }

            public int GroundTypeId
            {
                get { return record.groundTypeId; }
            }

            public string RacecourseId
            {
                get { return record.racecourseId; }
            }

            public int WeatherId
            {
                get { return record.weatherId; }
            }

            public string FavoriteCompId
            {
                get { return record.favoriteCompId; }
            }

            public string FavoriteCompName
            {
                get { return record.favoriteCompName; }
            }

            public int FavoriteCompColorId
            {
                get { return record.favoriteCompColorId; }
            }

            public string CountryId
            {
                get { return record.countryId; }
            }

            public int RaceStatusId
            {
                get
                {
                    var rec = record;
                    return rec.RaceStatusId;
                }
            }

            public bool IsHighlighted
            {
                get { return record.isHighlighted; }
            }

            public string StreamUrlId
            {
                get { return record.streamUrlId; }
            }

            public RaceStatus RaceStatus
            {
                get { return record.raceStatus; }
            }

            public int Distance
            {
                get { return record.distance; }
            }

            public DateTime StartTime
            {
                get { return record.startTime; }
            }

            public DateTime FinishTime
            {
                get { return record.finishTime; }
            }

            public IEnumerable<ISportEventItemKey> CompetitorKeys
            {
                get { return record.competitorKeys; }
            }

            public int RunnerCount
            {
                get { return record.runnerCount; }
            }


            public bool HasInfo
            {
                get { return record.hasInfo; }
            }


            public IJackpotInfo JackpotInfo
            {
                get { return record.jackpotInfo; }
            }

            public bool InPlayRndBet
            {
                get { return record.inPlayRndBet; }
            }

            /// <summary>
            /// True only when the in-play flag is set and the status is Live or Finished.
            /// </summary>
            public bool InPlayRndBetAllowed
            {
                get { return record.inPlayRndBet && ((RaceStatus == RaceStatus.Live) || (RaceStatus == RaceStatus.Finished)); }
            }


            #region IComparable

            public int CompareTo(Info compareInfo)
            {
                return Compare(compareInfo);
            }

            public int CompareTo(IRaceInfo compareInfo)
            {
                return Compare(compareInfo);
            }

            /// <summary>
            /// Sort order: finished or cancelled races first, then live races, then all others.
            /// Within a group, races sort by earlier start time, then by smaller Id. Example: for A
            /// Live and B Finished, A.Compare(B) returns 1, so B comes first.
            /// </summary>
            private int Compare(IRaceInfo compareInfo)
            {
                RaceStatus lhs = RaceStatus;
                RaceStatus rhs = compareInfo.RaceStatus;

                bool lhsFinished = (lhs == RaceStatus.Finished) || (lhs == RaceStatus.Cancelled);
                bool rhsFinished = (rhs == RaceStatus.Finished) || (rhs == RaceStatus.Cancelled);
                if (lhsFinished && !rhsFinished)
                {
                    return -1;
                }
                if (!lhsFinished && rhsFinished)
                {
                    return 1;
                }

                bool leftLive = (lhs == RaceStatus.Live);
                bool rightLive = (rhs == RaceStatus.Live);
                if (leftLive && !rightLive)
                {
                    return -1;
                }
                if (!leftLive && rightLive)
                {
                    return 1;
                }

                // same group: compare by start time, then by id.
                var temp = StartTime.CompareTo(compareInfo.StartTime);
                if (temp == 0)
                {
                    return Id.CompareTo(compareInfo.Id);
                }
                return temp;
            }

            /// <summary>
            /// Explicit IRaceInfo members that forward to the base Id and Name.
            /// </summary>
            long IRaceInfo.Id
            {
                get { return this.Id; }
            }

            string IRaceInfo.Name
            {
                get { return this.Name; }
            }

            #endregion
        }

        #endregion




        #region IGuiDebug

        Vector2 IGuiDebug.GuiSizeHint
        {
            get { return guiSizeHint; }
        }

        /// <summary>
        /// Looks up display names for status, country, weather, ground, race type and favorite on
        /// every call, printing "---" for lookups that return null. It then builds one label of all
        /// fields plus the competitor list and widens guiSizeHint to the measured text width,
        /// rounded up.
        /// </summary>
        void IGuiDebug.UpdateGui(Rect viewport)
        {
            var raceType = TablesManager.Instance.GetRecord<RaceTypeTable, NamedRecord.Info>(raceTypeId);
            var groundType = TablesManager.Instance.GetRecord<GroundRecord.Info>(groundTypeId);
            var weatherType = TablesManager.Instance.GetRecord<WeatherRecord.Info>(weatherId);

            var favoriteComp = TablesManager.Instance.GetRecord<ICompetitorInfo>(favoriteCompId, eventKey.EventType);

            var raceStatus = TablesManager.Instance.GetRecord<RaceStatusRecord.Info>(RaceStatusId);

            var country = TablesManager.Instance.GetRecord<CountryRecord.Info>(countryId);

            GUIContent content = new GUIContent();

            content.text = String.Format("'{0}' > {1}) name = '{2}'; ", eventKey, id, name);
            content.text += String.Format("inPlayRndBet = {0}; ", inPlayRndBet);
            content.text += String.Format("raceStatus({0}) = '{1}'; country('{2}') = '{3}'; ",
                RaceStatusId, (raceStatus != null) ? raceStatus.Name : "---", countryId, (country != null) ? country.Name : "-- - ");
            content.text += String.Format("racecourse = '{0}'; weather({1}) = '{2}'; ",
                racecourseId, weatherId, (weatherType != null) ? weatherType.Name : "---");
            content.text += String.Format("groundType({0}) = '{1}'; raceType({2}) = '{3}'; ",
                groundTypeId, (groundType != null) ? groundType.Name : "---", raceTypeId, (raceType != null) ? raceType.Name : "---");
            content.text += String.Format("distance = {0}; startTime = {1}; finishTime = {2}; favoriteCompName = '{3}'; ",
                distance, startTime.ToString("yyyy/MM/dd HH:mm:ss"),
                finishTime != DateTime.MinValue ? finishTime.ToString("yyyy/MM/dd HH:mm:ss") : "---", favoriteCompName);
            content.text += String.Format("favoriteComp('{0}') = '{1}'; isHighlighted = {2}; hasInfo = {3}; streamUrlId = '{4}'; ",
                favoriteCompId, (favoriteComp != null) ? favoriteComp.Name : "---", isHighlighted, hasInfo, streamUrlId);
            content.text += String.Format(
                "jackpotRecord = '{0}'",
                (jackpotInfo != null) ? jackpotInfo.ToString() : "---");

            content.text += String.Format("tag = '{0}'", (tag != null) ? tag : String.Empty);

            string tempStr = String.Empty;
            // Builds a comma-separated competitor list, with no separator before the first entry.
            for (int i = 0; i < competitorKeys.Count(); ++i)
            {
                tempStr += String.Format((i > 0) ? ", {0}" : "{0}", competitorKeys.ElementAt(i));
            }
            content.text += String.Format("; competitors = [ {0} ]", tempStr);

            guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(content).x);

            GUI.Label(viewport, content.text);
        }

        #endregion
    }
}
