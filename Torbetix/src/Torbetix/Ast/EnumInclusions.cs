using Torbetix.TypeModel;
using System.Collections.Generic;

namespace Torbetix.Ast
{

    /// <summary>
    /// アクセス修飾子を表す列挙型です。
    /// </summary>
    public enum AccessModifiers
    {
        /// <summary>
        /// 未指定を表します。
        /// </summary>
        None,
        /// <summary>
        /// 外部からの参照を可能にします。
        /// </summary>
        Public,
        /// <summary>
        /// 内部からの参照だけを可能にします。
        /// </summary>
        Private,
        /// <summary>
        /// プロジェクトの参照のみのアクセスを可能にします。
        /// </summary>
        Internal,
        /// <summary>
        /// 派生型でのアクセスを可能にします。
        /// </summary>
        Protected,
    }

    /// <summary>
    /// 複文の種類を表す列挙型です。
    /// </summary>
    public enum BlockTypes
    {
        /// <summary>
        /// 種類定義
        /// </summary>
        種類,
        /// <summary>
        /// 手順定義
        /// </summary>
        手順,
        /// <summary>
        /// 設定項目定義
        /// </summary>
        設定項目,
        /// <summary>
        /// もし文
        /// </summary>
        もし,
        /// <summary>
        /// 反復文
        /// </summary>
        繰り返し,
        /// <summary>
        /// 分岐文
        /// </summary>
        分岐,
        /// <summary>
        /// 名前空間の定義
        /// </summary>
        名前空間,
        /// <summary>
        /// 監視文
        /// </summary>
        監視,
        /// <summary>
        /// 対象限定
        /// </summary>
        対象限定,
    }

    #region Code Model

    /// <summary>
    /// コードパーツの描画種別を表す列挙型
    /// </summary>
    public enum CodePartsType
    {
        /// <summary>
        /// テキスト（命令・変数・型を除く）
        /// </summary>
        Text,
        /// <summary>
        /// 文
        /// </summary>
        Statement,
        /// <summary>
        /// 手順
        /// </summary>
        Procedure,
        /// <summary>
        /// 複文のヘッダ
        /// </summary>
        Construct,
        /// <summary>
        /// 名前空間
        /// </summary>
        Namespace,
        /// <summary>
        /// 制御構造要素パーツ
        /// </summary>
        Struct,
        /// <summary>
        /// もし構造(if)
        /// </summary>
        IfStruct,
        /// <summary>
        /// カンマ
        /// </summary>
        Comma,
        /// <summary>
        /// 括弧
        /// </summary>
        Bracket,
        /// <summary>
        /// コメント
        /// </summary>
        Comment,
        /// <summary>
        /// 助詞
        /// </summary>
        Particle,
        /// <summary>
        /// 句読点
        /// </summary>
        Period,
        /// <summary>
        /// 手順名
        /// </summary>
        MethodName,
        /// <summary>
        /// 変数名
        /// </summary>
        VariablePhrase,
        /// <summary>
        /// プロパティ名
        /// </summary>
        PropertyName,
        /// <summary>
        /// イベント名
        /// </summary>
        EventName,
        /// <summary>
        /// フィールド名
        /// </summary>
        FieldName,
        /// <summary>
        /// 文字列
        /// </summary>
        StringPhrase,
        /// <summary>
        /// 定数値名
        /// </summary>
        ConstPhrase,
        /// <summary>
        /// 型名
        /// </summary>
        TypePhrase,
        /// <summary>
        /// 数値
        /// </summary>
        Number,
        /// <summary>
        /// 列挙体の列挙値
        /// </summary>
        EnumValue,
        /// <summary>
        /// 演算子
        /// </summary>
        Operator,
        /// <summary>
        /// 条件演算子(で,でない,なら)
        /// </summary>
        ConditionOperator,
        /// <summary>
        /// 未定
        /// </summary>
        Unknown,
        /// <summary>
        /// エラー
        /// </summary>
        Error,
        /// <summary>
        /// 動的要素
        /// </summary>
        Dynamic,
        /// <summary>
        /// 不足・強調
        /// </summary>
        AssistWord,
        /// <summary>
        /// 改行
        /// </summary>
        NewLine,
        /// <summary>
        /// Line先頭に出力されるインデント(==空白)
        /// </summary>
        Indent,
    }

