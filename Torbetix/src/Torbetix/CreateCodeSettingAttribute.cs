/*
 * Property attribute for generation settings. The only constructor takes no arguments, so
 * Dependence (null unless set) and Last (false unless set) are supplied as named arguments.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// プロパティに対して、生成に関する設定を関連付けます。
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class 生成設定Attribute : Attribute
    {
        string _dependence;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 生成設定Attribute()
        {
        }

        public string Dependence
        {
            get
            {
                return _dependence;
            }
            set
            {
                _dependence = value;
            }
        }

        public bool Last { get; set; }
    }
}
