/*
 * Links a debugging session over a named pipe, in one of two roles. In the client role, created by
 * GetRemoteDebugger, observer stays null. Each API call is then serialized as a DebuggerCommand
 * and sent, and Break and Error block until a "Result" command comes back. In the server role,
 * StartServer sets the observer, so calls on that instance go straight to it. A read thread also
 * decodes incoming commands, passes them to the observer, and answers Break and Error. Each
 * message is a 4-byte length followed by that many UTF-16 bytes of XML.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using Torbetix;
using System.Threading;
using System.IO.Pipes;
using System.Collections.Generic;
using Torbetix.Ast;

namespace Torbetix;

/// <summary>
/// リモートデバッグ用の双方向通信用オブジェクトです
/// </summary>
public class RemoteDebugger : IProduireDebuggerEx
{
	private PipeStream stream = null!;
	/// <summary>
	/// Both sides use this UTF-16 encoding for message bodies, so byte lengths agree.
	/// </summary>
	private readonly UnicodeEncoding encoding = new UnicodeEncoding();
	private readonly Queue<string> queue = new Queue<string>();
	/// <summary>
	/// Set while Send drains the queue; a call that arrives meanwhile only enqueues.
	/// </summary>
	private bool sending;
	private Thread _readThread = null!;
	private IProduireDebugger? observer;
	/// <summary>
	/// BreakPoint and InspectorScope are listed as extra types so they can be written and read
	/// inside the object-typed Arguments.
	/// </summary>
	private readonly XmlSerializer serializer = new XmlSerializer(typeof(DebuggerCommand), [typeof(BreakPoint), typeof(InspectorScope)]);

	/// <summary>
	/// API:Write
	/// </summary>
	public void Write(string message)
	{
		if (observer == null)
			Send(nameof(Write), message);
		else
			observer.Write(message);
	}

	/// <summary>
	/// API:WriteLine
	/// </summary>
	public void WriteLine(string message)
	{
		if (observer == null)
			Send(nameof(WriteLine), message);
		else
			observer.WriteLine(message);
	}

	/// <summary>
	/// API:Break
	/// </summary>
	public bool Break(BreakRange codeRange)
	{
		if (observer == null)
		{
			Send(nameof(Break), codeRange);
			// Blocks until the server replies, then takes its first argument as the answer.
			return (bool)Receive()!.Arguments[0]!;
		}
		else
			return observer.Break(codeRange);
	}

	/// <summary>
	/// API:SetInspectorScope
	/// </summary>
	public void SetScope(InspectorScope scope)
	{
		if (observer == null)
			Send(nameof(SetScope), scope);
		else
			observer.SetScope(scope);
	}

	/// <summary>
	/// API:UpdateStatus
	/// </summary>
	public void UpdateStatus()
	{
		if (observer == null)
			Send(nameof(UpdateStatus), Array.Empty<object?>());
		else
			observer.UpdateStatus();
	}


	/// <summary>
	/// API:Finish
	/// </summary>
	public void Finish()
	{
		if (observer == null)
			Send(nameof(Finish), Array.Empty<object?>());
		else
			observer.Finish();

		// The stream is closed after Finish has been sent or forwarded.
		Close();
	}

	/// <summary>
	/// API:Error
	/// </summary>
	public BreakResult Error(string message, int errorNumber)
	{
		if (observer == null)
		{
			Send(nameof(Error), message, errorNumber);
			return (Torbetix.BreakResult)Receive()!.Arguments[0]!;
		}
		else
			return observer.Error(message, errorNumber);
	}

	public BreakResult Error(ErrorDebuggerInfo info)
	{
		// The full info is kept only for an observer that accepts it. Otherwise only message and
		// number are passed on.
		if (observer is IProduireDebuggerEx ex)
			return ex.Error(info);
		else
			return Error(info.Message, info.Number);
	}

	/// <summary>
	/// サーバーを開始させます
	/// </summary>
	/// <param name="pipeName">パイプ名</param>
	public void StartServer(string pipeName, IProduireDebugger observer)
	{
		// The observer is set before the pipe exists, so calls still reach it even if pipe
		// creation fails.
		this.observer = observer;

		try
		{
			// One instance, byte mode (each message carries its length), asynchronous I/O; a second client cannot connect while
			// one is attached.
			stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
		}
		catch (Exception)
		{
			// If the pipe cannot be created, no read thread is started.
			return;
		}

		_readThread = new Thread(() =>
		{
			try
			{
				((NamedPipeServerStream)stream).WaitForConnection();
				DebuggerCommand? cmd;
				// A closed pipe makes StreamRead throw EndOfStreamException, an IOException, and
				// the catch below ends the thread.
				while ((cmd = Receive()) != null)
				{
					var ev = cmd.Method;
					if (ev == nameof(WriteLine))
						observer.WriteLine(cmd.Arguments[0]!.ToString()!);
					else if (ev == nameof(Write))
						observer.Write(cmd.Arguments[0]!.ToString()!);
					else if (ev == nameof(UpdateStatus))
						observer.UpdateStatus();
					else if (ev == nameof(Finish))
					{
						// Finish ends the loop, so later commands are not read.
						observer.Finish();
						break;
					}
					else if (ev == nameof(SetScope))
					{
						observer.SetScope((InspectorScope)cmd.Arguments[0]!);
					}
					else if (ev == nameof(Break))
						Send("Result", observer.Break((BreakRange)cmd.Arguments[0]!));
					else if (ev == nameof(Error))
					{
						// Error and Break are answered, with a Result message read back by
						// the client's Receive.
						var result = observer.Error((string)cmd.Arguments[0]!, (int)cmd.Arguments[1]!);
						Send("Result", result);
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
		});
		_readThread.Start();
	}

	/// <summary>
	/// クライアントとしてリモートデバッガーに接続します
	/// </summary>
	public static RemoteDebugger GetRemoteDebugger(string pipeName)
	{
		var gutsmk = new RemoteDebugger();
		var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
		// Blocks until a server with this pipe name accepts the connection.
		client.Connect();

		gutsmk.stream = client;

		return gutsmk;
	}

	/// <summary>
	/// パイプラインからコマンドをデシリアライズ
	/// </summary>
	private DebuggerCommand? Receive()
	{
		var xmlstr = Read();

		if (xmlstr == null)
			return null;

		// Whitespace is kept so that string arguments arrive unchanged; the sender entitizes
		// newlines for the same purpose.
		var reader = XmlReader.Create(new StringReader(xmlstr), new XmlReaderSettings() { IgnoreWhitespace = false });
		return (DebuggerCommand)serializer.Deserialize(reader)!;
	}

	/// <summary>
	/// パイプラインから文字列を取り出す
	/// </summary>
	private string Read()
	{
		// The length prefix uses BitConverter's machine byte order, matching Send.
		var length = BitConverter.ToInt32(StreamRead(4), 0);
		var b = StreamRead(length);
		return encoding.GetString(b);
	}

	private byte[] StreamRead(int length)
	{
		// A negative prefix means the stream is corrupt.
		if (length < 0)
			throw new InvalidDataException();

		using var received = new MemoryStream();
		var buffer = new byte[Math.Min(length, 4096)];
		// A pipe read can return fewer bytes than asked, so reading repeats. Example: 10000 bytes
		// arrive as 4096, 4096 and 1808.
		while (received.Length < length)
		{
			var read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - received.Length));
			// Zero bytes means the other side closed the pipe.
			if (read == 0)
				throw new EndOfStreamException();
			received.Write(buffer, 0, read);
		}
		return received.ToArray();
	}

	/// <summary>
	/// パイプラインにコマンドをシリアライズして送信する
	/// </summary>
	private void Send(string method, params object?[] arguments)
	{
		var setting = new XmlWriterSettings();
		setting.Encoding = Encoding.UTF8;
		// Newlines in messages are written as entities so they survive the round trip.
		setting.NewLineHandling = NewLineHandling.Entitize;

		var sw = new StringWriter();

		var obj = new DebuggerCommand();
		obj.Method = method;
		obj.Arguments = arguments;

		using (var writer = XmlWriter.Create(sw, setting))
		{
			serializer.Serialize(writer, obj);
		}

		Send(sw.ToString());
	}

	/// <summary>
	/// パイプラインに文字列を送信する
	/// </summary>
	/// <param name="body"></param>
	private void Send(string body)
	{
		queue.Enqueue(body);

		if (sending)
			return;

		sending = true;
		// Messages are written in queue order, each as a 4-byte length followed by the body, and
		// all are flushed once.
		while (queue.Count > 0)
		{
			var msg = queue.Dequeue();
			var msgByte = encoding.GetBytes(msg);

			var length = msgByte.Length;
			if (length > int.MaxValue)
				length = int.MaxValue;
			stream.Write(BitConverter.GetBytes(length), 0, 4);//整数を書き込む
			stream.Write(msgByte, 0, length);
		}

		stream.Flush();
		sending = false;
	}

	public void Close()
	{
		if (stream != null)
			stream.Close();
	}

	/// <summary>
	/// The pipe name is the file name, with directories dropped and every dot and space removed.
	/// </summary>
	public string MakePipeName(string qualetroPath)
	{
		// For example "my script.qualetro" becomes "myscriptrdr".
		return Path.GetFileName(qualetroPath).Replace(".", "").Replace(" ", "");
	}
}

[Serializable]
public class DebuggerCommand
{
	/// <summary>
	/// An API method name, or "Result" for a reply.
	/// </summary>
	public string Method = null!;
	/// <summary>
	/// Positional arguments; replies carry their value at index 0.
	/// </summary>
	public object?[] Arguments = null!;
}
