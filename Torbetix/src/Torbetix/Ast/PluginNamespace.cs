/*
 * Defines the parameter phrases written in a user procedure declaration. These are formal
 * complements built from joined phrases, receiver complements, particle-based complements bound to
 * a PArgVariable, single unmarked parameters, and ordinal and procedure-extension variants. Each
 * class answers text, range and hit-test requests by delegating to PPhrase over its own phrase
 * array, and reports a PhraseType value for its concrete kind. Types of variable-backed parameters
 * are read from and written through the PArgVariable, so PVariable's typing-mode rules decide
 * whether an update takes effect. ユーザ実補語定義.CreateComplement picks the ordinal subclass when it is
 * given an OrdinalParticle.
 */
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// ユーザ語基形式補語名句を保持する型です。
    /// </summary>
    [種類(ClassLoadMode.Explicit)]
    public class ユーザ形式補語定義 : 形式補語定義, IUserParameter, IPhrase, IStatement, ICodeElement, IPhraseContainer, ICodeElementContainer, IComplement, IProduireClass
    {
        /// <summary>
        /// ユーザ語基形式補語名句を初期化します。
        /// </summary>
        /// <param name="phrases">句群</param>
        public ユーザ形式補語定義(params IPhrase[] phrases)
            : base(PPhrase.JoinText(phrases))
        {
            // The base receives the joined text once at construction, while Text below joins the
            // stored phrases again on every read.
            this.phrases = phrases;
        }

        #region メソッド　取得:ユーザ語基形式補語名句(列挙体)句の種別
        /// <summary>
        /// 継承先の句の型を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.UserFormalComplement;
            }
        }
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(手順定義型)PTypeを取得する
        /// <summary>
        /// 型を取得します。
        /// </summary>
        /// <returns>型</returns>
        public PType GetPType()
        {
            // A formal complement carries no type, so this returns null.
            return null;
        }
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(文字列)補語文字列
        /// <summary>
        /// 補語/主に置換文字列を取得します。
        /// </summary>
        /// <returns>補語/主の置換文字列</returns>
        public virtual string ActualText
        {
            get
            {
                // Same as Text. It is virtual, so a derived class can return a different
                // replacement text.
                return this.Text;
            }
        }
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(文字列)デバッグ用補語文字列
        /// <summary>
        /// 表示文字列を取得します。
        /// </summary>
        public string DisplayText
        {
            // Example: phrases that join to "x" display as "x (形式補語)".
            get { return this.Text + " (形式補語)"; }
        }
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(文字列)補語文字列
        /// <summary>
        /// 補語/主の元テキストを取得します。
        /// </summary>
        public string Text
        {
            get
            {
                // Recomputed from the phrases on every access; nothing is cached.
                return PPhrase.JoinText(this.Phrases);
            }
        }
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(文字列)補語長
        /// <summary>
        /// テキスト長を取得します。
        /// </summary>
        public int TextLength
        {
            get
            {
                // Taken from the combined range that PPhrase.GetRange computes rather than from
                // the string length of Text, unlike UserSingleParameter and UserParticleParameter.
                return this.Range.Length;
            }
        }
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(コード範囲)補語範囲
        /// <summary>
        /// テキスト範囲を取得します。
        /// </summary>
        public CodeRange Range
        {
            get
            {
                return PPhrase.GetRange(this.Phrases);
            }
        }
        #endregion

        #region フィールド　定義:ユーザ語基形式補語名句(句群)句群
        /// <summary>
        /// 構成する句群です。
        /// </summary>
        private readonly IPhrase[] phrases;
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(コードエレメント==ユーザ語基形式補語名句)句群
        /// <summary>
        /// 取得句群インスタンスを取得します。
        /// </summary>
        public IPhrase[] Phrases
        {
            get
            {
                // Returns the stored array itself, so a caller that changes its elements changes
                // this complement.
                return this.phrases;
            }
        }
        #endregion

        #region メソッド　取得:ユーザ語基形式補語名句(コードエレメント==ユーザ語基形式補語名句)指定範囲コード(引数:位置(PosDoc)==IPositionComparer)
        /// <summary>
        /// 指定位置のコードエレメントを取得します。
        /// </summary>
        /// <param name="position">位置</param>
        /// <returns>コードエレメント</returns>
        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            // Hit testing is delegated to PPhrase over the same phrase array used for Text and
            // Range.
            return PPhrase.HitTestPhrase(position, this.phrases);
        }
        #endregion
    }

    /// <summary>
    /// ユーザ基語基名詞句を保持します。
    /// </summary>
    [種類(ClassLoadMode.Explicit)]
    public class ユーザ主補語定義 : UserParticleParameter, ISelfComplement, 実補語定義型, IVirtualComplement
    {
        /// <summary>
        /// パラメータ名を表します。
        /// </summary>
        private string parameterName;

        /// <summary>
        /// 定義型を表します。
        /// </summary>
        private readonly PType pType;

        /// <summary>
        /// Userクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="parameterName">パラメータ名</param>
        /// <param name="declaringType">定義型</param>
        /// <param name="particle">対象の格助詞</param>
        /// <param name="phrases">句群</param>
        public ユーザ主補語定義(string parameterName, PType declaringType, IPParticle particle, IPhrase[] phrases)
            : base(particle, phrases)
        {
            // declaringType is stored as this receiver parameter's type; Match and ParamType both
            // read it.
            this.parameterName = parameterName;
            pType = declaringType;
        }

        #region メソッド　取得:UserBaseWordNounPhrase(列挙体)主語句一致判定
        /// <summary>
        /// 指定手順プロトタイプに対して自分を主語として一致判定を行います。
        /// </summary>
        /// <param name="prototype">手順プロトタイプ</param>
        /// <param name="receiverType">レシーバ型</param>
        /// <param name="dontSayLazy">怠惰比較を行わない</param>
        /// <returns>一致度</returns>
        public override MatchLevels Match(IProcedurePrototype prototype, PType receiverType, bool dontSayLazy)
        {
            // Matching is done from the receiver side, passing this complement's declared type
            // along with the caller's receiverType. The prototype and the dontSayLazy flag are
            // passed through unchanged.
            return this.MatchAsSelf(this.pType, receiverType, prototype, dontSayLazy);
        }
        #endregion

        #region プロパティ　取得:UserBaseWordNounPhrase(文字列)パラメータ名
        /// <summary>
        /// パラメータ名を取得します。
        /// </summary>
        public override string ParameterName
        {
            get
            {
                return this.parameterName;
            }
        }
        #endregion

        #region メソッド　設定:UserBaseWordNounPhrase(文字列)パラメータ名
        /// <summary>
        /// パラメータ名を設定します。
        /// </summary>
        public void SetParameterName(string value)
        {
            // Changes only the stored name. No PArgVariable stands behind this complement.
            this.parameterName = value;
        }
        #endregion

        #region プロパティ　取得:UserBaseWordNounPhrase(文字列型)取得形式補語定義型
        /// <summary>
        /// 形式補語定義型を取得します。
        /// </summary>
        public override PType ParamType
        {
            get
            {
                return this.pType;
            }
        }
        #endregion

        #region プロパティ　取得:ユーザ基語基名詞句(列挙体)型
        /// <summary>
        /// プロパティの値の句種別を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.ユーザ主補語定義;
            }
        }
        #endregion

        #region プロパティ　取得・設定:ユーザ基語基名詞句(文字列)名前
        /// <summary>
        /// パラメータ名を取得または設定します。
        /// </summary>
        [設定項目]
        public string 名前
        {
            get
            {
                // 名前 is a settable alias that goes through ParameterName and SetParameterName.
                return this.ParameterName;
            }
            set
            {
                this.SetParameterName(value);
            }
        }
        #endregion
    }

    /// <summary>
    /// ユーザ標準補語定義を保持するインスタンスを初期化します。
    /// </summary>
    [非表示]
    public class UserDefaultComplement : ユーザ実補語定義, IAttributiveComplement, 実補語定義型
    {
        /// <summary>
        /// 親オプションをnullとしてインスタンスを初期化します。
        /// </summary>
        public UserDefaultComplement(PArgVariable variable, IPhrase[] phrases)
            : base(variable, PParticle.の, phrases)
        {
        }

        #region プロパティ　設定:UserDefaultComplement(真偽値)Essential
        /// <summary>
        /// 必須引数の真偽値を取得または設定します。
        /// </summary>
        public override bool IsEssential
        {
            // Always reports essential. The setter discards every value, including the IsEssential
            // = true assignment made by the ユーザ実補語定義 constructor.
            get
            {
                return true;
            }
            set
            {
            }
        }
        #endregion

        #region プロパティ　取得・設定:UserDefaultComplement(列挙体)型
        /// <summary>
        /// プロパティの値の句種別を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.UserDefaultComplement;
            }
        }
        #endregion
    }

    /// <summary>
    /// ユーザ標準主補語定義を保持するインスタンスを初期化します。
    /// </summary>
    [非表示]
    public class UserDefaultReceiverComplement : ユーザ主補語定義, IAttributiveComplement, 実補語定義型
    {
        /// <summary>
        /// ユーザ標準補語定義を作成します。
        /// </summary>
        /// <param name="parameterName">パラメータ名</param>
        /// <param name="valueType">値の型</param>
        /// <param name="particle">格助詞</param>
        /// <param name="phrases">句群</param>
        public UserDefaultReceiverComplement(string parameterName, PType valueType, IPParticle particle, IPhrase[] phrases)
            : base(parameterName, valueType, particle, phrases)
        {
        }
    }

    /// <summary>
    /// 形式補語参照を保持するインスタンスを初期化します。
    /// </summary>
    [非表示]
    public class UserSingleParameter : IUserParameter, IVariableParameter, ISimpleComplement
    {
        /// <summary>
        /// UserSingleParameterを初期化します。
        /// </summary>
        /// <param name="variable">変数</param>
        /// <param name="index">インデックス</param>
        /// <param name="phrases">句群</param>
        public UserSingleParameter(PArgVariable variable, int index, params IPhrase[] phrases)
        {
            // Stores the variable that receives the argument, its positional index and its phrases
            // as given.
            this.phrases = phrases;
            this.index = index;
            this.variable = variable;
        }

        #region プロパティ　取得・設定:IVariableParameter:Variable
        /// <summary>
        /// 引数をPVariableとして取得または設定します。
        /// </summary>
        public PArgVariable Variable
        {
            get
            {
                return this.variable;
            }
            set
            {
                // Replacing the variable changes ParameterType, ParameterPType, GetPType and
                // MatchType, because each of them reads the variable on every call.
                this.variable = value;
            }
        }

        private PArgVariable variable;
        #endregion

        #region プロパティ　取得:UserSingleParameter:Phrases
        /// <summary>
        /// 取得句群インスタンスを取得します。
        /// </summary>
        public IPhrase[] Phrases
        {
            get
            {
                return this.phrases;
            }
        }
        #endregion

        /// <summary>
        /// Also exposed through Phrases. readonly fixes the array reference but not its elements.
        /// </summary>
        public readonly IPhrase[] phrases;

        #region メソッド　取得:UserSingleParameter:指定範囲コード
        /// <summary>
        /// コード範囲を取得します。
        /// </summary>
        /// <param name="comp">位置情報</param>
        /// <returns>該当するコード要素</returns>
        public ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            return PPhrase.HitTestPhrase(comp, this.phrases);
        }
        #endregion

        #region メソッド　取得:UserSingleParameter:補語/主文字列
        /// <summary>
        /// 補語/主に置換文字列を返します。
        /// </summary>
        /// <returns>表示名</returns>
        public string ActualText
        {
            get
            {
                // ActualText, DisplayText and Text all end at ToString, which returns the joined
                // phrase text.
                return this.Text;
            }
        }
        #endregion

        #region メソッド　取得:UserSingleParameter:デバッグ用補語文字列
        /// <summary>
        /// 表示名を取得します。
        /// </summary>
        public string DisplayText
        {
            get
            {
                return this.Text;
            }
        }
        #endregion

        #region メソッド　取得:UserSingleParameter:補語文字列
        /// <summary>
        /// 補語/主の元テキストを取得します。
        /// </summary>
        public string Text
        {
            get
            {
                return this.ToString();
            }
        }
        #endregion

        #region メソッド　取得:UserSingleParameter:補語長
        /// <summary>
        /// テキスト長を取得します。
        /// </summary>
        public int TextLength
        {
            get
            {
                // Unlike the formal complement, the length here is measured on the joined string,
                // not on the code range.
                return this.Text.Length;
            }
        }
        #endregion

        #region メソッド　取得:UserSingleParameter:補語範囲
        /// <summary>
        /// テキスト範囲を取得します。
        /// </summary>
        public CodeRange Range
        {
            get
            {
                return PPhrase.GetRange(this.Phrases);
            }
        }
        #endregion

        #region フィールド　定義:UserSingleParameter(列挙体)格助詞
        /// <summary>
        /// インデックスを取得します。
        /// </summary>
        public int Index
        {
            get { return index; }
        }

        private int index;
        #endregion

        #region インデクサ　プロパティ　取得:UserSingleParameter:パラメータ型
        /// <summary>
        /// パラメータの型を取得及び設定します。
        /// Objectクラスは他の全ての型と互換性を持っています。
        /// （系列の異なるObject以外の他の型への明示的なキャストが必要とされることがありますが）
        /// </summary>
        public System.Type ParameterType
        {
            get
            {
                // A dynamic argument that has no type yet yields null rather than a managed type.
                if (this.variable.ValueType == null)
                {
                    return null;
                }
                return this.variable.ValueType.ManagedType;
            }
        }
        #endregion

        #region インデクサ　プロパティ　取得:UserSingleParameter:パラメータPType
        /// <summary>
        /// パラメータの型を取得及び設定します。
        /// Objectクラスは他の全ての型と互換性を持っています。
        /// （系列の異なるObject以外の他の型への明示的なキャストが必要とされることがありますが）
        /// </summary>
        public PType ParameterPType
        {
            get
            {
                return this.variable.ValueType;
            }
        }
        #endregion

        #region メソッド　設定:UserSingleParameter:形式補語定義型を取得する
        /// <summary>
        /// 形式補語定義型を取得します。
        /// </summary>
        /// <returns>形式補語定義型</returns>
        public PType GetPType()
        {
            return this.variable.ValueType;
        }
        #endregion

        #region メソッド　取得:UserSingleParameter:取得句種別
        /// <summary>
        /// 句種別を取得します。
        /// </summary>
        public virtual PhraseTypes PhraseType
        {
            // Virtual, so ProcedureExtendSingleParameter can report its own kind.
            get { return PhraseTypes.UserSingleParameter; }
        }
        #endregion

        #region メソッド処理:UserSingleParameter:文字列表現の取得
        /// <summary>
        /// 文字列表現を取得します。
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            return PPhrase.JoinText(this.Phrases);
        }
        #endregion

        #region メソッド　取得:UserSingleParameter:一致度
        /// <summary>
        /// 引数の型に対する一致度を取得します。
        /// </summary>
        /// <param name="argPType">引数の型</param>
        /// <returns>一致度</returns>
        public MatchLevels MatchType(PType argPType)
        {
            // The match level comes from PType.GetConvertibleMatch between the parameter
            // variable's current type and the argument type. For an untyped dynamic parameter, the
            // first argument passed is null.
            return PType.GetConvertibleMatch(this.variable.ValueType, argPType);
        }
        #endregion
    }

    /// <summary>
    /// プロシージャ拡張形式補語参照を保持するインスタンスを初期化します。
    /// </summary>
    [非表示]
    public class ProcedureExtendSingleParameter : UserSingleParameter
    {
        /// <summary>
        /// ProcedureExtendSingleParameterをインスタンス化します。
        /// </summary>
        public ProcedureExtendSingleParameter(PArgVariable variable, int index, params IPhrase[] phrases)
            : base(variable, index, phrases)
        {
        }

        #region プロパティ　取得:ProcedureExtendSingleParameter(列挙体)句の種別
        /// <summary>
        /// 継承先の句種別を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.ProcedureExtendSingleParameter;
            }
        }
        #endregion
    }

    /// <summary>
    /// プロシージャ拡張格助詞形式補語参照を保持するインスタンスを初期化します。
    /// </summary>
    [非表示]
    public sealed class ProcedureExtendParticleParameter : ユーザ実補語定義
    {
        /// <summary>
        /// ProcedureExtendParticleParameterをインスタンス化します。
        /// </summary>
        public ProcedureExtendParticleParameter(PArgVariable variable, IPParticle particle, params IPhrase[] phrases)
            : base(variable, particle, phrases)
        {
        }

        #region プロパティ　取得:ProcedureExtendParticleParameter(真偽値)リテラルか
        /// <summary>
        /// 自身が対応コードかどうかを取得します。
        /// </summary>
        public override bool IsLiteral
        {
            get
            {
                // Overrides the false returned by UserParticleParameter, so this parameter kind
                // reports itself as literal.
                return true;
            }
        }
        #endregion

        #region プロパティ　取得:ProcedureExtendParticleParameter(列挙体)句の種別
        /// <summary>
        /// 継承先の句種別を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.ProcedureExtendParticleParameter;
            }
        }
        #endregion
    }

    /// <summary>
    /// ユーザ語基格助詞パラメータカスタム句を保持するインスタンスを初期化します。
    /// </summary>
    [種類("ユーザ補語定義")]
    public abstract class UserParticleParameter : 実補語定義, IUserParameter
    {
        /// <summary>
        /// Userクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="particle">対象の格助詞</param>
        /// <param name="phrases">句群</param>
        public UserParticleParameter(IPParticle particle, params IPhrase[] phrases)
            : base(particle)
        {
            // The particle goes to the base class; the phrases are kept for text, range and hit
            // testing.
            this.phrases = phrases;
        }

        #region メソッド　取得:UserParticleParameter(真偽値:取得が対応コードかどうか)リテラルかどうか
        /// <summary>
        /// 値がリテラルかどうかを取得します。
        /// </summary>
        public override bool IsLiteral
        {
            get
            {
                // Non-literal by default; ProcedureExtendParticleParameter overrides this to
                // return true.
                return false;
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(取得句群==UserParticleParameter)句群
        /// <summary>
        /// 取得句群インスタンスを取得します。
        /// </summary>
        public IPhrase[] Phrases
        {
            get
            {
                return this.phrases;
            }
        }
        #endregion

        #region フィールド　定義:UserParticleParameter(句群)句群
        /// <summary>
        /// 構成する句群のインスタンスを取得します。
        /// </summary>
        public readonly IPhrase[] phrases;
        #endregion

        #region メソッド　取得:UserParticleParameter(文字列)補語/主文字列
        /// <summary>
        /// 補語/主に置換文字列を返します。
        /// </summary>
        /// <returns>表示名</returns>
        public string ActualText
        {
            get
            {
                return this.Text;
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(文字列)デバッグ用補語文字列
        /// <summary>
        /// 表示名を取得します。
        /// </summary>
        public string DisplayText
        {
            get
            {
                return this.Text;
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(文字列)補語文字列
        /// <summary>
        /// 補語/主の元テキストを取得します。
        /// </summary>
        public string Text
        {
            get
            {
                // Text comes from the overridable ToString, so a subclass that overrides ToString
                // changes Text, ActualText, DisplayText and TextLength together.
                return this.ToString();
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(文字列)補語/主長
        /// <summary>
        /// テキスト長を取得します。
        /// </summary>
        public int TextLength
        {
            get
            {
                return this.Text.Length;
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(コード範囲)補語/主範囲
        /// <summary>
        /// テキスト範囲を取得します。
        /// </summary>
        public CodeRange Range
        {
            get
            {
                return PPhrase.GetRange(this.Phrases);
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(列挙体)取得句の種別
        /// <summary>
        /// 継承先の句種別を取得します。
        /// </summary>
        public virtual PhraseTypes PhraseType
        {
            get
            {
                // Virtual; ユーザ主補語定義, UserDefaultComplement and ProcedureExtendParticleParameter
                // each return their own value.
                return PhraseTypes.UserParticleParameter;
            }
        }
        #endregion

        #region メソッド　設定:UserParticleParameter(手順定義型)一致度を取得する
        /// <summary>
        /// 形式補語定義の手順定義型を取得します。
        /// </summary>
        /// <returns>手順定義型</returns>
        public PType GetPType()
        {
            // Returns ParamType as supplied by the subclass: the argument variable's type for real
            // complements and the stored declared type for receiver complements.
            return this.ParamType;
        }
        #endregion

        #region メソッド処理:UserParticleParameter:文字列表現の取得
        /// <summary>
        /// 文字列表現を得ます
        /// </summary>
        /// <returns>文字列表現</returns>
        public override string ToString()
        {
            return PPhrase.JoinText(this.Phrases);
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(コードエレメント==UserParticleParameter)指定範囲コード(引数:位置(PosDoc)==IPositionComparer)
        /// <summary>
        /// 指定位置のコードエレメントを取得します。
        /// </summary>
        /// <param name="position">位置</param>
        /// <returns>コードエレメント</returns>
        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            return PPhrase.HitTestPhrase(position, this.phrases);
        }
        #endregion
    }

    /// <summary>
    /// ユーザ基語基格助詞補語定義を保持します。
    /// </summary>
    [種類(ClassLoadMode.Explicit)]
    public class ユーザ実補語定義 : UserParticleParameter, IVariableParameter
    {
        /// <summary>
        /// ユーザ実補語定義を初期化します。
        /// </summary>
        /// <param name="variable">変数</param>
        /// <param name="particle">対象の格助詞</param>
        /// <param name="phrases">句群</param>
        public ユーザ実補語定義(PArgVariable variable, IPParticle particle, params IPhrase[] phrases)
            : base(particle, phrases)
        {
            // IsEssential is set after the variable is stored. In UserDefaultComplement the
            // overriding setter ignores this assignment.
            this.variable = variable;
            this.IsEssential = true;
        }

        /// <summary>
        /// インスタンスを制作します。
        /// </summary>
        /// <param name="variable">変数</param>
        /// <param name="particle">対象の格助詞</param>
        /// <param name="phrases">句群</param>
        internal static ユーザ実補語定義 CreateComplement(PArgVariable variable, IPParticle particle, params IPhrase[] phrases)
        {
            // An OrdinalParticle yields the ordinal subclass, which adds measure-word matching.
            // Any other particle, null included since the as-cast then gives null, yields a plain
            // real complement.
            OrdinalParticle ordinalParticle = particle as OrdinalParticle;
            if (ordinalParticle != null)
            {
                return new ユーザ序数詞実補語定義(variable, ordinalParticle, phrases);
            }
            return new ユーザ実補語定義(variable, particle, phrases);
        }

        #region メソッド　取得:UserParticleParameter(文字列)パラメータ名
        /// <summary>
        /// パラメータ名を取得します。
        /// </summary>
        public override string ParameterName
        {
            get
            {
                // The name is read from the argument variable on each access, so renaming the
                // variable renames the parameter.
                return this.variable.Name;
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(手順定義型)形式補語定義型
        /// <summary>
        /// 形式補語定義型を取得します。
        /// </summary>
        public override PType ParamType
        {
            get
            {
                return this.variable.ValueType;
            }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(手順定義型)静的モードか
        /// <summary>
        /// まだ静的かどうかを確認します。
        /// </summary>
        /// <returns>静的かどうか</returns>
        public override bool IsStaticTyping
        {
            // True once the variable is static, either because it was built with a type or because
            // SetStaticType was called later.
            get { return (this.variable.GetTypingMode() == TypingMode.Static); }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter(列挙体)
        /// <summary>
        /// 参照渡しかどうかを確認します。
        /// <para>これを真にすると、引数を参照渡しにします。</para>
        /// </summary>
        /// <returns>参照渡しの場合TRUE</returns>
        public override bool IsByRef
        {
            // The by-reference state lives on the variable, not on this complement.
            get { return this.variable.IsByRef; }
        }
        #endregion

        #region メソッド　取得:UserParticleParameter:引数をPVariableとして取得する
        /// <summary>
        /// 引数を変数として取得します。
        /// </summary>
        public PArgVariable Variable
        {
            get { return this.variable; }
            set { this.variable = value; }
        }
        #endregion

        #region メソッド　内部:UserParticleParameter:型定義を更新
        /// <summary>
        /// 型を更新します。
        /// </summary>
        internal void UpdateParamType(PType type)
        {
            // A static parameter is left untouched. A dynamic parameter with no type takes the
            // given type, even null. One that already has a type merges the new type into it, and
            // a null new type leaves it unchanged.
            if (this.variable.GetTypingMode() == TypingMode.Static)
            {
                return;
            }
            if (this.variable.ValueType == null)
            {
                this.variable.SetInferredType(type);
            }
            else
            {
                if (type != null)
                {
                    // MergeType combines the newly seen type with the current one. The result is
                    // stored through SetInferredType, which also marks the type as assigned.
                    this.variable.SetInferredType(PType.MergeType(type, this.variable.ValueType));
                }
            }
        }
        #endregion

        /// <summary>
        /// 引数定義に登録されている変数を表します。
        /// </summary>
        private PArgVariable variable;

        #region プロパティ　取得・設定:ユーザ基語基格助詞句(文字列)名前
        /// <summary>
        /// パラメータ名を取得または設定します。
        /// </summary>
        [設定項目]
        public string 名前
        {
            get
            {
                // Reads as an empty string when no variable is bound.
                return (this.variable != null) ? this.variable.Name : "";
            }
            set
            {
                this.variable.Name = value;
            }
        }
        #endregion

        #region プロパティ　取得・設定:ユーザ基語基格助詞句(文字列)型
        /// <summary>
        /// パラメータの型名を取得または設定します。
        /// </summary>
        [設定項目]
        public override PType 型
        {
            get
            {
                return this.ParamType;
            }
            set
            {
                // Both branches call SetInferredType with the given value, so the setter has an
                // effect only while the variable is dynamic, and null is passed through as is.
                if (value != null)
                {
                    this.variable.SetInferredType(value);
                }
                else
                {
                    this.variable.SetInferredType(null);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// ユーザ序数詞実補語定義を保持します。
    /// </summary>
    [種類(ClassLoadMode.Explicit)]
    public class ユーザ序数詞実補語定義 : ユーザ実補語定義, IOrdinalComplement
    {
        /// <summary>
        /// ユーザ序数詞句を初期化します。
        /// </summary>
        /// <param name="variable">変数</param>
        /// <param name="particle">対象の格助詞</param>
        /// <param name="phrases">句群</param>
        public ユーザ序数詞実補語定義(PArgVariable variable, OrdinalParticle particle, params IPhrase[] phrases)
            : base(variable, particle, phrases)
        {
        }

        #region メソッド　取得:ユーザ序数詞実補語定義(序数詞格助詞==OrdinalParticle)序数詞格助詞
        /// <summary>
        /// 序数詞格助詞を取得します。
        /// </summary>
        public OrdinalParticle OrdinalParticle
        {
            get
            {
                // particle is the base-class field. The constructor accepts only OrdinalParticle,
                // so this cast gives back that particle.
                return this.particle as OrdinalParticle;
            }
        }
        #endregion

        #region メソッド　取得:ユーザ序数詞実補語定義(序数詞句)序数詞句との一致判断
        /// <summary>
        /// 序数詞句と一致するかどうかを判断します。
        /// </summary>
        /// <param name="ordinalPhrase">序数詞句</param>
        /// <returns>一致する場合trueを返します。</returns>
        public bool Match(序数詞句 ordinalPhrase)
        {
            // Only the MeasureWord values are compared, using ==.
            return this.OrdinalParticle.MeasureWord == ordinalPhrase.MeasureWord;
        }
        #endregion

        #region メソッド　取得:ユーザ序数詞実補語定義(真偽値==序数詞句)序数詞句との一致判断
        /// <summary>
        /// 序数詞句と一致するかどうかを判断します。
        /// </summary>
        /// <param name="ord">序数詞句</param>
        /// <returns>一致する場合trueを返します。</returns>
        public bool Match(POrdinal ord)
        {
            // Same rule as the 序数詞句 overload, applied to POrdinal.
            return this.OrdinalParticle.MeasureWord == ord.MeasureWord;
        }
        #endregion
    }
}
