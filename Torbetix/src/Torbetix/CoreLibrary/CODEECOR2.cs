/*
 * Wraps a script-side delegate as a callable object. If the delegate's type carries
 * メインスレッドAttribute, the constructor fetches a UI-thread invoker from the scope. The 実行 overloads
 * run the delegate with or without arguments, and 内容 exposes its source text.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/delegate.htm")]
	[変換型(typeof(IProduireDelegate))]
	[説明("名前が付けられていない手順を表すオブジェクトです。")]
	public partial class 匿名手順 : PDelegate, IProduireClass
	{
		private IUIThreadInvoker UIInvoker;

		public 匿名手順(IScope scope, IProduireDelegate pDelegate) : base(scope, pDelegate)
		{
			if (pDelegate.GetType().IsDefined(typeof(メインスレッドAttribute), true))
			{
				UIInvoker = (scope as IIreServiceContainer).GetSerivce<IUIThreadInvoker>();
			}
		}

		[自分を]
		public object 実行([で] object[] 引数, IScope scope)
		{
			return InvokeWith<object>(scope, 引数);
		}


		[自分を]
		public object 実行(IScope scope)
		{
			return InvokeWith<object>(scope, new object[] { });
		}

		public string 内容
		{
			get
			{
				// Only code-block delegates carry source text; any other delegate kind yields
				// null.
				if (pDelegate is CodeBlockDelegate)
				{
					return (pDelegate as CodeBlockDelegate).ProgramString;
				}
				return null;
			}
		}
	}
}
