/*
 * Keeps the member names the compiler looks up by name and the texts of its compile errors. The
 * enumeration names come from nameof on IEnumerable and IEnumerator, so they always match the
 * library members. The error texts come as a title followed by a message tail placed after a name.
 */
namespace Torbetix.Compiler
{
	/// <summary>
	/// コンパイラが名前で探す実行時のメンバー名と、コンパイルエラーの文言です。
	/// </summary>
	internal static class RESERVED
	{
		#region 名前で探すメンバー
		/// <summary>列挙子を取得するメソッドの名前。</summary>
		internal const string IS_GuZu = nameof(System.Collections.IEnumerable.GetEnumerator);
		/// <summary>列挙子の現在の要素を表すプロパティの名前。</summary>
		internal const string IS_GuZuNo_Soreo_Syotoku = nameof(System.Collections.IEnumerator.Current);
		/// <summary>列挙子を次の要素へ進めるメソッドの名前。</summary>
		internal const string IS_GuZuNo_Gusadame = nameof(System.Collections.IEnumerator.MoveNext);
		/// <summary>.NETの型の値を出力するホストのメソッドの名前。</summary>
		internal const string IS_Syuturyokusuru = "出力する";
		#endregion

		#region 後置アクセスで受け手そのものを表す語
		/// <summary>「物」は受け手そのものを表します。</summary>
		internal const string IS_Yukkuri_To = "物";
		/// <summary>「結果」は受け手そのものを表します。</summary>
		internal const string IS_Gokuyukkuri_Yukkutimasite_Ne = "結果";
		#endregion

		#region エラー
		internal const string ERR_CANNOT_ANALYZE_TYPEINFO = "型情報の解析エラー";
		internal const string IS_No_Unyaku_To_Tama_Unkaku_Duka = "の型情報を解析できません。";
		internal const string ERR_CANNOT_INSTANCING_ABSTACT_TYPE = "抽象的な種類の作成エラー";
		internal const string IS_Kaiyan_Uzu_La_Nai_In_Syinsyou_Sare_Sakusei_Sare = "は抽象的な種類のため、作成できません。";
		internal const string ERR_INVALID_ASIGN = "代入エラー";
		internal const string IS_Tyokusetu_No_Tama_No_Dairyou_Ni_Ha_Dekizu_Ko_Uzu_Iriha = "には、作成したものを直接代入できません。変数を指定してください。";
		internal const string ERR_CANT_FIND_ARTICLE_PROPERTY_TO_ASIGN = "設定項目の代入エラー";
		/// <summary>
		/// IS_Rekonsutorakuta and IS_Ha_Folder wrap a name, and the type name follows the colon:
		/// 「x」は設定項目の代入ではありません。種類：, then the type.
		/// </summary>
		internal const string IS_Rekonsutorakuta = "「";
		internal const string IS_Ha_Folder = "」は設定項目の代入ではありません。種類：";
		#endregion
	}
}
