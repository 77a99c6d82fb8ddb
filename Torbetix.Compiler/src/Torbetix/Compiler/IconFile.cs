/*
 * Parses an .ico file into its directory entries and raw image blocks and serves them for Win32
 * resources. Each image becomes an RT_ICON body, and BuildGroupResource writes the matching
 * RT_GROUP_ICON table. Load must run before the other members. entries and images are parallel
 * lists in which the i-th image belongs to the i-th entry. The IDs in the group table must equal
 * the IDs under which the images are stored.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torbetix.Compiler;

/// <summary>
/// アイコンファイル (.ico) の画像を読み込み、Win32 リソースとして書き出すための形に分けます。
/// </summary>
public class IconFile
{
    /// <summary>
    /// アイコンディレクトリの 1 項目 (16 バイト)
    /// </summary>
    struct Entry
    {
        public byte Width, Height, ColorCount, Reserved;
        public ushort Planes, BitCount;
        public int BytesInRes, ImageOffset;
    }

    readonly List<Entry> entries = new List<Entry>();
    readonly List<byte[]> images = new List<byte[]>();

    /// <summary>
    /// 指定したパスのアイコンファイルを読み込みます。
    /// </summary>
    public void Load(string path)
    {
        Load(File.ReadAllBytes(path));
    }

    /// <summary>
    /// アイコンファイルの内容を読み込みます。前に読み込んだ画像は捨てます。
    /// </summary>
    public void Load(byte[] data)
    {
        entries.Clear();
        images.Clear();
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
        {
            // ICONDIR: 予約 (0)、種類 (1 = アイコン)、画像の数
            ushort reserved = reader.ReadUInt16();
            ushort type = reader.ReadUInt16();
            // Any other header throws InvalidDataException; data shorter than the header makes
            // BinaryReader throw EndOfStreamException.
            if (reserved != 0 || type != 1)
            {
                throw new InvalidDataException("アイコンファイルではありません。");
            }
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                Entry entry = new Entry();
                entry.Width = reader.ReadByte();
                entry.Height = reader.ReadByte();
                entry.ColorCount = reader.ReadByte();
                entry.Reserved = reader.ReadByte();
                entry.Planes = reader.ReadUInt16();
                entry.BitCount = reader.ReadUInt16();
                entry.BytesInRes = reader.ReadInt32();
                entry.ImageOffset = reader.ReadInt32();
                entries.Add(entry);
            }
            // Images are copied in a second pass, using each entry's offset and size; an entry
            // that points past the end of data makes Array.Copy throw.
            foreach (Entry entry in entries)
            {
                byte[] image = new byte[entry.BytesInRes];
                Array.Copy(data, entry.ImageOffset, image, 0, entry.BytesInRes);
                images.Add(image);
            }
        }
    }

    /// <summary>
    /// 画像の数
    /// </summary>
    public int ImageCount
    {
        get { return images.Count; }
    }

    /// <summary>
    /// 指定した番号の画像のデータ (RT_ICON の内容)
    /// </summary>
    public byte[] GetImage(int index)
    {
        return images[index];
    }

    /// <summary>
    /// アイコングループ (RT_GROUP_ICON) の内容を作ります。画像の ID は firstId から順に振ります。
    /// </summary>
    public byte[] BuildGroupResource(int firstId)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        // Header of reserved 0, type 1 and count; with 3 images and firstId 1 the table is 6 + 3 ×
        // 14 = 48 bytes and the IDs are 1, 2, 3.
        writer.Write((ushort)0);
        writer.Write((ushort)1);
        writer.Write((ushort)entries.Count);
        for (int i = 0; i < entries.Count; i++)
        {
            // GRPICONDIRENTRY: ICONDIRENTRY の位置の代わりに 2 バイトの ID を持つ (14 バイト)
            Entry entry = entries[i];
            writer.Write(entry.Width);
            writer.Write(entry.Height);
            writer.Write(entry.ColorCount);
            writer.Write(entry.Reserved);
            writer.Write(entry.Planes);
            writer.Write(entry.BitCount);
            writer.Write(entry.BytesInRes);
            // The 4-byte ImageOffset of the file entry is replaced by a 2-byte ID; the cast to
            // ushort wraps any value above 65535.
            writer.Write((ushort)(firstId + i));
        }
        writer.Close();
        return stream.ToArray();
    }
}
