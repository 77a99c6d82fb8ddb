/*
 * Pairs an ordinal counter word with the particle that follows it, so that a phrase such as 列目を
 * can be matched wherever the bare particle would be. The counter word only changes the displayed
 * text. Every matching and name-listing call is forwarded to the inner particle.
 */
using System.Collections.Generic;

namespace Torbetix
{
    /// <summary>
    /// 序数詞と助詞の組（例:「列目を」）を表します。
    /// </summary>
    public class OrdinalParticle : IPParticle
    {
        private readonly string measureWord;
        private readonly IPParticle particle;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="measureWord">序数詞（「目」を除く）</param>
        /// <param name="particle">続く助詞</param>
        public OrdinalParticle(string measureWord, IPParticle particle)
        {
            this.measureWord = measureWord;
            this.particle = particle;
        }

        /// <summary>
        /// 序数詞（「目」を除く）
        /// </summary>
        public string MeasureWord
        {
            get { return measureWord; }
        }

        /// <summary>
        /// 序数詞に続く助詞
        /// </summary>
        public IPParticle Particle
        {
            get { return particle; }
        }

        /// <summary>
        /// 表記（例:「列目を」）
        /// </summary>
        public string Text
        {
            // Joins the counter word, the fixed 目 and the inner particle's text. For example, the
            // counter word 列 with the particle を yields 列目を, which ToString also returns.
            get { return measureWord + "目" + particle.Text; }
        }

        public bool Contains(string value)
        {
            return particle.Contains(value);
        }

        public bool Contains(IPParticle key)
        {
            return particle.Contains(key);
        }

        public void AddNamesTo(List<string> list)
        {
            particle.AddNamesTo(list);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
