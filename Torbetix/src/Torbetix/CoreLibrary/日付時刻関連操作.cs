/*
 * Exposes date and time helpers to scripts as a global class. Three methods turn text into a
 * DateTime or into a formatted date or time string, and every other member is a read-only property
 * computed from the local clock. Nothing is stored between calls: each property reads DateTime.Now
 * again, so reading two properties in a row can straddle midnight or a month end. Parsing and
 * string formatting follow the current culture.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// All members are static, and the 種類 attribute supplies the name and documentation page used
    /// for this class.
    /// </summary>
    [種類("日付時刻関連操作", DocUrl = "/core/global_datetime.htm")]
    public class 日付時刻関連操作 : IProduireGlobalClass
    {
        #region 日付時刻の書式
        /// <summary>
        /// 日付の形式であれば、指定した日付を返します。
        /// </summary>
        [名詞手順]
        public static string 日付形式([既定] string 文字列)
        {
            try
            {
                // Parses with the current culture; any parse failure becomes one generic script
                // error.
                DateTime datetime = DateTime.Parse(文字列);
                // The long date pattern drops any time part of the input; e.g. a parsed date with
                // a time still prints only the date.
                return datetime.ToLongDateString();
            }
            catch (Exception)
            {
                // Catching Exception also covers null input, so null gets the same message as
                // malformed text.
                throw new ProduireException("日付の形式ではありません");
            }
        }
        /// <summary>
        /// 指定した文字列を時刻形式の文字列にしたものを返します。
        /// </summary>
        [名詞手順]
        public static string 時間形式([既定] string 文字列)
        {
            // Unlike 日付形式, a parse failure propagates as FormatException.
            return DateTime.Parse(文字列).ToLongTimeString();
        }
        /// <summary>
        /// 文字列を日時形式にします。
        /// </summary>
        [動詞("日時形式化")]
        public static DateTime 日時形式化([を] string 文字列)
        {
            // TryParse returns false for null or empty text instead of throwing, so those cases
            // reach the error below.
            if (DateTime.TryParse(文字列, out DateTime result))
            {
                return result;
            }
            // The rejected text follows the message on a new line.
            throw new ProduireException("有効な日時形式でないため、変換できません。\n" + 文字列);
        }
        #endregion 日付時刻の書式
        #region 現在の日付・時刻を読む
        /// <summary>
        /// 本日の日付を文字列形式で取得します。
        /// </summary>
        [設定項目("日付")]
        public static string 日付
        {
            get
            {
                // Returns a short-date string, whereas 今日 returns a DateTime.
                return DateTime.Now.ToShortDateString();
            }
        }

        /// <summary>
        /// 現在の時刻を文字列形式で取得します。
        /// </summary>
        [設定項目("時刻", "時間")]
        public static string 時刻
        {
            get
            {
                // Uses the same long time pattern as 時間形式.
                return DateTime.Now.ToLongTimeString();
            }
        }
        /// <summary>
        /// 本日を取得します。
        /// </summary>
        [設定項目("今", "今日")]
        public static DateTime 今日 => DateTime.Now;
        /// <summary>
        /// 明日を取得します。
        /// </summary>
        [設定項目("明日")]
        public static DateTime 明日 => DateTime.Now.AddDays(1);

        /// <summary>
        /// 明後日を取得します。
        /// </summary>
        [設定項目("明後日")]
        public static DateTime 明後日 => DateTime.Now.AddDays(2);

        /// <summary>
        /// 昨日を取得します。
        /// </summary>
        [設定項目("昨日")]
        public static DateTime 昨日 => DateTime.Now.AddDays(-1);
        /// <summary>
        /// 今月を取得します。
        /// </summary>
        [設定項目("今月")]
        public static int 今月 => DateTime.Now.Month;

        /// <summary>
        /// 来月を取得します。
        /// </summary>
        [設定項目("来月")]
        public static int 来月
        {
            get
            {
                DateTime t = DateTime.Now;
                // AddMonths handles the year boundary; December gives 1.
                t = t.AddMonths(1);
                return t.Month;
            }
        }

        /// <summary>
        /// 先月を取得します。
        /// </summary>
        [設定項目("先月")]
        public static int 先月
        {
            get
            {
                DateTime t = DateTime.Now;
                // January gives 12.
                t = t.AddMonths(-1);
                return t.Month;
            }
        }

        /// <summary>
        /// 今年を取得します。
        /// </summary>
        [設定項目("今年")]
        public static int 今年 => DateTime.Now.Year;

        /// <summary>
        /// 来年を取得します。
        /// </summary>
        [設定項目("来年")]
        public static int 来年
        {
            get
            {
                DateTime t = DateTime.Now;
                // Only Year is read, so AddYears turning 29 February into 28 February does not
                // affect the result.
                t = t.AddYears(1);
                return t.Year;
            }
        }

        /// <summary>
        /// 去年を取得します。
        /// </summary>
        [設定項目("去年", "昨年")]
        public static int 去年
        {
            get
            {
                DateTime t = DateTime.Now;
                t = t.AddYears(-1);
                return t.Year;
            }
        }
        #endregion
    }
}
