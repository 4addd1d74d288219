using System;
using VALRELIO.Runtime.Scripts;


namespace VALRELIO.Runtime.Biz.Scripts 
{
    /// <summary>
    /// 公用函数库
    /// </summary>
    [VALRELIO.Runtime.Scripts.ScriptFunctions("")]
    public class ScriptLibrary
    {
        #region General
        /// <summary>
        /// 若v等于null，返回d,否则返回v
        /// </summary>
        /// <param name="v"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.Scripts.Script("IfNull")]
        public static object IfNull(object v, object d)
        {
            if (v == null) return d;
            return v;
        }

        /// <summary>
        /// 若b值等于true，返回tv，否则返回fv
        /// </summary>
        /// <param name="b"></param>
        /// <param name="tv"></param>
        /// <param name="fv"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.Scripts.Script("IIf")]
        public static object IIf(bool b, object tv, object fv)
        {
            return b ? tv : fv;
        }

        #endregion

        #region Date Time
        /// <summary>
        /// 获取日期时间内容的日期部分
        /// </summary>
        /// <param name="date">输入时间</param>
        /// <returns></returns>
        [VALRELIO.Runtime.Scripts.Script("DateOf")]
        public static DateTime DateOf(DateTime date)
        {
            return date.Date;
        }

        /// <summary>
        /// 获取日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns>几号</returns>
        [VALRELIO.Runtime.Scripts.Script("DayOf")]
        public static int DayOf(DateTime date)
        {
            return date.Date.Day;
        }

        /// <summary>
        /// 获取日期是星期几
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.Scripts.Script("DayOfWeek")]
        public static DayOfWeek DayOfWeek(DateTime date)
        {
            return date.Date.DayOfWeek;
        }

