/*
 * Turns a parsed procedure prototype into a call expression and, for the statically resolved kind,
 * runs it. CreateCall asks the resolver for a match and then tries each kind in a fixed order:
 * static, dynamic for functions and receivers, null for base nouns, comparison, partial, and
 * dynamic again. The base class forwards text, range, verb and refactoring requests to the stored
 * prototype, and a sentence prototype receives a back-reference to the call.
 * StaticCallExpression.Execute builds the arguments, evaluates any leading expression, checks the
 * overload and binds a receiver. It then evaluates through the receiver's type and may swap in a
 * closer overload for that type.
 */
using App.Invocation;
using Parsing;
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torbetix.Ast
{
    /// <summary>
    /// 手順式を保持します。
    /// </summary>
    public abstract class ProcedureCallExpression : IExpressionPhrase, IVerbTokenOwner, IRefactorableElement, IItReferedPhrase, IHintProvider
    {
        #region フィールド
        /// <summary>
        /// プロトタイプ式を保持します。
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        protected readonly IPrototypeExpression protoExpr;

        /// <summary>
        /// 参照中の手順かどうかを表します。
        /// </summary>
        private bool isRefered = false;
        #endregion

        /// <summary>
        /// 句の種別を取得します。
        /// </summary>
        public abstract PhraseTypes PhraseType
        {
            get;
        }

        #region メソッド　定義:ProcedureCallExpression()初期化
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="protoExpr">プロトタイプ式</param>
        internal ProcedureCallExpression(IPrototypeExpression protoExpr)
        {
            // The back-reference is set inside the base constructor, so a sentence prototype
            // points at this call before the subclass constructor body runs.
            this.protoExpr = protoExpr;
            if (protoExpr is IPrototypeSentence)
            {
                (protoExpr as IPrototypeSentence).CallExpression = this;
            }
        }
        #endregion

        #region プロパティ　取得:sProcedureCallExpression(キャストしています==)
        /// <summary>
        /// プロトタイプ式インスタンスを取得します。
        /// </summary>
        public IPrototypeExpression Expression
        {
            get { return this.protoExpr; }
        }
        #endregion

        #region プロパティ　取得:VariableExpression
        /// <summary>
        /// <para>手順定義を取得します。</para>
        /// <para>※共通式は更新後の客観文法解析に定義されます。
        /// また、デバッグでの利用が発生する可能性があります。</para>
        /// </summary>
        public virtual 手順定義 MethodInfo
        {
            get
            {
                // Null in the base class; StaticCallExpression returns its resolved procedure.
                return null;
            }
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(対象外プロパティ)表示文字列
        /// <summary>
        /// テキスト表現を取得します。
        /// </summary>
        public string Text
        {
            get
            {
                return this.protoExpr.Text;
            }
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpressionBase(対象外プロパティ)補語/主文字列
        /// <summary>
        /// テキスト範囲を取得します。
        /// </summary>
        public CodeRange Range
        {
            get
            {
                return this.protoExpr.Range;
            }
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(対象外プロパティ)補語/主長
        /// <summary>
        /// テキスト長を取得します。
        /// </summary>
        public int TextLength
        {
            get
            {
                return this.protoExpr.TextLength;
            }
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(文字列)補語/主文字列
        /// <summary>
        /// 補語/主に置換文字列を取得します。
        /// </summary>
        /// <returns>補語/主の置換文字列</returns>
        public string ActualText
        {
            get
            {
                return this.protoExpr.ActualText;
            }
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(文字列)表示文字列
        /// <summary>
        /// 表示文字列を取得します。
        /// </summary>
        public string DisplayText
        {
            get
            {
                return this.protoExpr.DisplayText;
            }
        }
        #endregion

        #region メソッド　設定:ProcedureCallExpression(取得は対応コード等)GetPType
        /// <summary>
        /// 型定義を取得します。
        /// </summary>
        public virtual PType GetPType()
        {
            // A base call has no known result type.
            return null;
        }
        #endregion

        #region メソッド　設定:ProcedureCallExpression(設定==参照中の手順にする)参照する
        /// <summary>
        /// 参照中にします。
        /// </summary>
        public void SetRefered()
        {
            // One-way flag: nothing in this class resets it.
            this.isRefered = true;
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(参照中の手順==参照中の手順)参照する
        /// <summary>
        /// 参照中かどうかを取得します。
        /// </summary>
        public bool IsRefered
        {
            get { return this.isRefered; }
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(指定範囲==コード/エレメント) 特定の範囲のコードを検索する
        /// <summary>
        /// 指定範囲のコード要素を取得します。
        /// </summary>
        /// <param name="comp">位置情報</param>
        /// <returns>コード要素</returns>
        public ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            // Returns null when the position is outside the prototype's range. A container
            // prototype is searched for the innermost element; otherwise the verb token stands for
            // the whole call.
            if (!comp.Contains(this.protoExpr.Range))
            {
                return null;
            }
            else if (this.protoExpr is ICodeElementContainer)
            {
                return (this.protoExpr as ICodeElementContainer).GetElementFromPosition(comp);
            }
            else if (this.protoExpr != null)
            {
                return this.protoExpr.動詞字句;
            }
            return this.protoExpr;
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(句群==IPhrase[])句群
        /// <summary>
        /// 句群を取得します。
        /// </summary>
        public IPhrase[] Phrases
        {
            get
            {
                // A prototype that is not a phrase container is wrapped in a new one-element
                // array, so callers always receive an array.
                if (this.protoExpr is IPhraseContainer)
                {
                    return (this.protoExpr as IPhraseContainer).Phrases;
                }
                else
                {
                    return new IPhrase[] { this.protoExpr };
                }
            }
        }
        #endregion

        #region プロパティ　取得:ProcedureCallExpression(句）==動詞字句)プロトタイプ式の動詞字句
        /// <summary>
        /// プロトタイプ式の動詞字句を取得します。
        /// </summary>
        public 動詞字句 動詞字句
        {
            get { return this.protoExpr.動詞字句; }
        }
        #endregion

        #region プロパティ　取得:ProcedureCallExpression(動詞)プロトタイプ式の動詞語
        /// <summary>
        /// プロトタイプ式の動詞語を取得します。
        /// </summary>
        public 動詞語 PVerb
        {
            get
            {
                return this.protoExpr.PVerb;
            }
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(真偽値)改名/変更　(参照は新規変数名に変えます)
        /// <summary>
        /// 変更することができるかどうかを表示して、変更を行います。
        /// </summary>
        public bool Rename(INamedElement namedElement)
        {
            // False when the prototype is not refactorable; otherwise the prototype's own rename
            // result is returned.
            return this.protoExpr is IRefactorableElement && (this.protoExpr as IRefactorableElement).Rename(namedElement);
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(真偽値)変更　(参照は新規変数名に変えます)
        /// <summary>
        /// 変更することを行います。
        /// </summary>
        /// <param name="oldPhrase">変更される古い句</param>
        /// <param name="newPhrase">変更する新しい句</param>
        public void Replace(IPhrase oldPhrase, IPhrase newPhrase)
        {
            // A prototype that is not refactorable is left unchanged.
            if (this.protoExpr is IRefactorableElement)
            {
                (this.protoExpr as IRefactorableElement).Replace(oldPhrase, newPhrase);
            }
        }
        #endregion

        #region 識別子　取得:ProcedureCallExpressionEx(手順定義名)手順定義
        /// <summary>
        /// プロトタイプ式から呼び出し式を生成します。
        /// </summary>
        /// <param name="proto">手順とみなされたプロトタイプ</param>
        /// <param name="resolver">手順の解決に使う解決器</param>
        /// <returns>生成された呼び出し式</returns>
        internal static ProcedureCallExpression CreateCall(IPrototypeExpression proto, IProcedureResolver resolver)
        {
            MatchState resultState; Torbetix.TypeModel.手順定義 regedPInfo;
            // resultState is kept because the MissingOne case is checked only after every other
            // branch.
            resultState = resolver.MatchProcedure(proto, out regedPInfo);

            // A perfect match binds the procedure the resolver found.
            if (resultState == MatchState.PerfectMatch)
            {
                return new StaticCallExpression(regedPInfo, proto);
            }

            // FilterApplicable narrows the verb's overloads to those usable with this prototype;
            // if exactly one is left, it is bound statically as well.
            OverloadCollection overloads = proto.PVerb.Overloads.FilterApplicable(proto);
            if (overloads.Count == 1)
            {
                return new StaticCallExpression(overloads.FirstItem, proto);
            }

            // Several candidate functions leave the choice to run time, using the filtered
            // overloads.
            if (proto is FunctionCallPhrase) // 関数が複数ある場合
            {
                return new DynamicCallExpression(proto, overloads);
            }

            if (proto is レシーバ呼出句)
            {
                // A receiver call uses the phrase's own overload set instead of the filtered one.
                return new DynamicCallExpression(proto, (proto as レシーバ呼出句).Overloads);
            }

            if (proto is BaseNounPhrase)
            {
                // Base noun phrases produce no call expression, so the caller gets null.
                return null;
            }

            CompareCallExpression compare;
            // Comparison verbs are tried before the MissingOne check, so a comparison that lacks
            // an argument still becomes a CompareCallExpression.
            if (CreateCompareCallExpression(proto, overloads, out compare))
            {
                return compare;
            }

            if (resultState == MatchState.MissingOne)
            {
                // A match that lacks one argument becomes a partial call over the filtered
                // overloads.
                return new ParticalCallExpression(proto, overloads);
            }
            return new DynamicCallExpression(proto, overloads);
        }
        #endregion

        #region メソッド処理:ProcedureCallExpressionEx:比較動詞の最適化判定
        /// <summary>
        /// 比較動詞の最適化判定を実行します。
        /// </summary>
        /// <param name="proto">プロトタイプ式</param>
        /// <param name="overloads">オーバーロード群</param>
        /// <param name="compare">比較演算の呼び出し式</param>
        /// <returns>最適化した場合はtrue</returns>
        private static bool CreateCompareCallExpression(
            IPrototypeExpression proto, OverloadCollection overloads, out CompareCallExpression compare)
        {
            compare = null;
            // Only reserved verbs qualify. Each comparison verb maps its が phrase to the first
            // side and a second particle to the other side.
            if (proto.PVerb is 予約動詞語 == false)
            {
                return false;
            }
            ReservedVerbs verbType = (proto.PVerb as 予約動詞語).VerbType;

            IPhrase largePhrase, smallPhrase;
            bool lFound = false, sFound = false;
            if (verbType == ReservedVerbs.大きい || verbType == ReservedVerbs.小さい)
            {
                // Example: for 大きい or 小さい, the が phrase becomes largePhrase and the より phrase
                // becomes smallPhrase.
                lFound = proto.TryGetPhrase(PParticle.が, out largePhrase);
                sFound = proto.TryGetPhrase(PParticle.より, out smallPhrase);
            }
            else if (verbType == ReservedVerbs.満たす || verbType == ReservedVerbs.超える)
            {
                lFound = proto.TryGetPhrase(PParticle.が, out largePhrase);
                sFound = proto.TryGetPhrase(PParticle.を, out smallPhrase);
            }
            else if (verbType == ReservedVerbs.等しい)
            {
                lFound = proto.TryGetPhrase(PParticle.が, out largePhrase);
                sFound = proto.TryGetPhrase(PParticle.と, out smallPhrase);
            }
            else
            {
                // Any other reserved verb is not turned into a comparison.
                return false;
            }

            // A missing side falls back to the sentence's Former phrase, or to null for a
            // prototype that is not a sentence. If both sides are missing, both become the same
            // Former phrase.
            if (!lFound)
            {
                largePhrase = (proto is IPrototypeSentence) ? (proto as IPrototypeSentence).Former : null;
            }
            if (!sFound)
            {
                smallPhrase = (proto is IPrototypeSentence) ? (proto as IPrototypeSentence).Former : null;
            }
            compare = new CompareCallExpression(proto, largePhrase, smallPhrase, overloads);
            return true;
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpressionEx(対象外メソッド)ドキュメントHintのURL
        /// <summary>
        /// このオーバーロードのリファレンスURLを返します。
        /// </summary>
        /// <returns>オーバーロードのリファレンスURL</returns>
        public virtual string GetHintUrl()
        {
            // The base hint URL comes from the verb token.
            return this.protoExpr.動詞字句.ResolveVerbDocUrl();
        }
        #endregion
    }

    /// <summary>
    /// 静的呼び出し文を保持します。
    /// </summary>
    [種類("静的呼び出し文")]
    public sealed class StaticCallExpression : ProcedureCallExpression, IHintProvider
    {
        #region 識別子　取得:StaticCallExpressionEx(手順定義)手順定義
        /// <summary>
        /// 呼び出す手順定義を表します。
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private 手順定義 methodInfo;
        #endregion

        /// <summary>
        /// methodInfo is not readonly because Execute may replace it with an overload that better
        /// fits the receiver's runtime type.
        /// </summary>
        public StaticCallExpression(手順定義 methodInfo, IPrototypeExpression protoExpr)
            : base(protoExpr)
        {
            this.methodInfo = methodInfo;
        }

        #region メソッド　取得:StaticCallExpressionEx(ビルダー、指定したプロトタイプ==手順定義、プロトタイプ式)呼出し式を生成する
        /// <summary>
        /// 手順を呼び出して実行します。
        /// </summary>
        /// <param name="scope">実行中のスコープ</param>
        /// <param name="useRet">戻り値を使用するかどうか</param>
        /// <param name="value">呼び出しの結果</param>
        /// <returns>実行できた場合はtrue</returns>
        internal bool Execute(ScopeBase scope, bool useRet, out IProduireValue value)
        {

            // Using the result of a procedure that returns nothing is reported at this call and
            // fails before any argument is built.
            if (useRet && this.methodInfo.HasReturnValue == false)
            {
                scope.ReportErrorAt(this, new ProduireException(109, new object[] { this.methodInfo.GetDisplayString() }));
                value = null;
                return false;
            }

            var baseSentence = protoExpr.BaseSentence;
            // A null builder ends the call with false; nothing is reported at this point.
            var builder = ProcedureCallResolver.Create(protoExpr, scope);
            if (builder == null)
            {
                value = null;
                return false;
            }

            // When the sentence has a Former expression, it is evaluated first and stored as the
            // scope's current result, and then the builder executes. A failure at either step
            // stops the call.
            if (baseSentence != null && baseSentence.Former != null)
            {
                IProduireValue former;
                if (!scope.TryEvaluateInner(baseSentence.Former.Expression, out former))
                {
                    value = null;
                    return false;
                }
                scope.StoreResult(former);
                if (!builder.TryExecute())
                {
                    value = null;
                    return false;
                }
            }

            // A function-style phrase is accepted only where its result is used; as a standalone
            // statement it is reported and fails.
            if (!useRet && this.protoExpr is FunctionStyleBasePhrase)
            {
                scope.ReportMessageAt(this, "PRT-01", "関数式は手順呼出し文として指定できません。");
                value = null;
                return false;
            }

            // The chosen overload must accept the arguments the builder gathered.
            if (this.methodInfo.CanMatchWith(builder, false, scope) == false)
            {
                value = null;
                return false;
            }

            if (builder.GetReceiver() == null)
            {
                // Without an explicit receiver, the builder binds one suited to methodInfo, and a
                // failed bind stops the call.
                if (!builder.BindReceiverFor(methodInfo))
                {
                    value = null;
                    return false;
                }
            }

            var receiver = builder.GetReceiver();

            // 型の変更を試みる
            var fType = receiver.ProduireType;
            // When the receiver's type differs from the declaring type, overloads are matched
            // again against the receiver's type. Only a single match replaces methodInfo, and that
            // replacement persists for later executions of this expression.
            if (fType != this.methodInfo.DeclaringType)
            {
                List<手順定義> list = new List<手順定義>();
                fType.MatchOverloads(this.protoExpr, list, true);

                if (list.Count == 1)
                {
                    this.methodInfo = list[0];
                }
            }

            // The procedure is set after any replacement, so evaluation uses the overload chosen
            // for the receiver's type.
            builder.SetCurrentProcedure(methodInfo);

            value = fType.EvaluateSentence(receiver, builder);

            // A statement-style call stores its return value as the scope's result; a call with
            // useRet returns it through value instead.
            if (!useRet && methodInfo.HasReturnValue)
            {
                scope.StoreResult(value);
            }
            return true;
        }
        #endregion

        #region メソッド　取得:VariableExpression(ドット演算子式の型を取得する)
        /// <summary>
        /// ドット演算子式の型定義を取得します。
        /// </summary>
        /// <returns>ドット演算子式の型定義</returns>
        public override PType GetPType()
        {
            var verb = protoExpr.PVerb;

            IPhrase phrase;
            // For a create method whose を phrase is a type token, the result type is the named
            // type rather than the declared return type.
            if (
                methodInfo.IsCreateMethod
                && (this.protoExpr as IComplementOwner).TryGetPhrase(PParticle.Create("を"), out phrase)
                && phrase is 種類字句)
            {
                return phrase.GetPType();
            }

            // Falls back to the procedure's declared return type.
            if (methodInfo != null)
            {
                return methodInfo.ReturnValueType;
            }
            return null;
        }
        #endregion

        #region メソッド　取得:ProcedureCallExpression(手順定義)手順定義
        /// <summary>
        /// カスタム格助詞句が定義された手順定義を取得します。
        /// </summary>
        public override 手順定義 MethodInfo
        {
            get { return this.methodInfo; }
        }
        #endregion

        #region プロパティ　取得:StaticCallExpression
        /// <summary>
        /// 句の種別を取得します。
        /// </summary>
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.StaticCallExpression;
            }
        }
        #endregion

        #region メソッド　取得:StaticCallExpression(文字列)HintのURL
        /// <summary>
        /// このオーバーロードのリファレンスURLを返します。
        /// </summary>
        /// <returns>オーバーロードのリファレンスURL</returns>
        public override string GetHintUrl()
        {
            // Returns null when the declaring type has no documentation URL. Otherwise the anchor
            // is the verb name, or EndForm for a conjugated verb; for example, base "u" with
            // EndForm "e" gives "u#e".
            string url = methodInfo.DeclaringType.GetDocUrl();
            if (!string.IsNullOrEmpty(url))
            {
                string verbPart = this.protoExpr.PVerb.Name;
                if (this.protoExpr.PVerb is 活用動詞語)
                {
                    verbPart = (this.protoExpr.PVerb as 活用動詞語).EndForm;
                }
                return url + "#" + verbPart;
            }
            return null;
        }
        #endregion

        #region メソッド　取得 : 補助HINT表示 :文字列表現
        /// <summary>
        /// 文字列表現を取得します。
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            // Example: text T gives "T(StaticCallExpression)".
            return string.Format("{0}({1})", this.Text, this.GetType().Name);
        }
        #endregion
    }
}
