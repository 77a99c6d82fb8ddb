/*
 * Wraps parser objects as classes visible to scripts. 文定義 exposes a wrapped IStatement and its
 * text. 句.Wrap picks a wrapper subclass by the phrase's runtime type, and each wrapper keeps the
 * scope it was made with so that 評価 can evaluate the phrase there. 文構造定義 wraps a Sentence and lets
 * scripts list its phrases, or pick those tied to a particle, wrapping each through 句.Wrap with
 * its own scope.
 */
using System.Collections.Generic;
using System.Linq;
using Torbetix.Ast;
using App.Invocation;

namespace Torbetix
{
	/// <summary>
	/// 文定義クラス
	/// </summary>
	[対応型(typeof(IStatement))]
	public class 文定義:ClassWarpper<IStatement>
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public 文定義()
		{
		}

		/// <summary>
		/// 文に含まれるステートメントを取得する
		/// </summary>
		[非表示]
		public IStatement ステートメント
		{
			get
			{
				return baseObject;
			}
		}

		/// <summary>
		/// 句を文字列として取得します。
		/// </summary>
		public string 内容
		{
			get
			{
				return baseObject.Text;
			}
		}
	}

	/// <summary>
	/// IPhraseオブジェクトの文定義クラスを表現します	
	/// </summary>
	public class 句:IProduireClass
	{
		/// <summary>
		/// 基底となるIPhraseオブジェクト
		/// </summary>
		private IPhrase phrase;

		/// <summary>
		/// 基底となるScopeオブジェクト
		/// </summary>
		protected IScope scope;

		/// <summary>
		/// このクラスオブジェクトを作成します
		/// </summary>
		internal 句(IPhrase phrase, IScope scope)
		{
			this.phrase = phrase;
			// A scope that is not a ScopeBase is stored as null here.
			this.scope = scope as ScopeBase;
		}

		[非表示]
		public string 内容
		{
			get
			{
				return phrase.ActualText;
			}
		}

		[非表示]
		public string ソース
		{
			get
			{
				return phrase.Text;
			}
		}

		/// <summary>
		/// 文を関連付けられたスコープで評価します
		/// </summary>
		[自分を]
		public object 評価()
		{
			((ScopeBase)scope).TryEvaluateAs<object>(phrase, out object result);
			// The success flag of TryEvaluateAs is not checked, so the method returns whatever was
			// written to the out parameter, even when evaluation failed.
			return result;
		}

		/// <summary>
		/// IPhraseオブジェクトを文定義オブジェクトに変換します
		/// </summary>
		internal static 句 Wrap(IPhrase phrase, IScope scope)
		{
			if (phrase == null)
			{
				return null;
			}

			// The checks run in order: a binary operation becomes 条件句, a string constant or
			// concatenation becomes 文字列句, a Sentence becomes 文構造定義, and any other phrase becomes a
			// plain 句.
			if (phrase is 二項演算式)
			{
				return new 条件句(phrase as 二項演算式, scope);
			}
			else if (phrase is 文字列定数句 || phrase is 連結文字列句)
			{
				return new 文字列句(phrase, scope);
			}
			else if (phrase is ProcedureCallExpression)
			{
				// A procedure call is not wrapped itself; its inner Expression is wrapped
				// recursively, so nested calls unwrap down to the first phrase that is not a call.
				return 句.Wrap((phrase as ProcedureCallExpression).Expression, scope);
			}
			else if (phrase is Sentence)
			{
				return new 文構造定義(phrase as Sentence, scope);
			}
			else
			{
				return new 句(phrase, scope);
			}
		}
	}

	/// <summary>
	/// 文字列句を表現します。
	/// </summary>
	public class 文字列句 : 句
	{
		/// <summary>
		/// 文定義オブジェクトを作成します。
		/// </summary>
		/// <param name="phrase">定義する構文要素</param>
		/// <param name="scope">紐付くスコープオブジェクト</param>
		internal 文字列句(IPhrase phrase, IScope scope) : base(phrase, scope) { }
	}

	/// <summary>
	/// 条件句を表現します。
	/// </summary>
	public class 条件句 : 句
	{
		/// <summary>
		/// 条件式
		/// </summary>
		private IPhrase expression;

		/// <summary>
		/// 文定義オブジェクトを作成します。
		/// </summary>
		/// <param name="phrase">定義する構文要素</param>
		/// <param name="scope">紐付くスコープオブジェクト</param>
		internal 条件句(IPhrase phrase, IScope scope) : base(phrase, scope)
		{
			this.expression = phrase;
		}
	}

	/// <summary>
	/// 文構造定義を表現します
	/// </summary>
	[非表示]
	public class 文構造定義 : 句, IPhraseConvertible
	{
		/// <summary>
		/// 基底となる文定義オブジェクト
		/// </summary>
		private Sentence sentence;

		/// <summary>
		/// 文定義オブジェクトを作成します。
		/// </summary>
		/// <param name="phrase">定義する構文要素</param>
		/// <param name="scope">紐付くスコープオブジェクト</param>
		internal 文構造定義(Sentence phrase, IScope scope) : base(phrase, scope)
		{
			this.sentence = phrase;
			// Unlike the base constructor, this stores the scope as given, without the ScopeBase
			// cast.
			this.scope = scope;
		}

		[自分から]
		[手順名("字句一覧を", "取得")]
		public 句[] 字句一覧を取得()
		{
			var sentence_ph = sentence.Phrases;
			return WrapAll(sentence_ph);
		}

		internal 句[] WrapAll(IPhrase[] phrases)
		{
			句[] c_phrases = new 句[phrases.Length];

			for (int i = 0; i < phrases.Length; i++)
			{
				// Null entries stay null in the result, because Wrap returns null for a null
				// phrase.
				c_phrases[i] = 句.Wrap(phrases[i], scope);
			}

			return c_phrases;
		}

		[自分から]
		[手順名("字句を", "取得")]
		public 句[] 字句を取得する([助詞("について")]string 助詞)
		{
			List<句> words = new List<句>();
			var sentence_ph = sentence.Phrases;

			for (int i = 0; i < sentence_ph.Length; i++)
			{
				// Only 実補語句 phrases are matched, by the exact text of their particle. For example,
				// 助詞 "を" collects the expression of every complement whose particle reads を, in
				// sentence order; a particle that matches nothing gives an empty array.
				if (sentence_ph[i] is 実補語句)
				{
					実補語句 c_phrase = sentence_ph[i] as 実補語句;
					if (c_phrase.Particle.ActualText == 助詞)
					{
						words.Add(句.Wrap(c_phrase.Expression, scope));
					}
				}
			}

			return words.ToArray();
		}

		public string 動詞
		{
			get
			{
				return sentence.VerbPhrase.ActualText;
			}
		}

		[除外]
		public void SetPhrase(IPhrase phrase, IScope scope)
		{
			this.sentence = phrase as Sentence;
			// A phrase that is not a Sentence leaves sentence null.
			this.scope = scope as ScopeBase;
		}
	}	
}
