/*
 * Defines two kinds of complement used when matching procedures. The first has a name and matches
 * a prototype only when the prototype contains that object. The second wraps a reflected managed
 * parameter and leaves type matching to PType.GetMatchLevelForType on the parameter's declared
 * type. Both print as a name followed by their runtime type name in parentheses.
 */
using System;
using System.Reflection;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// 形式補語定義を表します。
    /// </summary>
    public class 形式補語定義 : IComplementMatch, IVirtualComplement
    {
        /// <summary>
        /// 形式補語の名前部特性値を取得します。
        /// </summary>
        public readonly string NamePart;
        /// <summary>
        /// 形式補語定義の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="namePart">定義の名前を表す名前部特性値。</param>
        public 形式補語定義(string namePart)
        {
            // NamePart is stored exactly as passed and is not checked for null; 名前 and ToString
            // read it back unchanged.
            this.NamePart = namePart;
        }
        /// <summary>
        /// この型の型を表す<see cref="T:Torbetix.TypeModel.PhraseTypes"/>値を取得します。
        /// 派生型は、この値をオーバーライドすることによって<see cref="T:Torbetix.TypeModel.PhraseTypes"/>列挙型で独自の値を公開することがあります。
        /// </summary>
        public virtual PhraseTypes PhraseType { get { return PhraseTypes.形式補語定義; } }
        /// <summary>
        /// 定義の名前部と型名を返します。
        /// </summary>
        /// <returns>定義の名前部と型名。</returns>
        public override string ToString()
        {
            // Uses the runtime type name, so a derived class prints its own name; a NamePart of
            // "を" on this class gives "を(形式補語定義)".
            return String.Format("{0}({1})", this.NamePart, this.GetType().Name);
        }
        /// <summary>
        /// 定義の名前を返します。
        /// </summary>
        public string 名前 { get { return this.NamePart; } }
        /// <summary>
        /// 型が、同じプロデル手順に属する形式補語定義のものと一致しているかを検査します。
        /// </summary>
        /// <param name="prototype">比較対象とするプロデル手順。</param>
        /// <param name="receiverType">受け手型。</param>
        /// <param name="dontSayLazy">曖昧なものを一致と認めず不一致として返します。</param>
        /// <returns>プロデル手順<paramref name="prototype"/>が名前部特性値を含んでいれば高い一致。含んでいなければ不一致。</returns>
        public MatchLevels Match(IProcedurePrototype prototype, PType receiverType, bool dontSayLazy)
        {
            // Matching is all or nothing: receiverType and dontSayLazy are not read, and the
            // result depends only on whether prototype.Contains reports this object.
            if (prototype.Contains(this))
                return MatchLevels.Matched;
            return MatchLevels.Mismatched;
        }
    }

    /// <summary>
    /// Pairs a reflected method parameter with a position supplied by the caller, so the parameter
    /// can take part in complement matching by its managed type.
    /// </summary>
    public class PTypeManagedParameter : ISimpleComplement
    {
        public readonly ParameterInfo Info;

        public PTypeManagedParameter(ParameterInfo info, int index)
        {
            this.Info = info;
            // The index is taken from the constructor argument, not read from the ParameterInfo.
            this.index = index;
        }

        public MatchLevels MatchType(PType ptype)
        {
            // Only the declared managed type is compared; the level comes from the static matcher
            // on PType.
            return PType.GetMatchLevelForType(this.Info.ParameterType, ptype);
        }

        readonly int index;

        public int Index
        {
            get { return this.index; }
        }

        public System.Type ParameterType
        {
            get { return this.Info.ParameterType; }
        }

        public PType ParameterPType
        {
            get { return null; }
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", this.Info.Name, this.GetType().Name);
        }
    }
}
