/*
 * Appends generated statements to a StatementCollection, using a ModelBuilder to make the phrases.
 * blockLevel_ tracks nesting: IncreaseLevel and DecreaseLevel must be paired around a block's
 * body, and every Add call first prepends one tab per level.
 */
using System;

namespace Torbetix.Ast
{
	/// <summary>
	/// ブロック文を構築するためのコードビルダ クラス。
	/// </summary>
	public class StatementBuilder
	{
		#region 文の構築

		private void AddIndent()
		{
			if ( blockLevel_ == 0 )	return;

			// At level 2, an indentation phrase of two tabs is inserted before the statement.
			collection_.Add( ModelBuilder.Indent( new String( '\t', blockLevel_ ) ) );
		}

		/// <summary>
		/// 句点を含めない字句列を指定して文を追加します。
		/// </summary>
		/// <param name="phrases">字句の配列。</param>
		public void AddStatement( params IPhrase[] phrases )
		{
			this.AddIndent();

			// The indent is added even when no phrases are given, but no statement follows it.
			if (phrases.Length > 0)
				collection_.AddLine( builder_.CreateStatement(phrases) );
		}

		/// <summary>
		/// 文（単文ブロック）を追加します。
		/// </summary>
		/// <param name="stmt">文。</param>
		public void AddStatement( IStatement stmt )
		{
			this.AddIndent();
			collection_.AddLine( stmt );
		}

		/// <summary>
		/// 変えるを指定して文を作成しコレクションに追加します。
		/// </summary>
		public void AddChangeStatement( IPhrase targetPhrase, IPhrase valuePhrase )
		{
			// Builds the sentence target-を value-に 変える from three phrases.
			this.AddStatement( builder_.ActualComplement(targetPhrase, "を"),
				builder_.ActualComplement(valuePhrase, "に"), 
				builder_.Verb("変える") );
		}


		public void AddAssignStatement( IPhrase targetPhrase, IPhrase valuePhrase )
		{
			// After は a comma is added unless the value is an array or string literal, giving x
			// は、5 but x は「a」.
			bool isArrayOrString = valuePhrase is 配列句 || valuePhrase is 文字列定数句;
			PhraseCollection pc = new PhraseCollection();
			pc.Add(targetPhrase);
			pc.Add(new KeywordToken("は", Keywords.は助詞));
			if (!isArrayOrString)
				pc.Add(new カンマ字句(0));

			pc.Add(valuePhrase);

			this.AddStatement( new 代入文(targetPhrase, valuePhrase, pc.ToArray()) );
		}

		/// <summary>
		/// インデントレベルを1段階あげます。
		/// </summary>
		public void IncreaseLevel()
		{
			blockLevel_++;
		}

		/// <summary>
		/// インデントレベルを1段階下げます。
		/// </summary>
		public void DecreaseLevel()
		{
			blockLevel_--;
		}

		#endregion	// 文の構築

		#region フィールド
		private readonly StatementCollection collection_;
		private readonly ModelBuilder builder_;
		private int blockLevel_;
		#endregion	// フィールド

		#region 公開インスタンスコンストラクタ

		/// <summary>
		/// StatementBuilder クラスのインスタンスを初期化します。
		/// </summary>
		public StatementBuilder( StatementCollection statements, ModelBuilder builder )
		{
			this.collection_ = statements;
			this.builder_ = builder;
		}

		#endregion	// 公開インスタンスコンストラクタ
	}
}