        /// <summary>
        /// 计算指定的时间范围内的天数
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.Scripts.Script("DaysBetween")]
        public static double DaysBetween(DateTime startDate, DateTime endDate)
        {
            // The result is end minus start, so it is negative when startDate is later; the same
            // order holds for every *Between method.
            return (endDate - startDate).TotalDays;
        }

        /// <summary>
        /// 计算指定的时间范围内的小时数
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.Scripts.Script("HoursBetween")]
        public static double HoursBetween(DateTime startDate, DateTime endDate)
        {
            return (endDate - startDate).TotalHours;
        }

        /// <summary>
        /// 获取小时
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [VALRELIO.Runtime.Scripts.Script("HourOf")]
        public static int HourOf(DateTime date)
        {
            return date.Hour;
        }

        /// <summary>
        /// 返回以该实例的值为基础的且在其中添加了指定天数的新 DateTime 对象
        /// </summary>
        /// <param name="date">输入时间</param>
        /// <param name="days">指定天数</param>
        /// <returns></returns>
        [Script("IncDay")]
        public static DateTime IncDay(DateTime date, double days)
        {
            return date.AddDays(days);
        }

        /// <summary>
        /// 返回以该实例的值为基础的且在其中添加了指定小时数的新 DateTime 对象
        /// </summary>
        /// <param name="date"></param>
        /// <param name="hours"></param>
        /// <returns></returns>
        [Script("IncHour")]
        public static DateTime IncHour(DateTime date, double hours)
        {
            return date.AddHours(hours);
        }

        /// <summary>
        /// 返回以该实例的值为基础的且在其中添加了指定分钟数的新 DateTime 对象
        /// </summary>
        /// <param name="date"></param>
        /// <param name="minutes"></param>
        /// <returns></returns>
        [Script("IncMinute")]
        public static DateTime IncMinute(DateTime date, double minutes)
        {
            return date.AddMinutes(minutes);
        }

        /// <summary>
        /// 返回以该实例的值为基础的且在其中添加了指定月份数的新 DateTime 对象
        /// </summary>
        /// <param name="date"></param>
        /// <param name="months"></param>
        /// <returns></returns>
        [Script("IncMonth")]
        public static DateTime IncMonth(DateTime date, int months)
        {
            return date.AddMonths(months);
        }

        /// <summary>
        /// 返回以该实例的值为基础的且在其中添加了指定秒数的新 DateTime 对象
        /// </summary>
        /// <param name="date"></param>
        /// <param name="seconds"></param>
        /// <returns></returns>
        [Script("IncSecond")]
        public static DateTime IncSecond(DateTime date, double seconds)
        {
            return date.AddSeconds(seconds);
        }

        /// <summary>
        /// 返回以该实例的值为基础的且在其中添加了指定周数的新 DateTime 对象
        /// </summary>
        /// <param name="date"></param>
        /// <param name="weeks"></param>
        /// <returns></returns>
        [Script("IncWeek")]
        public static DateTime IncWeek(DateTime date, double weeks)
        {
            return date.AddDays(weeks * 7);
        }

        /// <summary>
        /// 返回以该实例的值为基础的且在其中添加了指定年份数的新 DateTime 对象
        /// </summary>
        /// <param name="date"></param>
        /// <param name="years"></param>
        /// <returns></returns>
        [Script("IncYear")]
        public static DateTime IncYear(DateTime date, int years)
        {
            return date.AddYears(years);
        }

        /// <summary>
        /// 获取毫秒数
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [Script("MilliSecondOf")]
        public static int MilliSecondOf(DateTime date)
        {
            return date.Millisecond;
        }

        /// <summary>
        /// 计算指定的时间范围内的毫秒数
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        [Script("MilliSecondsBetween")]
        public static double MilliSecondsBetween(DateTime startDate, DateTime endDate)
        {
            return (endDate - startDate).TotalMilliseconds;
        }

        /// <summary>
        /// 获取分钟
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [Script("MinuteOf")]
        public static int MinuteOf(DateTime date)
        {
            return date.Minute;
        }

        /// <summary>
        /// 计算指定的时间范围内的分钟数
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        [Script("MinutesBetween")]
        public static double MinutesBetween(DateTime startDate, DateTime endDate)
        {
            return (endDate - startDate).TotalMinutes;
        }

        /// <summary>
        /// 获取月份
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [Script("MonthOf")]
        public static int MonthOf(DateTime date)
        {
            return date.Month;
        }

        /// <summary>
        /// 计算指定的时间范围内的月数
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        [Script("MonthsBetween")]
        public static double MonthsBetween(DateTime startDate, DateTime endDate)
        {
            // Counts calendar month boundaries only, ignoring days: Jan 31 to Feb 1 of the same
            // year gives 1, and Jan 1 to Jan 31 gives 0.
            return ((endDate.Year - startDate.Year) * 12 + endDate.Month - startDate.Month);
        }

        /// <summary>
        /// 返回当前日期和时间
        /// </summary>
        /// <returns></returns>
        [Script("Now")]
        public static DateTime Now(bool isTest = false)
        {
            // isTest is not read; the time comes from the shared date utility, which may differ
            // from ServerTime.
            return Common.DateTimeUtils.CurrentDateTime();
        }

        /// <summary>
        /// 获取秒
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        [Script("SecondOf")]
        public static int SecondOf(DateTime date)
        {
            return date.Second;
        }

        /// <summary>
        /// 计算指定的时间范围内的秒数
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        [Script("SecondsBetween")]
        public static double SecondsBetween(DateTime startDate, DateTime endDate)
        {
            return (endDate - startDate).TotalSeconds;
        }

        /// <summary>
        /// 获取服务器当前时间
        /// </summary>
        /// <returns></returns>
        [Script("ServerTime")]
        public static DateTime ServerTime()
        {
            // Local clock of the process host, not the value returned by Now.
            return DateTime.Now;
        }
        #endregion
        #region Math
        /// <summary>
        /// 获取一个数值的绝对值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Abs")]
        public static double Abs(double value)
        {
            return Math.Abs(value);
        }

        /// <summary>
        /// 数值向上舍入,返回>=指定的数字的最小整数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Ceil")]
        public static double Ceil(double value)
        {
            return Math.Ceiling(value);
        }

        /// <summary>
        /// 数值向下舍入,返回<=指定的数字的最大整数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Floor")]
        public static double Floor(double value)
        {
            return Math.Floor(value);
        }

        /// <summary>
        /// 返回指定角度的余弦值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Cos")]
        public static double Cos(double value)
        {
            // The input is in degrees and is converted to radians before calling Math.Cos; Sin and
            // Tan do the same.
            return Math.Cos((Math.PI * value) / 180);
        }

        /// <summary>
        /// 返回e（2.7182818...）的指定幂的值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Exp")]
        public static double Exp(double value)
        {
            return Math.Exp(value);
        }

        /// <summary>
        /// 计算自然对数（e），e约等于2.71828，是自然对数的底数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Ln")]
        public static double Ln(double value)
        {
            return Math.Log(value);
        }

        /// <summary>
        /// 返回指定底数的对数
        /// </summary>
        /// <param name="value"></param>
        /// <param name="_base"></param>
        /// <returns></returns>
        [Script("Log")]
        public static double Log(double @value, double @_base)
        {
            // Argument order is value first, then base: Log(8, 2) returns 3.
            return Math.Log(value, _base);
        }

        /// <summary>
        /// 返回指定数字的指定次幂
        /// </summary>
        /// <param name="_base"></param>
        /// <param name="exponent"></param>
        /// <returns></returns>
        [Script("Power")]
        public static double Power(double _base, double @exponent)
        {
            return Math.Pow(_base, @exponent);
        }

        /// <summary>
        /// 将数字四舍五入到指定的精度
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fraction"></param>
        /// <returns></returns>
        [Script("Round")]
        public static double Round(double value, int fraction)
        {
            // Halves round away from zero: Round(2.5, 0) gives 3 and Round(0.125, 2) gives 0.13.
            return Math.Round(value, fraction, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 返回指定角度的正弦值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Sin")]
        public static double Sin(double value)
        {
            return Math.Sin((Math.PI * value) / 180);
        }

        /// <summary>
        /// 返回指定数字的平方根
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Sqrt")]
        public static double Sqrt(double value)
        {
            return Math.Sqrt(value);
        }

        /// <summary>
        /// 返回指定角度的正切值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Tan")]
        public static double Tan(double value)
        {
            return Math.Tan((Math.PI * value) / 180);
        }

        /// <summary>
        /// 数值截尾到指定的小数位数(截掉多余的小数部分，不做舍入)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fraction"></param>
        /// <returns></returns>
        [Script("Trunc")]
        public static double Trunc(double value, int fraction)
        {
            // Example: value 3.789, fraction 2 gives factor 100, Truncate(378.9) = 378, result
            // 3.78; a negative fraction truncates to tens, hundreds and so on.
            double factor = Math.Pow(10, fraction);
            // Truncate moves toward zero, so negative values are cut upward: -3.789 with fraction
            // 2 gives -3.78.
            return (double)(Math.Truncate((decimal)value * (decimal)factor) / (decimal)factor);
        }
        #endregion

        #region String
        /// <summary>
        /// 获取字符串的长度
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Length")]
        public static int Length(string value)
        {
            return value.Length;
        }

        /// <summary>
        /// 将文本转换为大写
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Upper")]
        public static string Upper(string value)
        {
            return value.ToUpper();
        }

        /// <summary>
        /// 返回文本字符串中的小写字母
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Lower")]
        public static string Lower(string value)
        {
            return value.ToLower();
        }

        /// <summary>
        /// 移除内容两端的空格
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("Trim")]
        public static string Trim(string value)
        {
            return value.Trim();
        }

        /// <summary>
        /// 移除内容左侧的空格
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("TrimLeft")]
        public static string TrimLeft(string value)
        {
            // An empty char array makes TrimStart remove all leading white space, not just spaces.
            return value.TrimStart(new char[0]);
        }

        /// <summary>
        /// 移除内容右侧的空格
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Script("TrimRight")]
        public static string TrimRight(string value)
        {
            // An empty char array makes TrimEnd remove all trailing white space, not just spaces.
            return value.TrimEnd(new char[0]);
        }

        /// <summary>
        /// 从一段文本中截取指定位置开始指定长度的文本
        /// </summary>
        /// <param name="value"></param>
        /// <param name="start"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        [Script("SubString")]
        public static string SubString(string value, int start, int len)
        {
            // Start is zero-based; a start or length running past the end throws rather than
            // clipping.
            return value.Substring(start, len);
        }

        /// <summary>
        /// 从一段文本左侧开始截取指定长度的文本
        /// </summary>
        /// <param name="value"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        [Script("LeftString")]
        public static string LeftString(string value, int len)
        {
            return value.Substring(0, len);
        }

        /// <summary>
        /// 从一段文本右侧开始截取指定长度的文本
        /// </summary>
        /// <param name="value"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        [Script("RightString")]
        public static string RightString(string value, int len)
        {
            // A len greater than the string length gives a negative start and throws.
            return value.Substring(value.Length - len, len);
        }

        /// <summary>
        /// 获取指定子字符串的位置
        /// </summary>
        /// <param name="value"></param>
        /// <param name="subValue"></param>
        /// <returns></returns>
        [Script("Pos")]
        public static int Pos(string value, string subValue)
        {
            // Returns a zero-based index, or -1 when subValue is absent.
            return value.IndexOf(subValue);
        }
        #endregion

        #region 数字转换成中文
        /// <summary>
        /// 数值转换为中文大写金额
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
         [VALRELIO.Runtime.Scripts.Script("RMB")]
        public static string RMB(double number)
        {
            // Converts the absolute value, so the sign is dropped; the amount is worked in whole
            // fen (hundredths).
            string s_ch = "零壹贰叁肆伍陆柒捌玖";
            // Unit table for 15 digits ending at fen; the tail matching the digit count is kept so
            // each digit lines up with its unit.
            string monUnits = "万仟佰拾亿仟佰拾万仟佰拾元角分";
            string digitText = "";
            string fenDigits = "";
            string retunMoney = "";
            int numLen;
            string digitWord = "";
            string p_units = "";
            int total0 = 0;
            number = Math.Round(Math.Abs(number), 2);
            // Example: 1234.56 becomes "123456", six digits, so the units in use are 仟佰拾元角分.
            fenDigits = ((long)Math.Round(number * 100)).ToString();
            numLen = fenDigits.Length;
            // More than 15 digits of fen cannot be given units, so the fixed overflow text is
            // returned instead.
            if (numLen > 15)
                return "溢出";
            monUnits = monUnits.Substring(15 - numLen);
            for (var i = 0; i < numLen; i++)
            {
                digitText = fenDigits.Substring(i, 1);
                int digit = Convert.ToInt32(digitText);
                // Positions numLen-3, -7, -11 and -15 hold the 元, 万, 亿 and top 万 digits; they take
                // the section rules below, the rest the ordinary digit rules.
                if (i != numLen - 3 && i != numLen - 7 && i != numLen - 11 && i != numLen - 15)
                {
                    // A run of zeros writes nothing and is counted so that one 零 can be put before
                    // the next nonzero digit.
                    if (digitText == "0")
                    {
                        digitWord = "";
                        p_units = "";
                        total0++;
                    }
                    else if (digitText != "0" && total0 != 0)
                    {
                        digitWord = "零" + s_ch.Substring(digit, 1);
                        p_units = monUnits.Substring(i, 1);
                        total0 = 0;
                    }
                    else
                    {
                        digitWord = s_ch.Substring(digit, 1);
                        p_units = monUnits.Substring(i, 1);
                        total0 = 0;
                    }
                }
                else if (digitText != "0" && total0 != 0)
                {
                    digitWord = "零" + s_ch.Substring(digit, 1);
                    p_units = monUnits.Substring(i, 1);
                    total0 = 0;
                }
                else if (digitText != "0" && total0 == 0)
                {
                    digitWord = s_ch.Substring(digit, 1);
                    p_units = monUnits.Substring(i, 1);
                    total0 = 0;
                }
                else if (digitText == "0" && total0 >= 3)
                {
                    digitWord = "";
                    p_units = "";
                    total0++;
                }
                else
                {
                    digitWord = "";
                    p_units = monUnits.Substring(i, 1);
                    total0++;
                }
                // The 亿 and 元 units are always written, even when their digit and the digits
                // before them are zero.
                if (i == numLen - 11 || i == numLen - 3)
                {
                    p_units = monUnits.Substring(i, 1);
                }
                retunMoney = retunMoney + digitWord + p_units;
                // A zero last digit means no fen, so 整 is added after the amount.
                if (i == numLen - 1 && digitText == "0")
                {
                    retunMoney = retunMoney + '整';
                }
            }
            // A zero amount would otherwise give only "元整", so the full zero wording replaces it.
            if (number == 0)
            {
                retunMoney = "零元整";
            }
            return retunMoney;
        }
        #endregion
    }
}
