/*
 * A dictionary of properties keyed by name under NamingComparer.Default. RegisterNames adds one
 * entry for each non-empty name of a property, and Add throws on a duplicate key.
 */
using System.Collections.Generic;
namespace Torbetix.TypeModel
{
    public class 設定項目Collection:Dictionary<string,IPPropertyInfo>
    {
        public 設定項目Collection():base(NamingComparer.Default){}
        internal void RegisterNames(IPPropertyInfo prop)
        {
            IPName n = prop.Names;
            for (int i = 0; i < n.Length; i++)
                if(!string.IsNullOrEmpty(n[i]))
                  this.Add(n[i], prop);
        }
    }
}
