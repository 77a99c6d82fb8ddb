/*
 * A verb attribute preset with six spelling variants of the sorting verb, passed to the multi-name
 * constructor so that any of the variants names the method.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 並べ替える動作を表す動詞であることを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class 並べ替える動詞Attribute : 動詞Attribute
    {
        public 並べ替える動詞Attribute()
            : base(new string[] { "並べ替える", "並べ替る", "並び替える", "並び替る", "並替える", "並替る" })
        {
        }
    }
}
