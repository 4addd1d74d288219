/*
 * Turns a complex trigger description into one or more Quartz cron expressions. The constructor
 * fills seven named slots from the trigger's start time, its months and years, and either its
 * day-of-week or its day-of-month settings. Each property setter stamps the slot name on the
 * field, so field validation knows where the field sits. ToCronExpressions validates the slots and
 * then expands any list in a day slot into one expression per entry, joining the fields in Quartz
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Runtime.Schedule.Triggers;
using Quartz;

namespace VALRELIO.Runtime.Schedule.Quartz.Cron {

    /// <summary>
    /// 标准的CronExpression 由7部分组成。
    /// 数据表字段名称与quartz中语法对应关系：Seconds(秒), Minutes(分), Hours(时), DayOfMonth(日), Month(月), DayOfWeek(星期), Year(年).
    /// </summary>
    internal class CronExpressionBuilder {
        #region Field

        /// <summary>
        /// 存储主体内的属性列表。
        /// </summary>
        private Hashtable _fields;

        #endregion

        #region Constructor

        /// <summary>
        /// 初始化一个<see cref="CronExpressionBuilder"/>实例.
        /// </summary>
        public CronExpressionBuilder() {
            _fields = new Hashtable();
        }

        /// <summary>
        /// 初始化一个<see cref="CronExpressionBuilder"/>实例
        /// </summary>
        /// <param name="triggerInfo"></param>
        public CronExpressionBuilder(ComplexTriggerInfo triggerInfo) {
            _fields = new Hashtable();

            // Only the start time of day feeds the second, minute and hour slots, so each
            // expression built here fires once per matching day, at that time.
            TimeOfDayInfo time = triggerInfo.StartTimeOfDay;

            this.Minute = CronField.Value(time.Minute);
            this.Hour = CronField.Value(time.Hour);
            this.Second = CronField.Value(time.Second);
            
			// Cast turns the numeric months into a sorted string set; an empty or missing set
			// falls back to "*", meaning every month.
			ISet<string> months = Cast(triggerInfo.MonthsOfYear, i => i.ToString());
			Month = CreateListCronField(months) ?? CronField.ValueAsterisk();

			ISet<string> years = Cast(triggerInfo.Years, i => i.ToString());
			Year = CreateListCronField(years) ?? CronField.ValueAsterisk();

            // Validate requires exactly one of the two day slots to be "?", so the week branch
            // blanks day-of-month and the month branch blanks day-of-week.
            if (triggerInfo is DayOfWeekTriggerInfo) {
                this.DayOfMonth = CronField.ValueQuestionMark();

                var weekTriggerInfo = (DayOfWeekTriggerInfo)triggerInfo;
				// Each day value is shifted up by one, so 0 becomes "1" and 6 becomes "7",
				// matching the 1-to-7 numbering Quartz uses; the last week of the month is written
				// as "L".
				ISet<string> days = Cast(weekTriggerInfo.DaysOfWeek, d => ((int)d + 1).ToString());
				ISet<string> weeks = Cast(weekTriggerInfo.WeeksOfMonth, i => i == TriggerInfo.LastWeekOfMonth ? "L" : i.ToString());

                //存储按周表达式设置。
                if (days.Count == 0) {
                    DayOfWeek = CronField.ValueQuestionMark();
                }
                else if (weeks.Count == 0) {
                    // Days without weeks give a plain list such as "2,6", meaning those weekdays
                    // in every week.
                    DayOfWeek = CreateListCronField(days) ?? CronField.ValueAsterisk();
                }
                else {
                    // Days with weeks expand to one entry per week and day pair. For days {2,6}
                    // and weeks {1,L} the list is 2#1, 6#1, 2L, 6L, and ToCronExpressions turns
                    // each entry into its own expression.
                    var cronList = CronField.CronList();
                    foreach (var week in weeks) {
                        if (week == "L") {
                            foreach (var day in days) {
                                cronList.Add(CronField.LastDay(day));
                            }
                        } else {
                            foreach (var day in days) {
                                // Each day is wrapped in a one-element set so that DayOfWeekField
                                // prints it as, for example, "2#1".
                                SortedSet<string> daySet = new SortedSet<string>();
                                daySet.Add(day);
                                cronList.Add(CronField.DayOfWeek(CronField.Set(daySet), week));
                            }
                        }
                    }
                    DayOfWeek = cronList;
                }

            }
            else if (triggerInfo is DayOfMonthTriggerInfo) {
                this.DayOfWeek = CronField.ValueQuestionMark();

                DayOfMonthTriggerInfo monthTriggerInfo = (DayOfMonthTriggerInfo)triggerInfo;

				// Day numbers become strings and the last-day marker becomes "L"; because the set
				// is sorted, {15,1} prints as "1,15".
				ISet<string> days = Cast(monthTriggerInfo.DaysOfMonth, i => i == TriggerInfo.LastDayOfMonth ? "L" : i.ToString());

                //存储按月表达式设置。
                if (days.Count == 0) {
                    // No days at all means every day of the month; the return skips the remaining
                    // branches.
                    this.DayOfMonth = CronField.ValueAsterisk();
                    return;
                }

                //处理L的情况。
                if (days.Contains("L")) {
                    CronField lastDay = CronField.LastDay();
                    if (days.Count==1) {
                        DayOfMonth = lastDay;
                        return;
                    }

                    // Last day mixed with other days is split into a list holding "L" and a set of
                    // the rest. For {1,15,L} that gives "L" and "1,15", which become two
                    // expressions. Removing "L" touches only the new sorted set from Cast, never
                    // the shared empty set, because the empty case has already returned.
                    CronFieldList list = CronField.CronList();
                    days.Remove("L"); 
                    list.Add(CronField.LastDay());
                    list.Add(CronField.Set(days));
                    DayOfMonth = list;
                    
                }else
                this.DayOfMonth = CronField.Set(days);
            }
        }

		private static readonly ISet<string> EmptySet = new HashSet<string>();

		/// <summary>
		/// Maps each element through the callback into a new SortedSet. Duplicates the callback
		/// produces collapse, and the output is in string order, so {1,10,2} gives "1,10,2". A null
		/// input returns one shared empty set, which callers must not modify.
		/// </summary>
		public static ISet<string> Cast<T> (ISet<T> list, Func<T, string> callback)
		{
			if (list == null)
				return EmptySet;
			return new SortedSet<string> (list.Select (item => callback (item)));
		}

        /// <summary>
        /// Returns null for a missing or empty set, so callers can supply their own default with
        /// ??.
        /// </summary>
        private CronField CreateListCronField(ISet<string> list) {
            if (list != null && list.Count > 0) {
                return CronField.Set(list);
            }
            return null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// 获取或设置秒值。
        /// </summary>
        public CronField Second {
            get {
                return (CronField)_fields[FieldNames.Second];
            }
            // Each setter names the field after its slot before storing it; the field's Validate
            // and the name propagation in CronFieldList depend on this. A null value fails on that
            // assignment.
            set {
                value.FieldName = FieldNames.Second;
                _fields[FieldNames.Second] = value;
            }
        }

        /// <summary>
        /// 获取或设置分钟值.
        /// </summary>
        public CronField Minute {
            get {
                return (CronField)_fields[FieldNames.Minute];
            }
            set {
                value.FieldName = FieldNames.Minute;
                _fields[FieldNames.Minute] = value;
            }
        }

        /// <summary>
        /// 获取或设置小时值.
        /// </summary>
        public CronField Hour {
            get {
                return (CronField)_fields[FieldNames.Hour];
            }
            set {
                value.FieldName = FieldNames.Hour;
                _fields[FieldNames.Hour] = value;
            }
        }

        /// <summary>
        /// 获取或设置日值.
        /// </summary>
        public CronField DayOfMonth {
            get {
                return (CronField)_fields[FieldNames.DayOfMonth];
            }
            set {
                value.FieldName = FieldNames.DayOfMonth;
                _fields[FieldNames.DayOfMonth] = value;
            }
        }

        /// <summary>
        /// 获取或设置月值。
        /// </summary>
        public CronField Month {
            get {
                return (CronField)_fields[FieldNames.Month];
            }
            set {
                value.FieldName = FieldNames.Month;
                _fields[FieldNames.Month] = value;
            }
        }

        /// <summary>
        /// 获取或设置星期值。
        /// </summary>
        public CronField DayOfWeek {
            get {
                return (CronField)_fields[FieldNames.DayOfWeek];
            }
            set {
                value.FieldName = FieldNames.DayOfWeek;
                _fields[FieldNames.DayOfWeek] = value;
            }
		}

		/// <summary>
		/// 获取或设置年份。
		/// </summary>
		public CronField Year
		{
			get
			{
				// A Year that was never set reads as "*" here, but it is not stored, so Validate
				// does not visit it.
				return (CronField)_fields[FieldNames.Year] ?? CronField.ValueAsterisk();
			}
			set
			{
				value.FieldName = FieldNames.Year;
				_fields[FieldNames.Year] = value;
			}
		}

        /// <summary>
        /// 获取指定字段值设置为字符串。
        /// </summary>
        /// <param name="fieldName">字段名。</param>
        /// <returns></returns>
        private string GetFieldString(string fieldName) {
            return ((CronField)_fields[fieldName]).ToString();
        }

        /// <summary>
        /// 转换为Cron表达式。
        /// </summary>
        public CronExpression[] ToCronExpressions() {
            // Validation runs first, so a field in the wrong slot or a bad "?" pairing throws
            // before any CronExpression is parsed.
            this.Validate();
            CronField field = DayOfMonth;
            // A list in a day slot is split into its entries, and a single field is wrapped in a
            // one-element array, so the nested loops below always have at least one item to
            // iterate.
            CronField[] dayOfMonthFields = field is CronFieldList ? ((CronFieldList)field).ToArray():new CronField[] { field};
            field = DayOfWeek;
            CronField[] dayOfWeekFields = field is CronFieldList ? ((CronFieldList)field).ToArray() : new CronField[] { field };
            List<CronExpression> results = new List<CronExpression>();
            CronField sec = Second, minute = Minute, hour = Hour, month = Month, year = Year;
            // The result is the cross product of day-of-month and day-of-week entries, each joined
            // as second, minute, hour, day, month, week, year. With day "?", week entries 2#1 and
            // 2L, and a time of 08:30:00, this gives "0 30 8 ? * 2#1 *" and "0 30 8 ? * 2L *". The
            // CronExpression constructor parses each string and throws if it is invalid.
            Array.ForEach(dayOfMonthFields, (day) => {
                Array.ForEach(dayOfWeekFields, (week) => {
                    String fieldExpression = string.Join(" ", sec, minute, hour, day, month, week, year);
                    results.Add(new CronExpression(fieldExpression));
                });
            });
            return results.ToArray();
        }

        /// <summary>
        /// 验证。
        /// </summary>
        public void Validate() {
            // Each stored field checks that its kind is allowed in its slot; for example, "?"
            // outside the two day slots throws.
            foreach (CronField field in _fields.Values) {
                field.Validate();
            }
            var day = this.DayOfMonth.ToString();
            var week = this.DayOfWeek.ToString();
            // Exactly one of the two day slots must print as "?". The pair "?" and "2#1" passes,
            // while "1,15" with "2", or "?" with "?", throws.
            if ((day != "?" && week != "?") || (day == "?" && week == "?")) {
                throw new ArgumentException("day与week有且仅有一个必须为?");
            }
        }

        #endregion
    }

    /// <summary>
    /// 
    /// </summary>
    internal class FieldNames {
        /// <summary>
        /// 
        /// </summary>
        public const string Second = "Second";
        /// <summary>
        /// 
        /// </summary>
        public const string Minute = "Minute";
        /// <summary>
        /// 
        /// </summary>
        public const string Hour = "Hour";
        /// <summary>
        /// 
        /// </summary>
        public const string DayOfMonth = "DayOfMonth";
        /// <summary>
        /// 
        /// </summary>
        public const string Month = "Month";
        /// <summary>
        /// 
        /// </summary>
        public const string DayOfWeek = "DayOfWeek";
        /// <summary>
        /// 
        /// </summary>
        public const string Year = "Year";
    }
}
