/*
 * Supplies the fixed strings the build step needs, each through a static method. They cover output
 * and runtime-configuration files, resource names, member names looked up by reflection, dotnet
 * SDK and apphost paths, and compile error codes with their message tails. Paths are computed on
 * every call from the location of the running core library. For example, when that library sits in
 * dotnet/shared/Microsoft.NETCore.App/<version>, three levels up is the dotnet folder, and the
 * sdk, shared and packs paths are built under it. Member names come from nameof, so they always
 * match the members they name.
 */
using System.IO;

namespace a;

/// <summary>
/// コンパイラーが使う文字列
/// </summary>
internal static class BuildStrings
{

	#region 出力ファイル

	/// <summary>出力先を最初に確保するときに書き込む仮の内容 (空)</summary>
	internal static string OutputPlaceholder() => string.Empty;

	/// <summary>実行可能ファイルの拡張子</summary>
	internal static string ExeExtension() => ".exe";

	/// <summary>ライブラリ (アセンブリ) ファイルの拡張子</summary>
	internal static string DllExtension() => ".dll";

	/// <summary>アセンブリファイルを探すときの検索パターン</summary>
	internal static string DllSearchPattern() => "*.dll";

	/// <summary>アプリケーションホスト (実行形式) の拡張子</summary>
	internal static string HostExtension() => ".exe";

	/// <summary>マネージドイメージを書き出すときの拡張子</summary>
	internal static string MapExtension() => ".dll";

	/// <summary>ランタイム構成ファイルの拡張子</summary>
	internal static string JsonExtension() => ".runtimeconfig.json";

	/// <summary>.NET のランタイム構成ファイルの内容</summary>
	internal static string CoreRuntimeConfig() =>
		"{\n" +
		"  \"runtimeOptions\": {\n" +
		"    \"tfm\": \"net10.0\",\n" +
		"    \"framework\": {\n" +
		"      \"name\": \"Microsoft.NETCore.App\",\n" +
		"      \"version\": \"10.0.0\"\n" +
		"    }\n" +
		"  }\n" +
		"}\n";

	/// <summary>デスクトップ (WindowsForms・WPF) 用のランタイム構成ファイルの内容</summary>
	internal static string DesktopRuntimeConfig() =>
		"{\n" +
		"  \"runtimeOptions\": {\n" +
		"    \"tfm\": \"net10.0-windows\",\n" +
		"    \"frameworks\": [\n" +
		"      {\n" +
		"        \"name\": \"Microsoft.NETCore.App\",\n" +
		"        \"version\": \"10.0.0\"\n" +
		"      },\n" +
		"      {\n" +
		"        \"name\": \"Microsoft.WindowsDesktop.App\",\n" +
		"        \"version\": \"10.0.0\"\n" +
		"      }\n" +
		"    ]\n" +
		"  }\n" +
		"}\n";

	/// <summary>出力ファイルの書き込みに失敗したときのメッセージ</summary>
	internal static string OutputWriteError() => "出力ファイルの書き込みに失敗しました。";

	#endregion

	#region リソース

	/// <summary>アイコンを埋め込むリソース名</summary>
	internal static string IconResourceName() => "Icon";

	/// <summary>メインリソース (モジュール名に続ける) の名前の後ろ</summary>
	internal static string QualetroResourceSuffix() => PluginResourceSuffix() + ".resources";

	/// <summary>プラグインを読み込む ResourceManager の基本名 (モジュール名に続ける) の後ろ</summary>
	internal static string PluginResourceSuffix() => string.Empty;

	/// <summary>追加リソースの名前で、モジュール名とキーの間に置く区切り</summary>
	internal static string DllResourcePrefix() => ".";

	/// <summary>追加リソースの名前の後ろ</summary>
	internal static string DllResourceSuffix() => ".resources";

	/// <summary>型からプラグインのアセンブリを取り出すプロパティの名前</summary>
	internal static string PluginTypeName() => nameof(System.Type.Assembly);

