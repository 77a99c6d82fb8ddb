/*
 * Static helpers for Japanese text: counting substrings and lines, splitting on any of three comma
 * characters, converting between hiragana, full-width and half-width katakana, converting
 * full-width and half-width letters, digits and symbols, and classifying a string by script or
 * byte width. The conversions walk the input one char at a time into a StringBuilder and return
 * null or empty input unchanged. They rely on paired map strings whose entries match by index, and
 * on fixed code-point offsets: 96 between hiragana and katakana, and 65248 between ASCII and
 * full-width forms. Half-width katakana always go through ConvertHalfKatakana, which may merge a
 * following voiced mark by advancing the caller's index. The two byte-width checks share one
 * lazily created Shift_JIS encoding.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Torbetix;

/// <summary>
/// 文字列を編集するクラスです。
/// </summary>
public class StringUtils
{
    /// <summary>
    /// ひらがなのUnicodeの範囲の最初
    /// </summary>
    public const char HiraganaMapStart = 'ぁ';
    /// <summary>
    /// ひらがなのUnicodeの範囲の最後
    /// </summary>
    public const char HiraganaMapEnd = 'ゖ';
    /// <summary>
    /// カタカナのUnicodeのワイド文字での範囲の最初
    /// </summary>
    public const char KatakanaMapStartWide = 'ァ';
    /// <summary>
    /// カタカナのUnicodeのワイド文字での範囲の最後
    /// </summary>
    public const char KatakanaMapEndWide = 'ヶ';
    /// <summary>
    /// ひらがなの繰り返し記号です。
    /// </summary>
    private const string HalfKanaSymbolMapTextA = "ゝゞ";
    /// <summary>
    /// カタカナの繰り返し記号です。
    /// </summary>
    private const string HalfKanaSymbolMapTextB = "ヽヾ";
    /// <summary>
    /// カタカナ、記号、濁点、半濁点を全角に転換する文字です。
    /// </summary>
    private const string HankakuKanaMapTextA = "ｦｧｨｩｪｫｬｭｮｯｰｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜﾝﾞﾟ";
    /// <summary>
    /// カタカナ、記号、濁点、半濁点を全角に転換する文字です。
    /// </summary>
    private const string HankakuKanaMapTextB = "ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜";
    /// <summary>
    /// 半角文字「ｦ」です。
    /// </summary>
    private const char wo = 'ｦ';
    /// <summary>
    /// 文字「゜」の半角文字です。
    /// </summary>
    private const char chr半濁点 = 'ﾟ';
    /// <summary>
    /// 濁点がつくカタカナです。
    /// </summary>
    private const string HantenKanaMapA = "ｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾊﾋﾌﾍﾎ";
    /// <summary>
    /// カタカナ「ハ」行のすべて
    /// </summary>
    private const string HKanaMap = "ﾊﾋﾌﾍﾎ";
    /// <summary>
    /// 濁点がつくカタカナです。
    /// </summary>
    private const string HantenKanaMapB = "カキクケコサシスセソタチツテトハヒフヘホ";
    /// <summary>
    /// カタカナ「ハ」行のすべて
    /// </summary>
    private const string HKanaMap2 = "ハヒフヘホ";
    /// <summary>
    /// 半角文字 「ウ」
    /// </summary>
    private const string UHalfMap = "ｳﾜｦ";
    /// <summary>
    /// 全角文字 「ウ」
    /// </summary>
    private const string UWideMap = "ウワヲ";
    /// <summary>
    /// 全角文字 「ヴ」
    /// </summary>
    private const string UHenkaMapTextB = "ヴヷヺ";
    /// <summary>
    /// 濁点のマップです。
    /// </summary>
    private const string HantenChr = "ﾞ゛";
    /// <summary>
    /// 半濁点のマップです。
    /// </summary>
    private const string HandakuChr = "ﾟ゜";
    /// <summary>
    /// 半角の記号のマップです。
    /// </summary>
    private const string HalfSymbolMap = "+-*/%^\\$#&@=:;!~.,｡･<>()｢｣[]{}'`\"\"\"|_ ---";
    /// <summary>
    /// 全角の記号のマップです。
    /// </summary>
    private const string WideSymbolMap = "＋－＊／％＾￥＄＃＆＠＝：；！～．，。・＜＞（）「」［］｛｝’｀“”＂｜＿\u3000―–‐";
    /// <summary>
    /// 半角アルファベットのはじめの文字です。
    /// </summary>
    private const char HalfAlphabetRangeAStart = 'A';
    /// <summary>
    /// 半角アルファベットの終わりの文字です。
    /// </summary>
    private const char HalfAlphabetRangeAEnd = 'z';
    /// <summary>
    /// 半角アルファベットのはじめの文字です。
    /// </summary>
    private const char HalfAlphabetRangeBStart = 'a';
    /// <summary>
    /// 半角アルファベットの終わりの文字です。
    /// </summary>
    private const char HalfAlphabetRangeBEnd = 'z';
    /// <summary>
    /// 全角アルファベットのはじめの文字です。
    /// </summary>
    private const char WideAlphabetRangeAStart = 'Ａ';
    /// <summary>
    /// 全角アルファベットの終わりの文字です。
    /// </summary>
    private const char WideAlphabetRangeAEnd = 'Ｚ';
    /// <summary>
    /// 全角アルファベットのはじめの文字です。
    /// </summary>
    private const char WideAlphabetRangeBStart = 'ａ';
    /// <summary>
    /// 全角アルファベットの終わりの文字です。
    /// </summary>
    private const char WideAlphabetRangeBEnd = 'ｚ';
    /// <summary>
    /// 全角数値のはじめの文字です。
    /// </summary>
    private const char WideNumberStart = '０';
    /// <summary>
    /// 全角数値の終わりの文字です。
    /// </summary>
    private const char WideNumberEnd = '９';
    /// <summary>
    /// 半角数値のはじめの文字です。
    /// </summary>
    private const char HalfNumberStart = '0';
    /// <summary>
    /// 半角数値の終わりの文字です。
    /// </summary>
    private const char HalfNumberEnd = '9';
    /// <summary>
    /// ひらがなの範囲のはじめの文字です。
    /// </summary>
    private const char HalfKanaRangeStart = 'ぁ';
    /// <summary>
    /// ひらがなの範囲の終わりの文字です。
    /// </summary>
    private const char HalfKanaRangeEnd = 'ゞ';
    /// <summary>
    /// カタカナの範囲のはじめの文字です。
    /// </summary>
    private const char HalfKanaRangeAStart = 'ァ';
    /// <summary>
    /// カタカナの範囲の終わりの文字です。
    /// </summary>
    private const char HalfKanaRangeAEnd = 'ヾ';
    /// <summary>
    /// 半角カタカナの範囲のはじめの文字です。
    /// </summary>
    private const char UWHankakuStart = 'ｦ';
    /// <summary>
    /// 半角カタカナの範囲の終わりの文字です。
    /// </summary>
    private const char UWHankakuEnd = 'ﾟ';
    /// <summary>
    /// Shift-JISフォーマット
    /// </summary>
    private static Encoding encoding;

    /// <summary>
    /// 指定した文字列の中に、指定した文字が何個あるかを数えます。
    /// </summary>
    /// <param name="text">検索したい文字列</param>
    /// <param name="key">数えたい文字</param>
    /// <returns>見つかった個数</returns>
    public static int HowMany(string text, string key)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(key))
        {
            return 0;
        }
        // The search restarts one char after each hit, so overlapping matches count: for "aaa" and
        // key "aa", the hits are at 0 and 1, then the search from index 2 fails.
        int num = -1;
        int num2 = 0;
        do
        {
            num2++;
            num = text.IndexOf(key, num + 1);
        }
        while (num != -1);
        // The loop also counts the final, failed search, so one is taken off: in the "aaa" example
        // num2 reaches 3 and 2 is returned.
        return num2 = num2 - 1;
    }

    /// <summary>
    /// 文字列を「,」ごとに分離します。
    /// </summary>
    /// <param name="text">検索したい文字列</param>
    /// <returns>入れた文、半角コンマで分割された文字列配列</returns>
    public static string[] SplitComma(string text)
    {
        int num;
        int num2;
        string item;
        List<string> list = new List<string>();
        // An empty string yields an empty array rather than one empty item. Text is read with
        // .Length directly, so it must not be null.
        if (text.Length != 0)
        {
            num2 = 0;
            // Splits on the ideographic comma, the full-width comma and the ASCII comma alike.
            char[] array = new char[3] { '、', '，', ',' };
            while (true)
            {
                num = -1;
                for (int i = num2; i < text.Length; i++)
                {
                    if (Array.IndexOf(array, text[i]) != -1)
                    {
                        num = i;
                        break;
                    }
                }
                if (num == -1)
                {
                    break;
                }
                // Separators next to each other give empty items: "a,,b" yields "a", "", "b".
                item = text.Substring(num2, num - num2);
                list.Add(item);
                num2 = num + 1;
            }
            // The text after the last separator is always added, so a trailing separator yields a
            // trailing empty item: "a," gives "a" and "".
            item = text.Substring(num2);
            list.Add(item);
        }
        return list.ToArray();
    }

    /// <summary>
    /// テキストが何行あるかを数えます。
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static int HowManyLines(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0;
        }
        // Non-empty text has at least one line, and each line break adds one, so a trailing break
        // counts an empty last line: "a\r\nb\n" gives 3.
        int num = 1;
        for (int i = 0, length = text.Length; i < length; i++)
        {
            if (text[i] == '\r')
            {
                num++;
                // A CR directly followed by LF is one break, so the LF is skipped here rather than
                // counted again.
                if (i + 1 < length && text[i + 1] == '\n')
                {
                    i++;
                }
                continue;
            }
            if (text[i] == '\n')
            {
                num++;
                continue;
            }
        }
        return num;
    }

    /// <summary>
    /// 文字をひらがなに変換します。
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string ConvertToHiragana(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        int length = value.Length;
        char[] array = value.ToCharArray();
        StringBuilder stringBuilder = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            char chr = array[i];
            // Half-width katakana become full-width first, so the katakana-to-hiragana step below
            // also handles them; the helper may already have merged a following voiced mark and
            // moved i past it.
            if (chr >= '\uff66' && chr <= '\uff9f')
            {
                ConvertHalfKatakana(length, array, ref i, ref chr);
            }
            if (chr >= 'ァ' && chr <= 'ヶ')
            {
                // Katakana and hiragana lie 96 code points apart, so ァ..ヶ shift straight onto
                // ぁ..ゖ; ヷ and ヺ lie past ヶ and stay katakana.
                chr = (char)(chr - 12449 + 12353);
            }
            else
            {
                int num = "ヽヾ".IndexOf(chr);
                if (num != -1)
                {
                    chr = "ゝゞ"[num];
                }
            }
            // A voiced or semi-voiced mark (half-width or full-width) after the char is merged
            // into it and then skipped.
            if (i + 1 < length)
            {
                char c = array[i + 1];
                if ("ﾞ゛".IndexOf(c) != -1)
                {
                    char c2;
                    // The map of voiceable kana is written in katakana, so hiragana are shifted to
                    // katakana just for the lookup.
                    if (chr >= 'ぁ' && chr <= 'ゖ')
                    {
                        c2 = (char)(chr - 12353 + 12449);
                    }
                    else
                    {
                        c2 = chr;
                    }
                    if ("カキクケコサシスセソタチツテトハヒフヘホ".IndexOf(c2) != -1)
                    {
                        // In Unicode each voiceable kana is followed by its voiced form, so one
                        // step up turns か into が.
                        chr++;
                        i++;
                    }
                    else if (chr == '\u3046')
                    {
                        chr = 'ゔ';
                        i++;
                    }
                }
                else if ("ﾟ゜".IndexOf(c) != -1)
                {
                    char c3;
                    if (chr >= 'ぁ' && chr <= 'ゖ')
                    {
                        c3 = (char)(chr - 12353 + 12449);
                    }
                    else
                    {
                        c3 = chr;
                    }
                    if ("ハヒフヘホ".IndexOf(c3) != -1)
                    {
                        // The semi-voiced form of a ハ-row kana is two steps up: は (U+306F) becomes
                        // ぱ (U+3071).
                        chr = (char)(chr + 2);
                        i++;
                    }
                }
            }
            stringBuilder.Append(chr);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// 半角カタカナを全角カタカナに変換します。濁点・半濁点が続く場合は結合します。
    /// </summary>
    /// <param name="length"></param>
    /// <param name="reader"></param>
    /// <param name="i"></param>
    /// <param name="chr"></param>
    private static void ConvertHalfKatakana(int length, char[] reader, ref int i, ref char chr)
    {
        // The original half-width char is kept because the voiced-mark lookups below use the
        // half-width maps.
        char value = chr;
        // Map A lists the whole U+FF66–U+FF9F block in code-point order, so every char the callers
        // pass has an index here; map B holds the full-width counterpart at the same index.
        int num = "ｦｧｨｩｪｫｬｭｮｯｰｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜﾝﾞﾟ".IndexOf(chr);
        chr = "ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜"[num];
        if (i + 1 < length)
        {
            char c = reader[i + 1];
            if ("ﾞ゛".IndexOf(c) != -1)
            {
                int num2 = "ｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾊﾋﾌﾍﾎ".IndexOf(value);
                if (num2 != -1)
                {
                    // One step up from the full-width base gives the voiced form, so ｶ followed by
                    // ﾞ becomes ガ, and i moves past the mark so the caller skips it.
                    chr = (char)("ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜"[num] + 1);
                    i++;
                }
                else if ((num2 = "ｳﾜｦ".IndexOf(value)) != -1)
                {
                    chr = "ヴヷヺ"[num2];
                    i++;
                }
            }
            else if ("ﾟ゜".IndexOf(c) != -1 && "ﾊﾋﾌﾍﾎ".IndexOf(value) != -1)
            {
                chr = (char)("ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜"[num] + 2);
                i++;
            }
        }
    }

    /// <summary>
    /// 半角→全角に変換する
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string ToWide(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        int length = value.Length;
        char[] array = value.ToCharArray();
        StringBuilder stringBuilder = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            char chr = array[i];
            if (chr >= '\uff66' && chr <= '\uff9f')
            {
                // Half-width katakana become full-width katakana, with a following voiced mark
                // merged.
                ConvertHalfKatakana(length, array, ref i, ref chr);
            }
            else if (chr >= 'A' && chr <= 'z')
            {
                chr = (char)(chr - 65 + 65313);
            }
            else if (chr >= 'a' && chr <= 'z')
            {
                chr = (char)(chr - 65345 + 65345);
            }
            else if (chr >= '0' && chr <= '9')
            {
                // ASCII digits shift by 65248 onto the full-width block: '5' (53) becomes '５'
                // (65301).
                chr = (char)(chr - 48 + 65296);
            }
            else if (chr < '\u0080')
            {
                // Only ASCII is looked up here. IndexOf returns the first match, so '"' always
                // becomes “ and '-' always becomes －.
                int num = "+-*/%^\\$#&@=:;!~.,｡･<>()｢｣[]{}'`\"\"\"|_ ---".IndexOf(chr);
                if (num != -1)
                {
                    chr = "＋－＊／％＾￥＄＃＆＠＝：；！～．，。・＜＞（）「」［］｛｝’｀“”＂｜＿\u3000―–‐"[num];
                }
            }
            stringBuilder.Append(chr);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// 全角→半角に変換する
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string ToHalf(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        int length = value.Length;
        char[] array = value.ToCharArray();
        StringBuilder stringBuilder = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            char c = array[i];
            // Chars below U+0100 and half-width katakana are already half width and pass through
            // unchanged.
            if (c >= '\u0100' && (c < '\uff66' || c > '\uff9f'))
            {
                if (c >= 'Ａ' && c <= 'Ｚ')
                {
                    // Full-width letters and digits shift down by 65248 onto ASCII: 'Ａ' (65313)
                    // becomes 'A' (65).
                    c = (char)(c - 65313 + 65);
                }
                else if (c >= 'ａ' && c <= 'ｚ')
                {
                    c = (char)(c - 65345 + 97);
                }
                else if (c >= '０' && c <= '９')
                {
                    c = (char)(c - 65296 + 48);
                }
                else
                {
                    // Reverse symbol lookup; “, ” and ＂ all become '"', and ―, – and ‐ all become
                    // '-'.
                    int num2 = "＋－＊／％＾￥＄＃＆＠＝：；！～．，。・＜＞（）「」［］｛｝’｀“”＂｜＿\u3000―–‐".IndexOf(c);
                    if (num2 != -1)
                    {
                        c = "+-*/%^\\$#&@=:;!~.,｡･<>()｢｣[]{}'`\"\"\"|_ ---"[num2];
                    }
                    else
                    {
                        char c2;
                        // Hiragana are shifted to katakana first, so hiragana also come out as
                        // half-width katakana.
                        if (c >= 'ぁ' && c <= 'ゖ')
                        {
                            c2 = (char)(c - 12353 + 12449);
                        }
                        else
                        {
                            c2 = c;
                        }
                        char c3 = c2;
                        // Plain kana found in map B map by index to their half-width form.
                        num2 = "ヲァィゥェォャュョッーアイウエオカキクケコサシスセソタチツテトナニヌネノハヒフヘホマミムメモヤユヨラリルレロワン゛゜".IndexOf(c3);
                        if (num2 != -1)
                        {
                            c = "ｦｧｨｩｪｫｬｭｮｯｰｱｲｳｴｵｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾅﾆﾇﾈﾉﾊﾋﾌﾍﾎﾏﾐﾑﾒﾓﾔﾕﾖﾗﾘﾙﾚﾛﾜﾝﾞﾟ"[num2];
                        }
                        else if ((num2 = "カキクケコサシスセソタチツテトハヒフヘホ".IndexOf((char)(c2 - 1))) != -1)
                        {
                            stringBuilder.Append("ｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾊﾋﾌﾍﾎ"[num2]);
                            c = 'ﾞ';
                        }
                        else if ((num2 = "ハヒフヘホ".IndexOf((char)(c2 - 2))) != -1)
                        {
                            stringBuilder.Append("ﾊﾋﾌﾍﾎ"[num2]);
                            c = 'ﾟ';
                        }
                        else if ((num2 = "ヴヷヺ".IndexOf(c2)) != -1)
                        {
                            stringBuilder.Append("ｳﾜｦ"[num2]);
                            c = 'ﾞ';
                        }
                    }
                }
            }
            stringBuilder.Append(c);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// カタカナに変換します。
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string ConvertToWideKatakana(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        int length = value.Length;
        char[] array = value.ToCharArray();
        StringBuilder stringBuilder = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            char chr = array[i];
            // Hiragana shift up by 96 to katakana; full-width katakana and other chars pass
            // unchanged. A voiced mark after a hiragana is not merged but converted on its own in
            // the next iteration.
            if (chr >= 'ぁ' && chr <= 'ゖ')
            {
                chr = (char)(chr - 12353 + 12449);
            }
            else if (chr >= '\uff66' && chr <= '\uff9f')
            {
                ConvertHalfKatakana(length, array, ref i, ref chr);
            }
            stringBuilder.Append(chr);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// 記号と空白を除き、ひらがなだけで構成されているかを判定します。
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    internal static bool IsHiraganaOnly(string text)
    {
        // Symbols, punctuation, separators and whitespace are ignored, so an empty string or one
        // made only of them returns true.
        for (int i = 0; i < text.Length; i++)
        {
            int num = text[i];
            if (!char.IsSymbol(text[i]) && !char.IsPunctuation(text[i]) && !char.IsSeparator(text[i]) && !char.IsWhiteSpace(text[i]))
            {
                // The allowed range U+3041–U+309E covers the hiragana letters and the iteration
                // marks ゝ and ゞ.
                if (num < 12353 || num > 12446)
                {
                    return false;
                }
                continue;
            }
        }
        return true;
    }

    internal static bool IsKatakanaOnly(string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            if (!char.IsSymbol(text[i]) && !char.IsPunctuation(text[i]) && !char.IsSeparator(text[i]) && !char.IsWhiteSpace(text[i]))
            {
                int num = text[i];
                // Accepts full-width katakana U+30A1–U+30FE, which includes ー, ヽ and ヾ, and the
                // half-width block U+FF66–U+FF9F.
                if ((num < 12449 || num > 12542) && (num < 65382 || num > 65439))
                {
                    return false;
                }
                continue;
            }
        }
        return true;
    }

    internal static bool IsLatinLetterOnly(string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            if (!char.IsSymbol(text[i]) && !char.IsPunctuation(text[i]) && !char.IsSeparator(text[i]) && !char.IsWhiteSpace(text[i]))
            {
                int num = text[i];
                // Accepts ASCII A–Z and a–z and their full-width forms; digits and kana make the
                // result false.
                if ((num < 65 || num > 90) && (num < 97 || num > 122) && (num < 65313 || num > 65338) && (num < 65345 || num > 65370))
                {
                    return false;
                }
                continue;
            }
        }
        return true;
    }

    internal static bool IsDoubleByteText(string text)
    {
        // The encoding is created on first use and kept in the static field that both byte-width
        // checks share.
        if (encoding == null)
        {
            encoding = Encoding.GetEncoding("Shift_JIS");
        }
        // True only when every char takes two bytes in Shift_JIS: "あい" gives 4 bytes for length 2,
        // while "aあ" gives 3 and fails.
        return encoding.GetByteCount(text) == text.Length * 2;
    }

    internal static bool IsSingleByteText(string text)
    {
        if (encoding == null)
        {
            encoding = Encoding.GetEncoding("Shift_JIS");
        }
        // True only when every char takes one byte in Shift_JIS, such as ASCII and half-width
        // katakana: "ｱA" gives 2 bytes for length 2.
        return encoding.GetByteCount(text) == text.Length;
    }
}
