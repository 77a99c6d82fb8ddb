/*
 * Attribute for classes, methods, properties and events that holds a description text. The
 * two-argument constructor also sets a return-value text; with the one-argument constructor
 * ReturnValue stays null.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 型の説明に使用されることを表します。 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class |
                           AttributeTargets.Method |
                           AttributeTargets.Property |
                           AttributeTargets.Event)]
    public class 説明Attribute : Attribute
    {
        /// <summary>
        /// 説明
        /// </summary>
        public readonly string Description;
        public readonly string ReturnValue;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 説明Attribute(string description)
        {
            this.Description = description;
        }

        public 説明Attribute(string description, string returnValue)
        {
            this.Description = description;
            this.ReturnValue = returnValue;
        }
    }
}
