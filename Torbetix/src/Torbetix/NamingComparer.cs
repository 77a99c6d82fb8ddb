/*
 * Compares names character by character after folding each one with ToNarrowUpper, so fullwidth
 * ASCII forms and the ideographic space match their halfwidth forms, and case is ignored. The same
 * folding feeds both hash functions, which keeps hashes consistent with equality in dictionaries
 * and sets. ToRoman is a separate helper that turns kana into uppercase romaji using a table
 * indexed from ぁ, and it shares only ToNarrowUpper with the comparer.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Torbetix
{
    /// <summary>
    /// 名前を比較するクラス。全角・半角と大文字・小文字を区別しません。
    /// </summary>
    public class NamingComparer : IEqualityComparer<string>, IEqualityComparer<char>
    {
        #region Fields

        /// <summary>
        /// 既定の比較子
        /// </summary>
        public static readonly NamingComparer Default = new NamingComparer();

        /// <summary>
        /// ひらがな(ぁ～ゖ)のローマ字表記
        /// </summary>
        static readonly string[] romanTable = {
            "A", "A", "I", "I", "U", "U", "E", "E", "O", "O",
            "KA", "GA", "KI", "GI", "KU", "GU", "KE", "GE", "KO", "GO",
            "SA", "ZA", "SHI", "JI", "SU", "ZU", "SE", "ZE", "SO", "ZO",
            "TA", "DA", "CHI", "JI", "TSU", "TSU", "ZU", "TE", "DE", "TO", "DO",
            "NA", "NI", "NU", "NE", "NO",
            "HA", "BA", "PA", "HI", "BI", "PI", "FU", "BU", "PU", "HE", "BE", "PE", "HO", "BO", "PO",
            "MA", "MI", "MU", "ME", "MO",
            "YA", "YA", "YU", "YU", "YO", "YO",
            "RA", "RI", "RU", "RE", "RO",
            "WA", "WA", "I", "E", "O", "N", "VU", "KA", "KE",
        };

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is private, so callers use Default.
        /// </summary>
        NamingComparer() { }

        #endregion

        #region IEqualityComparer<string> メンバ

        public bool Equals(string x, string y)
        {
            if (ReferenceEquals(x, y)) return true;
            // Folding maps one char to one char, so strings of different lengths can never match
            // and are rejected early.
            if (x == null || y == null || x.Length != y.Length) return false;
            for (int i = 0; i < x.Length; i++)
            {
                if (ToNarrowUpper(x[i]) != ToNarrowUpper(y[i])) return false;
            }
            return true;
        }

        public int GetHashCode(string obj)
        {
            // Starts at 17 and multiplies by 31 for each folded char, wrapping on overflow in the
            // default unchecked context; a null obj throws when enumerated.
            int hash = 17;
            foreach (char c in obj)
            {
                hash = hash * 31 + ToNarrowUpper(c);
            }
            return hash;
        }

        #endregion

        #region IEqualityComparer<char> メンバ

        public bool Equals(char x, char y)
        {
            return ToNarrowUpper(x) == ToNarrowUpper(y);
        }

        public int GetHashCode(char obj)
        {
            return ToNarrowUpper(obj).GetHashCode();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 全角英数記号を半角にし、大文字にした文字を返します。
        /// </summary>
        public static char ToNarrowUpper(char c)
        {
            // The fullwidth block from ！ to ～ shifts down by 0xFEE0 onto ! to ~, so ａ becomes a
            // and then A.
            if ('！' <= c && c <= '～')
            {
                c = (char)(c - 0xFEE0);
            }
            else if (c == '　')
            {
                c = ' ';
            }
            return char.ToUpperInvariant(c);
        }

        /// <summary>
        /// ひらがな・カタカナをローマ字(ヘボン式、大文字)に変換します。それ以外の文字はそのまま残します。
        /// </summary>
        public static string ToRoman(string kana)
        {
            if (kana == null)
            {
                return null;
            }
            var result = new StringBuilder(kana.Length * 2);
            // Set by っ and applied to the next syllable's consonant; any character outside the
            // kana table clears it.
            bool doubled = false;
            for (int i = 0; i < kana.Length; i++)
            {
                char c = ToHiragana(kana[i]);
                if (c == 'っ')
                {
                    doubled = true;
                    continue;
                }
                // Characters outside ぁ to ゖ pass through folded, while ー repeats the last output
                // letter, so ラーメン gives RAAMEN.
                if (c < 'ぁ' || c > 'ゖ')
                {
                    // 長音は直前の母音を繰り返す
                    if (c == 'ー' && result.Length > 0)
                    {
                        result.Append(result[result.Length - 1]);
                    }
                    else
                    {
                        result.Append(ToNarrowUpper(c));
                    }
                    doubled = false;
                    continue;
                }
                string roman = romanTable[c - 'ぁ'];
                // 拗音 (きゃ、しゅ、ちょ など)
                char next = i + 1 < kana.Length ? ToHiragana(kana[i + 1]) : '\0';
                if ((next == 'ゃ' || next == 'ゅ' || next == 'ょ') && roman.Length >= 2 && roman.EndsWith("I"))
                {
                    string vowel = romanTable[next - 'ぁ'].Substring(1);
                    roman = roman.StartsWith("SH") || roman.StartsWith("CH") || roman == "JI"
                        ? roman.Substring(0, roman.Length - 1) + vowel
                        : roman.Substring(0, roman.Length - 1) + "Y" + vowel;
                    i++;
                }
                if (doubled)
                {
                    // The first letter is doubled, so きって gives KITTE, except that CH takes T, so
                    // まっちゃ gives MATCHA.
                    result.Append(roman.StartsWith("CH") ? 'T' : roman[0]);
                    doubled = false;
                }
                result.Append(roman);
            }
            if (doubled)
            {
                // A trailing っ has nothing to double, so it is written out, and あっ gives ATSU.
                result.Append("TSU");
            }
            return result.ToString();
        }

        #endregion

        #region Private Methods

        static char ToHiragana(char c)
        {
            if ('ァ' <= c && c <= 'ヶ')
            {
                // Katakana from ァ to ヶ sit 0x60 above the matching hiragana, so カ maps to か.
                return (char)(c - 0x60);
            }
            return c;
        }

        #endregion
    }
}
