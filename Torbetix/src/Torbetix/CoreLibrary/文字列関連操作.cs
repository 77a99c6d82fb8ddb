/*
 * Provides the string-related global verbs of the language: formatting through .NET format
 * strings, repetition and padding, byte and character-code conversion, splitting by separator, by
 * character count or by line, and character-class tests. Each member works only on its own
 * arguments, so calls are independent and no state is shared. Most members are thin wrappers over
 * String, StringBuilder, Encoding and char classification, with StringNumber and StringUtils
 * supplying the numeric and script-specific checks.
 */
using System;
using System.Globalization;
using System.Text;
using Torbetix.TypeModel;
using Torbetix.Ast;

namespace Torbetix.CoreLibrary
{
    [種類("文字列関連操作", DocUrl = "/core/global_string.htm")]
    public class 文字列関連操作 : IProduireGlobalClass
    {
        #region 書式
        /// <summary>
        /// 指定した書式で整えます
        /// </summary>
        [動詞("整える", "書式化")]
        public static string 整える([を] object 内容, [へ] string 書式)
        {
            try
            {
                // The format is spliced into a composite item; e.g. 書式 N2 with 1234.5 builds
                // {0:N2}, which gives 1,234.50 under an English culture. A malformed format
                // surfaces as a script error.
                return string.Format("{0:" + 書式 + "}", 内容);
            }
            catch (FormatException e)
            {
                throw new ProduireException(e);
            }
        }
        /// <summary>
        /// 指定した書式で整えます
        /// </summary>
        [動詞("整える", "書式化")]
        public static string 整える([を] object 内容, [へ] string 書式, [として] string ロケール)
        {
            // useUserOverride is false, so the culture's default settings are used rather than the
            // user's overrides. The CultureInfo is created outside the try, so an unknown culture
            // name is not wrapped.
            CultureInfo loc = new CultureInfo(ロケール, false);
            try
            {
                return string.Format(loc, "{0:" + 書式 + "}", 内容);
            }
            catch (FormatException e)
            {
                throw new ProduireException(e);
            }
        }
        /// <summary>
        /// 指定した書式で整えます
        /// </summary>
        [動詞("整える", "書式")]
        public static string 整える([を] string 内容, [助詞("桁に")] int 桁数)
        {
            if (StringNumber.IsNumeric(内容) && int.TryParse(内容, out int 値))
            {
                // Integer text is zero-padded; e.g. "42" with 5 gives "00042". Other text is
                // space-padded on the left, including numeric text that does not fit an int.
                return string.Format("{0:d" + 桁数.ToString() + "}", 値);
            }
            else
            {
                // Text that is already 桁数 or more characters long comes back unchanged; e.g. abc
                // with 2 stays abc.
                return 内容.PadLeft(桁数);
            }
        }

        /// <summary>
        /// パーセント形式の文字列を返します。
        /// </summary>
        [名詞手順("パーセント形式")]
        public static string パーセント形式([既定] double 数値, [助詞("桁")] int 表示桁数)
        {
            // The p specifier multiplies by 100; e.g. 0.125 with 1 digit shows 12.5 with the
            // current culture's percent sign.
            return 数値.ToString("p" + 表示桁数.ToString());
        }

