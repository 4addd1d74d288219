/*
 * Describes when a scheduled task fires. An abstract base exposes static factory methods that
 * build concrete descriptors: a one-off AtTimeTriggerInfo, SimpleTriggerInfo for fixed intervals,
 * and day-of-week, day-of-month and jump-week variants for calendar rules. Serialization goes
 * through the explicit ISerializable method, which forwards to a protected virtual so each
 * subclass writes its own fields. A protected constructor in each subclass reads those fields
 * back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Schedule.Triggers
{
    public abstract class TriggerInfo : ISerializable
    {
        public const int RepeatIndefinitely = -1;
        public static readonly TimeSpan NoRepeatInterval = TimeSpan.Zero;
        public static readonly DateTime IndefiniteEndingDate = DateTime.MaxValue;
        public abstract TriggerType TriggerType { get; }

        /// <summary>
        /// Creates a trigger that executes at the specified time.
        /// </summary>
        /// <param name="startTime"></param>
        /// <returns></returns>
        public static AtTimeTriggerInfo AtTime(DateTime startTime)
        {
            // Fires once at startTime; the value is stored exactly as given.
            return new AtTimeTriggerInfo { DateTime = startTime };
        }

        /// <summary>
        /// 指定时间周期
        /// </summary>
        /// <returns></returns>
        public static PeriodicTriggerInfo PeriodFromHourly()
        {
            return PeriodFromHourly(1);
        }
        /// <summary>
        /// Creates a trigger that fires given interval of hours.
        /// </summary>
        /// <param name="intervalHours"></param>
        /// <returns></returns>
        public static PeriodicTriggerInfo PeriodFromHourly(int intervalHours)
        {
            // There is no range check: intervalHours 2 gives a two-hour interval, 0 gives
            // TimeSpan.Zero (the same value as NoRepeatInterval), and a negative count gives a
            // negative interval.
            return new SimpleTriggerInfo
            {
                RepeatInterval = TimeSpan.FromHours(intervalHours)
            };
        }

        /// <summary>
        /// Same as PeriodFromMinutely(1), a one-minute SimpleTriggerInfo, but typed as TriggerInfo.
        /// </summary>
        public static TriggerInfo PeriodFromMinutely()
        {
            return PeriodFromMinutely(1);
        }
        public static PeriodicTriggerInfo PeriodFromMinutely(int intervalMinutes)
        {
            return new SimpleTriggerInfo()
            {
                RepeatInterval = TimeSpan.FromMinutes(intervalMinutes)
            };
        }

        public static PeriodicTriggerInfo PeriodFromFixedTimSpan(TimeSpan period)
        {
            return new SimpleTriggerInfo
            {
                RepeatInterval = period
            };
        }

        public static PeriodicTriggerInfo PeriodFromDaily()
        {
            return PeriodFromDaily(1);
        }

        /// <summary>
        /// Days become a TimeSpan, so PeriodFromDaily(3) is a 72-hour interval.
        /// </summary>
        public static PeriodicTriggerInfo PeriodFromDaily(int intervalDays)
        {
            return new SimpleTriggerInfo
            {
                RepeatInterval = TimeSpan.FromDays(intervalDays)
            };
        }


        /// <summary>
        /// The set is copied, so later changes to the caller's set do not reach the trigger.
        /// </summary>
        public static PeriodicTriggerInfo PeriodFromWeekly(ISet<DayOfWeek> daysOfWeek)
        {
            return new DayOfWeekTriggerInfo
            {
                DaysOfWeek = ConvertToHashSet(daysOfWeek)
            };
        }

        public static JumpWeekTriggerInfo JumpWeek(ISet<DayOfWeek> daysOfWeek,int jumpSetp)
        {
            return new JumpWeekTriggerInfo 
            {
                DaysOfWeek = ConvertToHashSet(daysOfWeek),
                JumpSetp=jumpSetp
            };
        }

        /// <summary>
        /// Monday through Friday. PeriodFromWeekdays passes it through PeriodFromWeekly, which
        /// copies it, so no trigger holds this shared static instance.
        /// </summary>
        private static readonly HashSet<DayOfWeek> WeekdaysSet = new HashSet<DayOfWeek>
        {
            DayOfWeek.Monday,
            DayOfWeek.Tuesday,
            DayOfWeek.Wednesday,
            DayOfWeek.Thursday,
            DayOfWeek.Friday
        };

        public static PeriodicTriggerInfo PeriodFromWeekdays()
        {
            return PeriodFromWeekly(WeekdaysSet);
        }

        public static PeriodicTriggerInfo PeriodFromDayMonth(ISet<int> daysOfMonth, ISet<int> monthOfYear)
        {
            return new DayOfMonthTriggerInfo
            {
                MonthsOfYear = ConvertToHashSet(monthOfYear),
                DaysOfMonth = ConvertToHashSet(daysOfMonth)
            };
        }

        /// <summary>
        /// Null stays null, so an omitted set is left unset on the trigger rather than turned into
        /// an empty set.
        /// </summary>
        private static HashSet<T> ConvertToHashSet<T>(ISet<T> set)
        {
            return set == null ? null : new HashSet<T>(set);
        }

        /// <summary>
        /// Week-of-month form of the weekly trigger: the same DayOfWeekTriggerInfo type, with
        /// WeeksOfMonth and MonthsOfYear also set.
        /// </summary>
        public static PeriodicTriggerInfo PeriodFromWeekMonth(ISet<DayOfWeek> daysOfWeek, ISet<int> weeksOfMonth, ISet<int> monthsOfYear)
        {
            return new DayOfWeekTriggerInfo
            {
                MonthsOfYear = ConvertToHashSet(monthsOfYear),
                DaysOfWeek = ConvertToHashSet(daysOfWeek),
                WeeksOfMonth = ConvertToHashSet(weeksOfMonth)
            };
        }

        public static PeriodicTriggerInfo PeriodFromWeekMonthYear(ISet<DayOfWeek> daysOfWeek, ISet<int> weeksOfMonth, ISet<int> monthsOfYear, ISet<int> years)
        {
            return new DayOfWeekTriggerInfo
            {
                MonthsOfYear = ConvertToHashSet(monthsOfYear),
                DaysOfWeek = ConvertToHashSet(daysOfWeek),
                WeeksOfMonth = ConvertToHashSet(weeksOfMonth),
                Years = ConvertToHashSet(years)
            };
        }


        public static PeriodicTriggerInfo PeriodFromDayMonthYear(ISet<int> daysOfMonth, ISet<int> monthsOfYear, ISet<int> years)
        {
            return new DayOfMonthTriggerInfo
            {
                MonthsOfYear = ConvertToHashSet(monthsOfYear),
                DaysOfMonth = ConvertToHashSet(daysOfMonth),
                Years = ConvertToHashSet(years)
            };
        }
        public const int LastDayOfMonth = -1;
        public const int LastWeekOfMonth = -1;

        protected TriggerInfo()
        {
        }

        #region ISerializable Members

        protected TriggerInfo(SerializationInfo info, StreamingContext context)
        {
        }

        /// <summary>
        /// The explicit interface method forwards to the protected virtual below, so subclasses add
        /// their fields by overriding it; the base writes nothing.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            GetObjectData(info, context);
        }

        protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        #endregion
    }

    #region AtTimeTriggerInfo

    [Serializable]
    public class AtTimeTriggerInfo : TriggerInfo
    {
        public override TriggerType TriggerType
        { get { return TriggerType.AtTime; } }


        private DateTime _dateTime;

        public DateTime DateTime { get { return _dateTime; } set { _dateTime = value; } }

        public AtTimeTriggerInfo()
        {
        }

        /// <summary>
        /// Deserialization constructor used by the formatter; it reads back the "DateTime" entry
        /// written by GetObjectData, so both must use the same key.
        /// </summary>
        protected AtTimeTriggerInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _dateTime = info.GetDateTime("DateTime");
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DateTime", _dateTime);
        }


    }
    #endregion
}