    /// <summary>
    /// フィールドアクセスの種類を表す列挙型です。
    /// </summary>
    public enum FieldAccessTypes
    {
        /// <summary>
        /// 読取り／書き込み可
        /// </summary>
        ReadAndWrite,
        /// <summary>
        /// 読み取り可
        /// </summary>
        Readable,
        /// <summary>
        /// 書き込み可
        /// </summary>
        Writable,
    }

    /// <summary>
    /// インデントを制御できるビルダーのインターフェースです。
    /// </summary>
    public interface IAutoIndentCodeBuilder : ICodeBuilder
    {
        /// <summary>
        /// インデントレベルを増やします。
        /// </summary>
        void IncreaseLevel();
        /// <summary>
        /// インデントレベルを減らします。
        /// </summary>
        void DecreaseLevel();
    }

    /// <summary>
    /// コードを構築するインターフェースです。
    /// </summary>
    public interface ICodeBuilder
    {
        /// <summary>
        /// ビルド開始することを通知します。
        /// </summary>
        void StartBuild();

        /// <summary>
        /// ビルド終了することを通知します。
        /// </summary>
        void FinishBuild();

        /// <summary>
        /// 文を記述出力します。
        /// </summary>
        /// <param name="statement">文</param>
        /// <param name="type">パーツ種別</param>
        void Write(IStatement statement, CodePartsType type);

        /// <summary>
        /// 文字列を記述出力します。
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="type">パーツ種別</param>
        void Write(string text, CodePartsType type);

        /// <summary>
        /// 改行を出力します。
        /// </summary>
        void WriteLine();
    }

    /// <summary>
    /// 改行文字を制御できるビルダーです。
    /// </summary>
    public interface ICodeBuilderNL : ICodeBuilder
    {
        /// <summary>
        /// 改行文字
        /// </summary>
        string NewLineString { get; set; }
    }

    /// <summary>
    /// コードに存在する要素を表現するインターフェースです。
    /// </summary>
    public interface ICodeElement
    {
        /// <summary>
        /// 要素のコード上の位置を取得します。
        /// </summary>
        CodeRange Range { get; }

        /// <summary>
        /// 要素の長さを取得します。
        /// </summary>
        int TextLength { get; }

        /// <summary>
        /// 要素の種類を取得します。
        /// </summary>
        PhraseTypes PhraseType { get; }
    }

    /// <summary>
    /// コレクション
    /// </summary>
    public interface ICodeElementCollection
    {
        /// <summary>
        /// 要素を末尾に追加します。
        /// </summary>
        /// <param name="value">追加項目</param>
        void Add(ICodeElement value);

        /// <summary>
        /// コレクション内の要素を追加します。
        /// </summary>
        /// <param name="collection">コレクション</param>
        void AddRange(IEnumerable<ICodeElement> collection);

        /// <summary>
        /// インデントの文字列
        /// </summary>
        string Indent { get; set; }
    }

    /// <summary>
    /// コードの要素のコンテナであることを表すインターフェースです。
    /// </summary>
    public interface ICodeElementContainer : ICodeElement
    {
        /// <summary>
        /// 指定した座標位置の要素を取得します。
        /// </summary>
        /// <param name="position">指定座標</param>
        /// <returns>要素</returns>
        ICodeElement GetElementFromPosition(IPositionComparer position);
    }

    /// <summary>
    /// ソースコードモデルを操作してみる巡回クラスのインターフェース
    /// </summary>
    /// <typeparam name="T">操作時に利用する巡回クラス</typeparam>
    public interface ICodeModelWalker<T> where T : class
    {
        /// <summary>
        /// パーツの巡回方法
        /// </summary>
        /// <param name="phrase">句</param>
        /// <param name="element">巡回クラス</param>
        /// <returns>続行可能ならtrue</returns>
        bool Walk(IPhrase phrase, T element);

