/*
 * Builds inspection records for interpreter values and reads back their display text. Make turns
 * strings and numbers into prefixed text, inspectable values into virtual entries carrying their
 * type name, and null into the null marker. GetText returns the name or text of the three known
 * record kinds.
 */
using Torbetix.Ast;
using Torbetix.CoreLibrary;

namespace Torbetix
{
    /// <summary>
    /// 値から検査用データを作成する補助クラスです。
    /// </summary>
    public class InspectData
    {
        public static string GetText(IInspectData data)
        {
            // Any other record kind yields null.
            if (data is ListInspectData)
                return (data as ListInspectData).Name;
            if (data is StringInspectData)
                return (data as StringInspectData).Data;
            if (data is VirtualInspectData)
                return (data as VirtualInspectData).Name;
            return null;
        }
        internal static IInspectData Make(IProduireValue value)
        {
            return Make(value, RW.INSPECT_PREFIX);
        }
        internal static IInspectData Make(IProduireValue value, string prefix)
        {
            // Strings and numbers are tested before IInspectable, so they show as plain text.
            if (value is 文字列 || value is 数値)
            {
                return new StringInspectData(prefix + PConverter.ToString(value),value.ProduireType);
            }
            else if (value is IInspectable)
            {
                IInspectable pobj = (value as IInspectable);
                return new VirtualInspectData(prefix, value.ProduireType.Name, pobj);
            }
            else if (value == null)
            {
                return new StringInspectData(prefix +RW.OBJECT_NULL);
            }
            else
            {
                return new StringInspectData(prefix + PConverter.ToString(value), value.ProduireType);
            }
        }
    }
}
