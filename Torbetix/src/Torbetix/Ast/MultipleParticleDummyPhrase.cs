/*
 * A phrase container that collects several particle phrases in a mutable list, filled by code in
 * the same assembly, and always reports the array type.
 */
using System.Collections.Generic;
using System.Linq;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class MultipleParticleDummyPhrase : PhraseContainer
    {
        /// <summary>
        /// Phrases copies this list with ToArray on every access, so a caller's array does not
        /// change when items are added later.
        /// </summary>
        internal readonly List<IPhrase> phraseList = new List<IPhrase>();

        public override IPhrase[] Phrases => phraseList.ToArray();

        public override PhraseTypes PhraseType => PhraseTypes.MultipleParticleDummy;

        internal MultipleParticleDummyPhrase()
        {
        }

        public override PType GetPType()
        {
            return 配列形.ArrayPType;
        }

        public override string ToString()
        {
            return string.Format(qo.rw.iL(), Text, GetType().Name);
        }
    }
}
