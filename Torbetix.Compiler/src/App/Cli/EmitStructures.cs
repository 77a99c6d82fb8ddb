/*
 * Declares plain value-type records and two fixed-size inline buffers; none has methods, so the
 * layout attributes are their only behaviour.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace App.Cli;

internal struct SectionRecord
{
    public int Signature; public int Version; public int Flags; public int Offset;
    public int Size; public short Kind; public short Index;
    public int Address; public int Length;
}

internal struct Triple { public ushort First, Second, Third; }

internal struct Descriptor
{
    public byte Tag, Mode, Group, Priority;
    public ushort Count, Limit;
    public uint Stamp, Checksum;
}

internal struct ExtendedRecord
{
    public uint Identifier;
    public int Start, End;
    public ushort Width, Height;
    public uint Base, Extent;
    public int Delta, Bias;
    public uint Mask, Hash;
}

/// <summary>
/// Pack = 2 removes the padding after Reserve: fields take offsets 0–13, giving 14 bytes instead of
/// the 16 that default alignment would give.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 2)]
internal struct PackedHeader
{
    public byte Major, Minor, Revision, Build;
    public ushort Section, Subsection;
    public uint Timestamp;
    public ushort Reserve;
}

/// <summary>
/// InlineArray(4) stores four T values inline, indexable like an array without a separate heap
/// allocation.
/// </summary>
[StructLayout(LayoutKind.Auto)]
[InlineArray(4)]
internal struct FourSlotBuffer<T> { private T _element; }

[StructLayout(LayoutKind.Auto)]
[InlineArray(5)]
internal struct FiveSlotBuffer<T> { private T _element; }
