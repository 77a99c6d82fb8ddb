/*
 * Three assembly-level attributes, each holding one string as given: a plugin description, a
 * plugin name and a category name. AllowMultiple stays false, so each can be applied only once per
 * assembly.
 */
using System;

namespace Torbetix
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginDescriptionAttribute : Attribute
    {
        public readonly string Description;

        public PluginDescriptionAttribute(string description)
        {
            this.Description = description;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginNameAttribute : Attribute
    {
        public readonly string PluginName;

        public PluginNameAttribute(string pluginName)
        {
            this.PluginName = pluginName;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginCategoryAttribute : Attribute
    {
        public readonly string CategoryName;

        public PluginCategoryAttribute(string categoryName)
        {
            this.CategoryName = categoryName;
        }
    }
}
