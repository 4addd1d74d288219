/*
 * Models the parts of a Quartz cron field as small objects that print themselves through ToString
 * and check their own placement through Validate. Static factories on the abstract base create
 * each kind: plain values, "?" and "*", ranges, steps, sets, last-day, nearest-weekday and
 * nth-weekday fields, plus a list that combines several. A builder assigns FieldName to say which
 * of the seven slots a field occupies. Validate compares that name with the slots where the
 * field's marker is allowed, and kinds without an override accept any slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace VALRELIO.Runtime.Schedule.Quartz.Cron {
    /// <summary>
    /// Cron表达式域
    /// </summary>
    public abstract class CronField {
		/// <summary>
		/// 获取或设置字段名。
		/// </summary>
		public virtual string FieldName {
			get;
			set;
		}
		/// <summary>
		/// Does nothing by default, so sets, ranges and steps pass in any slot; subclasses override
		/// it to restrict their markers to certain slots.
		/// </summary>
		public virtual void Validate() { }

        #region 静态方法

        /// <summary>
        /// 创建一个值域对象。
        /// </summary>
        /// <param name="value">字段值</param>
        /// <returns></returns>
        public static CronField Value(int value) {
            return new ValueField(value);
        }

        /// <summary>
        /// 创建一个值域对象。
        /// </summary>
        /// <param name="value">字段值</param>
        /// <returns></returns>
        internal static CronField Value(string value) {
            // The string form is internal, so only this assembly can build tokens such as "?" or
            // "*" directly; the public int form just prints the number, so 30 gives "30".
            return new ValueField(value);
        }

        /// <summary>
        /// 创建列对象。
        /// </summary>
        /// <returns></returns>
        internal static CronFieldList CronList() {
            return new CronFieldList();
        }

        /// <summary>
        /// 用于值场域，表示该值域无值。
        /// </summary>
        /// <returns></returns>
        public static CronField ValueQuestionMark() {
            return new ValueField("?");
        }

        /// <summary>
        /// 用于值场域，表示任意值。
        /// </summary>
        /// <returns></returns>
        public static CronField ValueAsterisk() {
            return new ValueField("*");
        }

        /// <summary>
        /// 用于日期域，表示本月的最后一天。
        /// </summary>
        /// <returns></returns>
        public static CronField LastDay() {
            return new LastDayField();
        }

        /// <summary>
        /// 用于日期域，表示本月的最后一天；用于星期域，表示指定月份的最后一个星期几。
        /// </summary>
        /// <returns></returns>
        internal static CronField LastDay(string day) {
            // A weekday prefix gives the last such weekday of the month, so "6" prints as "6L";
            // the overload without an argument prints just "L".
            return new LastDayField(day);
        }

        /// <summary>
        /// 用于日期域，表示本月的最后一天。
        /// </summary>
        /// <returns></returns>
        public static CronField LastDay(int day) {
            return new LastDayField(day);
        }


        /// <summary>
        /// 用于日期域，某月第几天最近的工作日。
        /// </summary>
        /// <param name="dayOfMonth">第几天。</param>
        /// <returns></returns>
        public static CronField NearestWeekday(int dayOfMonth) {
            return new NearestWeekdayField(dayOfMonth);
        }

        /// <summary>
        /// 用于星期域，某月第几个星期几
        /// </summary>
        /// <param name="field">星期域。</param>
        /// <param name="weekOfMonth">第几周。</param>
        /// <returns></returns>
        public static CronField DayOfWeek(CronField field, string weekOfMonth) {
            // The inner field prints before the '#', so a one-element set holding "2" with week
            // "3" prints as "2#3".
            return new DayOfWeekField(field, weekOfMonth);
        }

        /// <summary>
        /// 用于值域，表示一个值区域。
        /// </summary>
        /// <param name="start">开始值。</param>
        /// <param name="end">结束值。</param>
        /// <returns></returns>
        public static CronField Region(int start, int end) {
            return new RegionField(start, end);
        }

        /// <summary>
        /// 用于值域，表示一段间隔取值。
        /// </summary>
        /// <param name="start">开始值。</param>
        /// <param name="end">结束值。</param>
        /// <param name="interval">间隔时间。</param>
        /// <returns></returns>
        public static CronField RegionInterval(int start,int end, int interval) {
            // An end of 0 is left out when printing, so (0, 30, 5) gives "0-30/5" while the
            // two-argument form (0, 15) gives "0/15".
            return new RegionIntervalField(start,end, interval);
        }

        /// <summary>
        /// 表示一段间隔取值。
        /// </summary>
        /// <param name="start">开始值。</param>
        /// <param name="interval">间隔时间。</param>
        /// <returns></returns>
        public static CronField RegionInterval(int start, int interval) {
            return new RegionIntervalField(start, interval);
        }

        /// <summary>
        /// 用于所有域，表示值的集合。
        /// </summary>
        /// <param name="list">多个值字符串列表。</param>
        /// <returns></returns>
        public static CronField Set(ISet<string> list) {
            // The set is kept by reference, not copied, and printed in its own enumeration order.
            return new SetField(list);
        }

        #endregion



    }

    /// <summary>
    /// 
    /// </summary>
    internal class CronFieldList : CronField {
        /// <summary>
        /// Holds the entries in insertion order; ToString joins them with commas, and ToArray lets
        /// the builder emit each one as a separate expression.
        /// </summary>
        private List<CronField> _cronFields;

        /// <summary>
        /// 
        /// </summary>
        public CronFieldList() {
            _cronFields = new List<CronField>();
        }

		public override string FieldName
		{
			get
			{
				return base.FieldName;
			}
			set
			{
				// Setting the name on the list pushes it to every entry already added, so a list
				// built first and then assigned to a slot still validates each entry against that
				// slot.
				_cronFields.ForEach(c=>c.FieldName=value);
				base.FieldName = value;
			}
		}

		public override void Validate()
		{
			// The list adds no rule of its own; each entry applies its own slot check.
			_cronFields.ForEach(field => field.Validate());
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="cronField"></param>
		public void Add(CronField cronField) {
            _cronFields.Add(cronField);
            // An entry added after the list has its name inherits that name at once; before then
            // it gets null, which the setter later overwrites.
            cronField.FieldName = this.FieldName;
        }

        internal CronField[] ToArray() {
            return _cronFields.ToArray();
        }

        public override string ToString() {
            // Entries print through their own ToString, so an "L" field followed by a "1,15" set
            // gives "L,1,15".
            return string.Join(",", _cronFields);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class ValueField : CronField {

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        public ValueField(int value) {
            this.InnerValue = value.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        internal ValueField(string value) {
            // Null, empty or whitespace text is rejected, so a ValueField always holds a token
            // with visible characters.
            if (string.IsNullOrWhiteSpace(value)) {
                throw new ArgumentOutOfRangeException("传入参数不能是空字符串");
            }
            this.InnerValue = value;
        }


        /// <summary>
        /// 
        /// </summary>
        internal string InnerValue { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return InnerValue;
        }

		public override void Validate()
		{
			// Only "?" is checked; "*" and numbers pass in any slot.
			if (this.InnerValue == "?" && this.FieldName != FieldNames.DayOfMonth && this.FieldName != FieldNames.DayOfWeek)
				throw new Exception("'?'只能出现在在日期域和星期域中");

		}
    }

    /// <summary>
    /// 
    /// </summary>
    internal class RegionField : CronField {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public RegionField(int start, int end) {
            // Start must be zero or more and end strictly greater, so (1, 5) prints "1-5" while
            // (5, 5) or (5, 1) throws.
            if (start < 0) {
                throw new ArgumentOutOfRangeException("传入参数start不能是负数");
            }

            if (end <= start) {
                throw new ArgumentOutOfRangeException("传入参数end必须大于start");
            }

            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// 
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public int End { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return string.Concat(Start, "-", End);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class LastDayField : CronField {

        /// <summary>
        /// 
        /// </summary>
        public LastDayField() {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="day"></param>
        internal LastDayField(string day) {
            this.LastDayOfweek = day;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="day"></param>
        public LastDayField(int day) {
            this.LastDayOfweek = day.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        internal string LastDayOfweek { get; private set; }

		public override void Validate()
		{
			// 'L' is allowed only in the day-of-month and day-of-week slots; any other slot name,
			// including none, throws.
			if (base.FieldName != FieldNames.DayOfMonth && base.FieldName != FieldNames.DayOfWeek)
				throw new Exception("'L'只能出现在在日期域和星期域中");
		}


        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            if (LastDayOfweek != null) {
                return LastDayOfweek + "L";
            }
            return "L";
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class NearestWeekdayField : CronField {

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dayOfMonth"></param>
        public NearestWeekdayField(int dayOfMonth) {
            this.DayOfMonth = dayOfMonth;
        }

        /// <summary>
        /// 
        /// </summary>
        public int DayOfMonth { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Prints the day followed by W, so 15 gives "15W".
            return this.DayOfMonth + "W";
		}
		public override void Validate()
		{
			// The W form is allowed only in the day-of-month slot.
			if (this.FieldName != FieldNames.DayOfMonth)
				throw new Exception("'W'只能出现在在日期域中");
		}
    }

    /// <summary>
    /// 
    /// </summary>
    internal class DayOfWeekField : CronField {

        /// <summary>
        /// 
        /// </summary>
        /// <param name="field">星期。</param>
        /// <param name="weekOfMonth">第几周。</param>
        public DayOfWeekField(CronField field, string weekOfMonth) {
            this.Field = field;
            this.WeekOfMonth = weekOfMonth;
        }

        /// <summary>
        /// 
        /// </summary>
        public CronField Field { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string WeekOfMonth { get; set; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return string.Concat(Field, "#", WeekOfMonth); 
		}
		public override void Validate()
		{
			// The nth-weekday form is allowed only in the day-of-week slot; a field with no slot
			// name throws as well.
			if (this.FieldName != FieldNames.DayOfWeek)
				throw new Exception("'W'只能出现在在星期域中");
		}
    }

    /// <summary>
    /// 
    /// </summary>
    internal class RegionIntervalField : CronField {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="start"></param>
        /// <param name="interval"></param>
        public RegionIntervalField(int start, int interval):this(start,0,interval)
		{
            
        }

        /// <summary>
        /// Start, end and interval must each be zero or more; for end and interval, zero is the
        /// value that ToString treats as absent.
        /// </summary>
        public RegionIntervalField(int start, int end, int interval)
        {
            if(start<0){
				throw new ArgumentOutOfRangeException("传入参数start不能是负数");
			}
            if(end<0){
				throw new ArgumentOutOfRangeException("传入参数end不能是负数");
			}

            if(interval<0){
				throw new ArgumentOutOfRangeException("传入参数internal不能是负数");
			}
            this.Start = start;
            this.End = end;
            this.Interval = interval;
        }

        /// <summary>
        /// 
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public int End { get; private set; }
        
        /// <summary>
        /// 
        /// </summary>
        public int Interval { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Appends the start, then "-end" only if end is above 0, then "/interval" only if
            // interval is above 0. So (5, 0, 0) prints "5", (0, 0, 15) prints "0/15" and (10, 20,
            // 2) prints "10-20/2".
            var builder = new System.Text.StringBuilder();
            builder.Append(Start);
            if (End > 0) {
                builder.Append('-').Append(End);
            }
            if (Interval > 0) {
                builder.Append('/').Append(Interval);
            }
            return builder.ToString();
        }
    }

    /// <summary>
    /// 
    /// </summary>
    internal class SetField : CronField {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="set"></param>
        public SetField(ISet<string> set) {
			// A null set throws at construction.
			if (set == null)
			{
				throw new ArgumentNullException("list");
			}
            this.InnerSet = set;
        }

        /// <summary>
        /// 
        /// </summary>
        internal ISet<string> InnerSet { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            
			// Elements print in the set's own order, so a SortedSet from the builder holding 1 and
			// 15 gives "1,15".
			return string.Join(",", InnerSet);
        }
    }
}
