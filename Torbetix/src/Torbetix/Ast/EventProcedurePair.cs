/*
 * Pairs an event name with the Procedure that handles it.
 */
namespace Torbetix.Ast
{
	public struct EventProcedurePair
	{
		public Procedure Procedure;
		public string EventName;
		public EventProcedurePair( string eventName, Procedure procedure )
		{
			this.EventName	= eventName;
			this.Procedure	= procedure;
		}
	}
}
