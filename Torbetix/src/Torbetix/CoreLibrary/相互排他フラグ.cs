/*
 * Wraps a named system mutex that starts unowned, so instances that use the same name, or the same
 * program title, exclude each other even across processes.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/thread.htm")]
	[説明("同時並行で処理を行うときに処理一単位を表すオブジェクトです。")]
	public class 相互排他フラグ : IProduireClass, System.IDisposable
	{
		private System.Threading.Mutex mutex;

		public 相互排他フラグ(string 名前)
		{
			mutex = new System.Threading.Mutex(false, 名前);
		}

		public 相互排他フラグ(IreHost host)
		{
			var service = host.GetSerivce<IPApplicationTitleService>();
			mutex = new System.Threading.Mutex(false, service.ProgramTitle);
		}

		public void Dispose()
		{
			if (mutex != null)
			{
				mutex.Dispose();
			}
		}

		[自分を]
		public bool 待機()
		{
			try
			{
				// An abandoned mutex still passes ownership to the waiter, so it counts as
				// acquired.
				return mutex.WaitOne();
			}
			catch (System.Threading.AbandonedMutexException)
			{
				return true;
			}
		}

		[自分を]
		public bool 待機([だけ] int ミリ秒)
		{
			try
			{
				return mutex.WaitOne(ミリ秒, false);
			}
			catch (System.Threading.AbandonedMutexException)
			{
				return true;
			}
		}

		[自分を]
		public bool 所有()
		{
			try
			{
				// A zero timeout tries to take the mutex without blocking.
				return mutex.WaitOne(0, false);
			}
			catch (System.Threading.AbandonedMutexException)
			{
				return true;
			}
		}

		[自分を]
		public void 解放()
		{
			// Must run on the thread that acquired the mutex.
			mutex.ReleaseMutex();
		}
	}
}
