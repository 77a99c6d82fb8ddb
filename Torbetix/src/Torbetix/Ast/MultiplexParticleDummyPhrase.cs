/*
 * Groups several phrases into one phrase whose type is always the array type. The phrase list
 * comes from an array given at construction. When no array is given, it comes instead from the
 * Elements list that callers fill after creating the object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torbetix.TypeModel;
using Torbetix.CoreLibrary;

namespace Torbetix.Ast
{
    public class MultiplexParticleDummyPhrase : Torbetix.Ast.PhraseContainer
    {
        private Torbetix.Ast.IPhrase[] PhrasesArray;
        override public Torbetix.Ast.IPhrase[] Phrases
        {
            get
            {
                // Without a constructor array, a fresh copy of Elements is built on every call, so
                // later additions to Elements show up on the next read.
                if (null == this.PhrasesArray)
                {
                    return this.Elements.ToArray();
                }

                return this.PhrasesArray;
            }
        }
        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.MultipleParticleDummy; }
        }

        public readonly List<Torbetix.Ast.IPhrase> Elements = new List<Torbetix.Ast.IPhrase>();

        internal MultiplexParticleDummyPhrase()
        {
        }

        internal MultiplexParticleDummyPhrase(Torbetix.Ast.IPhrase[] phrases)
        {
            this.PhrasesArray = phrases;
        }

        /// <summary>
        /// Always the array type, whatever the contained phrases are.
        /// </summary>
        public override PType GetPType()
        {
            return 配列形.ArrayPType;
        }

        override public string ToString()
        {
            return string.Format("助詞と{0}({1})", this.Text, this.GetType().Name);
        }
    }
}
