/*
 * Two pronoun tokens with fixed text that take their type from a variable table. The first
 * resolves it once, when it is built, from the phrase the context reports as referred to and marks
 * that phrase as referred. The second keeps the context and asks it for its construct each time.
 */
using App.Invocation;
using Parsing;

namespace Torbetix.Ast
{
    /// <summary>
    /// 代名詞字句
    /// </summary>
	public class ItPronounContextToken : Token, IHintProvider
	{
		readonly TypeModel.PType _Type;

        /// <summary>
        /// ItPronounContextToken を初期化する。
        /// </summary>
        internal ItPronounContextToken(IVariableTable context)
		{
			// A context without IItReferenceHolder, or one that reports no phrase, leaves _Type
			// null.
			if( context is IItReferenceHolder )
			{
				IItReferedPhrase match = (context as IItReferenceHolder).ItReferedPhrase();
				if( match != null )
				{
					_Type = match.GetPType();
					// Marks the phrase as referred to; this happens only when a phrase was found.
					match.SetRefered();
				}
			}
		}

		public override string Text
		{
			get{ return "そ"; }
		}

		public string GetHintUrl()
		{
			return "/keywords/it.htm";
		}

		public override TypeModel.PType GetPType()
		{
			return _Type;
		}

		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.ItPronounContextToken; }
		}

		public override string ToString()
		{
			return $"{Text}({GetType().Name})";
		}
	}

    /// <summary>
    /// コンテキストから"これ"に当たるトークンを取得する。
    /// </summary>
	public class ThisPronounContextToken : Token, IHintProvider
	{
		readonly IVariableTable _Context;

        /// <summary>
        /// ThisPronounContextToken を初期化する。
        /// </summary>
        internal ThisPronounContextToken(IVariableTable context)
		{
			_Context = context;
		}

		public override string Text
		{
			get{ return "こ"; }
		}

		public override TypeModel.PType GetPType()
		{
			// The construct is asked for on each call rather than stored at construction.
			return _Context.Construct();
		}

		public string GetHintUrl()
		{
			return "/keywords/this.htm";
		}

		public override PhraseTypes PhraseType
		{
			get{ return PhraseTypes.ThisPronounContextToken; }
		}

		public override string ToString()
		{
			return $"{Text}({GetType().Name})";
		}
	}
}
