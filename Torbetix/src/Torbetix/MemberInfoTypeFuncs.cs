using Torbetix.Ast;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime;

namespace Torbetix
{
    /// <summary>
    /// 機能が必要とする操作
    /// </summary>
    [Flags]
    public enum RequireActions
    {
        /// <summary>
        /// 未設定
        /// </summary>
        None = 0,
        /// <summary>
        /// システムのファイルにアクセスして何か処理したい
        /// </summary>
        SystemFileAccess=1,
        /// <summary>
        /// システムの挙動を変えたり、操作したい
        /// </summary>
        SystemControl=2,
        /// <summary>
        /// 拡張ファイルを利用したい
        /// </summary>
        UseExtention=4,
        /// <summary>
        /// ネットワークアクセスしたい
        /// </summary>
        NetworkAccess=8,
        /// <summary>
        /// ほかのプログラムの実行したい
        /// </summary>
        LaunchProgram=16,
        /// <summary>
        /// すべてのアクションが実行できる
        /// </summary>
        All=SystemFileAccess | SystemControl | UseExtention | NetworkAccess |LaunchProgram,
    }
}

namespace Torbetix.TypeModel
{
    /// <summary>
    /// 複文補語マッチングの区分
    /// </summary>
    public enum MatchState
    {
        /// <summary>
        /// 初期値
        /// </summary>
        None,
        /// <summary>
        /// 完全な補語の一致
        /// </summary>
        PerfectMatch,
        /// <summary>
        /// 補語は一致してる
        /// </summary>
        Match,
        /// <summary>
        /// 補語は異なる
        /// </summary>
        Mismatch,
        /// <summary>
        /// 一つ不明
        /// </summary>
        MissingOne
    }

    /// <summary>
    /// 補語の一致判定応用型
    /// </summary>
    public interface IComplementMatch : IComplement, IProduireClass
    {
        /// <summary>
        /// Matches this complement against a procedure prototype and receiver type and returns a
        /// MatchLevels grade. The dontSayLazy flag is passed straight through to the
        /// implementation.
        /// </summary>
        MatchLevels Match(IProcedurePrototype prototype, PType receiverType, bool dontSayLazy);
    }

    /// <summary>
    /// 補語を所有する句
    /// </summary>
    public interface IComplementOwner
    {
        /// <summary>
        /// 補語の包含チェック
        /// </summary>
        /// <param name="complement">補語</param>
        /// <returns>包含していたらTrue</returns>
        bool Contains(IComplement complement);

        /// <summary>
        /// 助詞の包含チェック
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns>包含していたらTrue</returns>
        bool Contains(IPParticle particle);

        /// <summary>
        /// 補語のパラメータ型を取得します。
        /// </summary>
        /// <param name="complement">補語</param>
        /// <returns>パラメータ型</returns>
        PType GetParameterType(IComplement complement);

        /// <summary>
        /// 助詞から該当する文字列のパーツを取得します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <param name="phrase">取得できる文節情報配列</param>
        /// <returns>true:取得OK</returns>
        bool TryGetPhrase(IPParticle particle, out IPhrase phrase);

        /// <summary>
        /// 補語から該当する文字列のパーツを取得します。
        /// </summary>
        /// <param name="complement">補語</param>
        /// <param name="phrase">取得できる文節情報</param>
        /// <returns>true:取得OK</returns>
        bool TryGetPhrase(IComplement complement,out IPhrase phrase);

        /// <summary>
        /// 補語の数
        /// </summary>
        int ComplementCount{ get; }

        /// <summary>
        /// 仮補語の数
        /// </summary>
        int FormalComplementCount { get; }

    }

    /// <summary>
    /// 序数詞が含まれている補語
    /// </summary>
    public interface IOrdinalComplement
    {
        /// <summary>
        /// 序数助詞
        /// </summary>
        OrdinalParticle OrdinalParticle { get; }

        /// <summary>
        /// 補語のID
        /// </summary>
        string ParameterName { get; }

        /// <summary>
        /// 序数指定が一致しているか
        /// </summary>
        /// <param name="ordinalPhrase">序数詞句</param>
        /// <returns>一致していたらTrue</returns>
        bool Match(Ast.序数詞句 ordinalPhrase);

        /// <summary>
        /// 序数指定が一致しているか
        /// </summary>
        /// <param name="ord">序数</param>
        /// <returns>一致していたらTrue</returns>
        bool Match(POrdinal ord);
    }

