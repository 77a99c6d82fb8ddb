/*
 * Bundles one document's text, its ProduireFile and tokenizer with a table that maps each source
 * line to the parse scope active there. The parser stores and reads scopes by cursor line through
 * SetScope and GetScope. Open and OpenWithReferences read a file from disk, build a fresh
 * ProduireFile and return null when the text cannot be read.
 */
using Torbetix;
using Torbetix.TypeModel;
using System.Text;
using Torbetix.Ast;
using App.Invocation;

namespace Parsing
{

	/// <summary>
	/// 一つのドキュメントファイルを解析するユーティリティクラスです。
	/// </summary>
	internal class ParseSource
	{
		private readonly Tokenizer キャッシュ;
		/// <summary>
		/// Has one slot per line plus one, indexed by the cursor's line number. A HowManyLines
		/// count of 3 gives indices 0 to 3; a line number outside that range throws.
		/// </summary>
		private readonly ParseScope[] 解析状態;
		private readonly string ソース;
		internal ProduireFile SourceFile;

		internal ParseSource(string ソース, ProduireFile ファイル) : this(ソース, ファイル, new Tokenizer())
		{
		}

		internal ParseSource(string ソース, ProduireFile ファイル, Tokenizer キャッシュ)
		{
			this.SourceFile = ファイル;
			this.キャッシュ = キャッシュ;
			this.ソース = ソース;
			this.解析状態 = new ParseScope[StringUtils.HowManyLines(ソース) + 1];
		}

		internal ParseScope GetScope(TokenCursor aa)
		{
			// Returns null for a line whose scope was never set.
			return this.解析状態[aa.GetLineNo()];
		}

		internal void SetScope(TokenCursor aa, ParseScope ab)
		{
			this.解析状態[aa.GetLineNo()] = ab;
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", System.IO.Path.GetFileName(this.SourceFile.FullPath), this.GetType().Name);
		}

		internal Tokenizer GetSymbolTable()
		{
			return this.キャッシュ;
		}

		public string GetSourceText()
		{
			return this.ソース;
		}

		internal static ParseSource Open(string aa)
		{
			// The path is made absolute before reading, so FullPath is stored in full form.
			aa = System.IO.Path.GetFullPath(aa);
			System.Text.Encoding ab;
			string ac = Torbetix.FileUtils.OpenText(aa, out ab);
			// A failed read yields null instead of an exception, so callers must check the result.
			if (ac == null)
			{
				return null;
			}
			var ad = new Torbetix.ProduireFile();
			ad.FullPath = aa;
			ad.TextEncoding = ab;
			// Only Open sets IndexName. OpenWithReferences instead uses the caller's references
			// and tokenizer rather than fresh ones.
			ad.IndexName = Torbetix.ProduireFile.GetIndexName(System.IO.Path.GetFileName(aa));
			return new ParseSource(ac, ad);
		}

		internal static ParseSource OpenWithReferences(string aa, ReferenceCollection ab, Tokenizer ac)
		{
			aa = System.IO.Path.GetFullPath(aa);
			System.Text.Encoding ad;
			string ae = Torbetix.FileUtils.OpenText(aa, out ad);
			if (ae == null)
			{
				return null;
			}
			var af = new Torbetix.ProduireFile(ab);
			af.FullPath = aa;
			af.TextEncoding = ad;
			return new ParseSource(ae, af, ac);
		}
	}

}
