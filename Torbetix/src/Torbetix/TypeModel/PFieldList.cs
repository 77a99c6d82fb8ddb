using System.Collections.Generic;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// フィールドの一覧
    /// </summary>
    public class PFieldList : List<IPField>, IPFieldList
    {
    }
}
