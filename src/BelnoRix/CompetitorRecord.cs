/*
 * Keeps one competitor's data as engine-serialized fields and exposes it read-only through the
 * nested Info view, which also defines how competitors sort. Update copies every field from
 * another record's Info, and Load reads the keyed values into temporaries. Load applies them only
 * in a success handler registered on the serializer's transaction, so a failed read leaves the
 * record untouched. Both Update and Load stamp updateTime with the current UTC file time, and
 * UpdatedComparer orders by that stamp. The debug GUI builds one text line and lets subclasses
 * extend it before its width is measured.
 */
namespace BelnoRix
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	using UnityLibrary.Debuging;
	using UnityLibrary.Serialization;
	using UnityLibrary.Tables;

	/// <summary>
	/// Информация о соревнующейся стороне.
	/// </summary>
	/// <typeparam name="T">Конкретный тип информации о соревнующейся стороне.</typeparam>
	/// <typeparam name="TInfo">Конкретный тип информации о поедшей запись состязательного объекта соревнований.</typeparam>
	public abstract class CompetitorRecord<T, TInfo>
		: BaseNamedRecord<T, TInfo>
		, IComparable<T>
		, IGuiDebug
		where T : CompetitorRecord<T, TInfo>
		where TInfo : CompetitorRecord<T, TInfo>.Info, IComparable<TInfo>
	{
		#region public class UpdatedComparer
		/// <summary>
		/// Compare The data related with updating.
		/// </summary>
		public class UpdatedComparer : IComparer<TInfo>
		{
			/// <summary>
			/// Compares the specified info1 and info2.
			/// </summary>
			/// <param name="info1">Инфомация о первом состязательном объекте.</param>
			/// <param name="info2">Инфомация о втором состязательном объекте.</param>
			/// <returns>Условный порядок записей в таблице.</returns>
			public int Compare(TInfo info1, TInfo info2)
			{
				// Orders by stamp ascending, so the record refreshed earliest comes first; stamps
				// are file-time ticks, so a larger value is a later moment.
				if (info1.UpdateTime > info2.UpdateTime) {
					return 1;
				}
				else if (info1.UpdateTime < info2.UpdateTime) {
					return -1;
				}

				return 0;
			}
		}
		#endregion

		#region Private Serializable Data.
		/// <summary>
		/// Update and UpdateEventKey change only its event part; Load changes its item id and then
		/// takes id from its CompositeIdHash.
		/// </summary>
		[SerializeField]
		private SportEventItemKey key = new SportEventItemKey();

		/// <summary>
		/// Start odds are kept apart from the current odds; CurrentNumerator and CurrentDenominator
		/// fall back to this pair.
		/// </summary>
		[SerializeField] private int winNumeratorStart;
		[SerializeField] private int winDenominatorStart;
		[SerializeField]
		private int winNumerator;
		[SerializeField]
		private int winDenominator;

		[SerializeField]
		private int placeNumerator;
		[SerializeField]
		private int placeDenominator;

		/// <summary>
		/// -1 marks an unset status or number; Load and Update overwrite both.
		/// </summary>
		[SerializeField]
		private int statusId = -1;
		[SerializeField]
		private int number = -1;
		[SerializeField]
		private int place;
		[SerializeField]
		private float time;

		[SerializeField]
		private bool hasInfo;
		[SerializeField]
		private int colorationId = -1;

		/// <summary>
		/// Read by Info.UpdateTime and UpdatedComparer; Save does not write it, so each Load
		/// restamps it with the load moment.
		/// </summary>
		[SerializeField]
		private long updateTime;
		#endregion

		/// <summary>
		/// The enum form of statusId, written only by the StatusId setter and read by Info.Status
		/// and by sorting.
		/// </summary>
		private CompetitorStatus status = CompetitorStatus.Undefined;

		#region const
		/// <summary>
		/// The number no name.
		/// </summary>
		private const string NumberName = "number";

		/// <summary>
		/// The identifier no identifier.
		/// </summary>
		private const string IdName = "participantID";

		/// <summary>
		/// Status identifier
		/// </summary>
		private const string StatusIdName = "status";

		/// <summary>
		/// The name no name.
		/// </summary>
		private const string NameName = "name";

		/// <summary>
		/// The place no name.
		/// </summary>
		private const string PlaceName = "place";

		/// <summary>
		/// Win numerator start.
		/// </summary>
		private const string NumeratorStartName = "startNum";

		/// <summary>
		/// Win denominator start.
		/// </summary>
		private const string DenominatorStartName = "startDenum";

		/// <summary>
		/// The win numerator no numerator.
		/// </summary>
		private const string WinNumeratorName = "endNum";

		/// <summary>
		/// The win denominator no denominator.
		/// </summary>
		private const string WinDenominatorName = "endDenum";

		/// <summary>
		/// The place numerator no numerator.
		/// </summary>
		private const string PlaceNumeratorName = "placeNumerator";

		/// <summary>
		/// The place denominator no denominator.
		/// </summary>
		private const string PlaceDenominatorName = "placeDenumerator";

		/// <summary>
		/// The has information no information.
		/// </summary>
		private const string HasInfoName = "comment";

		/// <summary>
		/// The coloration identifier no identifier.
		/// </summary>
		private const string ColorationIdName = "color";
		#endregion

		/// <summary>
		/// Both current parts must be nonzero for the current pair to be used, and both properties
		/// test the same condition, so numerator and denominator always come from one pair: current
		/// 5/0 with start 3/1 yields 3/1.
		/// </summary>
		private int CurrentNumerator {
			get {
				return (winNumerator != 0 && winDenominator != 0) ? winNumerator : winNumeratorStart;
			}
		}

		private int CurrentDenominator {
			get {
				return (winNumerator != 0 && winDenominator != 0) ? winDenominator : winDenominatorStart;
			}
		}

		protected CompetitorRecord()
		{
		}

		/// <summary>
		/// A null argument returns 1, so null records sort first. The cast selects the
		/// CompareTo(Info) overload, which shares Compare with the ICompetitorInfo overload.
		/// </summary>
		public int CompareTo(T compareRecort)
		{
			if (compareRecort == null) {
				return 1;
			}

			return info.CompareTo((CompetitorRecord<T, TInfo>.Info)compareRecort.info);
		}

		/// <exception cref="ArgumentException">sourceRecord.Key contains is different type.</exception>
		public bool Update(T sourceRecord)
		{
			// A null source leaves every field unchanged.
			if (sourceRecord == null) {
				return false;
			}

			// id is copied as the source's Id, not recomputed from the key.
			this.id = sourceRecord.info.Id;
			this.key.UpdateEventKey(sourceRecord.info.Key);

			this.name = sourceRecord.info.Name;
			// Goes through the setter so that the status enum is refreshed along with the id.
			this.StatusId = sourceRecord.info.StatusId;
			this.number = sourceRecord.info.Number;

			this.winNumeratorStart = sourceRecord.info.NumeratorStart;
			this.winDenominatorStart = sourceRecord.info.DenominatorStart;

			this.winNumerator = sourceRecord.info.Numerator;
			this.winDenominator = sourceRecord.info.Denominator;

			this.placeNumerator = sourceRecord.info.PlaceNumerator;
			this.placeDenominator = sourceRecord.info.PlaceDenominator;

			this.place = sourceRecord.info.Place;
			this.time = sourceRecord.info.Time;

			this.hasInfo = sourceRecord.info.HasInfo;
			this.colorationId = sourceRecord.info.ColorationId;
			// The stamp is the moment of this copy, not the source's stamp.
			this.updateTime = DateTime.UtcNow.ToFileTime();

			return true;
		}

		private int StatusId {
			get {
				return this.statusId;
			}
			set {
				// Returns early on an unchanged id whose status is already derived from it; engine
				// serialization restores statusId but not status. Ids that are not defined in
				// CompetitorStatus map to Undefined rather than throwing.
				if (value == this.statusId && (int)this.status == value) {
					return;
				}

				// IsDefined accepts only values that equal a declared member, so an out-of-range
				// id becomes Undefined.
				if (Enum.IsDefined(typeof(CompetitorStatus), value)) {
					this.status = (CompetitorStatus)value;
				}
				else {
					this.status = CompetitorStatus.Undefined;
				}

				this.statusId = value;
			}
		}

		/// <summary>
		/// Updates the competitor key.
		/// </summary>
		/// <returns>The event key.</returns>
		/// <param name="eventKey">Event key.</param>
		/// <exception cref="ArgumentNullException">eventKey is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentException">eventKey contains is different type.</exception>
		public ISportEventItemKey UpdateEventKey(ISportEventKey eventKey)
		{
			return this.key.UpdateEventKey(eventKey);
		}

		/// <summary>
		/// Every write shares successFlag by reference, and the method returns its final value.
		/// time is not among the written keys.
		/// </summary>
		protected bool Save(IDataSerializer serializer)
		{
			bool successFlag = true;

			DataSerializableHelper.WriteToSerializer(serializer, NumberName, this.number, ref successFlag);
			DataSerializableHelper.WriteToSerializer(serializer, IdName, this.id, ref successFlag);
			DataSerializableHelper.WriteToSerializer(serializer, StatusIdName, this.StatusId, ref successFlag);
			DataSerializableHelper.WriteToSerializer(serializer, NameName, this.name, ref successFlag);

			DataSerializableHelper.WriteToSerializer(serializer, NumeratorStartName, this.winNumeratorStart, ref successFlag);
			DataSerializableHelper.WriteToSerializer(serializer, DenominatorStartName, this.winDenominatorStart, ref successFlag);

			DataSerializableHelper.WriteToSerializer(serializer, WinNumeratorName, this.winNumerator, ref successFlag);
			DataSerializableHelper.WriteToSerializer(serializer, WinDenominatorName, this.winDenominator, ref successFlag);

			DataSerializableHelper.WriteToSerializer(serializer, PlaceNumeratorName, this.placeNumerator, ref successFlag);
			DataSerializableHelper.WriteToSerializer(serializer, PlaceDenominatorName, this.placeDenominator, ref successFlag);

			DataSerializableHelper.WriteToSerializer(serializer, PlaceName, this.place, ref successFlag);

			DataSerializableHelper.WriteToSerializer(serializer, HasInfoName, this.hasInfo, ref successFlag);
			DataSerializableHelper.WriteToSerializer(serializer, ColorationIdName, this.colorationId, ref successFlag);

			return successFlag;
		}

		/// <summary>
		/// Each read shares retVal by reference; the fields change only inside the handler below.
		/// </summary>
		protected bool Load(IReadDataSerializer serializer)
		{
			bool retVal = true;

			long temp_id = DataSerializableHelper.ReadLongFromSerializer(serializer, IdName, ref retVal, false);
			int temp_statusId = DataSerializableHelper.ReadIntFromSerializer(serializer, StatusIdName, ref retVal, false);
			int temp_number = DataSerializableHelper.ReadIntFromSerializer(serializer, NumberName, ref retVal, false);
			string temp_name = DataSerializableHelper.ReadFromSerializer<string>(serializer, NameName, ref retVal, false);

			// An optional key is looked up only while retVal is still true; otherwise its default,
			// 0 here, is used without reading it.
			int temp_numeratorStart = retVal && DataSerializableHelper.ContainsKey(serializer, NumeratorStartName) ? DataSerializableHelper.ReadIntFromSerializer(serializer, NumeratorStartName, ref retVal, false) : 0;
			int temp_denominatorStart = retVal && DataSerializableHelper.ContainsKey(serializer, DenominatorStartName) ? DataSerializableHelper.ReadIntFromSerializer(serializer, DenominatorStartName, ref retVal, false) : 0;

			int temp_winNumerator = DataSerializableHelper.ReadIntFromSerializer(serializer, WinNumeratorName, ref retVal, true, 0);
			int temp_winDenominator = DataSerializableHelper.ReadIntFromSerializer(serializer, WinDenominatorName, ref retVal, true, 0);

			// The place odds are optional keys; when absent they are -1, "no place odds".
			int temp_placeNumerator = retVal && DataSerializableHelper.ContainsKey(serializer, PlaceNumeratorName) ? DataSerializableHelper.ReadIntFromSerializer(serializer, PlaceNumeratorName, ref retVal, false) : -1;
			int temp_placeDenominator = retVal && DataSerializableHelper.ContainsKey(serializer, PlaceDenominatorName) ? DataSerializableHelper.ReadIntFromSerializer(serializer, PlaceDenominatorName, ref retVal, false) : -1;

			int temp_place = DataSerializableHelper.ReadIntFromSerializer(serializer, PlaceName, ref retVal, true, 0);

			// hasInfo is stored under the "comment" key; when that key is absent it becomes false.
			bool temp_hasInfo = retVal && DataSerializableHelper.ContainsKey(serializer, HasInfoName) ? DataSerializableHelper.ReadBoolFromSerializer(serializer, HasInfoName, ref retVal, false) : false;

			int temp_colorationId = DataSerializableHelper.ReadIntFromSerializer(serializer, ColorationIdName, ref retVal, false);

			// The handler is registered only if every read succeeded, and the registration's
			// result becomes the method's result.
			if (retVal) {
				retVal = serializer.AddTrSuccessHandler(() => {
					this.key.UpdateItemId(temp_id);
					// After the item id is set, id becomes the key's composite hash rather than
					// the raw value read.
					this.id = this.key.CompositeIdHash;

					// Uses the setter so that status is derived from the loaded id.
					this.StatusId = temp_statusId;
					this.number = temp_number;
					this.name = temp_name;
					this.place = temp_place;

					this.winNumeratorStart = temp_numeratorStart;
					this.winDenominatorStart = temp_denominatorStart;

					this.winNumerator = temp_winNumerator;
					this.winDenominator = temp_winDenominator;

					this.placeNumerator = temp_placeNumerator;
					this.placeDenominator = temp_placeDenominator;

					this.hasInfo = temp_hasInfo;
					this.colorationId = temp_colorationId;

					this.updateTime = DateTime.UtcNow.ToFileTime();
				});
			}

			return retVal;
		}

		#region abstract Gui Part
		/// <summary>
		/// Subclasses may extend content.text here; the extended text is what gets measured and
		/// drawn.
		/// </summary>
		protected abstract void UpdateGui(GUIContent content);

		/// <summary>
		/// Only x is updated, on each draw; the height hint stays 20.
		/// </summary>
		private Vector2 guiSizeHint = new Vector2(300, 20);

		Vector2 IGuiDebug.GuiSizeHint {
			get {
				return guiSizeHint;
			}
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			GUIContent content = new GUIContent();

			content.text = string.Format("'{0}' > {1}) number = {2}; name = '{3}'; place = '{4}'; time = '{5}'; ", this.key, this.id, this.number, this.name, this.place, this.time);
			content.text += string.Format("numeratorStart = {0}; denominatorStart = {1}; winNumerator = {2}; winDenominator = {3}; placeNumerator = {4}; placeDenominator = {5}; status({6}) = '{7}'; hasInfo = {8}", this.winNumeratorStart, this.winDenominatorStart, this.winNumerator, this.winDenominator, this.placeNumerator, this.placeDenominator, this.StatusId, this.info.Status, this.hasInfo);

			this.UpdateGui(content);

			// The width is the label style's measured width of the full text, rounded up.
			this.guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(content).x);

			GUI.Label(viewport, content.text);
		}
		#endregion

		#region public abstract class Info
		public abstract class Info
			: BaseNamedRecord<T, TInfo>.Info
			, IComparable<CompetitorRecord<T, TInfo>.Info>
			, ICompetitorInfo
			, IComparable<ICompetitorInfo>
		{
			public Info(T record)
				: base(record)
			{
			}

			public abstract SportEventType SportEventType { get; }

			public ISportEventItemKey Key {
				get {
					return @record.key;
				}
			}

			public int StatusId {
				get {
					return @record.StatusId;
				}
			}

			public CompetitorStatus Status {
				get {
					return @record.status;
				}
			}

			public bool IsDefinite {
				get {
					// False for Reserve, Doubtful and Undefined, and true for every other status.
					return this.Status == CompetitorStatus.Reserve || this.Status == CompetitorStatus.Doubtful || (this.Status == CompetitorStatus.Undefined) ? false : true;
				}
			}

			public int Number {
				get {
					return @record.number;
				}
			}

			public int NumeratorStart {
				get {
					return @record.winNumeratorStart;
				}
			}

			public int DenominatorStart {
				get {
					return @record.winDenominatorStart;
				}
			}

			/// <summary>
			/// Numerator and Denominator return the raw current odds; WinNumerator and
			/// WinDenominator apply the fallback to the start odds.
			/// </summary>
			public int Numerator {
				get {
					return @record.winNumerator;
				}
			}

			public int Denominator {
				get {
					return @record.winDenominator;
				}
			}

			public int WinNumerator {
				get {
					return @record.CurrentNumerator;
				}
			}

			public int WinDenominator {
				get {
					return @record.CurrentDenominator;
				}
			}

			public int PlaceNumerator {
				get {
					return @record.placeNumerator;
				}
			}

			public int PlaceDenominator {
				get {
					return @record.placeDenominator;
				}
			}

			public int Place {
				get {
					return @record.place;
				}
			}

			public float Time {
				get {
					return @record.time;
				}
			}

			public bool HasInfo {
				get {
					return @record.hasInfo;
				}
			}

			public int ColorationId {
				get {
					return @record.colorationId;
				}
			}

			public long UpdateTime {
				get {
					return @record.updateTime;
				}
			}

			#region IComparable<Info>
			public int CompareTo(CompetitorRecord<T, TInfo>.Info compareInfo)
			{
				return this.Compare(compareInfo);
			}
			#endregion

			#region IComparable<ICompetitorInfo>
			public int CompareTo(ICompetitorInfo compareInfo)
			{
				return this.Compare(compareInfo);
			}

			/// <summary>
			/// Runners sort before non-runners. Next, competitors with positive odds sort before
			/// those without, and odds sort by ascending ratio. Ties sort by Number: 5/2 (2.5)
			/// sorts before 3/1 (3.0), and at equal 2/1, number 4 sorts before 7.
			/// </summary>
			private int Compare(ICompetitorInfo compareInfo)
			{
				// This instance sorts after null.
				if (compareInfo == null) {
					return 1;
				}

				if ((this.Status != CompetitorStatus.Runner) && (compareInfo.Status == CompetitorStatus.Runner)) {
					return 1;
				}
				else if ((this.Status == CompetitorStatus.Runner) && (compareInfo.Status != CompetitorStatus.Runner)) {
					return -1;
				}

				// A denominator of zero or less gives a ratio of 0, which counts as having no
				// odds, as does any ratio that is not positive.
				float value = WinDenominator > 0 ? (float)WinNumerator / WinDenominator : 0;
				float compareValue = compareInfo.WinDenominator > 0 ? (float)compareInfo.WinNumerator / compareInfo.WinDenominator : 0;

				if (value <= 0f && compareValue > 0f) {
					return 1;
				}
				else if (value > 0f && compareValue <= 0f) {
					return -1;
				}

				int compareTo = value.CompareTo(compareValue);
				return (compareTo == 0) ? Number.CompareTo(compareInfo.Number) : compareTo;
			}


			/// <summary>
			/// Maps the interface's Name to the name held by the base record.
			/// </summary>
			string ICompetitorInfo.Name {
				get {
					return this.Name;
				}
			}
			#endregion
		}
		#endregion
	}
}
