/*
 * Carries an error raised while a Produire program runs. The error may be tagged with a numeric
 * error number, a string code, or the format arguments used to build its message. Each constructor
 * sets only the fields it takes, so ErrorNumber stays 0 and Code and Argument stay null unless
 * given. The numeric and PErrors overloads build the message through
 * ScriptEngine.FormatErrorMessage, with the PErrors value cast to its number.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// プロデルのプログラム実行中に発生したエラーを表します。
    /// </summary>
    public class ProduireException : Exception
    {
        /// <summary>
        /// エラー番号（0は番号なし）
        /// </summary>
        public readonly int ErrorNumber;

        /// <summary>
        /// エラーメッセージの書式に渡す引数
        /// </summary>
        public readonly object[] Argument;

        /// <summary>
        /// エラーコード（"PSE-01"など）
        /// </summary>
        public readonly string Code;

        /// <summary>
        /// 説明を指定してエラーを作成します。
        /// </summary>
        public ProduireException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 説明とエラー番号を指定してエラーを作成します。
        /// </summary>
        public ProduireException(string message, int errorNumber)
            : base(message)
        {
            // Only the message and number are set; Code and Argument stay null.
            ErrorNumber = errorNumber;
        }

        /// <summary>
        /// エラーコードと説明を指定してエラーを作成します。
        /// </summary>
        public ProduireException(string code, string message)
            : base(message)
        {
            // Leaves ErrorNumber at 0, the value meaning no number.
            Code = code;
        }

        /// <summary>
        /// 説明と原因となった例外を指定してエラーを作成します。
        /// </summary>
        public ProduireException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// 発生した例外を包んでエラーを作成します。
        /// </summary>
        public ProduireException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }

        /// <summary>
        /// エラー番号と書式の引数を指定してエラーを作成します。メッセージはMessageResourceから作られます。
        /// </summary>
        public ProduireException(int errorNumber, params object[] arguments)
            : base(ScriptEngine.FormatErrorMessage(errorNumber, arguments))
        {
            // The arguments are kept next to the number, so the inputs of the formatted message
            // can be read back from the exception.
            ErrorNumber = errorNumber;
            Argument = arguments;
        }

        /// <summary>
        /// PErrorsのエラーと書式の引数を指定してエラーを作成します。
        /// </summary>
        public ProduireException(PErrors error, params object[] arguments)
            : this((int)error, arguments)
        {
        }
    }
}