    /// <summary>
    /// 汎用型のイベント情報
    /// </summary>
    public interface IPEvent:IPMemberInfo
    {
        /// <summary>
        /// ハンドラ型
        /// </summary>
        Type EventHandlerType { get; }
    }

    /// <summary>
    /// 汎用型のフィールド情報
    /// </summary>
    public interface IPField : IPMemberInfo
    {
        /// <summary>
        /// 値の型
        /// </summary>
        PType ValueType { get; }
    }

    /// <summary>
    /// フィールドリスト
    /// </summary>
    public interface IPFieldList : IEnumerable<IPField>
    {
        /// <summary>
        /// Number of fields in the list.
        /// </summary>
        int Count { get; }
    }

    /// <summary>
    /// インデクサー
    /// </summary>
    [除外]
    public interface IPIndexerInfo:IPPropertyInfo ,IPMemberInfo, IProduireClass
    {
        /// <summary>
        /// 値の型
        /// </summary>
        Type PropertyType { get; }

        /// <summary>
        /// パラメータ一覧
        /// </summary>
        ParameterInfo[] Parameters { get; }

        /// <summary>
        /// インデックスの取り出し
        /// </summary>
        /// <param name="receiver">受取先</param>
        /// <param name="indexer">インデックス配列</param>
        /// <returns>インデックス値</returns>
        object GetIndexerValue(IProduireValue receiver, object[] indexer);

        /// <summary>
        /// インデックスの設定
        /// </summary>
        /// <param name="receiver">受取先</param>
        /// <param name="indexer">インデックス配列</param>
        /// <param name="value">設定値</param>
        void SetIndexerValue(IProduireValue receiver, object[] indexer, object value);
    }

    /// <summary>
    /// メンバー情報の基本インターフェースです。
    /// </summary>
    public interface IPMemberInfo
    {
        /// <summary>
        /// メンバーの名称です。
        /// </summary>
        string Name { get; }
 
        /// <summary>
        /// メンバーのよみがな
        /// </summary>
        string Yomigana { get; }

        /// <summary>
        /// アクセス修飾子
        /// </summary>
        AccessModifiers Modifier { get; }
 
        /// <summary>
        /// メンバーを定義している型
        /// </summary>
        PType DeclaringType{ get; }
    }

    /// <summary>
    /// 名前空間
    /// </summary>
    public interface IPNamespace
    {
        /// <summary>
        /// 名前空間の名称
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 配置場所
        /// </summary>
        string Location { get; }

        /// <summary>
        /// 完全な名称
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// 名前空間に所属する型一覧
        /// </summary>
        PTypeCollection Types { get; }

        /// <summary>
        /// 名前空間を参照リストに登録
        /// </summary>
        void AddToReference(ReferenceCollection reference);
    }

    /// <summary>
    /// オーディナルインデクサ
    /// </summary>
    [除外]
    public interface IPOrdinalIndexerInfo : IPPropertyInfo,IPMemberInfo , IProduireClass
    {
        /// <summary>
        /// インデックスの取り出し
        /// </summary>
        /// <param name="receiver">受取先</param>
        /// <param name="index">インデックス</param>
        /// <param name="measureWord">助数詞</param>
        /// <returns>インデックス値</returns>
        object GetOrdinalValue(IProduireValue receiver , int index,string measureWord);

        /// <summary>
        /// インデックスの設定
        /// </summary>
        /// <param name="receiver">受取先</param>
        /// <param name="index">インデックス</param>
        /// <param name="measureWord">助数詞</param>
        /// <param name="value">設定値</param>
        void SetOrdinalValue(IProduireValue receiver, int index, string measureWord, IProduireValue value);

    }

    /// <summary>
    /// プロパティのインターフェース
    /// </summary>
    [種類("設定項目定義",DocUrl ="/core/reflection/defproperty.htm")]
    public interface IPPropertyInfo:IPMemberInfo,IProduireClass
    {
        /// <summary>
        /// ターゲットへの参照判別
        /// </summary>
        bool IsVisible(VisibilityTarget target);

        /// <summary>
        /// 説明文
        /// </summary>
        string GetDescription();

        /// <summary>
        /// 名称群
        /// </summary>
        IPName Names
        {
            // Read-only; the names of a property are fixed once it is created.
            get;
        }

        /// <summary>
        /// 書き込み可
        /// </summary>
        bool CanWrite { get; }

        /// <summary>
        /// 読み取り可
        /// </summary>
        bool CanRead { get; }

        /// <summary>
        /// スタティックアクセス
        /// </summary>
        bool IsStatic { get; }