        /// <summary>
        /// 通貨形式の文字列を返します。
        /// </summary>
        [名詞手順("通貨形式", よみ = "つうかけいしき")]
        public static string 通貨形式([既定] double 数値, [助詞("桁")] int 表示桁数)
        {
            // The c specifier uses the current culture's currency symbol with 表示桁数 decimal places.
            return 数値.ToString("c" + 表示桁数.ToString());
        }
        #endregion
        #region 文字操作
        /// <summary>
        /// 与えられた文字列を指定した回数繰り返して結合します。
        /// </summary>
        [動詞("繰り返し")]
        public static string 繰り返し([を] string 文字, [助詞("回")] int 回数)
        {
            StringBuilder sb = new StringBuilder();
            // A zero or negative count gives an empty string.
            for (int i = 0; i < 回数; i++)
            {
                sb.Append(文字);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 同じ文字を数値回繰り返した文字列を作成します。
        /// </summary>
        [名詞手順]
        public static string 反復文字([を] string 文字, [助詞("回")] int 回数)
        {
            // Gives the same result as 反復.
            return 反復(文字, 回数);
        }

        /// <summary>
        /// 文字を繰り返します。
        /// </summary>
        [動詞("反復")]
        public static string 反復([を] string 文字, [助詞("回", "だけ")] int 回数)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 回数; i++)
            {
                sb.Append(文字);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 指定した回数分のスペースで構成された文字列を作成します。
        /// </summary>
        [名詞手順]
        public static string スペース([文字] int 回数)
        {
            // A negative count throws ArgumentOutOfRangeException from the string constructor.
            return new string(' ', 回数);
        }
        #endregion
        #region Bit数・文字コード
        /// <summary>
        /// 文字列を特定の文字コードで表現したときのバイト数を求めます。
        /// 文字コードの指定がなければデフォルトのエンコード（つまり、システムのUTF-8）で処理する。
        /// </summary>
        [名詞手順]
        public static int バイト数([既定] string 内容, [で] [省略] Encoding 文字コード)
        {
            // Only a null encoding falls back to Encoding.Default.
            if (文字コード is null) 文字コード = Encoding.Default;

            return 文字コード.GetByteCount(内容);
        }

        /// <summary>
        /// 指定した文字のASCII文字としてのアスキー番号を返します。
        /// </summary>
        [名詞手順]
        public int アスキー番号([既定] string 文字)
        {
            if (文字 is null) return 0;
            // Characters outside ASCII encode as ?, so e.g. あ yields 63. Only the first character
            // counts, and empty text gives 0.
            var b = Encoding.ASCII.GetBytes(文字);
            if (b.Length == 0) return 0;
            return b[0];
        }

        /// <summary>
        /// 指定したアスキー番号の文字を取得します。
        /// </summary>
        [名詞手順]
        public static string キャラクタ([既定] int 文字番号)
        {
            // The number is truncated to a byte, so 321 gives 65 and therefore A; values above 127
            // decode as ?.
            return Encoding.ASCII.GetString([(byte)文字番号]);
        }

        /// <summary>
        /// 数値の文字番号を文字に変換して返します。
        /// </summary>
        [動詞("文字化")]
        public string 文字化([を] int 文字番号, [で] [省略] Encoding 文字コード)
        {
            //Windowsの文字番号からしか使えません。
            if (文字コード is null) 文字コード = Encoding.Unicode;

            // GetBytes yields four bytes in machine order; e.g. 65 becomes 41 00 00 00 on a
            // little-endian machine. UTF-16 decoding then gives A followed by a NUL, which TrimEnd
            // removes.
            byte[] byt = BitConverter.GetBytes(文字番号);
            return 文字コード.GetString(byt).TrimEnd('\0');
        }
        #endregion
        #region 行カウンタ
        /// <summary>
        /// 文字列内の改行コードを数えます。
        /// </summary>
        [名詞手順]
        public static int 行数([既定] string 内容)
        {
            return StringUtils.HowManyLines(内容);
        }
        #endregion
        #region 区切る
        /// <summary>
        /// 与えられた文字列を、文字列配列に区切る（分解する）
        /// </summary>
        [動詞("区切る")]
        public static string[] 区切る([を] string 文字列, [で] [省略] string 区切り文字)
        {
            // With no separator given, a comma is tried first, then 、, then ，. When none of them
            // occurs, ， stays, and Split returns the whole text as one element.
            if (区切り文字 is null)
            {
                区切り文字 = ",";
                if (文字列.IndexOf(区切り文字) == -1)
                {
                    区切り文字 = "、";
                }
                if (文字列.IndexOf(区切り文字) == -1)
                {
                    区切り文字 = "，";
                }
            }
            // Empty or null text gives an empty array rather than one empty element.
            if (string.IsNullOrEmpty(文字列))
            {
                return new string[0];
            }
            return 文字列.Split([区切り文字], StringSplitOptions.None);
        }
        /// <summary>
        /// 与えられた文字列を、文字列配列に区切る（分解する）
        /// </summary>
        [動詞("区切る")]
        public static string[] 区切る([を] string 文字列, [で] string[] 区切り文字配列)
        {
            if (string.IsNullOrEmpty(文字列))
            {
                return new string[0];
            }
            return 文字列.Split(区切り文字配列, StringSplitOptions.None);
        }
        #endregion
        #region 区切る/文字数を数える
        /// <summary>
        /// 指定した文字数で区切った文字列にします。
        /// </summary>
        [動詞("区切る")]
        public static string[] 区切る([を] string 文字列, [助詞("文字ずつ")] int 文字数)
        {
            if (文字数 < 1)
            {
                throw new ProduireException("文字数は、1文字以上である必要があります。");
            }
            // The array size is the ceiling of length over count; e.g. 7 characters by 3 gives 2 +
            // 1 = 3 slots holding abc, def and g. Empty text gives an empty array.
            string[] result = new string[(int)(文字列.Length / 文字数) + ((文字列.Length % 文字数 > 0) ? 1 : 0)];
            int c = 0;
            int j = 0;
            while (c < 文字列.Length)
            {
                // The last chunk takes the remainder through Substring(c), which also handles a
                // chunk that exactly reaches the end.
                if (c + 文字数 < 文字列.Length)
                {
                    result[j++] = 文字列.Substring(c, 文字数);
                }
                else
                {
                    result[j++] = 文字列.Substring(c);
                }
                c += 文字数;
            }
            return result;
        }
        #endregion
        #region 文字列化
        /// <summary>
        /// データを文字列に変換します。
        /// </summary>
        [動詞("文字列化")]
        public static string 文字列化([を] IProduireValue 内容)
        {
            // A value that does not implement IPConvertable fails the cast with
            // InvalidCastException.
            return PConverter.ToString((IPConvertable)内容);
        }
        #endregion

        #region 文字列から行へ
        /// <summary>
        /// 文字列を行ごとに区切ります。
        /// </summary>
        [名詞手順("行区切り")]
        public static string[] 行区切り([既定] string 内容)
        {
            // CRLF is folded to LF before splitting, and a lone CR is kept. A trailing newline
            // yields a final empty line; e.g. a CRLF b LF gives a, b and an empty string.
            内容 = 内容.Replace("\r\n", "\n");
            return 内容.Split('\n', StringSplitOptions.None);
        }

        /// <summary>
        /// 文字列から指定した行を取り出します。
        /// </summary>
        [名詞手順("一行だけ")]
        public static string 一行だけ
        (
            [から] string 内容,
            [序数詞("行", "を")] int 行番号
        )
        {
            内容 = 内容.Replace("\r\n", "\n");
            // Line numbers start at 1; 0, or a number past the last line, throws
            // IndexOutOfRangeException.
            return 内容.Split('\n', StringSplitOptions.None)[行番号 - 1];
        }
        #endregion
        #region 情報の取得：文字種
        /// <summary>
        /// 数字かどうか調べます。
        /// </summary>
        [手順]
        public static bool 数字である([が] string 内容)
        {
            return StringNumber.IsNumeric(内容);
        }

        /// <summary>
        /// 文字かどうか調べます。
        /// </summary>
        [手順]
        public static bool 文字である([が] string 内容)
        {
            // Empty text is neither digits nor text; anything non-empty that is not numeric counts
            // as text, symbols included.
            if (string.IsNullOrEmpty(内容)) return false;
            return !StringNumber.IsNumeric(内容);
        }
        /// <summary>
        /// ひらがなかどうか調べます。
        /// </summary>
        [手順]
        public static bool ひらがなである([が] string 内容)
        {
            return StringUtils.IsHiraganaOnly(内容);
        }
        /// <summary>
        /// カタカナかどうか調べます。
        /// </summary>
        [手順]
        public static bool カタカナである([が] string 内容)
        {
            return StringUtils.IsKatakanaOnly(内容);
        }
        /// <summary>
        /// 半角文字かどうか調べます。
        /// </summary>
        [手順]
        public static bool 半角である([が] string 内容)
        {
            return StringUtils.IsSingleByteText(内容);
        }
        /// <summary>
        /// 全角文字かどうか調べます。
        /// </summary>
        [手順]
        public static bool 全角である([が] string 内容)
        {
            return StringUtils.IsDoubleByteText(内容);
        }
        /// <summary>
        /// アルファベットかどうか調べます。
        /// </summary>
        [手順]
        public static bool アルファベットである([が] string 内容)
        {
            return StringUtils.IsLatinLetterOnly(内容);
        }
        /// <summary>
        /// 記号かどうか調べます。
        /// </summary>
        [手順]
        public static bool 記号である([が] string 内容)
        {
            if (string.IsNullOrEmpty(内容)) return false;
            for (int i = 0; i < 内容.Length; i++)
            {
                // Each character must be a symbol or punctuation; e.g. !? passes and a! fails.
                if (!char.IsSymbol(内容[i]) && !char.IsPunctuation(内容[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 空白文字かどうか調べます。
        /// </summary>
        [手順]
        public static bool 空白である([が] string 内容)
        {
            if (string.IsNullOrEmpty(内容)) return false;
            for (int i = 0; i < 内容.Length; i++)
            {
                // Every character must be whitespace; an empty string does not count as blank.
                if (!char.IsWhiteSpace(内容[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 大文字かどうか調べます。
        /// </summary>
        [手順]
        public static bool 大文字である([が] string 内容)
        {
            if (string.IsNullOrEmpty(内容)) return false;
            for (int i = 0; i < 内容.Length; i++)
            {
                // Only letters are checked, so digits and symbols pass: A1! and even 123 return
                // true, while Ab returns false.
                if (char.IsLetter(内容[i]) && !char.IsUpper(内容[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 小文字かどうか調べます。
        /// </summary>
        [手順]
        public static bool 小文字である([が] string 内容)
        {
            if (string.IsNullOrEmpty(内容)) return false;
            for (int i = 0; i < 内容.Length; i++)
            {
                // Mirrors 大文字である: non-letters pass, so a1 and 123 return true and aB returns
                // false.
                if (char.IsLetter(内容[i]) && !char.IsLower(内容[i]))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 空の文字列を取得します。
        /// </summary>
        [設定項目]
        public static string 空
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// 空の文字列を生成します。
        /// </summary>
        [設定項目]
        public static 文字列 空の文字列 => new 文字列("");

        /// <summary>
        /// 全角スペース
        /// </summary>
        public static string 全角スペース => "　";

        /// <summary>
        /// 半角スペース
        /// </summary>
        public static string 半角スペース => " ";
    }
}
