/*
 * Writes binary resources in which each resource is a marshalled SectionRecord header followed by
 * its data. Save opens the target file and emits, in order, the icon images with their group
 * record, the version block and the manifest, skipping whichever is null. BuildVersionBytes
 * produces the version part alone in memory. Where the data size is unknown in advance, a header
 * is written first and its leading four bytes are overwritten afterwards with the data length by
 * seeking back, so the writer's base stream must support seeking.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using App.Cli;

namespace Torbetix.Compiler;

public class Win32ResourceManager
{
    /// <summary>
    /// Each of these is optional, and Save writes only those that are set; Manifest is written as
    /// UTF-8 text without a byte-order mark.
    /// </summary>
    public IconFile? Icon;
    public Win32VersionResource? VersionInfo;
    public string? Manifest;

    public void Save(string fileName)
    {
        FileStream resourceStream;
        try
        {
            // FileMode.Create replaces any existing file's contents.
            resourceStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        }
        catch (FileNotFoundException ex)
        {
            throw new Exception("複数アクセス状況からリソースの書き込みに失敗しました。ファイル名: " + ex.FileName);
        }

        BinaryWriter writer = new BinaryWriter(resourceStream);
        if (Icon is not null)
        {
            this.WriteIconResource(Icon, writer);
        }
        if (VersionInfo is not null)
        {
            this.WriteVersionResource(VersionInfo, writer);
        }
        if (Manifest is not null)
        {
            this.WriteManifestResource(writer);
        }
        // Closing the BinaryWriter also closes the FileStream it wraps, so the second Close has
        // nothing left to release.
        writer.Close();
        resourceStream.Close();
    }

    internal byte[] BuildVersionBytes()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        if (VersionInfo != null)
        {
            WriteVersionResource(VersionInfo, writer);
        }
        writer.Close();
        stream.Close();
        // MemoryStream.ToArray still returns the written bytes after Close, and with no
        // VersionInfo the result is an empty array.
        return stream.ToArray();
    }

    internal void WriteVersionResource(Win32VersionResource src, BinaryWriter dest)
    {
        SectionRecord header = new SectionRecord();
        header.Signature = 0;
        // The header's own size is stored in Version and later subtracted, so the patched value
        // counts only the data.
        header.Version = Marshal.SizeOf(header);
        header.Flags = 0x0010FFFF;
        header.Kind = 0x1030;
        header.Index = 0x0411;
        header.Offset = 0x0001FFFF;

        long start = dest.BaseStream.Position;

        //Write a dummy header for start position
        byte[] headerBytes = StructToBytes(header);
        // The size at start is patched afterwards.
        dest.Write(headerBytes);

        //Write resource data
        src.WriteTo(dest);

        //Update header size
        Stream stream = dest.BaseStream;
        long currentPosition = stream.Position;
        stream.Position = start;
        // This patches the first int at start with the bytes written after the header. A header
        // of 32 bytes plus 100 bytes of data end 132 bytes after start, so 132 - 32 = 100 is
        // written.
        dest.Write((int)(currentPosition - start - header.Version));
        // Restoring the position makes the next resource follow this one instead of overwriting
        // it.
        stream.Position = currentPosition;
    }

    internal void WriteIconResource(IconFile src, BinaryWriter dest)
    {
        // This leading header carries no data length and is never patched.
        SectionRecord header = new SectionRecord();

        header.Signature = 0;
        header.Version = Marshal.SizeOf(header);
        header.Flags = 0x0000FFFF;
        header.Offset = 0x0000FFFF;
        header.Size = 0;
        header.Kind = 0;
        header.Index = 0;
        header.Address = 0;
        header.Length = 0;

        byte[] headerBytes = StructToBytes(header);

        //Write a dummy header
        dest.Write(headerBytes);

        int count = src.ImageCount;

        SectionRecord imgHeader = new SectionRecord();
        imgHeader.Version = Marshal.SizeOf(imgHeader);
        imgHeader.Flags = 0x0003FFFF;
        imgHeader.Kind = 0x1030;
        imgHeader.Index = 0x0411;

        for (int i = 0; i < count; ++i)
        {
            // Offset rises by 0x10000 per image while its low 16 bits stay 0xFFFF: image 0 gets
            // 0x0001FFFF and image 1 gets 0x0002FFFF.
            imgHeader.Offset = 0x0000ffff + (i + 1) * 0x00010000;
            byte[] icon = src.GetImage(i);
            // Signature records the unpadded image length, so the padding added below is not
            // counted.
            imgHeader.Signature = icon.Length;
            headerBytes = StructToBytes(imgHeader);
            dest.Write(headerBytes);

            int padding = icon.Length;
            if (padding % 4 != 0)
            {
                // Array.Resize fills the new bytes with zeros and rounds up to a multiple of 4:
                // 766 bytes become 766 + 4 - 2 = 768, while a 768-byte image is left as is.
                Array.Resize(ref icon, padding + 4 - (padding % 4));
            }

            dest.Write(icon);
        }

        SectionRecord grpHeader = new SectionRecord();
        grpHeader.Version = Marshal.SizeOf(grpHeader);
        grpHeader.Flags = 0x000EFFFF;
        grpHeader.Offset = 0x0065FFFF;
        grpHeader.Kind = 0x1030;
        grpHeader.Index = 0x0411;

        byte[] grpData = src.BuildGroupResource(1);
        grpHeader.Signature = grpData.Length;

        headerBytes = StructToBytes(grpHeader);
        dest.Write(headerBytes);
        dest.Write(grpData);

        // Alignment is applied once here, after the group data, not after each header.
        PadToDword(dest);
    }

    private void WriteManifestResource(BinaryWriter dest)
    {
        SectionRecord header = new SectionRecord();
        header.Signature = 0;
        header.Version = Marshal.SizeOf(header);
        header.Flags = 0x0018FFFF;
        header.Offset = 0x0001FFFF;
        header.Size = 0;
        header.Kind = 0;
        header.Index = 0;
        header.Address = 0;
        header.Length = 0;

        long start = dest.BaseStream.Position;

        byte[] headerBytes = StructToBytes(header);

        //Write a dummy header for start position
        dest.Write(headerBytes);

        //Write manifest
        System.Text.Encoding encoding = new System.Text.UTF8Encoding(false);
        // The ! relies on Save calling this only after checking Manifest for null.
        byte[] src = encoding.GetBytes(Manifest!);
        dest.Write(src);

        //Update header size
        Stream stream = dest.BaseStream;
        long currentPosition = stream.Position;
        stream.Position = start;
        // As in WriteVersionResource, the first int at start becomes the byte count of the data
        // after the header.
        dest.Write((int)(currentPosition - start - header.Version));
        stream.Position = currentPosition;
    }

    /// <summary>
    /// Writes at start the number of bytes between start and the current position, then returns to
    /// the end. The short cast makes counts above 32767 wrap.
    /// </summary>
    internal static void WriteWordLengthAt(BinaryWriter stream, long start)
    {
        Stream baseStream = stream.BaseStream;
        long currentPos = baseStream.Position;
        baseStream.Position = start;
        stream.Write((short)(currentPos - start));
        baseStream.Position = currentPos;
    }

    /// <summary>
    /// Unlike WriteWordLengthAt, the value is supplied by the caller; only the position is saved
    /// and restored.
    /// </summary>
    internal static void WriteDwordAt(BinaryWriter stream, long start, uint size)
    {
        Stream baseStream = stream.BaseStream;
        long currentPos = baseStream.Position;
        baseStream.Position = start;
        stream.Write(size);
        baseStream.Position = currentPos;
    }

    internal static void PadToDword(BinaryWriter dest)
    {
        // A single 2-byte zero is written, which aligns a position lying 2 past a multiple of 4,
        // for example 130 to 132.
        if (dest.BaseStream.Position % 4 != 0)
        {
            dest.Write((UInt16)0);
        }
    }

    internal static byte[] StructToBytes(object str)
    {
        int size = Marshal.SizeOf(str);
        // The unmanaged buffer is freed in finally, so it is released even if StructureToPtr or
        // Copy throws.
        IntPtr buffer = Marshal.AllocCoTaskMem(size);
        try
        {
            Marshal.StructureToPtr(str, buffer, true);
            byte[] result = new byte[size];
            Marshal.Copy(buffer, result, 0, size);
            return result;
        }
        finally
        {
            Marshal.FreeCoTaskMem(buffer);
        }
    }
}
