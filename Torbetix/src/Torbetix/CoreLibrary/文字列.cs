/*
 * Exposes script-level objects for Produire. These are wrappers over parsed sentences and phrases,
 * host information, a beep command, and the 文字列 value type with its string operations.
 * 句.FromPhrase picks a wrapper class for each AST phrase, and 文構造定義 and 条件句 call it to wrap their
 * children, passing their own scope along so that 評価 can later evaluate a phrase in that scope.
 * 文字列 holds one readonly string, and each of its operations returns a new string or value instead
 * of changing it. Most of its position arguments are one-based ordinals, which are turned into
 * zero-based .NET indexes before calling String methods.
 */
using Torbetix;
using Torbetix.TypeModel;
using Torbetix.Ast;
using System;
using System.Collections.Generic;
using App.Invocation;
using Parsing;

namespace Torbetix.CoreLibrary
{
	/// <summary>
	/// 文構造定義を直接操作するためのクラスです。SentenceをProduire内で直接操作できます。
	/// </summary>
	[非表示]
	public class 文構造定義 : 句 , IPhraseConvertible
	{
		/// <summary>
		/// The sentence whose phrases the members below read; SetPhrase replaces it.
		/// </summary>
		private Torbetix.Ast.Sentence _sentence;
		[除外]
		public void SetPhrase(IPhrase phrase, IScope scope)
		{
			// The as casts give null when the phrase is not a Sentence or the scope is not a
			// ScopeBase.
			_sentence = phrase as Torbetix.Ast.Sentence;
			_scope = scope as ScopeBase;
		}
		internal 文構造定義(Torbetix.Ast.Sentence phrase, IScope context)
			:base(phrase,context)
		{
			// The base constructor keeps the scope only as a ScopeBase; assigning context here
			// stores it as given, whatever its type.
			this._sentence = phrase;
			_scope = context;
		}

		/// <summary>
		/// このオブジェクトが示す文に含まれる全ての字句を取得する。
		/// </summary>
		[自分から]
		[手順名("字句一覧を","取得")]
		public 句[] 字句一覧を取得()
		{
			var phrases = _sentence.Phrases;
			return WrapPhrases(phrases);
		}
		/// <summary>
		/// Wraps each phrase through FromPhrase in the same scope, so the result has the same
		/// length and order as the input, and a null phrase becomes a null entry.
		/// </summary>
		internal 句[] WrapPhrases(IPhrase[] phrases)
		{
			var result = new 句[phrases.Length];
			for(int i = 0; i < phrases.Length;i++)
			{
				result[i] = FromPhrase(phrases[i] , _scope);
			}
			return result;
		}
		/// <summary>
		/// このオブジェクトが示す文から指定した助詞の付いた字句を取得する。
		/// </summary>
		[自分から]
		[手順名("字句を","取得")]
		public 句[] 字句を取得する([助詞("について")]string 助詞)
		{
			// Keeps only complement phrases whose particle text equals 助詞 exactly, and wraps their
			// expression rather than the complement with its particle; phrases of other kinds are
			// skipped.
			var result = new List<句>();
			var phrases = _sentence.Phrases;
			for(int i = 0; i < phrases.Length;i++)
			{
				if(phrases[i] is 実補語句)
				{
					var josi = phrases[i] as 実補語句;
					if( josi.Particle.ActualText == 助詞)
					{
						result.Add(句.FromPhrase(josi.Expression ,_scope));
					}
				}
			}
			return result.ToArray();
		}
		/// <summary>
		/// この文で使われている動詞
		/// </summary>
		public string 動詞 => _sentence.VerbPhrase.ActualText;
	}

	/// <summary>
	/// プロデル文の構造をここから直接操作できます。
	/// </summary>
	[種類(
		DocUrl = "/core/reflection/defsentence.htm"
	)]
	[非表示]
	public class プロデル文構造 : 文構造定義
	{
		internal プロデル文構造(Torbetix.Ast.Sentence phrase, IScope context) : base(phrase, context)
		{
		}
	}
	/// <summary>
	/// 文の部品です。式とも呼べます。
	/// </summary>
	public class 句 : IProduireClass
	{
		private IPhrase _phrase;
		/// <summary>
		/// Protected so that subclasses can wrap their child phrases in the same scope.
		/// </summary>
		protected IScope _scope;
		internal 句(IPhrase phrase, IScope scope)
		{
			_phrase = phrase;
			// A scope that is not a ScopeBase is stored as null.
			_scope = scope as ScopeBase;
		}
		/// <summary>
		/// 式の内容
		/// </summary>
		[非表示]
		public string 内容
		{
			get
			{
				return _phrase.ActualText;
			}
		}
		/// <summary>
		/// 式の中のソース（コメント、字下げ付き）
		/// </summary>
		[非表示]
		public string ソース
		{
			get
			{
				return _phrase.Text;
			}
		}

		[自分を]
		public object 評価()
		{
			// The Boolean result of TryEvaluateAs is ignored, so the caller gets whatever value
			// the call wrote to result.
			var scope = (ScopeBase)_scope;
			object result;
			scope.TryEvaluateAs<object>(_phrase, out result);
			return result;
		}


