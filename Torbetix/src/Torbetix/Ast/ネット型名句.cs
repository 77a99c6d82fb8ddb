/*
 * Represents a phrase naming a .NET type. The resolved type is not known when the phrase is built;
 * it is supplied later through SetPendingType and read back through ProduireType.
 */
using Torbetix.TypeModel;
using Torbetix.CoreLibrary;

namespace Torbetix.Ast
{
    /// <summary>
    /// .NETの型名を参照する句を表す「Torbetix.Ast.IPhrase」です。 
    /// </summary>
    public class ネット型名句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IPTypeToken, IPendingType
    {
        /// <summary>
        /// 型を格納します。
        /// </summary>
        private PType ptype;

        /// <summary>
        /// 型の名前の句を格納します。
        /// </summary>
        private readonly IPhrase[] _Phrases;

        ///<param name="phrases">型の名前の句</param>	
        /// <summary>
        /// 「t:Torbetix.Ast.ネット型名句」クラスを初期化して、内部を利用可能にします。 
        /// </summary>
		public ネット型名句(IPhrase[] phrases)
        {
            this._Phrases = phrases;
        }

        /// <summary>
        /// 型の名前の句を取得します。
        /// </summary>
        ///<returns>型の名前の句</returns>
		public override IPhrase[] Phrases
        {
            get { return _Phrases; }
        }

        /// <summary>
        /// 文句の種類を表現する「n:PhraseTypes」列挙体の値の1つです。
        /// </summary>
        ///<returns>常に | ネット型名句 |</returns>
		public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ネット型名句; }
        }

        /// <summary>
        /// 設定された「Torbetix.TypeModel.PType」クラスの参照を取得します。
        /// </summary>
        /// <returns>このフレーズの型</returns>
        public PType ProduireType
        {
            // Null until SetPendingType is called.
            get { return this.ptype; }
        }

        public void SetPendingType(PType ptype)
        {
            // Overwrites any earlier value, so a later call replaces the type.
            this.ptype = ptype;
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // Returns the type of the phrase as an expression. That is the type-model class PType
            // itself, not the referenced type held in ProduireType.
            return Torbetix.TypeModel.PTypeManaged.GetInstance(typeof(PType));
        }

    }
}
