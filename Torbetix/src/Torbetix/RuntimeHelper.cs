/*
 * Static helpers for the runtime: a startup check on the executable path, error-info creation, and
 * turning exceptions into user-facing messages shown through the engine's message notifier or the
 * console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using App.Invocation;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
namespace Torbetix
{
	public class RuntimeHelper
	{


		public static PManagedStaticType CreateManagedStaticType(PTypeManaged value)
		{
			return new PManagedStaticType(value.ProduireType);
		}

		public static void InitApp()
		{
			ValidateExecutablePath();
		}

		internal static void ValidateExecutablePath()
		{
			//文字チェック
			string path = FileUtils.GetExecutablePath();
			for (int i = 0; i < path.Length; ++i)
			{
				// The left-to-right and right-to-left override characters can make a shown file
				// name read differently from its real one, so such paths are refused.
				char ch = path[i];
				//LRO/RLO
				if (ch == '\u202D' || ch == '\u202E')
					throw new InvalidOperationException("無効な文字が含まれるファイル名は実行できません。");
			}
		}

		public static エラー情報 CreateErrorInfo(Exception ex)
		{
			return new エラー情報(ex);
		}

		/// <summary>
		/// 例外メッセージを表示します。
		/// </summary>
		/// <param name="ex"></param>
		public static void SetHandlerException(Exception ex)
		{
			string message = GetExceptionMessage(ex);
			if (ScriptEngine.messageNotifier != null)
			{
				ScriptEngine.messageNotifier.ShowError(message);
			}
			else
			{
				Console.WriteLine(message);
			}
		}

		/// <summary>
		/// 例外メッセージを取得します。
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static string GetExceptionMessage(Exception ex)
		{
			string ret;
			if (ex is ProduireException pe)
			{
				// Script errors use their own number and arguments, defaulting to an empty first
				// argument and the message.
				ret = ScriptEngine.FormatErrorMessage(pe.ErrorNumber, pe.Argument ?? ["", ex.Message]);
			}
			else if (ex is FileNotFoundException fnf)
			{
				object[] para = [fnf.FileName];
				// Missing files are formatted from a fixed message number with the file name as
				// argument.
				ret = ScriptEngine.FormatErrorMessage(201, para);
			}
			else
			{
				ret = "予期しないエラーが発生しました。申し訳ありません。\n原因:";
				ret += getName(ex);
			}

			//メソッドの呼び出し情報を記録
			string methodinfo = "\n";
			// At most the first eight stack-trace lines are appended, each trimmed and on its own
			// line.
			string[] messagelines = ex.StackTrace.Replace("\r", "").Split('\n');
			for (int i = 0; i < 8 && i < messagelines.Length; i++)
			{
				methodinfo += Environment.NewLine + messagelines[i].Trim();
			}

			ret += methodinfo;

			return ret;
		}

		/// <summary>
		/// コンソールの出力エンコーディングが1バイト文字の場合は UTF-8 に切り替えてから、
		/// <see cref="Console.Error" />を返します。
		/// </summary>
		public static TextWriter GetStandardError()
		{
			// Single-byte console encodings are switched to UTF-8 before the error writer is
			// returned.
			if (Console.OutputEncoding.IsSingleByte)
				Console.OutputEncoding = Encoding.UTF8;
			return Console.Error;
		}

		/// <summary>
		/// Reflection wrappers are unwrapped to their inner exception and every inner exception of
		/// an aggregate is listed recursively; other exceptions give their type name and message on
		/// separate lines.
		/// </summary>
		private static string getName(Exception ex)
		{
			StringBuilder sb = new();
			if (ex is TargetInvocationException tie && tie.InnerException != null)
			{
				Exception inner = tie.InnerException;
				sb.AppendLine(getName(inner));
			}
			else if (ex is AggregateException ae)
			{
				foreach (var item in ae.InnerExceptions)
				{
					sb.AppendLine(getName(item));
				}
			}
			else
			{
				sb.AppendLine(ex.GetType().Name);
				sb.AppendLine(ex.Message);
			}
			return sb.ToString();
		}




	}
}
