/*
 * Represents a particle that may accept several spellings, the first of which serves as its
 * representative text. The static fields are shared single-spelling instances, and Create builds
 * grouped ones. Matching works by overlap: this particle contains another when any of its
 * spellings is accepted by the other. Equality compares the spelling lists in order.
 */
using System;
using System.Collections.Generic;

namespace Torbetix
{
    /// <summary>
    /// 助詞を表します。複数の助詞をまとめて一つとして扱うこともできます。
    /// </summary>
    public class PParticle : IPParticle
    {
        public static readonly PParticle を = new PParticle("を");
        public static readonly PParticle へ = new PParticle("へ");
        public static readonly PParticle の = new PParticle("の");
        public static readonly PParticle から = new PParticle("から");
        public static readonly PParticle まで = new PParticle("まで");
        public static readonly PParticle で = new PParticle("で");
        public static readonly PParticle が = new PParticle("が");
        public static readonly PParticle と = new PParticle("と");
        public static readonly PParticle だけ = new PParticle("だけ");
        public static readonly PParticle より = new PParticle("より");
        public static readonly PParticle として = new PParticle("として");

        /// <summary>
        /// Never empty: Create rejects null or empty input, and the static fields each pass one
        /// string, so texts[0] is always available to Text and GetHashCode.
        /// </summary>
        private readonly string[] texts;

        private PParticle(params string[] texts)
        {
            this.texts = texts;
        }

        /// <summary>
        /// 助詞を作成します。
        /// </summary>
        /// <param name="texts">助詞の文字列。複数なら、いずれかの助詞に当てはまる助詞</param>
        public static PParticle Create(params string[] texts)
        {
            // Throws ArgumentNullException for an empty array as well as for null.
            if (texts == null || texts.Length == 0) throw new ArgumentNullException("texts");
            return new PParticle(texts);
        }

        /// <summary>
        /// 代表の助詞
        /// </summary>
        public string Text
        {
            get { return texts[0]; }
        }

        public bool Contains(string value)
        {
            // Exact ordinal string match against any of the spellings.
            return Array.IndexOf(texts, value) != -1;
        }

        /// <summary>
        /// 指定した助詞のいずれかを含んでいるか
        /// </summary>
        public bool Contains(IPParticle key)
        {
            // True when the key accepts any spelling of this particle. For example, Create("を",
            // "へ").Contains(へ) is true, because へ accepts its own spelling.
            foreach (var text in texts)
            {
                if (key.Contains(text)) return true;
            }
            return false;
        }

        public void AddNamesTo(List<string> list)
        {
            list.AddRange(texts);
        }

        public override bool Equals(object obj)
        {
            var other = obj as PParticle;
            // Order matters: Create("を", "へ") and Create("へ", "を") are not equal, even though they
            // accept the same particles.
            if (other == null || other.texts.Length != texts.Length) return false;
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i] != other.texts[i]) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Hashes only the first spelling, which agrees with Equals because equal particles
            // share their first entry.
            return texts[0].GetHashCode();
        }

        public override string ToString()
        {
            return string.Join(",", texts);
        }
    }
}
