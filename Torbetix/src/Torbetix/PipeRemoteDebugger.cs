/*
 * Routes debugger calls to an in-process observer or, when none is set, across a named pipe as
 * XML-serialized DebuggerCommand objects. The server side calls StartServer, which waits for one
 * client and then runs a background thread that reads commands and replays them on the observer,
 * answering the error command with its result. A client from GetRemoteDebugger sends commands and,
 * in Error, blocks reading the reply. Each message on the pipe is a two-byte length, high byte
 * first, followed by UTF-16 bytes. The observer is static, so once StartServer runs, every
 * instance in the process calls it instead of the pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Xml.Serialization;
using System.Text;
using System.Threading;
namespace Torbetix
{
	/// <summary>
	/// アプリケーション動作中に、動作記録を取るための
	/// HL言語の「簡易デバッガー」
	/// </summary>
	public class PipeRemoteDebugger : IProduireDebuggerEx, IProduireDebugger
    {
        private PipeStream stream;
        private StreamReader sr;
        private StreamWriter sw;

        private Thread thread;

        /// <summary>
        /// Set only by StartServer; while it is null, all calls are sent over the pipe.
        /// </summary>
        private static IProduireDebugger observer;

        private XmlSerializer serializer =
            new XmlSerializer(typeof(DebuggerCommand));
        /// <summary>
        /// Two bytes per UTF-16 code unit, so a 300-character message becomes 600 bytes.
        /// </summary>
        private UnicodeEncoding encoding = new UnicodeEncoding();

        public PipeRemoteDebugger()
        {
        }

        /// <summary>
        /// With no observer, the text travels as the single argument of a command whose name the
        /// server thread matches against the same value.
        /// </summary>
        public void Write(string msg)
        {
			if (observer == null)
				        SendCommand(qa.re.LT(), new object[]{ msg });
			else
				        observer.Write(msg);
			
        }

        public void WriteLine(string msg)
        {
			if (observer == null)
				        SendCommand(qa.re.Lt(), new object[]{ msg });
			else
				        observer.WriteLine(msg);
			
        }

        public bool Break(BreakRange codeRange)
        {
            // The pipe carries no break, so a client without an observer does not stop.
            return observer != null && observer.Break(codeRange);
        }

        public void SetScope(InspectorScope scope)
        {
            // パイプに流せるのは文字列とXMLシリアライザブルなクラス他のみなのでスルー。
            if (observer != null)
                observer.SetScope(scope);
        }
		
		public void UpdateStatus()
		{
			if (observer == null)
				SendCommand(qa.re.LU(), new object[] { });
			else
				observer.UpdateStatus();
		}
		
		public void Finish()
		{
			// With no observer, the finish command is sent before the stream is closed, so the
			// other side receives it first.
			if (observer == null)
				SendCommand(qa.re.Lu(), new object[] { });
			else
				observer.Finish();
			// Closing the stream makes the reader thread's pending read end or throw, and the
			// thread then stops; Join waits at most one second for it.
			if (stream != null)
				stream.Close();
			if (thread != null)
				thread.Join(1000);
            if (observer != null)
			    observer.Finish();
		}
		
		/// <summary>
		/// 指定された「メッセージ」「エラー番号」でエラーが起こったことを、
		/// 拡張プログラムに通知します。
		/// その結果、拡張プログラムからの戻り値。
		/// </summary>
		/// <param name="message"></param>
		/// <param name="errorNumber"></param>
		/// <returns></returns>
		public BreakResult Error(string message, int errorNumber)
        {
            if (observer == null) {
                SendCommand(qa.re.LV(), new object[]{ message, errorNumber });
                // Blocks until the server thread answers with its own command, whose first
                // argument carries the BreakResult.
                return (BreakResult)ReadCommand().Arguments[0];
            } else
                return observer.Error(message, errorNumber);
        }

        private DebuggerCommand ReadCommand()
        {
            string data = ReadMessage();
            // Null means the pipe reached its end before a length byte, which ends the server
            // loop.
            if (data == null) return null;
            StringReader st = new StringReader(data);

            return (DebuggerCommand)serializer.Deserialize(st);
        }

        public BreakResult Error(ErrorDebuggerInfo info)
        {
            // The extended interface gets the full info; otherwise only the message and number are
            // passed on, to the pipe or to the plain observer.
            if (observer is IProduireDebuggerEx) {
                return (observer as IProduireDebuggerEx).Error(info);
            } else {
                return Error(info.Message, info.Number);
            }
        }

        /// <summary>
        /// ローカルでしか無効だったサーバーを、リモートにも開放して接続を待ちます。
        /// </summary>
        /// <param name="pipeName"></param>
        public void StartServer(string pipeName, IProduireDebugger observer)
        {
            PipeRemoteDebugger.observer = observer;
            NamedPipeServerStream server =
                new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, 
                                          PipeOptions.Asynchronous);
            // Blocks the caller until a client connects; the server allows a single instance.
            server.WaitForConnection();
            sr = new StreamReader(server);
            sw = new StreamWriter(server);
            sw.AutoFlush = true;
            // The command names are compared with the same qa.re values that the sending methods
            // use.
            thread = new Thread(delegate() {
                try
                {
                    DebuggerCommand command = null;
                    while ((command = ReadCommand()) != null)
                    {
                        string nm = command.Method;
                        if (nm == qa.re.Lt())
                        {
                            observer.WriteLine(command.Arguments[0].ToString());
                        }
                        else if (nm == qa.re.LT())
                        {
                            observer.Write(command.Arguments[0].ToString());
                        }
                        else if (nm == qa.re.LU())
                        {
                            observer.UpdateStatus();
                        }
                        else if (nm == qa.re.Lu())
                        {
                            observer.Finish();
                        }
                        else if (nm == qa.re.LV())
                        {
                            BreakResult result =
                                observer.Error((string)command.Arguments[0],
                                                  (int)command.Arguments[1]);
                            // The reply goes back over the same pipe, so the client's blocked
                            // Error call can return.
                            SendCommand(qa.re.oL(), new object[] { result });
                        }
                    }
                } catch (IOException)
                {
                } catch (ObjectDisposedException)
                {
                }
            });
            // Assigned before Start, so ReadMessage on the new thread reads from this server
            // stream.
            stream = server;
            thread.Start();
        }

        /// <summary>
        /// 指定した名前のPipeサーバーを検索して、リモートデバッガーを請け負うオブジェクトを返します。
        /// </summary>
        /// <returns></returns>
        public static PipeRemoteDebugger GetRemoteDebugger(string pipeName)
        {
            PipeRemoteDebugger debugger =
                new PipeRemoteDebugger();
            NamedPipeClientStream client = 
                new NamedPipeClientStream(qa.re.aE(), pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            // Blocks until the named server accepts the connection.
            client.Connect();
            debugger.sr =
                new StreamReader(client);
            debugger.sw =
                new StreamWriter(client) { AutoFlush = true };
            debugger.stream = client;
            return debugger;
        }

        private void SendCommand(string method, params object[] arguments)
        {
            StringWriter stw = new StringWriter();
            DebuggerCommand command = new DebuggerCommand();
            command.Method = method;
            command.Arguments = arguments;
            serializer.Serialize(stw, command);
            WriteMessage(stw.ToString());
        }

        public void Close()
        {
            stream.Close();
        }

        /// <summary>
        /// Reads the two-byte length, then loops because Read may return fewer bytes than asked;
        /// for example, header bytes 0x01 and 0x2C give 300 bytes, which decode to 150 characters.
        /// </summary>
        private string ReadMessage()
        {
            int i1 = stream.ReadByte();
            if (i1 == -1) return null;
            int i2 = stream.ReadByte();
            int i3 = i1 * 0x100 + i2;
            byte[] bytes = new byte[i3];
            int read = 0;
            while (read < i3)
            {
                int n = stream.Read(bytes, read, i3 - read);
                // If the stream ends early, only the bytes received are decoded.
                if (n <= 0) break;
                read += n;
            }
            return encoding.GetString(bytes, 0, read);
        }

        private int WriteMessage(string msg)
        {
            byte[] bytes = encoding.GetBytes(msg);
            int size = bytes.Length;
            // The header holds two bytes, so the length is capped at 0xffff and only that many
            // bytes are written.
            if (size > 0xffff)
                size = 0xffff;
            // High byte first: 600 bytes give header bytes 2 and 88.
            stream.WriteByte((byte)(size / 0x100));
            stream.WriteByte((byte)(size % 0x100));
            stream.Write(bytes, 0, size);
            stream.Flush();
            // Counts the full encoded length plus the two header bytes, even when the payload was
            // capped.
            return bytes.Length + 2;
        }
    }
}
