/*
 * Writes an icon, version information and a manifest into a PE file through the SDK host model's
 * ResourceUpdater type, reached entirely by reflection. The constructor resolves that type. Apply
 * then creates one updater on the file and adds each resource that is present, using integer type
 * and ID values. It calls Update to write them, and the using declaration disposes the updater.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Torbetix.Compiler;

/// <summary>
/// Win32ResourceManager のアイコン・バージョン情報・マニフェストを PE イメージに書き込みます。
/// 書き込みは、実行時に読み込んだ SDK のホストモデル (Microsoft.NET.HostModel) の ResourceUpdater が行います。
/// </summary>
internal class ResourceUpdater
{
    /// <summary>
    /// Standard Win32 resource type numbers, passed as IntPtr in place of name strings.
    /// </summary>
    const int RT_ICON = 3;
    const int RT_GROUP_ICON = 14;
    const int RT_VERSION = 16;
    const int RT_MANIFEST = 24;

    readonly Type updaterType;
    readonly string peFile;

    /// <param name="hostModel">ホストモデルのアセンブリ</param>
    /// <param name="peFile">リソースを書き込む PE ファイル</param>
    public ResourceUpdater(Assembly hostModel, string peFile)
    {
        // With throwOnError set to true, a missing type fails here with TypeLoadException rather
        // than later.
        this.updaterType = hostModel.GetType("Microsoft.NET.HostModel.ResourceUpdater", true)!;
        this.peFile = peFile;
    }

    /// <summary>
    /// null でない項目だけを書き込みます。アイコンの画像 ID は 1 から順に振ります。
    /// </summary>
    public void Apply(Win32ResourceManager rm)
    {
        using IDisposable updater = (IDisposable)Activator.CreateInstance(updaterType, peFile)!;
        MethodInfo add = updaterType.GetMethod("AddResource", new[] { typeof(byte[]), typeof(IntPtr), typeof(IntPtr) })!;

        if (rm.Icon is not null)
        {
            for (int i = 0; i < rm.Icon.ImageCount; i++)
                add.Invoke(updater, new object[] { rm.Icon.GetImage(i), (IntPtr)RT_ICON, (IntPtr)(i + 1) });
            // The group uses firstId 1 to match the RT_ICON IDs i + 1 added above, so its entries
            // point at those images.
            add.Invoke(updater, new object[] { rm.Icon.BuildGroupResource(1), (IntPtr)RT_GROUP_ICON, (IntPtr)1 });
        }
        if (rm.VersionInfo is not null)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            rm.VersionInfo.WriteTo(writer);
            writer.Flush();
            add.Invoke(updater, new object[] { stream.ToArray(), (IntPtr)RT_VERSION, (IntPtr)1 });
        }
        // The manifest is encoded as UTF-8 without a byte order mark.
        if (rm.Manifest is not null)
            add.Invoke(updater, new object[] { new UTF8Encoding(false).GetBytes(rm.Manifest), (IntPtr)RT_MANIFEST, (IntPtr)1 });

        // Update applies all the added resources to the file in one step, before the updater is
        // disposed.
        updaterType.GetMethod("Update")!.Invoke(updater, null);
    }
}
