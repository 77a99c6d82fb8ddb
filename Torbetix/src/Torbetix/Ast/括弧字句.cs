/*
 * Base for bracket tokens whose index is shared with the character strings in the subclasses and
 * is converted to and from a ParseStage.
 */
using Parsing;

namespace Torbetix.Ast
{
	public abstract class 括弧字句 : 一文字記号字句
	{
		public abstract bool IsOpen {get; }

		protected 括弧字句(int index)
			: base(index)
		{
		}

		/// <summary>
		/// Maps index ranges back to stages: 0–1 Resume, 2–3 Finish, 4–5 Pending, 6–7 Close, 8
		/// Middle, 9 Fail, 10–12 Recover, 13 Done, and anything else Start.
		/// </summary>
		internal ParseStage GetBracketKind()
		{
			if (index < 2)
			{
				return ParseStage.Resume;
			}
			if (index < 4)
			{
				return ParseStage.Finish;
			}
			if (index < 6)
			{
				return ParseStage.Pending;
			}
			if (index < 8)
			{
				return ParseStage.Close;
			}
			if (index < 9)
			{
				return ParseStage.Middle;
			}
			if (index < 10)
			{
				return ParseStage.Fail;
			}
			if (index < 13)
			{
				return ParseStage.Recover;
			}
			if (index < 14)
			{
				return ParseStage.Done;
			}
			return ParseStage.Start;
		}

		/// <summary>
		/// Inverse of GetBracketKind. For paired stages, d chooses the lower index when true and
		/// the higher when false, so Finish gives 2 or 3 and Recover gives 10 or 12. Stages without
		/// a bracket give -1.
		/// </summary>
		internal static int GetBracketCode(ParseStage c, bool d)
		{
			switch (c)
			{
			case ParseStage.Resume:
				return (!d) ? 1 : 0;
			case ParseStage.Finish:
				return (!d) ? 3 : 2;
			case ParseStage.Pending:
				return (!d) ? 5 : 4;
			case ParseStage.Close:
				return (!d) ? 7 : 6;
			case ParseStage.Middle:
				return 8;
			case ParseStage.Fail:
				return 9;
			case ParseStage.Recover:
				return (!d) ? 12 : 10;
			case ParseStage.Done:
				return 13;
			default:
				return -1;
			}
		}

		/// <summary>
		/// Returns one closing text per stage with no width choice, and an empty string for any
		/// stage not listed.
		/// </summary>
		internal static string GetBracketText(ParseStage c)
		{
			switch (c)
			{
			case ParseStage.Resume:
				return "」";
			case ParseStage.Middle:
				return "』";
			case ParseStage.Pending:
				return "]";
			case ParseStage.Finish:
				return ")";
			case ParseStage.Close:
				return "}";
			case ParseStage.Fail:
				return "】";
			case ParseStage.Recover:
				return "\"";
			case ParseStage.Done:
				return "〉";
			default:
				return "";
			}
		}
	}
}
