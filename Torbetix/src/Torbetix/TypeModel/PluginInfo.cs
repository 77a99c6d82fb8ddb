using System;
using System.IO;
using System.Reflection;

namespace Torbetix.TypeModel;

public class PluginInfo
{
    /// <summary>
    /// Shared instance with all fields at their defaults, returned by GetPluginInfo for assemblies
    /// that are not plugins; its fields are public and writable, so a change to it is seen by every
    /// holder.
    /// </summary>
    public static readonly PluginInfo Empty = new PluginInfo();

    /// <summary>
    /// 插件名称
    /// </summary>
    public string Name;

    /// <summary>
    /// 插件版本
    /// </summary>
    public string Version;

    /// <summary>
    /// 插件说明
    /// </summary>
    public string Description;

    /// <summary>
    /// 插件类别
    /// </summary>
    public string Category;

    /// <summary>
    /// 插件所需Produire版本
    /// </summary>
    public string ProduireRequire;

    /// <summary>
    /// 插件文件名
    /// </summary>
    public string FileName;

    /// <summary>
    /// 是否正在使用
    /// </summary>
    public bool Using;

    /// <summary>
    /// 是否为主要插件
    /// </summary>
    public bool BasePlugin;

    /// <summary>
    /// 安装状态
    /// </summary>
    public string Status;

    /// <summary>
    /// 是否已经加载
    /// </summary>
    public bool IsLoaded;

    /// <summary>
    /// 版权信息
    /// </summary>
    public string Copyright;


    public static PluginInfo GetPluginInfo(Assembly asm, string fullPath)
    {
        PluginInfo pi = new PluginInfo();
        pi.FileName = fullPath;
        bool find = false;
        // Inherited attributes are not searched, and only the first attribute of each kind is
        // read.
        object[] objs = asm.GetCustomAttributes(typeof(PluginNameAttribute), false);
        if (objs.Length > 0)
        {
            PluginNameAttribute attr = objs[0] as PluginNameAttribute;
            pi.Name = attr.PluginName;
            find = true;
        }
        objs = asm.GetCustomAttributes(typeof(PluginVersionAttribute), false);
        if (objs.Length > 0)
        {
            PluginVersionAttribute attr = objs[0] as PluginVersionAttribute;
            pi.Version = attr.Version;
            find = true;
        }
        objs = asm.GetCustomAttributes(typeof(PluginDescriptionAttribute), false);
        if (objs.Length > 0)
        {
            PluginDescriptionAttribute attr = objs[0] as PluginDescriptionAttribute;
            pi.Description = attr.Description;
            find = true;
        }
        objs = asm.GetCustomAttributes(typeof(PluginCategoryAttribute), false);
        if(objs.Length > 0)
        {
            PluginCategoryAttribute attr = objs[0] as PluginCategoryAttribute;
            pi.Category = attr.CategoryName;
        }
        objs = asm.GetCustomAttributes(typeof(PluginAcceptVersionAttribute), false);
        if (objs.Length > 0)
        {
            PluginAcceptVersionAttribute attr = objs[0] as PluginAcceptVersionAttribute;
            pi.ProduireRequire = attr.Version;
            find = true;
        }
        objs = asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
        if (objs.Length > 0)
        {
            AssemblyCopyrightAttribute attr = objs[0] as AssemblyCopyrightAttribute;
            pi.Copyright = attr.Copyright;
        }

        // The file name part of the path is compared, ignoring case under the current culture, so
        // the core library is marked as a base plugin whatever directory it is loaded from.
        if ("Produire.Core.dll".Equals(Path.GetFileName(fullPath), StringComparison.CurrentCultureIgnoreCase))
        {
            pi.BasePlugin = true;
        }

        //如果未指定插件版本，那么就搜索IProduireClass接口的实现，如果发现实现则加入此DLL
        if (!find)
        {
            Type[] types;
            try
            {
                types = asm.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, ex.Types holds the types that did load and null in
                // the slots of those that failed, which the loop skips.
                types = ex.Types;
            }
            foreach (Type t in types)
            {
                if (t == null) continue;
                try
                {
                    if (typeof(IProduireClass).IsAssignableFrom(t))
                    {
                        // For a path ending in Foo.Bar.dll, the name becomes Foo.Bar.
                        pi.Name = Path.GetFileNameWithoutExtension(fullPath);
                        find = true;
                        break;
                    }
                }
                catch (ReflectionTypeLoadException)
                {
                    //类型无法加载（可能缺少依赖项），跳过该类型
                }

            }
        }
        if (find) return pi;
        else return Empty;
    }
}
