/*
 * Wraps System.DateTime, System.TimeSpan, bool and char as value structs that carry this program's
 * attribute metadata. Each struct keeps a single private field and hands it out through
 * ToManagedValue, which chooses between the wrapper itself, the raw CLR value or its 内容 string
 * based on the requested type. Comparison goes through IPComparable.Compare, which unwraps a
 * matching wrapper or else converts the other value. The two date structs pair mutating verbs (足す,
 * 引く), which overwrite the field, with value-returning forms (足したもの, 引いたもの, 後, 前), which leave it
 * unchanged. The mutating forms reuse the value-returning ones.
 */
using System;
using System.Globalization;
using System.Text;
using System.Reflection.Emit;
using System.Reflection;
using Torbetix.TypeModel;
using System.Linq;

namespace Torbetix.CoreLibrary;

/// <summary>
/// Holds one DateTime in _value. Because this is a struct, 足す and 引く change only the copy they are
/// called on. The other members return a new DateTime and leave _value as it is.
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/datetime.htm")]
[対応型(typeof(System.DateTime))]
public struct 日時形式 :
    IProduireValue,
    IPConvertable,
    IPValueType,
    IProduireClass,
    IPComparable,
    IPStringConvertable
{

    private System.DateTime _value;

    /// <summary>
    /// Shared with 日時期間形式.整える. The static constructor runs before first use, so the field is
    /// already set whenever either 整える reads it.
    /// </summary>
    internal static CultureInfo JapaneseCulture;
    static 日時形式()
    {
        JapaneseCulture = new CultureInfo("ja-JP", useUserOverride: true);
        // Replacing the calendar makes the "g" era specifier and the year fields use Japanese era
        // years instead of Gregorian ones.
        JapaneseCulture.DateTimeFormat.Calendar = new JapaneseCalendar();
    }

    /// <summary>
    /// System.DateTimeのインスタンスから作成します
    /// </summary>
    /// <param name="value">System.DateTimeのインスタンス</param>
    public 日時形式(
        System.DateTime value
     )
    {
        _value = value;
    }

    /// <summary>
    /// 文字列から作成します
    /// </summary>
    /// <param name="value">文字列</param>
    public 日時形式(string value)
    {
        // Goes through the 内容 setter, so parsing follows Convert.ToDateTime with the current
        // culture. An unparsable string throws FormatException, and a null string gives
        // DateTime.MinValue.
        this.内容 = value;
    }

    /// <summary>
    /// 指定した日付と比較して差を求めます
    /// </summary>
    /// <param name="値">比較対象の日付</param>
    /// <returns>時間差</returns>
    [自分("と")]
    [名詞手順("日付差")]
    public System.TimeSpan 日付差(
     [既定] System.DateTime 値
    )
    {
        // The result is the argument minus this value, so it is positive when the argument is
        // later. For example, if this is Jan 1 and 値 is Jan 3, the result is 2 days. This is the
        // opposite order from operator -(日時形式, 日時形式).
        return (値 - _value);
    }

    /// <summary>
    /// 指定した期間を足して逐次変更します
    /// </summary>
    /// <param name="年">年</param>
    /// <param name="週">週間</param>
    /// <param name="月">月</param>
    /// <param name="日">日</param>
    /// <param name="時間">時間</param>
    /// <param name="分">分</param>
    /// <param name="秒">秒</param>
    /// <param name="ミリ秒">ミリ秒</param>
    [自分へ]
    [動詞("足す")]
    public void 足す(
        [助詞("年")] [省略] int 年,
        [助詞("週間")] [省略] int 週,
        [助詞(new string[] { "ヶ月", "月", "か月" })] [省略] int 月,
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // Stores the result of 後, so the unit handling and the order of steps match that method
        // exactly.
        _value = 後(年, 週, 月, 日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を足します
    /// </summary>
    /// <param name="右辺">足す期間</param>
    [自分へ]
    [動詞("足す")]
    public void 足す(
        [を] System.TimeSpan 右辺
       )
    {
        _value = _value + 右辺;
    }

    /// <summary>
    /// 指定した期間を足した日付を取得します
    /// </summary>
    /// <param name="年">年</param>
    /// <param name="週">週間</param>
    /// <param name="月">月</param>
    /// <param name="日">日</param>
    /// <param name="時間">時間</param>
    /// <param name="分">分</param>
    /// <param name="秒">秒</param>
    /// <param name="ミリ秒">ミリ秒</param>
    [自分へ]
    [動詞("足す")]
    public System.DateTime 足したもの(
        [助詞("年")] [省略] int 年,
        [助詞("週間")] [省略] int 週,
        [助詞(new string[] { "ヶ月", "月", "か月" })] [省略] int 月,
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // Same arithmetic as the mutating 足す, but _value is left untouched.
        return 後(年, 週, 月, 日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を足した日付を取得します
    /// </summary>
    /// <param name="右辺">足す期間</param>
    [自分(new string[] { "へ", "と" })]
    [動詞("足す")]
    public System.DateTime 足したもの(
        [を] System.TimeSpan 右辺
       )
    {
        return _value + 右辺;
    }

    /// <summary>
    /// 指定した期間が後の日付を取得します
    /// </summary>
    /// <param name="年">年</param>
    /// <param name="週">週間</param>
    /// <param name="月">月</param>
    /// <param name="日">日</param>
    /// <param name="時間">時間</param>
    /// <param name="分">分</param>
    /// <param name="秒">秒</param>
    /// <param name="ミリ秒">ミリ秒</param>
    [自分から]
    [名詞手順("後")]
    public System.DateTime 後(
        [助詞("年")] [省略] int 年,
        [助詞("週間")] [省略] int 週,
        [助詞(new string[] { "ヶ月", "月", "か月" })] [省略] int 月,
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // Weeks become days, so 2 weeks plus 3 days is a 17-day span. The TimeSpan constructor
        // normalises overflowing parts, so 90 minutes becomes 1:30:00.
        System.TimeSpan ts = new System.TimeSpan(週 * 7 + 日, 時間, 分, 秒, ミリ秒);
        // The day and time span is applied before years and months, and the order changes results
        // near month ends. With a non-leap year, Jan 30 plus 1 day and 1 month gives Jan 31 and
        // then Feb 28, because AddMonths clamps to the month's last day. Applying the month first
        // would give Feb 28 plus 1 day, which is Mar 1.
        DateTime value = _value.Add(ts);

        // The zero checks skip AddYears and AddMonths calls that would change nothing. Years are
        // applied before months.
        if (年 != 0)
        {
            value = value.AddYears(年);
        }
        if (月 != 0)
        {
            value = value.AddMonths(月);
        }

        return value;
    }

    /// <summary>
    /// 指定した期間を引きます
    /// </summary>
    /// <param name="年">年</param>
    /// <param name="週">週間</param>
    /// <param name="月">月</param>
    /// <param name="日">日</param>
    /// <param name="時間">時間</param>
    /// <param name="分">分</param>
    /// <param name="秒">秒</param>
    /// <param name="ミリ秒">ミリ秒</param>
    [自分から]
    [動詞("引く")]
    public void 引く(
        [助詞("年")] [省略] int 年,
        [助詞("週間")] [省略] int 週,
        [助詞(new string[] { "ヶ月", "月", "か月" })] [省略] int 月,
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // Stores the result of 前, so subtraction uses the same order as that method: the day and
        // time span first, then years, then months.
        _value = 前(年, 週, 月, 日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を引きます
    /// </summary>
    /// <param name="右辺">引く期間</param>
    [自分から]
    [動詞("引く")]
    public void 引く(
        [を] System.TimeSpan 右辺
       )
    {
        _value = _value - 右辺;
    }

    /// <summary>
    /// 指定した期間を引いた日付を取得します
    /// </summary>
    /// <param name="年">年</param>
    /// <param name="週">週間</param>
    /// <param name="月">月</param>
    /// <param name="日">日</param>
    /// <param name="時間">時間</param>
    /// <param name="分">分</param>
    /// <param name="秒">秒</param>
    /// <param name="ミリ秒">ミリ秒</param>
    [自分から]
    [動詞("引く")]
    public System.DateTime 引いたもの(
        [助詞("年")] [省略] int 年,
        [助詞("週間")] [省略] int 週,
        [助詞(new string[] { "ヶ月", "月", "か月" })] [省略] int 月,
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        return 前(年, 週, 月, 日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を引いた日付を取得します
    /// </summary>
    /// <param name="右辺">引く期間</param>
    [自分から]
    [動詞("引く")]
    public System.DateTime 引いたもの(
        [を] System.TimeSpan 右辺
       )
    {
        // Returns a new DateTime and leaves _value unchanged.
        return _value - 右辺;
    }



    /// <summary>
    /// 指定した期間が前の日付を取得します
    /// </summary>
    /// <param name="年">年</param>
    /// <param name="週">週間</param>
    /// <param name="月">月</param>
    /// <param name="日">日</param>
    /// <param name="時間">時間</param>
    /// <param name="分">分</param>
    /// <param name="秒">秒</param>
    /// <param name="ミリ秒">ミリ秒</param>
    [自分から]
    [名詞手順("前")]
    public System.DateTime 前(
        [助詞("年")] [省略] int 年,
        [助詞("週間")] [省略] int 週,
        [助詞(new string[] { "ヶ月", "月", "か月" })] [省略] int 月,
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // The span is built from positive parts and then negated, so negative arguments move the
        // date forward instead.
        System.TimeSpan ts = new System.TimeSpan(週 * 7 + 日, 時間, 分, 秒, ミリ秒);
        ts = ts.Negate();
        DateTime value = _value.Add(ts);

        if (年 != 0)
        {
            // Years and months are subtracted after the span, mirroring 後. Month-end clamping
            // applies here as well, so Mar 31 minus 1 month gives Feb 28 or Feb 29.
            value = value.AddYears(-年);
        }
        if (月 != 0)
        {
            value = value.AddMonths(-月);
        }

        return value;
    }

    /// <summary>
    /// 任意の書式に整えます
    /// </summary>
    /// <param name="書式">書式</param>
    /// <returns>整えた文字列</returns>
    [自分を]
    [動詞(new string[] { "整える", "書式化" })]
    public string 整える(
     [へ] string 書式
    )
    {
        try
        {
            // Any "g" anywhere in the format, even inside literal text, switches to the
            // Japanese-calendar culture so that era names are produced. Every other format uses
            // the current culture.
            if (書式.Contains("g"))
            {
                return this._value.ToString(書式, JapaneseCulture);
            }
            else
            {
                return this._value.ToString(書式);
            }
        }
        catch (Exception e)
        {
            // Any failure is rethrown wrapped in ProduireException, including a FormatException
            // from a bad format or a NullReferenceException from a null 書式.
            throw new ProduireException(e);
        }
    }

    /// <summary>
    /// 任意の書式に整え、任意のロケールで出力します
    /// </summary>
    /// <param name="書式">書式</param>
    /// <param name="ロケール">ロケール</param>
    /// <returns>整えた文字列</returns>
    [自分を]
    [動詞(new string[] { "整える", "書式化" })]
    public string 整える(
     [へ] string 書式,
     [として] string ロケール
     )
    {
        // The culture is created outside the try block, so an unknown locale name escapes as an
        // unwrapped exception. Passing false ignores any user overrides of that culture.
        CultureInfo culture = new CultureInfo(ロケール, false);
        try
        {
            return this._value.ToString(書式, culture);
        }
        catch (Exception e)
        {
            throw new ProduireException(e);
        }
    }

    /// <summary>
    /// 任意の書式に整えます
    /// </summary>
    /// <param name="書式">書式</param>
    /// <returns>整えた文字列</returns>
    [自分を]
    [動詞(new string[] { "整える", "書式" })]
    [説明("文字や数値を指定した書式に整えます")]
    public string で整える(
     [で] string 書式
    )
    {
        // Only the particle differs from 整える(書式), so the "g" era rule applies here too.
        return 整える(書式);
    }

    [設定項目]
    public string 日付
    {
        get
        {
            // In a custom format, "/" is the current culture's date separator. With a "/"
            // separator, Mar 5, 2024 gives "24/03/05".
            return _value.ToString("yy/MM/dd");
        }
    }

    [設定項目]
    public string 時刻
    {
        get
        {
            // "HH" is the 24-hour clock, so 13:05 reads "13:05" and 01:05 reads "01:05".
            return _value.ToString("HH:mm");
        }
    }

    [設定項目]
    public int 年
    {
        get
        {
            return _value.Year;
        }
    }

    [設定項目]
    public int 月
    {
        get
        {
            return _value.Month;
        }
    }

    [設定項目]
    public int 日
    {
        get
        {
            return _value.Day;
        }
    }

    [設定項目]
    public int 時
    {
        get
        {
            return _value.Hour;
        }
    }

    [設定項目]
    public int 分
    {
        get
        {
            return _value.Minute;
        }
    }

    [設定項目]
    public int 秒
    {
        get
        {
            return _value.Second;
        }
    }

    [設定項目]
    public long ミリ秒
    {
        get
        {
            // The value is widened from int and is always in the range 0 to 999.
            return _value.Millisecond;
        }
    }

    [設定項目]
    public string 曜日
    {
        get
        {
            // "dddd" gives the full day name in the current culture. For example, Sunday reads
            // "日曜日" under ja-JP and "Sunday" under en-US.
            return _value.ToString("dddd");
        }
    }

    [設定項目]
    public int 曜日番号
    {
        get
        {
            // The DayOfWeek numbering runs from Sunday = 0 to Saturday = 6.
            return (int)_value.DayOfWeek;
        }
    }

    [設定項目]
    public long 整数値
    {
        get
        {
            // Ticks count 100-nanosecond intervals since 0001-01-01 00:00.
            return _value.Ticks;
        }
    }

    [設定項目]
    public int 週番号
    {
        get
        {
            // The calendar and week rule come from the current culture, but the week always starts
            // on Sunday, whatever the culture's FirstDayOfWeek is.
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;
            System.Globalization.Calendar cal = cultureInfo.Calendar;
            System.Globalization.CalendarWeekRule baseWeek = cultureInfo.DateTimeFormat.CalendarWeekRule;
            DayOfWeek w = DayOfWeek.Sunday;
            return cal.GetWeekOfYear(_value, baseWeek, w);
        }
    }

    [設定項目]
    public string 内容
    {
        get
        {
            // Uses the current culture's default format both ways, so a 内容 written under one
            // culture may not parse under another.
            return _value.ToString();
        }
        set
        {
            _value = System.Convert.ToDateTime(value);
        }
    }
    /// <summary>
    /// 翌月 and 来月 compute the same value, as do 前月 and 先月.
    /// </summary>
    [設定項目] public System.DateTime 翌日 => _value.AddDays(1);
    [設定項目] public System.DateTime 前日 => _value.AddDays(-1);
    [設定項目] public System.DateTime 翌月 => _value.AddMonths(1);
    [設定項目] public System.DateTime 前月 => _value.AddMonths(-1);
    /// <summary>
    /// Keeps the time of day to the second but drops milliseconds, and the new DateTime's Kind is
    /// Unspecified. For example, 2024-03-15 10:20:30.500 becomes 2024-03-01 10:20:30.
    /// </summary>
    [設定項目]
    public System.DateTime 月初 =>
        new System.DateTime(_value.Year, _value.Month, 1,
            _value.Hour, _value.Minute, _value.Second);

    [設定項目]
    public System.DateTime 月末
    {
        get
        {
            // Steps to the first of the next month and then back one day, keeping 月初's time. For
            // February 2024 this goes Mar 1, then Feb 29.
            var next = this.月初;
            next = next.AddMonths(1);
            return next.AddDays(-1);
        }
    }
    [設定項目] public System.DateTime 来月 => _value.AddMonths(1);
    [設定項目] public System.DateTime 先月 => _value.AddMonths(-1);
    /// <summary>
    /// These return only the year number as an int, not a date.
    /// </summary>
    [設定項目] public int 翌年 => _value.AddYears(1).Year;
    [設定項目] public int 前年 => _value.AddYears(-1).Year;

    /// <summary>
    /// ToUniversalTime treats an Unspecified value as local time. The cast truncates toward zero,
    /// so 1970-01-01 00:00:01.9 UTC gives 1.
    /// </summary>
    [設定項目]
    public long UNIX時間 =>
        (long)(_value.ToUniversalTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;

    [設定項目]
    public string 六曜
    {
        get
        {
            // JapaneseLunisolarCalendar supports only a limited date range and throws
            // ArgumentOutOfRangeException for dates outside it.
            System.Globalization.JapaneseLunisolarCalendar cal = new System.Globalization.JapaneseLunisolarCalendar();

            int month = cal.GetMonth(_value);
            int day = cal.GetDayOfMonth(_value);
            // In a leap year, GetMonth numbers the months 1 to 13, and GetLeapMonth returns the
            // leap month's position, or 0 if there is none.
            int leap = cal.GetLeapMonth(cal.GetYear(_value), cal.GetEra(_value));

            // Every month from the leap month on is shifted down by one, so the leap month takes
            // the number of the month it repeats. With leap 5, month 5 becomes 4 and month 6
            // becomes 5.
            if (leap > 0 && month - leap >= 0) month--;

            // The rokuyo is the sum of the lunar month and day, modulo 6. For example, month 1,
            // day 1 gives 2, which is 先勝, and month 3, day 4 gives 1, which is 赤口.
            int num = (month + day) % 6;

            string rokuyo = "";

            switch (num)
            {
                case 0: rokuyo = "大安"; break;
                case 1: rokuyo = "赤口"; break;
                case 2: rokuyo = "先勝"; break;
                case 3: rokuyo = "友引"; break;
                case 4: rokuyo = "先負"; break;
                case 5: rokuyo = "仏滅"; break;
                default: rokuyo = ""; break;
            }

            return rokuyo;
        }
    }

    [設定項目]
    public System.DateTime 旧暦
    {
        get
        {
            // Uses the same leap-month adjustment as 六曜, so both properties see the same lunar
            // month number.
            var cal = new JapaneseLunisolarCalendar();
            int month = cal.GetMonth(_value);
            int day = cal.GetDayOfMonth(_value);
            int leap = cal.GetLeapMonth(cal.GetYear(_value), cal.GetEra(_value));

            if (leap > 0 && month - leap >= 0) month--;

            // The lunar month and day are combined with the Gregorian year in which that lunar year
            // began: a lunar month later than the Gregorian one is still in the previous year. A
            // lunar day 30 in a month without a 30th day, or a Feb 30, throws
            // ArgumentOutOfRangeException.
            return new DateTime(month > _value.Month ? _value.Year - 1 : _value.Year, month, day);
        }
    }


    #region IPPrimitive メンバ

    /// <summary>
    /// プリミティブの詳細な分類を取得します
    /// </summary>
    public PPrimitiveType PrimitiveType
    {
        get { return PPrimitiveType.Struct; }
    }
    #endregion

    #region IPConvertable メンバ

    /// <summary>
    /// 標準CLRで使用されているオブジェクトに変換します
    /// </summary>
    public bool ToManagedValue(Type managedType, out object result)
    {
        // The wrapper itself is returned for interface targets. A null, object or DateTime target
        // yields the raw DateTime, and a string target yields 内容. Any other target sets result to
        // null and returns false.
        if (WKTypes.IProduireValue.IsAssignableFrom(managedType))
        {
            result = this;
        }
        else if (managedType == null
                || managedType == WKTypes.Object
                || managedType == typeof(System.DateTime))
        {
            result = _value;
        }
        else if (managedType == WKTypes.String)
        {
            result = this.内容;
        }
        else
        {
            result = null;
            return false;
        }
        return true;
    }
    #endregion

    #region IPValueType メンバ

    bool IPComparable.Compare(IPValueType value, OperatorTypes type)
    {
        System.DateTime v;
        if (value is 日時形式)
        {
            // The cast unboxes a copy, and only its _value is read.
            v = ((日時形式)value)._value;
        }
        else
        {
            // A value of another type is compared by parsing its 内容 with DateTime.Parse in the
            // current culture. Unparsable text throws FormatException.
            v = System.DateTime.Parse(value.内容);
        }

        return PConverter._Compare(_value, v, type);
    }
    #endregion

    #region IValueType メンバ

    /// <summary>
    /// プロデュースの型を取得します
    /// </summary>
    public PType ProduireType
    {
        // Looks the type up on every access, whereas 日時期間形式, 真偽値 and 単一文字 cache theirs in a static
        // field.
        get { return PluginManager.GetProduireType(typeof(日時形式)); }
    }
    #endregion

    /// <summary>
    /// 指定した値と比較します
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is 日時形式 dt)
        {
            return _value.CompareTo(dt._value);
        }
        else
        {
            // For other objects this defers to DateTime.CompareTo, which accepts a DateTime or
            // null (null sorts first) and throws ArgumentException for anything else. Equals
            // returns false for unrelated types before calling this.
            return _value.CompareTo(obj);
        }
    }

    /// <summary>
    /// ハッシュコードを取得します
    /// </summary>
    /// <returns>このインスタンスのハッシュコード</returns>
    public override int GetHashCode()
    {
        // Hashes exactly like the wrapped DateTime, consistent with Equals treating a wrapper and
        // a raw DateTime of the same value as equal.
        return _value.GetHashCode();
    }

    /// <summary>
    /// 指定したオブジェクトと等しいかどうかを比較します
    /// </summary>
    public override bool Equals(object obj)
    {
        // Rejects unrelated types first, so CompareTo is only reached with a wrapper or a boxed
        // DateTime, which it can handle.
        if (!(obj is 日時形式) && !(obj is System.DateTime)) return false;
        return (this.CompareTo(obj) == 0);
    }

    /// <summary>
    /// 文字列表現を取得します
    /// </summary>
    /// <returns>文字列</returns>
    public override string ToString()
    {
        // Produces the 内容 text followed by "(日時形式)", so it does not round-trip through the string
        // constructor.
        return this.内容 + "(" + this.GetType().Name + ")";
    }

    /// <summary>
    /// Adds the wrapped TimeSpan of the right operand and returns a raw DateTime, not a wrapper.
    /// </summary>
    public static System.DateTime operator +(
     [へ] 日時形式 a,
     [を] 日時期間形式 b
    )
    {
        return a._value + b.TimeSpan;
    }

    public static System.TimeSpan operator -(
        [から] 日時形式 a,
        [を] 日時形式 b
    )
    {
        // The result is a minus b, so it is positive when a is later.
        return a._value - b._value;
    }

    public static DateTime operator -(
    [から] 日時形式 a,
    [を] 日時期間形式 b
    )
    {
        return a._value - b.TimeSpan;
    }

}

/// <summary>
/// Holds one TimeSpan in _value. Like 日時形式, its mutating verbs overwrite the field only on the copy
/// they are called on, while the other forms return new TimeSpan values.
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/timespan.htm")]
[対応型(typeof(System.TimeSpan))]
public struct 日時期間形式 :
    IProduireValue,
    IPConvertable,
    IPValueType,
    IProduireClass,
    IPComparable,
    IPStringConvertable
{
    private System.TimeSpan _value;

    /// <summary>
    /// System.TimeSpanのインスタンスから作成します
    /// </summary>
    /// <param name="value">System.TimeSpanのインスタンス</param>
    public 日時期間形式(
        System.TimeSpan value
     )
    {
        _value = value;
    }

    /// <summary>
    /// 文字列から作成します
    /// </summary>
    /// <param name="value">文字列</param>
    public 日時期間形式(string value)
    {
        // TimeSpan.Parse accepts forms such as "1.02:03:04", meaning 1 day, 2 hours, 3 minutes and
        // 4 seconds. Bad text throws FormatException, and null throws ArgumentNullException.
        _value = System.TimeSpan.Parse(value);
    }

    /// <summary>
    /// 指定した期間と比較して差を求めます
    /// </summary>
    /// <param name="値">比較対象の期間</param>
    /// <returns>期間差</returns>
    [自分("と")]
    [名詞手順("時間差")]
    public System.TimeSpan 時間差(
     [既定] System.TimeSpan 値
    )
    {
        // The result is the argument minus this span, so a 3-hour argument against a 1-hour span
        // gives 2 hours.
        return (値 - _value);
    }

    /// <summary>
    /// 指定した期間を足して逐次変更します
    /// </summary>
    [自分へ]
    [動詞("足す")]
    public void 足す(
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // Stores the result of 後, which handles normalisation.
        _value = 後(日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を足します
    /// </summary>
    /// <param name="右辺">足す期間</param>
    [自分(new string[] { "へ", "と" })]
    [動詞("足す")]
    public void 足す(
        [を] System.TimeSpan 右辺
       )
    {
        // This overload takes a raw TimeSpan, while the matching 引く overload takes a 日時期間形式
        // wrapper.
        _value += 右辺;
    }

    /// <summary>
    /// 指定した期間を足した期間を取得します
    /// </summary>
    [自分へ]
    [動詞("足す")]
    public System.TimeSpan 足したもの(
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        return 後(日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を足した期間を取得します
    /// </summary>
    /// <param name="右辺">足す期間</param>
    [自分(new string[] { "へ", "と" })]
    [動詞("足す")]
    public System.TimeSpan 足したもの(
        [を] System.TimeSpan 右辺
       )
    {
        return _value + 右辺;
    }

    /// <summary>
    /// 指定した期間が後の期間を取得します
    /// </summary>
    [自分から]
    [名詞手順("後")]
    public System.TimeSpan 後(
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // The constructor normalises overflowing parts, so 90 minutes becomes 1:30:00. A total
        // beyond TimeSpan's range throws ArgumentOutOfRangeException.
        System.TimeSpan ts = new System.TimeSpan(日, 時間, 分, 秒, ミリ秒);

        return _value + ts;
    }

    /// <summary>
    /// 指定した期間を引きます
    /// </summary>
    [自分から]
    [動詞("引く")]
    public void 引く(
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        _value = 前(日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を引きます
    /// </summary>
    /// <param name="右辺">引く期間</param>
    [自分から]
    [動詞("引く")]
    public void 引く(
        [を] 日時期間形式 右辺
       )
    {
        // Subtracts the wrapped span of the argument.
        _value -= 右辺._value;
    }

    /// <summary>
    /// 指定した期間を引いた期間を取得します
    /// </summary>
    [自分から]
    [動詞("引く")]
    public System.TimeSpan 引いたもの(
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        return 前(日, 時間, 分, 秒, ミリ秒);
    }

    /// <summary>
    /// 指定した期間を引いた期間を取得します
    /// </summary>
    /// <param name="右辺">引く期間</param>
    [自分から]
    [動詞("引く")]
    public System.TimeSpan 引いたもの(
        [を] 日時期間形式 右辺
       )
    {
        return _value - 右辺._value;
    }



    /// <summary>
    /// 指定した期間が前の期間を取得します
    /// </summary>
    [自分から]
    [名詞手順("前")]
    public System.TimeSpan 前(
        [助詞("日")] [省略] int 日,
        [助詞("時間")] [省略] int 時間,
        [助詞("分")] [省略] int 分,
        [助詞("秒")] [省略] int 秒,
        [助詞("ミリ秒")] [省略] int ミリ秒
       )
    {
        // Builds the span from positive parts and then negates it, so negative arguments lengthen
        // the span instead.
        System.TimeSpan ts = new System.TimeSpan(日, 時間, 分, 秒, ミリ秒);
        ts = ts.Negate();

        return _value + ts;
    }

    /// <summary>
    /// 任意の書式に整えます
    /// </summary>
    /// <param name="書式">書式</param>
    /// <returns>整えた文字列</returns>
    [自分を]
    [動詞(new string[] { "整える", "書式化" })]
    public string 整える(
     [へ] string 書式
    )
    {
        try
        {
            // The span is formatted as a DateTime counted from 0001-01-01, so date and time
            // specifiers are needed. A span of 1:30 with "HH:mm" gives "01:30", and 1 day plus 2
            // hours with "dd" gives "02". A negative span makes the constructor throw, and that
            // exception is wrapped below.
            DateTime dt = new DateTime(_value.Ticks);
            if (書式.Contains("g"))
            {
                // Era formatting of a date this close to year 1 falls outside the Japanese
                // calendar's range, so this branch ends in a wrapped ProduireException.
                return dt.ToString(書式, 日時形式.JapaneseCulture);
            }
            else
            {
                return dt.ToString(書式);
            }
        }
        catch (Exception e)
        {
            throw new ProduireException(e);
        }
    }

    [設定項目]
    public int 日数
    {
        get
        {
            // These read single components: Hours is 0 to 23 and Minutes is 0 to 59. The 合計
            // properties below give the whole span in one unit.
            return _value.Days;
        }
    }

    [設定項目]
    public int 時間
    {
        get
        {
            return _value.Hours;
        }
    }

    [設定項目]
    public int 分数
    {
        get
        {
            return _value.Minutes;
        }
    }

    [設定項目]
    public int 秒数
    {
        get
        {
            return _value.Seconds;
        }
    }

    [設定項目]
    public long ミリ秒数
    {
        get
        {
            return _value.Milliseconds;
        }
    }

    [設定項目]
    public long 整数値
    {
        get
        {
            return _value.Ticks;
        }
    }

    [設定項目]
    public double 合計日数
    {
        get
        {
            // The value is fractional, so 36 hours gives 1.5.
            return _value.TotalDays;
        }
    }

    [設定項目]
    public double 合計時間
    {
        get
        {
            return _value.TotalHours;
        }
    }

    [設定項目]
    public double 合計分数
    {
        get
        {
            return _value.TotalMinutes;
        }
    }

    [設定項目]
    public double 合計秒数
    {
        get
        {
            return _value.TotalSeconds;
        }
    }

    [設定項目]
    public double 合計ミリ秒数
    {
        get
        {
            return _value.TotalMilliseconds;
        }
    }

    [設定項目]
    public string 内容
    {
        get
        {
            // TimeSpan.ToString() uses the constant "[-][d.]hh:mm:ss[.fffffff]" form, which the
            // setter's TimeSpan.Parse reads back.
            return _value.ToString();
        }
        set
        {
            _value = System.TimeSpan.Parse(value);
        }
    }

    public System.TimeSpan TimeSpan
    {
        // Exposes the raw value for the 日時形式 operators, which otherwise cannot reach the private
        // field.
        get { return _value; }
    }

    #region IPConvertable メンバ

    /// <summary>
    /// 標準CLRで使用されているオブジェクトに変換します
    /// </summary>
    public bool ToManagedValue(Type managedType, out object result)
    {
        // Follows the same target rules as 日時形式.ToManagedValue, but with TimeSpan as the raw type.
        if (WKTypes.IProduireValue.IsAssignableFrom(managedType))
        {
            result = this;
        }
        else if (managedType == null
                || managedType == WKTypes.Object
                || managedType == typeof(System.TimeSpan))
        {
            result = _value;
        }
        else if (managedType == WKTypes.String)
        {
            result = this.内容;
        }
        else
        {
            result = null;
            return false;
        }
        return true;
    }
    #endregion

    #region IPValueType メンバ

    bool IPComparable.Compare(IPValueType value, OperatorTypes type)
    {
        System.TimeSpan v;
        if (value is 日時期間形式)
        {
            v = ((日時期間形式)value)._value;
        }
        else
        {
            // A non-wrapper value is compared by parsing its 内容 with TimeSpan.Parse. Unparsable
            // text throws FormatException.
            v = System.TimeSpan.Parse(value.内容);
        }

        return PConverter._Compare(_value, v, type);
    }
    #endregion

    #region IPPrimitive メンバ

    /// <summary>
    /// プリミティブの詳細な分類を取得します
    /// </summary>
    public PPrimitiveType PrimitiveType
    {
        get { return PPrimitiveType.Struct; }
    }
    #endregion

    #region IValueType メンバ

    /// <summary>
    /// プロデュースの型を取得します
    /// </summary>
    public PType ProduireType
    {
        get { return TimeSpanType; }
    }

    /// <summary>
    /// Evaluated once, when the type is initialised, and then returned by ProduireType.
    /// </summary>
    internal static PType TimeSpanType = PluginManager.GetProduireType(typeof(日時期間形式));
    #endregion

    /// <summary>
    /// 指定した値と比較します
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is 日時期間形式 dtm)
        {
            return _value.CompareTo(dtm._value);
        }
        else
        {
            // TimeSpan.CompareTo(object) accepts a TimeSpan or null, with null sorting first.
            // Anything else throws ArgumentException, although Equals filters out other types
            // first.
            return _value.CompareTo(obj);
        }
    }

    /// <summary>
    /// ハッシュコードを取得します
    /// </summary>
    /// <returns>このインスタンスのハッシュコード</returns>
    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }

    /// <summary>
    /// 指定したオブジェクトと等しいかどうかを比較します
    /// </summary>
    public override bool Equals(object obj)
    {
        // The type check runs before CompareTo, so an unrelated object gives false instead of an
        // exception.
        return (obj is 日時期間形式 || obj is System.TimeSpan) && CompareTo(obj) == 0;
    }

    /// <summary>
    /// 文字列表現を取得します
    /// </summary>
    /// <returns>文字列</returns>
    public override string ToString()
    {
        return this.内容 + "(" + this.GetType().Name + ")";
    }

    public static System.TimeSpan operator +(
     日時期間形式 a,
     日時期間形式 b
    )
    {
        // Both operators return raw TimeSpan values, not wrappers.
        return a._value + b._value;
    }

    public static System.TimeSpan operator -(
        日時期間形式 a,
        日時期間形式 b
    )
    {
        return a._value - b._value;
    }

}

/// <summary>
/// 真偽値を表すクラスです
/// </summary>
[種類(ClassLoadMode.Explicit, よみ = "しんぎち", DocUrl = "/primitive/boolean.htm")]
[対応型(typeof(System.Boolean))]
public struct 真偽値 :
    IPPrimitive,
    IPValueType,
    IProduireClass,
    IPComparable,
    IPStringConvertable,
    IPConvertable,
    IProduireValue
{
    /// <summary>
    /// The single field behind every member of this struct.
    /// </summary>
    internal bool boolValue;

    /// <summary>
    /// ネイティブのboolean型から真偽値のインスタンスを生成します
    /// </summary>
    /// <param name="value">ネイティブのboolean型</param>
    public 真偽値(bool value)
    {
        boolValue = value;
    }

    /// <summary>
    /// Only these exact strings map to True, including the full-width digit. Every other string,
    /// such as "×", "偽", "true" or null, gives False.
    /// </summary>
    public static 真偽値 GetInstance(string value)
    {
        if (value == "○" || value == "オン" || value == "真" || value == "1" || value == "１")
        {
            return True;
        }
        return False;
    }

    public static 真偽値 Create(bool value)
    {
        // Returns one of the two shared static instances.
        return value == true ? True : False;
    }

    [設定項目]
    public string 内容
    {
        get
        {
            // Renders as ○ or ×. GetInstance reads "○" back as True and "×" as False.
            return boolValue ? "○" : "×";
        }
    }

    /// <summary>
    /// バイナリー配列を取得します
    /// </summary>
    /// <returns>バイナリー配列</returns>
    [自分を]
    [動詞("バイナリ化")]
    [説明("バイナリ配列を返します")]
    public byte[] バイナリ化()
    {
        // BitConverter writes a bool as one byte: 1 for true and 0 for false.
        return System.BitConverter.GetBytes(boolValue);
    }

    #region IPConvertable メンバ
    /// <summary>
    /// 標準CLRで使用されているオブジェクトに変換します
    /// </summary>
    public bool ToManagedValue(Type managedType, out object result)
    {
        // Tests for exact type equality here, unlike the IsAssignableFrom check in the date
        // structs.
        if (WKTypes.IProduireValue == managedType)
        {
            result = this;
        }
        else if (managedType == WKTypes.Boolean
                || managedType == WKTypes.Object
                || managedType == null)
        {
            result = boolValue;
        }
        else if (managedType == WKTypes.String)
        {
            result = this.内容;
        }
        else
        {
            // Any other target type is converted from the integer 1 or 0, so requesting double
            // yields 1.0. An unsupported type makes ChangeType throw InvalidCastException instead
            // of returning false, so this method always returns true when it returns.
            result = boolValue == true ? 1 : 0;
            result = System.Convert.ChangeType(result, managedType, CultureInfo.CurrentCulture);
        }
        return true;
    }


    #endregion

    #region IValueType メンバ
    /// <summary>
    /// プロデュースの型を取得します
    /// </summary>
    public PType ProduireType
    {
        get { return BooleanType; }
    }

    internal static PType BooleanType = PluginManager.GetProduireType(typeof(真偽値));
    #endregion

    #region IPValueType メンバ

    bool IPComparable.Compare(IPValueType c, OperatorTypes d)
    {
        bool result;
        bool left = boolValue;
        // The cast unboxes the argument, so a value that is not a 真偽値 throws InvalidCastException.
        // Operators not listed, such as ordering comparisons, give false.
        bool right = ((真偽値)c).boolValue;
        switch (d)
        {
            case OperatorTypes.Equal: result = left == right; break;
            case OperatorTypes.NotEqual: result = !(left == right); break;
            case OperatorTypes.And: result = left & right; break;
            case OperatorTypes.Or: result = left | right; break;
            default: result = false; break;
        }
        return result;
    }

    #endregion


    #region IPValueType メンバ

    /// <summary>
    /// 数値型である場合に比較します
    /// </summary>
    /// <param name="value">照合する値</param>
    public int Compare([と] IPPrimitive value)
    {
        // true counts as 1 and false as 0 against the other value's integer, so true compared with
        // 0 gives a positive result.
        return ((long)(boolValue == true ? 1 : 0)).CompareTo((long)value.ToNumber().ToInt());
    }

    public 数値 ToNumber()
    {
        整数 result = new 整数(boolValue == true ? 1 : 0);
        return result;
    }

    #endregion

    #region IPPrimitive メンバ

    /// <summary>
    /// プリミティブの詳細な分類を取得します
    /// </summary>
    public PPrimitiveType PrimitiveType
    {
        get { return PPrimitiveType.真偽値; }
    }
    #endregion

    /// <summary>
    /// 真値
    /// </summary>
    public static readonly 真偽値 True = new 真偽値(true);

    /// <summary>
    /// 偽値
    /// </summary>
    public static readonly 真偽値 False = new 真偽値(false);

    /// <summary>
    /// 文字列表現を取得します
    /// </summary>
    /// <returns>文字列</returns>
    public override string ToString()
    {
        return this.内容 + "(" + this.GetType().Name + ")";
    }
}

/// <summary>
/// 任意の単一文字を表すクラスです
/// </summary>
[種類(ClassLoadMode.Explicit, よみ = "たんいつもじ", DocUrl = "/primitive/char.htm")]
[対応型(typeof(System.Char))]
public struct 単一文字 :
    IPPrimitive,
    IPValueType,
    IProduireClass,
    IPComparable,
    IPStringConvertable,
    IPConvertable,
    IProduireValue
{
    /// <summary>
    /// Holds one UTF-16 code unit. A character outside the Basic Multilingual Plane needs two code
    /// units and cannot fit here.
    /// </summary>
    internal char charValue;

    /// <summary>
    /// ネイティブの単一文字型から単一文字のインスタンスを生成します
    /// </summary>
    /// <param name="value">ネイティブの単一文字型</param>
    public 単一文字(char value)
    {
        charValue = value;
    }
    /// <summary>文字列から作成します</summary>
    public 単一文字(string value)
    {
        // 文字列の最初の文字
        this.charValue = value[0];
    }
    /// <summary>文字番号から作成します</summary>
    public 単一文字(int value)
    {
        // In the default unchecked context, the cast keeps only the low 16 bits. For example, 65
        // gives 'A', and 65601 also gives 'A'.
        charValue = (char)value;
    }

    [設定項目]
    public string 内容
    {
        get
        {
            return charValue.ToString();
        }
    }

    [設定項目]
    public int 文字番号
    {
        get
        {
            // This is the UTF-16 code unit, converted implicitly from char.
            return charValue;
        }
    }

    /// <summary>
    /// バイナリー配列を取得します
    /// </summary>
    /// <returns>バイナリー配列</returns>
    [自分を]
    [動詞("バイナリ化")]
    [説明("バイナリ配列を返します")]
    public byte[] バイナリ化()
    {
        // BitConverter writes a char as two bytes, in the machine's byte order.
        return System.BitConverter.GetBytes(charValue);
    }

    #region IPConvertable メンバ
    /// <summary>
    /// 標準CLRで使用されているオブジェクトに変換します
    /// </summary>
    public bool ToManagedValue(Type managedType, out object result)
    {
        if (WKTypes.IProduireValue == managedType)
        {
            result = this;
        }
        else if (managedType == WKTypes.Char
                || managedType == WKTypes.Object
                || managedType == null)
        {
            result = charValue;
        }
        else if (managedType == WKTypes.単一文字)
        {
            // A request for this struct's own type returns the wrapper unchanged.
            result = this;
        }
        else if (managedType == WKTypes.String)
        {
            result = this.内容;
        }
        else
        {
            if (WKTypes.数値.IsAssignableFrom(managedType))
            {
                // Numeric targets are produced by StringNumber.ToInt on the one-character string.
                // ToNumber, by contrast, uses the code unit.
                result = new 整数(StringNumber.ToInt(charValue.ToString()));
            }
            else
            {
                result = null;
                return false;
            }
        }
        return true;
    }


    #endregion

    #region IValueType メンバ

    /// <summary>
    /// プロデュースの値専用の型を取得します
    /// </summary>
    public PType ProduireType
    {
        get { return CharType; }
    }

    internal static PType CharType = PluginManager.GetProduireType(typeof(単一文字));
    #endregion

    #region IPValueType メンバ

    bool IPComparable.Compare(IPValueType c, OperatorTypes d)
    {
        char c2;
        if (c is 単一文字)
        {
            c2 = ((単一文字)c).charValue;
        }
        else
        {
            // Any non-character value is cast to 数値, and its integer value is truncated to a char.
            // A value that is neither type throws InvalidCastException.
            c2 = (char)((数値)c).ToInt();
        }

        return PConverter._Compare(charValue, c2, d);
    }


    #endregion

    #region IPValueType メンバ

    /// <summary>
    /// 数値型である場合に比較します
    /// </summary>
    /// <param name="value">照合する値</param>
    public int Compare([と] IPPrimitive value)
    {
        // Compares the code unit with the other value's integer, so the character '0' (code 48)
        // compared with the number 0 gives a positive result.
        return ((long)charValue).CompareTo((long)value.ToNumber().ToInt());
    }

    public 数値 ToNumber()
    {
        // Wraps the code unit, so 'A' becomes 65.
        整数 result = new 整数(charValue);
        return result;
    }

    #endregion

    #region IPPrimitive メンバ

    /// <summary>
    /// プリミティブの詳細な分類を取得します
    /// </summary>
    public PPrimitiveType PrimitiveType
    {
        get { return PPrimitiveType.単一文字; }
    }
    #endregion

    /// <summary>
    /// 文字列表現を取得します
    /// </summary>
    /// <returns>文字列</returns>
    public override string ToString()
    {
        // Produces the character followed by "(単一文字)".
        return this.内容 + "(" + this.GetType().Name + ")";
    }
}
