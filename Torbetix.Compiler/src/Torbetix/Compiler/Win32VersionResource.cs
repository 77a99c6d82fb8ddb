/*
 * Collects a version string and string-table entries, then serializes them as a VS_VERSIONINFO
 * resource through a BinaryWriter. BeginBlock writes each block header with a zero length and
 * returns its start position; after the children are written, Win32ResourceManager puts the real
 * length back at that position. Blocks must therefore be closed innermost first. The string table
 * key and the Translation entry use the same language and code page constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torbetix.Compiler;

/// <summary>
/// Win32 のバージョン情報リソース (VS_VERSIONINFO) の内容です。
/// </summary>
public class Win32VersionResource
{
    /// <summary>
    /// 文字列表の言語 (日本語) とコードページ (Unicode)
    /// </summary>
    const ushort LanguageId = 0x0411;
    /// <summary>
    /// 1200 is 0x04B0, so the string table key built in WriteTo is "041104b0".
    /// </summary>
    const ushort CodePage = 1200;

    /// <summary>
    /// Holds only keys set through the indexer or the named properties; a key set to null stays in
    /// the dictionary but is not written.
    /// </summary>
    readonly Dictionary<string, string> strings = new Dictionary<string, string>();

    /// <summary>
    /// ファイルと製品のバージョン ("1.0.0.0" の形)
    /// </summary>
    public string Version;

    /// <summary>
    /// 文字列表の項目。ない項目は null を返します。
    /// </summary>
    public string this[string key]
    {
        get
        {
            strings.TryGetValue(key, out string value);
            return value;
        }
        set { strings[key] = value; }
    }

    public string InternalName
    {
        get { return this["InternalName"]; }
        set { this["InternalName"] = value; }
    }

    public string OriginalFilename
    {
        get { return this["OriginalFilename"]; }
        set { this["OriginalFilename"] = value; }
    }

    public string ProductName
    {
        get { return this["ProductName"]; }
        set { this["ProductName"] = value; }
    }

    public string LegalCopyright
    {
        get { return this["LegalCopyright"]; }
        set { this["LegalCopyright"] = value; }
    }

    /// <summary>
    /// VS_VERSIONINFO を書き込みます。長さは書き終えてから各ブロックの先頭に書き戻します。
    /// </summary>
    public void WriteTo(BinaryWriter dest)
    {
        // The value length of 52 is the size of the fixed file info written next.
        long start = BeginBlock(dest, "VS_VERSION_INFO", 52, 0);
        WriteFixedFileInfo(dest);
        Win32ResourceManager.PadToDword(dest);

        long stringFileInfo = BeginBlock(dest, "StringFileInfo", 0, 1);
        long stringTable = BeginBlock(dest, LanguageId.ToString("x4") + CodePage.ToString("x4"), 0, 1);
        foreach (KeyValuePair<string, string> item in strings)
        {
            if (item.Value == null)
            {
                continue;
            }
            // Every string entry starts on a 4-byte boundary. Its value length counts UTF-16
            // characters including the terminating NUL, so "1.0" gives 4.
            Win32ResourceManager.PadToDword(dest);
            long str = BeginBlock(dest, item.Key, item.Value.Length + 1, 1);
            WriteString(dest, item.Value);
            Win32ResourceManager.WriteWordLengthAt(dest, str);
        }
        // Table lengths are written after all their entries, inner table first, so each length
        // covers its children.
        Win32ResourceManager.WriteWordLengthAt(dest, stringTable);
        Win32ResourceManager.WriteWordLengthAt(dest, stringFileInfo);

        Win32ResourceManager.PadToDword(dest);
        long varFileInfo = BeginBlock(dest, "VarFileInfo", 0, 1);
        // Translation holds one 4-byte value: the language ID followed by the code page.
        long translation = BeginBlock(dest, "Translation", 4, 0);
        dest.Write(LanguageId);
        dest.Write(CodePage);
        Win32ResourceManager.WriteWordLengthAt(dest, translation);
        Win32ResourceManager.WriteWordLengthAt(dest, varFileInfo);

        Win32ResourceManager.WriteWordLengthAt(dest, start);
    }

    /// <summary>
    /// ブロックの見出し (長さ、値の長さ、種類、キー) を書き、ブロックの先頭位置を返します。
    /// 長さは仮に 0 を書きます。
    /// </summary>
    static long BeginBlock(BinaryWriter dest, string key, int valueLength, ushort type)
    {
        // The header is a length placeholder, the value length, the type (1 for text, 0 for binary
        // data), and then the key as NUL-terminated UTF-16, padded so the value starts on a 4-byte
        // boundary.
        long start = dest.BaseStream.Position;
        dest.Write((ushort)0);
        dest.Write((ushort)valueLength);
        dest.Write(type);
        WriteString(dest, key);
        Win32ResourceManager.PadToDword(dest);
        return start;
    }

    static void WriteString(BinaryWriter dest, string text)
    {
        // The appended NUL means every string, including an empty one, ends with two zero bytes.
        dest.Write(Encoding.Unicode.GetBytes(text + "\0"));
    }

    /// <summary>
    /// VS_FIXEDFILEINFO (52 バイト)
    /// </summary>
    void WriteFixedFileInfo(BinaryWriter dest)
    {
        System.Version version;
        // A null or unparsable Version falls back to 0.0.0.0. Parts missing from a string such as
        // "1.2" come back as -1 and are clamped to 0.
        if (!System.Version.TryParse(Version, out version))
        {
            version = new System.Version(0, 0, 0, 0);
        }
        uint ms = (uint)((Math.Max(version.Major, 0) << 16) | (Math.Max(version.Minor, 0) & 0xFFFF));
        uint ls = (uint)((Math.Max(version.Build, 0) << 16) | (Math.Max(version.Revision, 0) & 0xFFFF));
        dest.Write(0xFEEF04BDu);    // 署名
        dest.Write(0x00010000u);    // 構造体のバージョン
        dest.Write(ms);             // ファイルバージョン
        dest.Write(ls);
        dest.Write(ms);             // 製品バージョン
        dest.Write(ls);
        dest.Write(0x3Fu);          // 有効なフラグ
        dest.Write(0u);             // フラグ
        dest.Write(0x00040004u);    // VOS_NT_WINDOWS32
        dest.Write(1u);             // VFT_APP
        dest.Write(0u);             // サブタイプ
        dest.Write(0u);             // 日付
        dest.Write(0u);
    }
}
