/*
 * Represents the file-level construct of a ProduireFile. Its name is derived from the file name,
 * its line numbers are already file lines, and clearing it resets its field and static variables
 * and adds a fixed はじめ procedure to the code list.
 */
using Renvanor;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
	[非表示]
	public sealed class GlobalConstruct : Construct
	{
		internal GlobalConstruct(ProduireFile file)
			: base(file)
		{
			this.Clear();
			this.name = this.Name;
		}

		public override int GetLineNo(int localLineNo)
		{
			return localLineNo;
		}

		public override void Clear()
		{
			base.Clear();
			this.FieldVariables.Clear();
			this.StaticVariables.Clear();
			FixedProcedure primaryProc = this.CreateFixedProcedure(Procedure.ProcedureKinds.はじめ);
			this.codeList.Add(primaryProc);
		}

		public override string Name
		{
			get
			{
				return "(全体)" + ProduireFile.Name;
			}
			// Assignments are ignored; the name is always derived from the file.
			set
			{
			}
		}

		public override bool IsGlobalClass
		{
			get
			{
				return true;
			}
		}

		public override string ToString()
		{
			return string.Format("{0}", this.name);
		}
	}
}
