/*
 * A strings token whose indexer serves two shared strings from qo.rw, filled once by the static
 * constructor. It has no type, so GetPType returns null.
 */
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class 多重括弧字句 : StringsToken
    {
        private static readonly string[] values;

        /// <summary>
        /// Only index 0 or 1 is valid; any other index throws IndexOutOfRangeException.
        /// </summary>
        public override string this[int index] => values[index];

        public override PhraseTypes PhraseType => PhraseTypes.文字列字句片;

        internal 多重括弧字句(int count)
            : base(count)
        {
        }

        public override PType? GetPType()
        {
            return null;
        }

        static 多重括弧字句()
        {
            values = new string[2] { qo.rw.Qz(), qo.rw.qA() };
        }
    }
}