        /// <summary>
        /// 複数の句の巡回方法
        /// </summary>
        /// <param name="phrases">句配列</param>
        /// <param name="element">巡回クラス</param>
        /// <returns>続行可能ならtrue</returns>
        bool Walk(IPhrase[] phrases, T element);

        /// <summary>
        /// 変更可能要素
        /// </summary>
        /// <param name="refactorableElement">変更可能要素</param>
        /// <param name="element">巡回クラス</param>
        /// <returns>続行可能ならtrue</returns>
        bool Walk(IRefactorableElement refactorableElement, T element);

        /// <summary>
        /// 葉要素の巡回方法
        /// </summary>
        /// <param name="treatElement">葉要素</param>
        /// <param name="element">巡回クラス</param>
        /// <returns>続行可能ならtrue</returns>
        bool Visit(ITreatElement treatElement, T element);
    }

    /// <summary>
    /// 比較演算子であることを表すインターフェースです。
    /// </summary>
    public interface ICompareOperator : IOperator, IToken
    {
        /// <summary>
        /// 比較演算子の種類
        /// </summary>
        OperatorTypes CompareType { get; }
    }

    /// <summary>
    /// 補充式を表すインターフェースです。
    /// </summary>
    public interface IComplementsExpression : TypeModel.IComplementOwner, IExpressionPhrase
    {
        /// <summary>
        /// 指定補語の有無
        /// </summary>
        /// <param name="namePart">補語</param>
        /// <returns>有効ならTrue</returns>
        bool ContainsFormal(string namePart);

        /// <summary>
        /// 同一種類の句を入れ替え
        /// </summary>
        /// <param name="oldPhrase">入れ替え前文節</param>
        /// <param name="counterPhrase">入れ替え後文節</param>
        /// <remarks>文の補語、文末から取り外して別の項目に差し替えます。</remarks>
        void Replace(IPhrase oldPhrase, IPhrase counterPhrase);

        /// <summary>
        /// コレクションのように扱えるようにプロパティで取れるようにしておく。
        /// </summary>
        IPhrase[] Phrases { get; }
    }

    /// <summary>
    /// 条件文節の共通インターフェース
    /// </summary>
    public interface IConditionPhrase : IPhrase
    {
        /// <summary>
        /// 評価式
        /// </summary>
        IPhrase[] Formula { get; }
    }

    /// <summary>
    /// 宣言コードブロックのインターフェース
    /// </summary>
    public interface IDeclarationCode : IStatementContainer, INamedElement
    {
        /// <summary>
        /// 指定行のコード解析情報
        /// </summary>
        /// <param name="localLineNo">ローカル行番号</param>
        /// <returns>コード解析情報</returns>
        int GetLineNo(int localLineNo);

        /// <summary>
        /// 参照容認レベル
        /// </summary>
        AccessModifiers Modifier { get; set; }

        /// <summary>
        /// アノテーション情報
        /// </summary>
        List<アノテーション文> AnnotationList { get; }

        /// <summary>
        /// アノテーション打ち鍵
        /// </summary>
        List<string> Annotations { get; }
    }

    /// <summary>
    /// 動的な呼び出しへ変化する可能性を持つトークンのためのインターフェースです。
    /// </summary>
    public interface IDynamicCall
    {
        /// <summary>
        /// 特殊メソッドの呼び出しクラス
        /// </summary>
        OverloadCollection Overloads { get; }
    }

    /// <summary>
    /// ドキュメントやヘルプを提供できるインターフェース
    /// </summary>
    public interface IHintProvider : ICodeElement
    {
        /// <summary>
        /// Returns the help address for this element as a string.
        /// </summary>
        string GetHintUrl();
    }

    /// <summary>
    /// 字下げを制御できるビルダーです。
    /// </summary>
    public interface IIndentCodeBuilder : ICodeBuilder
    {
        /// <summary>
        /// インデント子
        /// </summary>
        string Indent { get; set; }
    }

