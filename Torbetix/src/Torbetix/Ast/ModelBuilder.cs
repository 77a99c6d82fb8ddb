/*
 * Factory for syntax-tree pieces made when code is generated rather than parsed: spaces, comments,
 * literals, verbs, names, type names, statements and block ends. The phrases it creates carry
 * CodeRange.Empty, since they have no source location. Instance methods resolve verbs and types
 * against the file given to the constructor and share one LocalScope with sentence building and
 * pronoun tokens. The static helpers need no file. Literals are rendered from the value's 内容 text,
 * with arrays expanded element by element.
 */
using System;
using System.Collections.Generic;
using Bindings;
using Fragments;
using Parsing;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
	/// <summary>
	/// モデル構築ルーチン。
	/// </summary>
	public class ModelBuilder
	{

		/// <summary>
		/// モデルビルダを生成します。
		/// </summary>
		public ModelBuilder( ProduireFile qualetro )
		{
			this.producefile_ = qualetro;
			// One scope over an empty source for this file; CreateStatement and the pronoun tokens
			// all use it.
			this.hubRef_ = new LocalScope(new ParseSource("", qualetro));
		}

		#region モデル構築用メソッド群
		
		/// <summary>
		/// スペース字句を作成します。
		/// </summary>
		/// <param name="text">テキストデータ。</param>
		/// <returns>スペース字句。</returns>
		public static 空白字句 Space( string text )
		{
			return new 空白字句(text){ Range = CodeRange.Empty };
		}

		/// <summary>
		/// 空白（インデント用）字句を作成します。
		/// </summary>
		/// <param name="text">テキストデータ。</param>
		/// <returns>空白字句。</returns>
		public static インデント空白 Indent(string text)
		{
			return new インデント空白(Space(text));
		}

		/// <summary>
		/// 一行コメント字句を作成します。
		/// </summary>
		/// <param name="text">テキストデータ。</param>
		/// <returns>字句。</returns>
		public static コメント字句 InlineRemark( string text )
		{
			return new 一行コメント字句(null, text){ Range = CodeRange.Empty };
		}

		/// <summary>
		/// 改行字句を作成します。
		/// </summary>
		/// <returns>改行字句。</returns>
		public static 改行字句 NewLine()
		{
			return 改行字句.Create(Environment.NewLine);
		}

		/// <summary>
		/// 文を作成します。
		/// </summary>
		public IStatement CreateStatement( params IPhrase[] phrases )
		{
			List<IPhrase> list = new List<IPhrase>();
			list.AddRange( phrases );
			// If the phrases do not form a recognized sentence, they are joined into one combined
			// phrase instead.
			Sentence stmt = Sentence.CreateFromPhrases(list, this.hubRef_);
			if (stmt == null)
			{
				return PPhrase.CombinePhrases(list.ToArray());
			}
			return stmt;
		}


		/// <summary>
		/// 手順呼出式を生成します。
		/// </summary>
		public IStatement CreateCallProcedure(Procedure procedure)
		{
			return new NoArgsProcedureCallExpression(procedure.VerbName, procedure, CodeRange.Empty);
		}

		/// <summary>
		/// 字句を作成します。
		/// </summary>
		/// <returns>字句。</returns>
		public static IPhrase GetPhrase( IPValueType value )
		{
			// Numeric literals are parsed from 内容 and keep that text as written: an 整数 with 内容
			// "42" becomes 数値字句<int> holding 42 and the text "42". A 内容 that does not parse makes
			// Parse throw.
			switch(value.PrimitiveType)
			{
				case PPrimitiveType.文字列:
					return GetStringPhrase(value.内容);

				case PPrimitiveType.整数:
					return new 数値字句<int>(int.Parse(value.内容), value.内容);

				case PPrimitiveType.長整数:
					return new 数値字句<long>(long.Parse(value.内容), value.内容);

				case PPrimitiveType.浮動小数:
					return new 数値字句<float>(float.Parse(value.内容), value.内容);

				case PPrimitiveType.倍浮動小数:
					return new 数値字句<double>(double.Parse(value.内容), value.内容);

				case PPrimitiveType.固定小数:
					return new 数値字句<decimal>(decimal.Parse(value.内容), value.内容);

				case PPrimitiveType.真偽値:
                    return 真偽値字句.Create(((真偽値)value).boolValue, value.内容);

				case PPrimitiveType.Struct:
					object arrayObj;
					// A struct value that converts to 配列形 is written as an array literal; any
					// other struct falls back, like unlisted types, to a string literal of its
					// converted text.
					if (value.ToManagedValue(typeof(配列形), out arrayObj))
						return GetArrayPhrase(arrayObj as 配列形);

					return GetStringPhrase(PConverter.ToString(value));
				default:
					return GetStringPhrase(PConverter.ToString(value));
			}
		}

		/// <summary>
		/// 字句を作成します。
		/// </summary> 
		/// <param name="value">NullDisplayString対応の文字列変換可能値。</param>
		/// <returns>字句。</returns>
		public static IPhrase GetPhrase( IPStringConvertable value )
		{
			if (value is 配列形)
				return GetArrayPhrase(value as 配列形);

			return GetStringPhrase(value.内容);
		}

		/// <summary>
		/// 配列の字句（PhraseContainer）を構築する。
		/// </summary>
		private static IPhrase GetArrayPhrase(配列形 arrayValue)
		{
			int count = arrayValue.個数;
			var list = new List<IPhrase>(count);

			int n = 0;
			foreach ( IProduireValue value in arrayValue )
			{
				if ( value is IPValueType )
				{
					list.Add( GetPhrase( value as IPValueType ) );
				}
				else
				{
					list.Add(GetStringPhrase(PConverter.ToString(value)));
				}
				// Commas go only between elements: three elements give e, comma, e, comma, e.
				if (n < count - 1)
				{
					list.Add( new カンマ字句(2) );
				}
				n++;
			}

			return new 配列句( new OpenBracketToken(6), list.ToArray(), new CloseBracketToken(6));
		}

		/// <summary>
		/// 文字列型の字句を作成する。
		/// </summary>
		public static IPhrase GetStringPhrase( string value )
		{
			// Substring(0, 1) keeps only the first character of each list, so the delimiters are
			// always the first opening and closing brackets.
			string stt = "「｢（(［[｛{『【“”\"〈".Substring(0, 1);
			string edd = "」｣）)］]｝}』】””\"〉".Substring(0, 1);
			// If the value itself holds one of the brackets checked by IsStringContains, the
			// delimiters are doubled; a value with '「' inside is wrapped in a doubled pair.
			if (IsStringContains(value))
			{
				stt = stt + stt;
				edd = edd + edd;

				return new 文字列定数句( stt, value, edd, CodeRange.Empty );
			}

			return new 文字列定数句( stt, value, edd, CodeRange.Empty );
		}


		/// <summary>
		/// 文字列中に括弧を含むか
		/// </summary>
		private static bool IsStringContains(string st)
		{
			foreach (var c in st)
			{
				switch (c)
				{
					case '[':
					case '「':
					case '」':
					case '［':
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ブロック終了文を生成します。
		/// </summary>
		/// <param name="blockTypes">ブロックの終了文に対するブロックタイプ。</param>
		/// <param name="stmt">終了するブロック。</param>
		/// <returns>ブロック終了文。</returns>
		public static ブロック終了文 BlockEnd( BlockTypes blockTypes, IStatementContainer stmt )
		{
			string str;
			// Only もし, 繰り返し, 分岐 and 監視 get a named ending; every other block type, including
			// unlisted ones, ends with 終わり.
			switch(blockTypes)
			{
				case BlockTypes.種類:
					str = "終わり";
					break;

				case BlockTypes.手順:
					str = "終わり";
					break;

				case BlockTypes.設定項目:
					str = "終わり";
					break;

				case BlockTypes.もし:
                    str = "もし終わり";
					break;

				case BlockTypes.繰り返し:
					str = "繰り返し終わり";
					break;

				case BlockTypes.分岐:
					str = "分岐終わり";
					break;

				case BlockTypes.名前空間:
					str = "終わり";
					break;

				case BlockTypes.監視:
					str = "監視終わり";
					break;

				case BlockTypes.対象限定:
				default:
					str = "終わり";
					break;
			}
			return new ブロック終了文( str, blockTypes, stmt );
		}

		/// <summary>
		/// 助詞の字句を生成します。
		/// </summary>
		/// <param name="value">助詞の文字列。</param>
		/// <returns>助詞の字句。</returns>
		public 助詞字句 Particle( string value )
		{
			return new 助詞字句( value, CodeRange.Empty );
		}

		/// <summary>
		/// 動詞の字句を生成します。
		/// </summary>
		/// <param name="verbName">動詞の文字列。</param>
		/// <returns>動詞の字句。</returns>
		public 動詞字句 Verb(string verbName)
		{
			動詞語 verb;
			// A verb found in VerbList is cached in verbTable_ for later calls with the same name,
			// and a verb already cached skips the lookup.
			if (!verbTable_.TryGetValue(verbName, out verb)
				&& this.producefile_.References.VerbList.TryGetVerb(verbName, out verb))
			{
				verbTable_[verbName] = verb;
			}
			return new 動詞字句(verbName, verb);
		}

		/// <summary>
		/// 手順などの名称字句を生成します。
		/// </summary>
		/// <param name="name">名称文字列。</param>
		/// <returns>名称の字句。</returns>
		public IPhrase NewName(string name, bool escape)
		{
			// A plain unknown-word token is used when no escaping is asked for, or when the name
			// is non-empty and contains no plugin particle. Otherwise the name is placed between
			// two references to the same bracket token.
			if (!escape || IsEscapeName(name))
				return new 未知語字句(name, CodeRange.Empty);

			var m = new OpenBracketToken(ParseStage.Recover, false);
			return new DoubleQuotedPhrase(m, new 未知語字句(name, CodeRange.Empty), m);
		}

		/// <summary>
		/// 種類の字句を生成します。
		/// </summary>
		/// <param name="value">種類名の文字列。</param>
		/// <returns>種類の字句。</returns>
		public 種類字句 NewTypeName( string value )
		{
			return new 種類字句( value, CodeRange.Empty, this.producefile_.References.GetProduireType(value) );
		}

		public IPhrase NewNounAttributive()
		{
			return new 連体詞の字句();
		}

		/// <summary>
		/// Both pronoun tokens receive the shared scope hubRef_.
		/// </summary>
		public IPhrase NewThis()
		{
			return new ThisPronounContextToken(hubRef_);
		}

		public IPhrase NewIt()
		{
			return new ItPronounContextToken(hubRef_);
		}

		public 設定項目名字句 NewPropertyToken(PPropertyInfoPlugin property)
		{
			return new 設定項目名字句(property.Name, property);
		}

		/// <summary>
		/// 識別子として利用できる文字列かどうか
		/// </summary>
		public static bool IsValidName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;   //空白不可
			// The first character must be a letter, so "1a" and "_a" fail; later characters may be
			// letters, digits or '_'.
			if ( !Char.IsLetter( name, 0 ) )
				return false;   //先頭は数字 記号不可

			for (int i = 0; i < name.Length; i++)
			{
				if (!Char.IsLetterOrDigit(name, i) && name[i] != '_')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// かぎかっこをつけずに使える名前かどうかを取得します。
		/// </summary>
		public static bool IsEscapeName(string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;   //空白不可

			// The particle list is built on the first call from the method complements of every
			// non-enum plugin type, then shared by all later calls and instances.
			if (noNeedEscapes_ == null)
			{
				noNeedEscapes_ = new List<string>();
				foreach (IPNamespace pro in PluginManager.Plugins.Values)
				{
					foreach (PType type in pro.Types.GetList())
					{
						if (type.IsEnum) continue;

						foreach (手順定義 proc in type.Methods)
						{
							foreach (IComplement cmt in proc.Complements)
							{
								if (cmt is 実補語定義)
									(cmt as 実補語定義).Particle.AddNamesTo(noNeedEscapes_);
							}
						}
					}
				}
			}

			foreach (string str in noNeedEscapes_)
			{
				// Any particle appearing anywhere in the name, not only as a whole word, makes the
				// name need brackets.
				if (name.IndexOf(str) != -1)
					return false;
			}

			return true;
		}

		/// <summary>
		/// 実補語句を作成する。
		/// </summary>
		public IPhrase ActualComplement(IPhrase phrase, string particle)
		{
			return new 実補語句(phrase, this.Particle(particle));
		}

		public もし文 CreateIfStatement()
		{
			return new もし文(CodeRange.Empty);
		}

		public static Token CreateKeyword(string value, Keywords keyword)
		{
			return new KeywordToken(value, keyword);
		}

		/// <summary>
		/// Builds a もし … なら case around the given condition, with both keywords as newly created
		/// tokens.
		/// </summary>
		public CaseIf CreateIfCase(IPhrase condition)
		{
			return new CaseIf(
				new IPhrase[]{new KeywordToken("もし", Keywords.もし)},
				condition,
				new IPhrase[]{new KeywordToken("なら", Keywords.なら)},
				false);
		}

		public IPhrase CreatePhrase(string value)
		{
			return 未知語字句.CreateUnknownToken(value);
		}

		public PType GetProduireType(Type type)
		{
			return PluginManager.GetProduireType(type);
		}

		public object ProduireTo(Type type, IProduireValue value)
		{
			return PConverter.ToManagedValue((IPConvertable)value, type);
		}

		public IProduireValue ProduireFrom(object value)
		{
			return PConverter.CreateValue(value);
		}


		public IProduireValue GetPropertyValue(IPObject pobject, PPropertyInfoPlugin propInfo)
		{
			// Unreadable properties yield null rather than a value.
			if (!propInfo.CanRead)
				return null;
			
			return pobject.ProduireType.GetPropertyValueOn(
				(IProduireValue)pobject, propInfo, (IScope)null);
		}
		#endregion	// モデル構築用メソッド群
		#region フィールド変数

		private readonly ProduireFile producefile_;
		private readonly LocalScope hubRef_;

		#endregion  // フィールド変数
		#region 抽出処理関連メソッド


		/// <summary>
		/// Per-instance verb cache keyed by verb text, filled by Verb.
		/// </summary>
		private readonly Dictionary<string, 動詞語> verbTable_ = new Dictionary<string, 動詞語>();


		#endregion  // 抽出処理関連メソッド

		#region IsEscapeName用関連

		private static List<string> noNeedEscapes_;

		#endregion
	}

}