		internal static 句 FromPhrase(IPhrase phrase , IScope scope)
		{
			// A null phrase maps to null, so callers can wrap optional children without checking
			// first.
			if(phrase == null)return null;
			// The tests run in order, so a phrase that is a condition is wrapped as 条件句 even if it
			// also matches a later test.
			if(phrase is IConditionPhrase)
			{
				return new 条件句(phrase as IConditionPhrase , scope);
			}
			else if(phrase is Torbetix.Ast.文字列定数句 || phrase is Torbetix.Ast.連結文字列句)
			{
				return new 文字列句(phrase , scope);
			}
			else if(phrase is ProcedureCallExpression)
			{
				// A procedure-call expression is not wrapped itself; its inner expression is
				// wrapped recursively, so the caller gets the wrapper type of that inner
				// expression.
				return FromPhrase((phrase as ProcedureCallExpression).Expression , scope);
			}
			else if(phrase is Sentence)
			{
				return new 文構造定義(phrase as Sentence , scope);
			}
			else
			{
				return new 句(phrase , scope);
			}
		}
	}
	/// <summary>
	/// 文字列の句の構造に対し、直接操作できます。
	/// </summary>
	public class 文字列句 : 句
	{
		internal 文字列句(IPhrase phrase, IScope scope) : base(phrase, scope)
		{
		}
	}
	/// <summary>
	/// 条件句の構造を直接操作できます。
	/// </summary>
	public class 条件句 : 句
	{
		private IConditionPhrase _cond;
		internal 条件句(IConditionPhrase phrase, IScope scope) : base(phrase, scope)
		{
			_cond = phrase;
		}
		/// <summary>
		/// この条件文に含まれる項目全ての配列を取得します。
		/// </summary>
		public 句[] 一覧
		{
			get
			{
				// Each element of Formula is wrapped in this object's scope; null elements stay
				// null.
				var formula = _cond.Formula;
				句[] result = new 句[formula.Length];
				for(int i = 0;i < result.Length;i++)
				{
					result[i] = 句.FromPhrase(formula[i] , _scope);
				}
				return result;
			}
		}
	}
	/// <summary>
	/// Produireのイベントが発生した時に渡される情報です。
	/// </summary>
	public class イベント情報 : ProduireEventArgs , IProduireClass
	{

	}
	/// <summary>
	/// このオブジェクトを使えば記述中の環境を取得できます。
	/// </summary>
	[説明("現在実行中のプロデルに関する情報を取得することができるオブジェクトです。")]
	[種類("プロデル",
		DocUrl = "/core/produire.htm"
	)]
	public class プロデル : IProduireStaticClass, IProduireClass, ISetHost
	{
		/// <summary>
		/// セキュリティの設定を定義する列挙体です。
		/// </summary>
		[列挙体(typeof(RequireActions))]
		public enum セキュリティenum
		{
			/// <summary>
			/// 無効
			/// </summary>
			無効 = 0,
			/// <summary>
			/// ファイル操作
			/// </summary>
			ファイル操作 = 1,
			/// <summary>
			/// システム制御
			/// </summary>
			システム制御 = 2,
			/// <summary>
			/// プラグイン拡張
			/// </summary>
			プラグイン拡張 = 4,
			/// <summary>
			/// ネットワーク
			/// </summary>
			ネットワーク = 8,
		}

		/// <summary>
		/// Set by SetHost.
		/// </summary>
		private ScriptEngine _ownerEngine;

		/// <summary>
		/// Produireのバージョン
		/// </summary>
		[設定項目]
		public string バージョン
		{
			get
			{
				return ScriptEngine.Version;
			}
		}
		/// <summary>
		/// .Net class Libraryのバージョン
		/// </summary>
		[設定項目]
		public string ランタイムバージョン
		{
			get
			{
				return System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion();
			}
		}

		public void SetHost(IreHost host)
		{
			// A host that is not a ScriptEngine leaves the field null.
			_ownerEngine = host as ScriptEngine;
		}
	}
	/// <summary>
	/// ビープ音を再生するようの命令です。
	/// </summary>
	[Torbetix.種類(
		DocUrl = ("/core/beep.htm")
		)]
	[説明("効果音の再生を行います。")]
	public class ビープ音 : IProduireStaticClass, IProduireClass
	{
		/// <summary>
		/// ビープ音を鳴らします。引数に周波数と長さを指定してください。
		/// </summary>
		[自分("として")]
		public void 鳴らす([を] Int32 周波数, [だけ] Int32 長さ)
		{
			// Console.Beep takes the frequency in hertz and the duration in milliseconds.
			Console.Beep(周波数, 長さ);
		}
	}