        /// <summary>
        /// 作業命令
        /// </summary>
        RequireActions RequireAction { get; }

        /// <summary>
        /// enum型を取得
        /// </summary>
        Type GetEnumType();

        /// <summary>
        /// 動的な値
        /// </summary>
        bool IsDynamic { get; }

        /// <summary>
        /// 型
        /// </summary>
        PType ValueType { get; }

        /// <summary>
        /// 管理対象
        /// </summary>
        Type ManagedType { get; }
    }

    /// <summary>
    /// 複文のプロトタイプ
    /// </summary>
    public interface IProcedurePrototype : IComplementOwner,IVerbTokenOwner
    {
        /// <summary>
        /// レシーバー型の解決を行います。
        /// </summary>
        /// <param name="complement">パラメータ句</param>
        /// <returns>型</returns>
        PType GetReceiverType(ISelfComplement complement);

        /// <summary>
        /// 助詞名の羅列
        /// </summary>
        string[] GetParticleNames();

        /// <summary>
        /// レシーバー型
        /// </summary>
        PType ReceiverType { get; }

        /// <summary>
        /// resultの型情報
        /// </summary>
        PType ScopeType { get; }

        /// <summary>
        /// 戻り値の利用
        /// </summary>
        bool UseReturnValue { get; }

        /// <summary>
        /// 実働にのみ利用できるなら
        /// </summary>
        bool ForRuntime { get; }
 
        /// <summary>
        /// 基となる文
        /// </summary>
        Torbetix.Ast.Sentence BaseSentence { get; }

    }

    /// <summary>
    /// 一つの値から特定できる補語
    /// </summary>
    public interface ISimpleComplement : IComplement, IProduireClass
    {
        /// <summary>
        /// パラメータ情報
        /// </summary>
        int Index { get; }

        /// <summary>
        /// 100% 椀入力できる値が型がわかる場合、型。
        /// </summary>
        Type ParameterType { get; }

        /// <summary>
        /// パラメータタイプ
        /// </summary>
        PType ParameterPType { get; }

        /// <summary>
        /// 記述されている型との一致を試験
        /// </summary>
        /// <param name="argPType">第一パラメータ型</param>
        /// <returns>補語の一致レベル</returns>
        MatchLevels MatchType(PType argPType);
    }


    /// <summary>
    /// 補語マッチのレベルを表す列挙型です。
    /// </summary>
    public enum MatchLevels
    {
        /// <summary>
        /// 通過できた
        /// </summary>
        Passed,
        /// <summary>
        /// レシーバ型の一致
        /// </summary>
        ReceiverPassed,
        /// <summary>
        /// 型が完全に一致
        /// </summary>
        Perfect,
        /// <summary>
        /// 型がユーザー定義で一致
        /// </summary>
        Matched,
        /// <summary>
        /// 型のレベルで許容
        /// </summary>
        Positive,
        /// <summary>
        /// 型が一致しない
        /// </summary>
        Mismatched,
        /// <summary>
        /// 不明瞭　型が曖昧な可能性がある
        /// </summary>
        Missing,
    }

    /// <summary>
    /// 動詞付きの型
    /// </summary>
    public interface IVerbTokenOwner
    {
        /// <summary>
        /// 動詞字句
        /// </summary>
        動詞字句 動詞字句 { get; }

        /// <summary>
        /// 動詞名
        /// </summary>
        動詞語 PVerb { get; }
    }

    /// <summary>
    /// 本質的なプリミティブ型群
    /// </summary>
    public enum PPrimitiveType
    {
        /// <summary>
        /// Trailing notes give the .NET type each member stands for; members without a note are
        /// mapped elsewhere.
        /// </summary>
        物, // == object
        文字列,
        整数, // == int
        長整数, // == long
        倍浮動小数, // == double
        浮動小数, // == float
        固定小数, // == decimal
        真偽値,
        短整数,
        数値,
        単一文字,
        列挙値,
        /// <summary>
        /// Struct is the last member, so a new primitive added after it would not move earlier
        /// values.
        /// </summary>
        Struct,
    }

    /// <summary>
    /// コンポーネントが実際に実行に寄与できる複文のインターフェース
    /// </summary>
    public interface 実補語定義型:IComplement,IProduireClass
    {
        /// <summary>
        /// 助詞パーツ
        /// </summary>
        IPParticle Particle{ get; }

        /// <summary>
        /// 補語の型
        /// </summary>
        PType ParamType { get; }

    }
}