    /// <summary>
    /// it参照の変数を包含できるインターフェース
    /// </summary>
    public interface IItReferedPhrase : IPhrase
    {
        /// <summary>
        /// これを変化元変数とする宣言
        /// </summary>
        void SetRefered();

        /// <summary>
        /// Reports whether SetRefered has been called on this phrase.
        /// </summary>
        bool IsRefered { get; }

    }

    /// <summary>
    /// 汎用名前付き要素インターフェースです。
    /// </summary>
    public interface INamedElement
    {
        /// <summary>
        /// 要素名
        /// </summary>
        string Name { get; set; }
    }

    /// <summary>
    /// 型名トークンであることのインターフェース
    /// </summary>
    public interface IPTypeToken : IToken, IPendingType
    {
        /// <summary>
        /// 生成する型
        /// </summary>
        PType ProduireType { get; }
    }

    /// <summary>
    /// 未解決の型であると認定するためのインターフェースです。
    /// </summary>
    public interface IPendingType
    {
        /// <summary>
        /// 型を設定します。
        /// </summary>
        /// <param name="ptype">設定タイプ</param>
        void SetPendingType(PType ptype);
    }

    /// <summary>
    /// 句のインターフェースです。
    /// </summary>
    public interface IPhrase : IStatement
    {
        /// <summary>
        /// この句から取得できる型情報を取得します。
        /// </summary>
        /// <returns>型情報</returns>
        PType GetPType();

        /// <summary>
        /// 実体としての文字列
        /// </summary>
        string ActualText { get; }

        /// <summary>
        /// 表示上の文字列
        /// </summary>
        string DisplayText { get; }
    }

    /// <summary>
    /// 複数の文節を包含する文節のインターフェースです。
    /// </summary>
    public interface IPhraseContainer : ICodeElementContainer
    {
        /// <summary>
        /// 包含する文節すべてを取得します。
        /// </summary>
        IPhrase[] Phrases { get; }
    }

    /// <summary>
    /// 文節への変換を行えるインターフェース
    /// </summary>
    public interface IPhraseConvertible
    {
        /// <summary>
        /// 文節での評価を要求します。
        /// </summary>
        /// <param name="phrase">文節</param>
        /// <param name="scope">コードのスコープ定義子</param>
        void SetPhrase(IPhrase phrase, IScope scope);
    }

    /// <summary>
    /// Compares a position against code elements and ranges when looking up an element or statement
    /// at a location.
    /// </summary>
    public interface IPositionComparer
    {
        /// <summary>
        /// Returns an ordering of the element relative to the position, in the manner of a
        /// comparer.
        /// </summary>
        int Compare(ICodeElement element);
        /// <summary>
        /// True when the position falls on the element itself.
        /// </summary>
        bool HitTest(ICodeElement element);
        /// <summary>
        /// True when the whole range lies inside the position.
        /// </summary>
        bool Contains(CodeRange range);
    }

    /// <summary>
    /// 複文の基本インターフェースです。
    /// </summary>
    public interface IPrototypeSentence : IPrototypeExpression, TypeModel.IProcedurePrototype, TypeModel.IComplementOwner, TypeModel.IVerbTokenOwner, IComplementsExpression
    {
        /// <summary>
        /// 前文節
        /// </summary>
        複文句 Former { get; }

        /// <summary>
        /// 呼び出し配置式
        /// </summary>
        ProcedureCallExpression CallExpression { get; set; }

        /// <summary>
        /// 指定された助詞が有効化チェック
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <returns>有効助詞ならTrue</returns>
        bool Contains(string particle);

        /// <summary>
        /// 助訴訟から該当する文字列のパーツを取得します。
        /// </summary>
        /// <param name="particle">助詞</param>
        /// <param name="phrase">取得できる文節情報配列</param>
        /// <returns>true:取得OK</returns>
        bool TryGetPhrase(string particle, out IPhrase phrase);
    }

