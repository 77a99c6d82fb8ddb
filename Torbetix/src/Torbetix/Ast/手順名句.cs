/*
 * A name phrase that points at a procedure's verb name and takes part in renaming. When a field is
 * renamed, it rewrites the start of the verb name, but only if the field's declaring type accepts
 * the procedure's construct through IsAssignable and the verb name begins with the old name
 * followed by one of two separators from qo.rw.
 */
using System;
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class 手順名句 : PhraseBase, IRefactorableElement
    {
        private readonly CodePosition start;

        private readonly Procedure _procedure;

        public override PhraseTypes PhraseType => PhraseTypes.NamePhrase;

        public override string Text => _procedure.VerbName;

        /// <summary>
        /// The length is read from the current verb name, so the range follows any rename.
        /// </summary>
        public override CodeRange Range => new CodeRange(start, _procedure.VerbName.Length);

        public 手順名句(Procedure procedure, CodePosition start)
        {
            _procedure = procedure;
            this.start = start;
        }

        public override PType? GetPType()
        {
            return null;
        }

        public bool Rename(string oldName, INamedElement namedElement)
        {
            if (!(namedElement is フィールド変数定義 field))
            {
                return false;
            }
            if (!field.DeclaringType.IsAssignable(_procedure.Construct))
            {
                return false;
            }
            string verbName = _procedure.VerbName;
            if (verbName.StartsWith(oldName + qo.rw.BJ()) || verbName.StartsWith(oldName + qo.rw.aW()))
            {
                // Replaces only the old-name prefix and keeps the separator and everything after
                // it; e.g. verb name old+sep+rest becomes newName+sep+rest.
                _procedure.VerbName = namedElement.Name + verbName.Substring(oldName.Length);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 手順名のうち最初の区切りより前を古い名前とみなして名称変更します。
        /// </summary>
        public bool Rename(INamedElement namedElement)
        {
            string verbName = _procedure.VerbName;
            int first = verbName.IndexOf(qo.rw.BJ());
            int second = verbName.IndexOf(qo.rw.aW());
            // Picks the earlier of the two separators that occur. If the first is absent, or the
            // second comes before it, the second's position is used, which is -1 when neither
            // occurs; e.g. positions 5 and 3 give 3, and 5 and -1 give 5.
            int index = first < 0 || (second >= 0 && second < first) ? second : first;
            // index > 0 rejects both a missing separator and one at position 0, which would give
            // an empty old name. The other overload then checks the field and the prefix again.
            return index > 0 && Rename(verbName.Substring(0, index), namedElement);
        }

        public void Replace(IPhrase oldPhrase, IPhrase newPhrase)
        {
        }
    }
}
