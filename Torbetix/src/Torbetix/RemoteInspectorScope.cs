/*
 * Holds a serializable snapshot of a local inspector scope: each variable's inspection data keyed
 * by name, the call stack as text, and the last result. The constructor copies everything from a
 * LocalInspectorScope when it is created, so later changes to that scope are not seen. Lookups
 * read only this snapshot, and the call stack and variable list are returned empty.
 */
using System.Collections.Generic;
using Torbetix.Ast;
using System;

namespace Torbetix
{
    /// <summary>
    /// Remoting用のInspectorScopeです。
    /// </summary>
    [Serializable()]
    public class RemoteInspectorScope : IInspectorScope
    {
        IInspectData lastValue;

        /// <summary>
        /// Keyed by variable name; a later variable with the same name overwrites an earlier entry.
        /// </summary>
        Dictionary<string, IInspectData> localVariables = new Dictionary<string, IInspectData>();
        List<string> callStack = new List<string>();

        /// <summary>
        /// Leaves the snapshot empty, with no last value.
        /// </summary>
        public RemoteInspectorScope() { }
        internal RemoteInspectorScope(LocalInspectorScope localscope)
        {
            List<PVariable> list = new List<PVariable>();
            localscope.GetVariableList(list);
            foreach (PVariable v in list)
            {
                IProduireValue value;
                localscope.GetVariableValue(v, out value);
                if (value is IInspectable)
                {
                    IInspectData item = (value as IInspectable).GetInspectData();
                    localVariables[v.Name] = item;
                }
                else
                {
                    localVariables[v.Name] = InspectData.Make(value);
                }
            }

            List<InspectorCalleeInfo> list2 = new List<InspectorCalleeInfo>();

            localscope.GetCallStack(list2);
            foreach (InspectorCalleeInfo ci in list2)
            {
                // Each frame is stored as the unique procedure name, the start of its range and
                // its length, separated by commas.
                callStack.Add(ci.Procedure.UniqueName + "," + ci.Range.Start.ToString() + "," + ci.Length.ToString());
            }


            lastValue = InspectData.Make(localscope.GetLastResultValue());
        }

        #region IInspectorScope メンバ


        public IStatement CurrentElement
        {
            get { return null; }
        }

        public IInspectData LastResultValue
        {
            get { return lastValue; }
        }

        /// <summary>
        /// Treats the expression only as an exact variable name; no match gives RW.OBJECT_NULL.
        /// </summary>
        public string Eval(string expression)
        {
            IInspectData value;
            localVariables.TryGetValue(expression, out value);
            if (value == null)
                return RW.OBJECT_NULL;
            return InspectData.GetText(value);
            
        }

        public IInspectData GetVariableValue(PVariable variable)
        {
            IInspectData result;
            localVariables.TryGetValue(variable.Name, out result);
            return result;
        }

        /// <summary>
        /// Returns a new empty list; the stored call stack text is not turned back into frames.
        /// </summary>
        public List<InspectorCalleeInfo> GetCallStack()
        {
            return new List<InspectorCalleeInfo>();
        }

        public IEnumerable<PVariable> GetVariableList()
        {
            return new List<PVariable>();
        }

        #endregion
    }
}
