/*
 * Wraps one System.Threading.Thread for scripts. The constructor creates the thread unstarted with
 * Run as its body. 実行 starts it with a script delegate as the state object, and Run invokes that
 * delegate with no arguments and discards its result. The remaining members pass straight through
 * to the thread.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/thread.htm")]
	[説明("同時並行で処理を行うときに処理一単位を表すオブジェクトです。")]
	public class スレッド : IProduireClass
	{
		private System.Threading.Thread thread;

		public スレッド()
		{
			thread = new System.Threading.Thread(Run);
		}

		private void Run(object state)
		{
			(state as PDelegate).Invoke<IProduireValue>(System.Array.Empty<object>());
		}

		/// <summary>
		/// A Thread can be started only once, so a second 実行 on the same object throws
		/// ThreadStateException.
		/// </summary>
		[自分で]
		public void 実行([を] PDelegate コード)
		{
			thread.Start(コード);
		}

		[自分を]
		public void 待機()
		{
			thread.Join();
		}

		[自分を]
		public void 停止()
		{
			thread.Abort();
		}

		/// <summary>
		/// Blocks for at most ミリ秒 milliseconds; whether the thread finished within that time is not
		/// reported.
		/// </summary>
		[自分を]
		public void 待機([だけ] int ミリ秒)
		{
			thread.Join(ミリ秒);
		}

		/// <summary>
		/// Each member takes its numeric value from the matching framework enum, so casting between
		/// the two keeps the meaning.
		/// </summary>
		[列挙体(typeof(System.Threading.ThreadPriority))]
		public enum スレッド優先度
		{
			高 = (int)System.Threading.ThreadPriority.Highest,
			通常以上 = (int)System.Threading.ThreadPriority.AboveNormal,
			通常 = (int)System.Threading.ThreadPriority.Normal,
			通常以下 = (int)System.Threading.ThreadPriority.BelowNormal,
			低 = (int)System.Threading.ThreadPriority.Lowest,
		}

		[列挙体(typeof(System.Threading.ThreadState))]
		public enum スレッド状態
		{
			中止 = (int)System.Threading.ThreadState.Aborted,
			中止要求中 = (int)System.Threading.ThreadState.AbortRequested,
			バックグラウンド = (int)System.Threading.ThreadState.Background,
			実行中 = (int)System.Threading.ThreadState.Running,
			停止 = (int)System.Threading.ThreadState.Stopped,
			停止要求中 = (int)System.Threading.ThreadState.StopRequested,
			中断 = (int)System.Threading.ThreadState.Suspended,
			中断要求中 = (int)System.Threading.ThreadState.SuspendRequested,
			未実行 = (int)System.Threading.ThreadState.Unstarted,
			待機 = (int)System.Threading.ThreadState.WaitSleepJoin,
		}

		public bool 実行中 => thread.IsAlive;
		public int ID => thread.ManagedThreadId;
		public string 名前
		{
			get => thread.Name;
			set => thread.Name = value;
		}
		public System.Threading.ThreadPriority 優先度
		{
			get => thread.Priority;
			set => thread.Priority = value;
		}
		public bool バックグラウンド
		{
			get => thread.IsBackground;
			set => thread.IsBackground = value;
		}
		public System.Threading.ThreadState 状態 => thread.ThreadState;
	}
}