    /// <summary>
    /// receiver参照できる文であることのインターフェースです。
    /// </summary>
    public interface IReceiverExpression
    {
        /// <summary>
        /// レシーバーコンポーネント
        /// </summary>
        IPhrase Receiver { get; }
    }

    /// <summary>
    /// リファクタリング可能な文節であることを示すインターフェース
    /// </summary>
    public interface IRefactorableElement : IPhrase
    {
        /// <summary>
        /// 変数、手順などの名称変更
        /// </summary>
        /// <param name="namedElement">名前付き要素</param>
        /// <returns>リネーム成功ならtrue</returns>
        bool Rename(INamedElement namedElement);

        /// <summary>
        /// 参照文字列を指定の文節で変更
        /// </summary>
        void Replace(IPhrase oldPhrase, IPhrase newPhrase);
    }

    /// <summary>
    /// コードの文を表現するインターフェースです。
    /// </summary>
    public interface IStatement : ICodeElement
    {
        /// <summary>
        /// 文字列表現を取得します。
        /// </summary>
        string Text { get; }
    }

    /// <summary>
    /// コードの文の集合のコンテナであることを表すインターフェースです。
    /// </summary>
    public interface IStatementContainer : ICodeElementContainer
    {
        /// <summary>
        /// 指定した座標に位置する文を取得します。
        /// </summary>
        /// <param name="position">指定座標</param>
        /// <returns>文</returns>
        IStatement GetStatementFromPosition(IPositionComparer position);
    }

    /// <summary>
    /// 巡回対象になる最終要素であることを示すインターフェース
    /// </summary>
    public interface ITreatElement : ICodeElement
    {
        /// <summary>
        /// 要素の取扱法を定義
        /// </summary>
        /// <typeparam name="T">巡回時に利用するオブジェクト種類</typeparam>
        /// <param name="walker">汎用オブジェクト</param>
        /// <param name="namedElement">巡回時のパーツ情報</param>
        /// <returns>続行ならTrue</returns>
        bool Treat<T>(ICodeModelWalker<T> walker, T namedElement) where T : class;
    }

    /// <summary>
    /// 未知句であることを表すインターフェースです。
    /// </summary>
    public interface IUnknownToken : IToken
    {
        /// <summary>
        /// 変数であることのセット
        /// </summary>
        /// <param name="variable">変数配置先情報</param>
        void SetActualVariable(PVariable variable);

        /// <summary>
        /// 実際の配置先
        /// </summary>
        /// <param name="phrase">実際の配置</param>
        void SetActualPhrase(IPhrase phrase);

        /// <summary>
        /// 実際の配置場所
        /// </summary>
        IPhrase ActualPhrase { get; }
    }

    /// <summary>
    /// 補語を実行引数情報を含んで表現するインターフェースです。
    /// </summary>
    public interface IVariableParameter : TypeModel.IComplement, IProduireClass
    {
        /// <summary>
        /// 変数
        /// </summary>
        PArgVariable Variable { get; set; }
    }

    /// <summary>
    /// 変数を参照する句のインターフェースです。
    /// </summary>
    public interface IVariableToken : IToken, IAssignablePhrase
    {
        /// <summary>
        /// 参照する変数を取得します。
        /// </summary>
        PVariable Variable { get; }

    }

    /// <summary>
    /// 文の型の決まり方
    /// </summary>
    public enum TypingMode
    {
        /// <summary>
        /// 自動的に決められる
        /// </summary>
        Dynamic,
        /// <summary>
        /// 明示が必要なタイプ
        /// </summary>
        Static,
    }

    /// <summary>
    /// 変数の配置を表す列挙型
    /// </summary>
    public enum VariableKind
    {
        /// <summary>
        /// 変数として
        /// </summary>
        Field,
        /// <summary>
        /// 引数として
        /// </summary>
        Argument,
        /// <summary>
        /// ローカル変数として
        /// </summary>
        Local,
        /// <summary>
        /// 内部的に必要な変数
        /// </summary>
        Inner,
    }
    #endregion
}