	[対応型(typeof(IProduireValue))]
	public class 基本物 : ClassWarpper<IProduireValue>
	{
		
	}
	/// <summary>
	/// プロデル文字列オブジェクト。文字列に関する操作するものはここにまとめられています。
	/// </summary>
	[対応型(typeof(String))]
	[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/string.htm")]
	public struct 文字列 : IProduireValue , IPConvertable, IPPrimitive , IPValueType , IProduireClass , IPComparable , IPStringConvertable , IComparable
	{
		/// <summary>
		/// 文字列
		/// </summary>
		internal static readonly PType ProduireStringType = PluginManager.GetProduireType(typeof(文字列));

		private readonly string _text;
		public 文字列(string value)
		{
			// A null argument is replaced with an empty string, so members built through these
			// constructors can call string methods on _text.
			if(value == null)
				value = "";
			
			_text = value;
		}
		public 文字列(IPhrase phrase)
			:this(phrase.ActualText)
		{

		}
		/// <summary>
		/// 文字がいくつ含まれるか調べます
		/// </summary>
		[自分から]
		[名詞手順("個数", "いくつ")]
		[説明("指定した文字が何回含まれるか調べます")]
		public int 個数([既定]string 探す文字)
		{
			// 個数 and 数える both delegate to StringUtils.HowMany and differ only in how a script
			// phrases the call.
			return StringUtils.HowMany(_text, 探す文字);
		}
		/// <summary>
		/// 指定した文字が何回含まれるか調べます
		/// </summary>
		[自分から]
		[動詞("数える", 省略形 = "数え")]
		public int 数える([を]string キーワード)
		{
			return StringUtils.HowMany(_text, キーワード);
		}
		/// <summary>
		/// 指定した文字を削除します
		/// </summary>
		[自分から]
		[動詞("削除")]
		public string 削除([を] string キーワード)
		{
			// Removes every occurrence by replacing it with an empty string, so "aXbX" with "X"
			// gives "ab".
			return _text.Replace(キーワード, "");
		}
		/// <summary>
		/// 文字列から特定の文字数消去します。
		/// </summary>
		[動詞("消す")]
		public string 方向から文字だけ消す(
			[自分連体詞("から")]取り出し方向 方向 , 
			[助数詞("文字", "だけ")]int 文字数)
		{
			// Any direction other than 先頭 is treated as the end; the next overload has the same
			// logic with a different argument form.
			if (方向 == 取り出し方向.先頭)
				return 先頭から消す(文字数);
			else
				return 末尾から消す(文字数);
		}
		/// <summary>
		/// 文字列から特定の文字数消去します。
		/// </summary>
		[動詞("消す")]
		public string 方向から消す(
			[自分連体詞("から")]取り出し方向 方向,
			[文字]int 文字数)
		{
			if (方向 == 取り出し方向.先頭)
				return 先頭から消す(文字数);
			else
				return 末尾から消す(文字数);
		}
		/// <summary>
		/// 文字列から先頭から特定の文字数消去します。
		/// </summary>
		[自分("から")]
		[手順名("先頭から", "消す")]
		public string 先頭から消す([文字]int 文字数)
		{
			// Valid counts run from 0 to the length inclusive; for "abcdef", 2 gives "cdef" and 6
			// gives "".
			if (文字数 > _text.Length)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			if(文字数 < 0)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			return _text.Substring(文字数);
		}
		/// <summary>
		/// 文字列から末尾から特定の文字数消去します。
		/// </summary>
		[自分("から")]
		[手順名("末尾から", "消す")]
		public string 末尾から消す([文字]int 文字数)
		{
			if (文字数 > _text.Length)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			if(文字数 < 0)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			// Keeps the first Length minus 文字数 characters, so "abcdef" with 2 gives "abcd".
			return _text.Substring(0 , _text.Length - 文字数);
		}
		/// <summary>
		/// 文字列から特定の文字数消去します。
		/// </summary>
		[動詞("消す")]
		public string 消す([自分序数詞("文字", "から")]int 開始位置, [文字]int 文字数)
		{
			// 開始位置 is one-based, and a count of -1 means up to the end. For "abcdef", start 3 and
			// count 2 give "ab" + "ef" = "abef"; with -1 the count becomes 6-3+1 = 4, giving "ab".
			if (開始位置 < 1)
				throw new ProduireException(PErrors.範囲外, "文字数", 開始位置);
			if (文字数 == -1)
				文字数 = _text.Length - 開始位置 + 1;
			if (文字数 < 0)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			// A start past the end moves to the last character with a count of zero, so the text
			// comes back unchanged: for "abcdef" and start 8, Substring(0,5) + Substring(5) is
			// "abcdef".
			if (開始位置 > _text.Length)
			{
				開始位置 = _text.Length;
				文字数 = 0;
			}
			// The clamp applies when the count runs past the end from the start position, so the
			// deletion stops at the last character.
			if (文字数 > _text.Length - 開始位置 + 1)
				文字数 = _text.Length - 開始位置 + 1;
			return _text.Substring(0, 開始位置 - 1) + _text.Substring(開始位置 + 文字数 - 1);
		}
		/// <summary>
		/// 文字列の両詰めスペースを削除します。
		/// </summary>
		[自分から]
		[手順名("スペースを", "消す")]
		public string スペースを消す()
		{
			// Trim removes leading and trailing Unicode white space, not only the space character;
			// 両スペースを消す below is an identical alias.
			return _text.Trim();
		}
		/// <summary>
		/// 文字列の両詰めスペースを削除します。
		/// </summary>
		[自分から]
		[手順名("両スペースを", "消す")]
		public string 両スペースを消す()
		{
			return _text.Trim();
		}
		/// <summary>
		/// 文字列の先頭のスペースを削除します。
		/// </summary>
		[自分から]
		[手順名("左スペースを", "消す")]
		public string 左スペースを消す()
		{
			return _text.TrimStart();
		}
		/// <summary>
		/// 文字列の末尾のスペースを削除します。
		/// </summary>
		[自分から]
		[手順名("右スペースを", "消す")]
		public string 右スペースを消す()
		{
			return _text.TrimEnd();
		}
		/// <summary>
		/// 後ろから探します
		/// </summary>
		[補語("後ろから")]
		[動詞("探す", "検索")]
		public int 後ろから探す2([を] string キーワード, [自分序数詞("文字", "から")][省略(-1)]int 開始位置)
		{
			// The default -1 becomes the text length. Adding 1 turns the zero-based index into a
			// one-based position, and a miss gives 0.
			if (開始位置 == -1) 開始位置 = _text.Length;
			return _text.LastIndexOf(キーワード, 開始位置) + 1;
		}
		/// <summary>
		/// 後ろから探します
		/// </summary>
		[自分から]
		[補語("前方向へ")]
		[動詞("探す", "検索")]
		public int 前方向へ探す([を] string キーワード)
		{
			// Gives the one-based position of the last occurrence, or 0 when there is none;
			// "abcabc" with "b" gives 5.
			return _text.LastIndexOf(キーワード) + 1;
		}
		/// <summary>
		/// 後ろから探します
		/// </summary>
		[補語("前方向へ")]
		[動詞("探す", "検索")]
		public int 前方向へ探す(
			[自分序数詞("文字", "から")]int 開始位置,
			[を] string キーワード,
			[ビルド] int rev
			)
		{
			// When rev exceeds 1313, a positive 開始位置 is decremented, so it is taken as a one-based
			// ordinal; otherwise it is passed to LastIndexOf unchanged as a zero-based index.
			if(rev > 1313)
			{
				if (開始位置 > 0)
					開始位置--;
			}
			return _text.LastIndexOf(キーワード, 開始位置) + 1;
		}
		/// <summary>
		/// 前から探します
		/// </summary>
		[自分から]
		[動詞("探す", "検索")]
		public int 探す([を] string キーワード)
		{
			// Gives the one-based position of the first occurrence, or 0 when there is none;
			// "abcabc" with "c" gives 3.
			return _text.IndexOf(キーワード) + 1;
		}
		/// <summary>
		/// 前から探します
		/// </summary>
		[動詞("探す", "検索")]
		public int 探す(
			[自分序数詞("文字", "から")]int 開始位置,
			[を] string キーワード, 
			[ビルド]int rev
			)
		{
			// The same rev rule as 前方向へ探す: for "abcabc", start 2 and "c" with rev above 1313, the
			// index becomes 1, IndexOf gives 2, and the method returns 3.
			if (rev > 1313)
			{
				if (開始位置 > 0)
					開始位置--;
			}
			return _text.IndexOf(キーワード, 開始位置) + 1;
		}
		/// <summary>
		/// 指定した文字を含む文字の位置を配列で帰します
		/// </summary>
		[動詞("一括検索")]
		public int[] 一括検索(
			[を]string 内容, 
			[で]string キーワード, 
			[自分序数詞("文字","から")][省略(-1)]int 開始位置)
		{
			// Searches the 内容 argument, not this string, and records zero-based positions without
			// adding 1. The default -1 makes the first search start at index 0.
			var values = new List<int>();
			var pos = 開始位置;
			while(true)
			{
				// Advancing only one character past each match records overlapping matches too:
				// "abab" with "b" gives [1,3], and "aaa" with "aa" gives [0,1].
				pos = 内容.IndexOf(キーワード, pos + 1);
				if (pos == -1)
					break;
				values.Add(pos);
			}
			return values.ToArray();
		}
		/// <summary>
		/// 左から指定した文字分だけ切り取って帰します。
		/// </summary>
		[名詞手順("分だけ")]
		public string 分だけ([助詞("文字")]int 文字数)
		{
			// A count above the length throws here, while a count equal to the length returns the
			// whole text.
			if (文字数 > _text.Length)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			return _text.Substring(0, 文字数);
		}
		/// <summary>
		/// 指定した文字から文字列を後ろまで取り出す
		/// </summary>
		[名詞手順("以降")]
		public string 以降([自分序数詞("文字", "の")]int 開始文字位置)
		{
			// A start one past the end yields an empty string instead of throwing, so "abc" with 4
			// gives "", and with 2 gives "bc".
			if (_text.Length + 1 == 開始文字位置)
				return "";
			if (開始文字位置 < 1 || 開始文字位置 > _text.Length)
				throw new ProduireException(PErrors.範囲外, "文字数", 開始文字位置);
			return _text.Substring(開始文字位置 - 1);
		}
		/// <summary>
		/// 左から指定した文字だけ取り出して帰します
		/// </summary>
		[説明("文字から指定した文字だけ取り出します")]
		[自分("から")]
		[手順名("先頭から", "取り出す")]
		public string 先頭から取り出す([文字]int 文字数)
		{
			// Unlike 分だけ, an oversized count is clamped, so "abc" with 5 gives "abc".
			if (文字数 > _text.Length)
				文字数 = _text.Length;
			if (文字数 < 0)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			return _text.Substring(0, 文字数);
		}
		/// <summary>
		/// 右から指定した文字だけ取り出して帰します
		/// </summary>
		[説明("文字から指定した文字だけ取り出します")]
		[自分("から")]
		[手順名("末尾から", "取り出す")]
		public string 末尾から取り出す([文字]int 文字数)
		{
			// The start is clamped to zero so that a count above the length returns the whole
			// text; "abcdef" with 2 starts at index 4 and gives "ef". A negative count throws
			// before Substring runs.
			var start = _text.Length - 文字数;
			if (start < 0)
				start = 0;
			if (文字数 < 0)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			return _text.Substring(start);
		}
		/// <summary>
		/// 今いる位置から指定した文字だけ取り出して帰します
		/// </summary>
		[説明("文字から指定した文字だけ取り出します")]
		[手順名("取り出す")]
		public string 方向から文字だけ取り出す(
			[自分連体詞("から")]取り出し方向 方向, 
			[助数詞("文字", "だけ")]int 文字数)
		{
			// Any direction other than 先頭 takes characters from the end.
			if (方向 == 取り出し方向.先頭)
				return 先頭から取り出す(文字数);
			else
				return 末尾から取り出す(文字数);
		}
		/// <summary>
		/// 今いる位置から指定した文字だけ取り出して帰します
		/// </summary>
		[説明("文字から指定した文字だけ取り出します")]
		[手順名("取り出す")]
		public string 方向から取り出す([自分連体詞("から")]取り出し方向 方向,
			[文字]int 文字数)
		{
			if (方向 == 取り出し方向.先頭)
				return 先頭から取り出す(文字数);
			else
				return 末尾から取り出す(文字数);
		}
		/// <summary>
		/// 指定した文字から指定した文字だけ取り出して帰します
		/// </summary>
		[説明("文字から指定した文字だけ取り出します")]
		[動詞("取り出す")]
		public string 取り出す([自分序数詞("文字", "から")]int 開始位置,
			[文字][省略(-1)]int 文字数)
		{
			// Example for "abcdef": start 2 and count 3 give "bcd"; start 5 and count 2 hit the
			// clamp because 5+2 > 6, which recomputes the count as 6-5+1 = 2 and gives "ef".
			if (開始位置 < 1)
				throw new ProduireException(PErrors.範囲外, "文字数", 開始位置);
			if (文字数 == -1)
				文字数 = _text.Length - 開始位置 + 1;
			if (文字数 < 0)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			if (開始位置 + 文字数 > _text.Length)
				文字数 = _text.Length - 開始位置 + 1;
			return _text.Substring(開始位置 - 1, 文字数);
		}
		/// <summary>
		/// 指定した文字から指定した文字だけ取り出し、他の文字に置き換えて帰します
		/// </summary>
		[説明("文字から指定した文字の部分を別の文字列に取り替えます")]
		[動詞("取り替える")]
		public string 取り替える(
			[自分序数詞("文字", "から")]int 開始位置,
			[文字]int 文字数,
			[へ]string 置換後)
		{
			// Uses the same bounds rules as 取り出す. For "abcdef", start 2, count 3 and "X" give "a"
			// + "X" + "ef" = "aXef".
			if (開始位置 < 1)
				throw new ProduireException(PErrors.範囲外, "文字数", 開始位置);
			if (文字数 == -1)
				文字数 = _text.Length - 開始位置 + 1;
			if (文字数 < 0)
				throw new ProduireException(PErrors.範囲外, "文字数", 文字数);
			if (開始位置 + 文字数 > _text.Length)
				文字数 = _text.Length - 開始位置 + 1;
			return _text.Substring(0 , 開始位置 - 1) + 置換後 + _text.Substring(開始位置 - 1 + 文字数);
		}
		/// <summary>
		/// 文字列の中から開始文字と終端文字で囲まれている文字を抽出する
		/// </summary>
		[説明("文字から指定した文字だけ取り出します")]
		[自分で]
		[手順名("抽出する")]
		public string[] 抽出する([から]string 開始タグ,
			[まで]string 終了タグ)
		{
			var list = new List<string>();

			// Tag searches ignore case under the current culture, so a start tag "<b>" also
			// matches "<B>".
			var pos = _text.IndexOf(開始タグ , StringComparison.CurrentCultureIgnoreCase);
			while (pos != -1)
			{
				var valuePos = pos + 開始タグ.Length;
				var endPos = _text.IndexOf(終了タグ, valuePos, StringComparison.CurrentCultureIgnoreCase);
				// A start tag with no end tag after it ends the scan, and the values found so far
				// are kept.
				if (endPos == -1)
					break;
				var value = _text.Substring(valuePos, endPos - valuePos);
				list.Add(value);

				// The next start tag is looked for after the end tag, so "<b>x</b><b>y</b>" with
				// "<b>" and "</b>" gives ["x","y"].
				pos = _text.IndexOf(開始タグ, endPos + 終了タグ.Length, StringComparison.CurrentCultureIgnoreCase);
			}
			return list.ToArray();
		}
		/// <summary>
		/// 文字列に指定した文字を加えます
		/// </summary>
		[自分へ]
		[動詞("加える")]
		public string 加える([を] string 内容)
		{
			return _text + 内容;
		}
		/// <summary>
		/// 文字列に指定した文字を加えます
		/// </summary>
		[動詞("加える")]
		public string 方向から加える([自分連体詞("へ")]取り出し方向 方向,
			[を] string 内容)
		{
			// 先頭 prepends the text; any other direction appends it.
			if (方向 == 取り出し方向.先頭)
				return 先頭に加える(内容);
			else
				return 末尾に加える(内容);
		}
		/// <summary>
		/// 文字列に指定した文字を加えます
		/// </summary>
		[自分("へ")]
		[補語("先頭に")]
		[手順("加える")]
		public string 先頭に加える([を] string 内容)
		{
			return 内容 + _text;
		}
		/// <summary>
		/// 文字列に指定した文字を加えます
		/// </summary>
		[自分("へ")]
		[補語("末尾に")]
		[手順("加える")]
		public string 末尾に加える([を] string 内容)
		{
			return _text + 内容;
		}
		/// <summary>
		/// 指定した位置に指定した文字を挿入する
		/// </summary>
		[動詞("挟む" , "挿入")]
		public string 挿入([を]string 内容 , [自分序数詞("文字" , "へ")][省略(-1)]int 挿入位置)
		{
			var sb = new System.Text.StringBuilder(_text);
			// Valid positions are 1 to length+1, or -1 to append. For "abc" and "X", 2 gives
			// "aXbc" and 4 gives "abcX"; any other value throws.
			if (挿入位置 > sb.Length + 1)
				throw new ProduireException(PErrors.範囲外, "文字数", 挿入位置);
			if (挿入位置 != -1 && 挿入位置 < 1)
				throw new ProduireException(PErrors.範囲外, "文字数", 挿入位置);
			if (挿入位置 != -1)
				sb.Insert(挿入位置 - 1 , 内容);
			else
				sb.Append(内容);
			return sb.ToString();
		}
		/// <summary>
		/// 指定した位置に指定した文字を挿入する
		/// </summary>
		[動詞("挟む" , "挿入")]
		public string 挿入2([を]string 内容 , [へ][省略(-1)]int 挿入位置)
		{
			// Differs from 挿入 only in the particle that marks the position.
			return 挿入(内容 , 挿入位置);
		}
		/// <summary>
		/// 文字列内に含まれている文字を指定した文字に置き換えます
		/// </summary>
		[説明("文字に含まれる特定の文字を指定した文字へ置き換えます")]
		[自分から]
		[動詞("置換", "置き換える")]
		public string 置換([を]string 置換文字, [へ]string 置換後)
		{
			// A null or empty search text is rejected up front, because String.Replace throws on
			// an empty old value.
			if (String.IsNullOrEmpty(置換文字))
				throw new ProduireException("探す文字が指定されていません。");

			return _text.Replace(置換文字, 置換後);
		}
		/// <summary>
		/// 文字列内に含まれている文字を指定した文字に置き換えます
		/// </summary>
		[説明("文字に含まれる特定の文字を指定した文字へ置き換えます")]
		[自分で]
		[動詞("置換", "置き換える")]
		public string で置換([を]string 置換文字, [へ]string 置換後)
		{
			if (String.IsNullOrEmpty(置換文字))
				throw new ProduireException("探す文字が指定されていません。");

			return _text.Replace(置換文字, 置換後);
		}
		/// <summary>
		/// 指定した文字から始まっているか調べるメソッド
		/// </summary>
		[自分が]
		[動詞("始まる")]
		public bool 始まる([で]string キーワード)
		{
			// StartsWith, EndsWith and IndexOf with a string argument compare under the current
			// culture.
			return _text.StartsWith(キーワード);
		}
		/// <summary>
		/// 指定した文字で終わっているか調べるメソッド
		/// </summary>
		[自分が]
		[動詞("終わる")]
		public bool 終わる([で]string キーワード)
		{
			return _text.EndsWith(キーワード);
		}
		/// <summary>
		/// 指定した文字が含まれているかどうかしらべるメソッド
		/// </summary>
		[自分が]
		[動詞("含む")]
		public bool 含む([を]string キーワード)
		{
			return _text.IndexOf(キーワード) != -1;
		}
		/// <summary>
		/// 指定した文字を指定した文字で囲むメソッド
		/// </summary>
		[自分を]
		[動詞("囲む", よみ = "かこむ")]
		public string 囲む([と]string 前, [で]string 後)
		{
			return 前 + _text + 後;
		}
		/// <summary>
		/// ローマ字に変換する。
		/// </summary>
		[自分("の")]
		[名詞手順("ローマ字")]
		public string ローマ字()
		{
			return NamingComparer.ToRoman(内容);
		}
		/// <summary>
		/// 書式の埋め込み箇所を指定した値で埋めるメソッド
		/// </summary>
		[自分を]
		[動詞("埋める")]
		public string 埋める([で]Object[] 値一覧)
		{
			// Uses composite formatting, so "{0}と{1}" with [1, 2] gives "1と2"; a placeholder index
			// beyond the array makes String.Format throw a FormatException.
			return String.Format(_text, 値一覧);
		}
		/// <summary>
		/// 文字列を区切り配列化します
		/// </summary>
		[説明("文字列を区切り配列化します")]
		[自分を]
		[動詞("配列化")]
		public 配列 配列化()
		{
			// The raw text is handed to the collection constructor, which does the parsing; the
			// same holds for 数列化, 辞書化 and テーブル化.
			return new 配列(_text);
		}
		/// <summary>
		/// 文字列を区切り数値配列化します
		/// </summary>
		[説明("文字列を区切り数値配列化します")]
		[自分を]
		[動詞("数列化")]
		public 配列<倍浮動小数> 数列化()
		{
			return new 配列<倍浮動小数>(_text);
		}
		/// <summary>
		/// 文字列を辞書変数化
		/// </summary>
		[説明("文字列を辞書化します")]
		[自分を]
		[動詞("辞書化")]
		public 辞書 辞書化()
		{
			return new 辞書(_text);
		}
		/// <summary>
		/// 文字列を区切り表配列化します
		/// </summary>
		[説明("文字列を区切り表配列化します")]
		[自分を]
		[動詞("テーブル化", "表配列化")]
		public 表配列 テーブル化()
		{
			return new 表配列(_text);
		}
		/// <summary>
		/// 文字列を指定した文字コードのバイナリにし、変数化します。
		/// </summary>
		[自分を]
		[動詞("バイナリ化")]
		[説明("バイナリ配列を返します")]
		public byte[] バイナリ化([で][省略]System.Text.Encoding 文字コード)
		{
			// When no encoding is given, the default is UTF-8 with the byte-order mark turned off.
			if (文字コード == null)
				文字コード = new System.Text.UTF8Encoding(false);

			return 文字コード.GetBytes(_text);
		}
		/// <summary>
		/// 文字数を取得
		/// </summary>
		[設定項目]
		public int 文字数 { get { return _text.Length; } }
		/// <summary>
		/// 文章中の文字を大文字にしたものを取得
		/// </summary>
		[設定項目]
		public string 大文字
		{
			// ToUpper and ToLower use the current culture's casing rules.
			get { return _text.ToUpper(); }
		}
		/// <summary>
		/// 文章中の文字を小文字にしたものを取得
		/// </summary>
		[設定項目]
		public string 小文字
		{
			get { return _text.ToLower(); }
		}
		/// <summary>
		/// 半角文字列を全角文字列に変換する。
		/// </summary>
		[設定項目]
		public string 全角
		{
			get { return StringUtils.ToWide(_text); }
		}
		/// <summary>
		/// 全角文字列を半角文字列に変換する。
		/// </summary>
		[設定項目]
		public string 半角
		{
			get { return StringUtils.ToHalf(_text); }

		}
		/// <summary>
		/// 半角文字列を全角カタカナ文字に変換する。
		/// </summary>
		[設定項目]
		public string カタカナ
		{
			get { return StringUtils.ConvertToWideKatakana(_text); }
		}
		/// <summary>
		/// 全角カタカナ文字列をひらがな文字列に変換する。
		/// </summary>
		[設定項目]
		public string ひらがな
		{
			get { return StringUtils.ConvertToHiragana(_text); }
		}
		/// <summary>
		/// 先頭の文字の文字番号です。
		/// </summary>
		[設定項目]
		public int 文字番号
		{
			get
			{
				// An empty string gives 0; otherwise the result is the UTF-16 code unit of the
				// first character, so "A" gives 65.
				if (_text.Length == 0)
					return 0;
				return _text[0];
			}
		}
		/// <summary>
		/// 得られる文字列の内容です。
		/// </summary>
		[設定項目]
		public string 内容
		{
			get
			{
				return _text;
			}
		}

		/// <summary>
		/// 指定した位置にある文字を取得
		/// </summary>
		/// <param name="ordinal"></param>
		/// <returns></returns>
		[設定項目]
		public char this[文字目 ordinal]
		{
			get
			{
				// The ordinal is one-based, so for "abc" ordinal 1 gives 'a' and ordinal 4 throws.
				var _index = ordinal.Index;
				if(_index < 1 || _index > _text.Length)
					throw new ProduireException(PErrors.範囲外, "文字数", _index);
				return _text[_index-1];
			}
		}

		public bool ToManagedValue(Type managedType, out object result)
		{
			// No target type, object and string all receive the raw text.
			if(managedType == null || managedType == WKTypes.Object || managedType == WKTypes.String)
			{
				result = _text;
			}
			else if(managedType == typeof(Char))
			{
				// Only the first character is converted.
				result = _text[0];
			}
			else if(managedType == WKTypes.Double)
			{
				// Text that StringNumber accepts goes through its converter. Otherwise TryParse
				// leaves 0 on failure, so non-numeric text becomes 0; the Int and Long branches
				// follow the same pattern.
				if(StringNumber.IsNumeric(_text))
					result = StringNumber.ToDouble(_text);
				else
				{
					double output;
					Double.TryParse(_text , out output);
					result = output;
				}
			}
			else if(managedType == WKTypes.Int)
			{
				if(StringNumber.IsNumeric(_text))
					result = StringNumber.ToInt(_text);
				else
				{
					int output;
					Int32.TryParse(_text , out output);
					result = output;
				}
			}
			else if(managedType == WKTypes.Long)
			{
				if(StringNumber.IsNumeric(_text))
					result = StringNumber.ToLong(_text);
				else
				{
					long output;
					Int64.TryParse(_text , out output);
					result = output;
				}
			}
			else if(managedType == WKTypes.Boolean)
			{
				// Only recognised boolean words are converted through 真偽値; any other text becomes
				// false.
				if(KanaHelper.IsBooleanWord(_text))
					result = 真偽値.GetInstance(_text).boolValue;
				else
					result = false;
			}
			else if(WKTypes.配列形.IsAssignableFrom(managedType) == true)
			{
				result = SplitToArray();
			}
			else if(managedType == WKTypes.ArrayInt)
			{
				// Splits with StringUtils.SplitComma and converts each piece with
				// StringNumber.ToInt.
				var sp = StringUtils.SplitComma(_text);
				int[] result2 = new int[sp.Length];
				for(int i = 0;i < sp.Length;i++)
				{
					result2[i] = StringNumber.ToInt(sp[i]);
				}
				result = result2;
			}
			else if(managedType.IsEnum)
			{
				result = PConverter.EnumFromString(managedType , _text);
			}
			else
			{
				// Returning false tells the caller that no conversion exists for this type.
				result = null;
				return false;
			}
			return true;
		}
		internal 配列 SplitToArray()
		{
			// Splits on both the ASCII comma and the ideographic comma, so "a,b、c" gives three
			// items, and empty pieces are kept.
			object[] items = _text.Split(new char[] { ',', '、' });
			return new 配列(items);
		}
		bool IPComparable.Compare(IPValueType value, OperatorTypes type)
		{
			// A null value compares false for every operator, including NotEqual.
			if(value == null)
			{
				return false;
			}
			var left = _text;
			// The cast requires the value to be a 文字列. Ordering uses String.CompareTo, which
			// compares under the current culture.
			var right = ((文字列)value)._text;
			switch(type)
			{
				case OperatorTypes.Equal: return left == right;
				case OperatorTypes.NotEqual: return left != right;
				case OperatorTypes.LargerThan: return left.CompareTo(right) > 0;
				case OperatorTypes.LargerEqual: return left.CompareTo(right) >= 0;
				case OperatorTypes.SmallerThan: return left.CompareTo(right) < 0;
				case OperatorTypes.SmallEqual: return left.CompareTo(right) <= 0;
				default: throw new ProduireException("文字列では比較できません。");
			}
		}

		/// <summary>
		/// ある文字と今の文字を比較します。
		/// </summary>
		public int Compare([と]IPPrimitive value)
		{
			// Compares against the 内容 of any primitive value, under the current culture.
			return _text.CompareTo(value.内容);

		}
		public 数値 ToNumber()
		{
			return NumberConverter.ParseNumber(_text);
		}
		public Torbetix.TypeModel.PPrimitiveType PrimitiveType { get { return Torbetix.TypeModel.PPrimitiveType.文字列; } }



		#region --- IComparable member ---

		public int CompareTo(Object obj)
		{
			// A 文字列 is compared directly, other convertible values through their string form, and
			// anything else, including null, gives -1.
			if(obj is 文字列)
			{
				return _text.CompareTo(((文字列)obj)._text);
			}
			else if(obj is IPConvertable)
			{
				return _text.CompareTo(PConverter.ToString((IPConvertable)obj));
			}
			return -1;
		}
		// 静的メソッド
		public static bool Equals(String text1, String text2)
		{
			// Null and empty count as equal to each other; all other pairs use ordinal
			// String.Equals.
			if(String.IsNullOrEmpty(text1) == true && String.IsNullOrEmpty(text2) == true)
			{
				return true;
			}
			return String.Equals(text1, text2);
		}
		// Object.Equals のオーバーライド
		public override bool Equals(object obj)
		{
			if(obj is 文字列)
			{
				// Compares content, which matches GetHashCode using the hash of the same text.
				return _text.Equals(((文字列)obj)._text);
			}
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			return _text.GetHashCode();
		}
		public override string ToString()
		{
			// Appends a type marker, so the result is not the raw text; 内容 gives the text itself.
			return _text + "(文字列)";
		}
		#endregion

		public Torbetix.TypeModel.PType ProduireType
		{
			get { return ProduireStringType; }
		}

		internal static bool IsEmptyText(IPValueType obj)
		{
			// Only string primitives qualify, and they count as empty when their content is null
			// or empty.
			if(obj.PrimitiveType != PPrimitiveType.文字列)
				return false;
			return String.IsNullOrEmpty(obj.内容);
		}
	}
}
