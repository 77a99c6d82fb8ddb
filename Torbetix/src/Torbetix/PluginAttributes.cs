/*
 * Two assembly-level attributes that each store a version string as given: one for the version the
 * plugin accepts, and one for the plugin's own version. Neither attribute parses the text.
 */
using System;

namespace Torbetix
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginAcceptVersionAttribute : Attribute
    {
        public readonly string Version;

        public PluginAcceptVersionAttribute(string version)
        {
            this.Version = version;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginVersionAttribute : Attribute
    {
        public readonly string Version;

        public PluginVersionAttribute(string version)
        {
            this.Version = version;
        }
    }
}
