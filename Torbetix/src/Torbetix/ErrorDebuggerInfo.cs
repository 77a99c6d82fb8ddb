/*
 * Packs an error message and error number for the debugger. It also builds a relative manual hint
 * path from the number's hundreds band.
 */
using System;
using Torbetix.Ast;

namespace Torbetix;

/// <summary>
/// エラー情報からデバッガーへ送信する情報を表現します。
/// </summary>
[Serializable]
public struct ErrorDebuggerInfo
{
	/// <summary>
	/// メッセージが格納されます。
	/// </summary>
	public string Message;
	/// <summary>
	/// エラー番号が格納されます。
	/// </summary>
	public int Number;
	/// <summary>
	/// エラー番号に対応するマニュアルへへのリンク先が格納されます。
	/// マニュアルのベースURLに連結して使用されます。
	/// </summary>
	public string HintUrl;
	internal string ReservedText;
	internal int ReservedNumber;
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ErrorDebuggerInfo(string message, int errorNumber)
	{
		Message = message;
		Number = errorNumber;
		HintUrl = null;
		string path;
		// Numbers below 100, the 100s, the 200s and the 300s each map to their own page: 215 gives
		// "/error/200.htm#215", and 450 gives "/error/#450".
		if (errorNumber < 100)
		{
			path = "000.htm";
		}
		else if (errorNumber < 200)
		{
			path = "100.htm";
		}
		else if (errorNumber < 300)
		{
			path = "200.htm";
		}
		else if (errorNumber < 400)
		{
			path = "300.htm";
		}
		else
		{
			path = "";
		}
		HintUrl = "/error/" + path + "#" + errorNumber;
		ReservedText = null;
		ReservedNumber = 0;
	}

	/// <summary>
	/// Puts the fixed manual base address in front of HintUrl.
	/// </summary>
	internal string GetFullHintUrl()
	{
		return "https://manual.example/docs" + HintUrl;
	}
}