	/// <summary>リソース初期化メソッドの名前</summary>
	internal static string ResourceInitializerName() => "＃＃資源初期化";

	/// <summary>参照ファイルの読み込みに失敗したときのエラー番号</summary>
	internal static string ReferenceFileError() => "C0004";

	#endregion

	#region 実行時に呼び出すメンバーの名前

	/// <summary>
	/// Console method names for emitted output and input; nameof keeps them equal to the library
	/// names, and a rename there would fail compilation here.
	/// </summary>
	internal static string WriteLineName() => nameof(System.Console.WriteLine);

	internal static string ReadLineName() => nameof(System.Console.ReadLine);

	/// <summary>
	/// Name the AppDomain.CurrentDomain property and its AssemblyResolve event, both taken through
	/// nameof.
	/// </summary>
	internal static string CurrentDomainName() => nameof(System.AppDomain.CurrentDomain);

	internal static string AssemblyResolveName() => nameof(System.AppDomain.AssemblyResolve);

	/// <summary>リモートデバッガーを待つときに表示する案内</summary>
	internal static string RemoteDebuggerNotice() => "リモートデバッガーの接続を待っています。Enter キーを押すと終了します。";

	#endregion

	#region SDK とアプリケーションホスト

	/// <summary>
	/// dotnet のインストール先 (共有ランタイムのフォルダーから 3 つ上)
	/// </summary>
	static string DotnetRoot() =>
		Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "..", "..", ".."));

	/// <summary>SDK のフォルダー (この下にバージョンごとのフォルダーがある)</summary>
	internal static string CompilerDirectory() => Path.Combine(DotnetRoot(), "sdk");

	/// <summary>SDK にあるアプリケーションホストを書き出すアセンブリ</summary>
	internal static string CompilerAssemblyFile() => "Microsoft.NET.HostModel.dll";

	/// <summary>WindowsDesktop 共有ランタイムのフォルダー</summary>
	internal static string WindowsDesktopSharedPath() => Path.Combine(DotnetRoot(), "shared", "Microsoft.WindowsDesktop.App");

	/// <summary>アプリケーションホストのパックのフォルダー (ランタイム識別子を続ける)</summary>
	internal static string SharedHostPath() => Path.Combine(DotnetRoot(), "packs", "Microsoft.NETCore.App.Host.");

	/// <summary>
	/// Runtime identifier appended to SharedHostPath, which ends with a dot, giving a folder such
	/// as packs/Microsoft.NETCore.App.Host.win-x64.
	/// </summary>
	internal static string Runtime64Folder() => "win-x64";

	/// <summary>
	/// The 32-bit counterpart of Runtime64Folder, giving Microsoft.NETCore.App.Host.win-x86.
	/// </summary>
	internal static string Runtime86Folder() => "win-x86";

	/// <summary>
	/// Folder names of the host pack layout, which keeps apphost.exe under
	/// runtimes/&lt;identifier&gt;/native inside a versioned folder.
	/// </summary>
	internal static string RuntimesFolder() => "runtimes";

	internal static string NativeFolder() => "native";

	/// <summary>
	/// Given as a whole file name rather than built from HostExtension, even though both end in
	/// .exe.
	/// </summary>
	internal static string HostFileName() => "apphost.exe";

	/// <summary>フォルダーが見つからないときのメッセージ</summary>
	internal static string DirectoryNotFoundMessage() => "フォルダーが見つかりません: ";

	#endregion

	#region コンパイルエラー

	/// <summary>名前を括る始まり</summary>
	internal static string NameOpen() => "「";

	/// <summary>設定項目の名前を括る始まり</summary>
	internal static string PropertyNameOpen() => "設定項目「";

	/// <summary>
	/// Each error has a code method and a message tail. The tail starts with the closing bracket 」,
	/// so a message is NameOpen, the name, then the tail, for example 「x」は不明な単語です。
	/// </summary>
	internal static string UnknownWordCode() => "C0001";

	internal static string UnknownWordMessageEnd() => "」は不明な単語です。";

	internal static string UnknownVerbCode() => "C0002";

	/// <summary>
	/// Used the same way with NameOpen, giving for example 「x」という動作は見つかりません。
	/// </summary>
	internal static string UnknownVerbMessageEnd() => "」という動作は見つかりません。";

	/// <summary>
	/// Pairs with PropertyNameOpen: 設定項目「x」は読み取りできません。 Code C0004 sits in the resource group, so
	/// C0001 to C0004 are spread over two regions.
	/// </summary>
	internal static string UnreadablePropertyCode() => "C0003";

	internal static string UnreadablePropertyMessageEnd() => "」は読み取りできません。";

	#endregion

	#region 隠し文字列 (それぞれ自分の名前を返す)

	/// <summary>
	/// Each method in this group returns its own name through nameof, so aaf() returns aaf; the
	/// name and the returned text cannot drift apart, and renaming a method changes the string its
	/// callers get.
	/// </summary>
	internal static string aaf() => nameof(aaf);
	internal static string aag() => nameof(aag);
	internal static string aah() => nameof(aah);
	internal static string aai() => nameof(aai);
	internal static string aaj() => nameof(aaj);
	internal static string aak() => nameof(aak);
	internal static string aal() => nameof(aal);
	internal static string aam() => nameof(aam);
	internal static string aan() => nameof(aan);
	internal static string aao() => nameof(aao);
	internal static string aap() => nameof(aap);
	internal static string aaq() => nameof(aaq);
	internal static string aba() => nameof(aba);
	internal static string abf() => nameof(abf);
	internal static string abn() => nameof(abn);
	internal static string abo() => nameof(abo);
	internal static string abr() => nameof(abr);
	internal static string abs() => nameof(abs);
	internal static string abt() => nameof(abt);
	internal static string abu() => nameof(abu);
	internal static string abw() => nameof(abw);
	internal static string aca() => nameof(aca);
	internal static string aci() => nameof(aci);
	internal static string acj() => nameof(acj);
	internal static string acp() => nameof(acp);
	internal static string acq() => nameof(acq);
	internal static string acr() => nameof(acr);
	internal static string acs() => nameof(acs);
	internal static string act() => nameof(act);
	internal static string acu() => nameof(acu);
	internal static string acv() => nameof(acv);
	internal static string acw() => nameof(acw);
	internal static string acx() => nameof(acx);
	internal static string ady() => nameof(ady);
	internal static string aee() => nameof(aee);
	internal static string aef() => nameof(aef);
	internal static string aeg() => nameof(aeg);
	internal static string aeh() => nameof(aeh);
	internal static string aei() => nameof(aei);
	internal static string aej() => nameof(aej);
	internal static string aek() => nameof(aek);
	internal static string ael() => nameof(ael);
	internal static string aen() => nameof(aen);
	internal static string aeo() => nameof(aeo);
	internal static string agh() => nameof(agh);
	internal static string agj() => nameof(agj);
	internal static string agk() => nameof(agk);
	internal static string agl() => nameof(agl);
	internal static string agm() => nameof(agm);
	internal static string agn() => nameof(agn);
	internal static string ago() => nameof(ago);
	internal static string agp() => nameof(agp);
	internal static string agq() => nameof(agq);
	internal static string agr() => nameof(agr);
	internal static string ags() => nameof(ags);
	internal static string agt() => nameof(agt);
	internal static string agu() => nameof(agu);
	internal static string agv() => nameof(agv);
	/// <summary>
	/// The shorter names follow the same rule, so we() returns we.
	/// </summary>
	internal static string we() => nameof(we);
	internal static string wg() => nameof(wg);
	internal static string wk() => nameof(wk);
	internal static string wl() => nameof(wl);
	internal static string wn() => nameof(wn);
	internal static string wo() => nameof(wo);
	internal static string wp() => nameof(wp);
	internal static string wq() => nameof(wq);
	internal static string wr() => nameof(wr);
	internal static string ws() => nameof(ws);
	internal static string wt() => nameof(wt);
	internal static string wu() => nameof(wu);
	internal static string wv() => nameof(wv);
	internal static string ww() => nameof(ww);
	internal static string wx() => nameof(wx);
	internal static string wy() => nameof(wy);
	internal static string wz() => nameof(wz);
	internal static string xa() => nameof(xa);
	internal static string xb() => nameof(xb);
	internal static string xc() => nameof(xc);
	internal static string xd() => nameof(xd);
	internal static string xe() => nameof(xe);
	internal static string xf() => nameof(xf);
	internal static string xg() => nameof(xg);
	internal static string xh() => nameof(xh);
	internal static string xi() => nameof(xi);
	internal static string xj() => nameof(xj);
	internal static string xk() => nameof(xk);
	internal static string xl() => nameof(xl);
	internal static string xm() => nameof(xm);
	internal static string xn() => nameof(xn);
	internal static string xo() => nameof(xo);
	internal static string xp() => nameof(xp);
	internal static string xq() => nameof(xq);
	internal static string xr() => nameof(xr);
	internal static string xs() => nameof(xs);
	internal static string xt() => nameof(xt);
	internal static string xu() => nameof(xu);
	internal static string xv() => nameof(xv);
	internal static string xw() => nameof(xw);
	internal static string xx() => nameof(xx);
	internal static string xy() => nameof(xy);
	internal static string xz() => nameof(xz);
	internal static string ya() => nameof(ya);
	internal static string yb() => nameof(yb);
	internal static string yc() => nameof(yc);
	internal static string yd() => nameof(yd);
	internal static string ye() => nameof(ye);
	internal static string yf() => nameof(yf);
	internal static string yg() => nameof(yg);
	internal static string yh() => nameof(yh);
	internal static string yi() => nameof(yi);
	internal static string yj() => nameof(yj);
	internal static string yk() => nameof(yk);
	internal static string yl() => nameof(yl);
	internal static string ym() => nameof(ym);
	internal static string yn() => nameof(yn);
	internal static string yo() => nameof(yo);
	internal static string yp() => nameof(yp);
	internal static string yq() => nameof(yq);
	internal static string yr() => nameof(yr);
	internal static string ys() => nameof(ys);
	internal static string yt() => nameof(yt);
	internal static string yu() => nameof(yu);
	internal static string yv() => nameof(yv);
	internal static string yw() => nameof(yw);
	internal static string yx() => nameof(yx);
	internal static string yy() => nameof(yy);
	internal static string yz() => nameof(yz);
	internal static string za() => nameof(za);
	internal static string zb() => nameof(zb);
	internal static string zc() => nameof(zc);
	internal static string zd() => nameof(zd);
	internal static string ze() => nameof(ze);
	internal static string zf() => nameof(zf);
	internal static string zg() => nameof(zg);
	internal static string zh() => nameof(zh);
	internal static string zi() => nameof(zi);
	internal static string zj() => nameof(zj);
	internal static string zk() => nameof(zk);
	internal static string zl() => nameof(zl);
	internal static string zm() => nameof(zm);
	internal static string zn() => nameof(zn);
	internal static string zo() => nameof(zo);
	internal static string zp() => nameof(zp);
	internal static string zq() => nameof(zq);
	internal static string zr() => nameof(zr);
	internal static string zs() => nameof(zs);
	internal static string zt() => nameof(zt);
	internal static string zu() => nameof(zu);
	internal static string zv() => nameof(zv);
	internal static string zw() => nameof(zw);
	internal static string zx() => nameof(zx);

	#endregion
}
