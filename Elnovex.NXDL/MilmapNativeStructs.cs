/*
 * Declares opaque value types whose only job is to occupy a fixed number of bytes. Each holds one
 * private long and lets the StructLayout Size set the full byte count, so managed code can embed,
 * copy or point at a block of that size without knowing its contents. The types differ only in
 * that size, declare no methods, and are marked as native C++ classes and unsafe value types.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Size 27 with an 8-byte long means the field covers bytes 0 to 7, while bytes 8 to 26 exist only
/// through the declared size and have no managed name.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=27)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock27
{
    /// <summary>
    /// This is the only declared field in every block here, and reading it sees just the first 8
    /// bytes, whatever the block's size.
    /// </summary>
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=28)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock28
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=29)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock29
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=30)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock30
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=31)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock31
{
    private long longfield_0;
}

/// <summary>
/// Size 32 is exactly four longs wide, but only the first is named; the other 24 bytes are still
/// copied whenever the struct is copied by value.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=32)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock32
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=33)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock33
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=34)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock34
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=35)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock35
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=36)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock36
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=37)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock37
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=38)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock38
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=39)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock39
{
    private long longfield_0;
}

/// <summary>
/// Size 40 gives 8 bytes in the field and 32 beyond it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=40)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock40
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=41)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock41
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=42)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock42
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=43)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock43
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=44)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock44
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=45)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock45
{
    private long longfield_0;
}

/// <summary>
/// Size 47 is the long plus 39 bytes, one byte more than OpaqueBlock46 and one less than
/// OpaqueBlock48.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=46)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock46
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=47)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock47
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=48)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock48
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=49)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock49
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=50)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock50
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=51)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock51
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=52)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock52
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=53)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock53
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=54)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock54
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=55)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock55
{
    private long longfield_0;
}

/// <summary>
/// Size 56 leaves 48 bytes past the field, six longs' worth that only pointer access reaches.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=56)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock56
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=57)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock57
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=58)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock58
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=59)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock59
{
    private long longfield_0;
}

/// <summary>
/// Size 61 is not a multiple of 8, so the count comes from the Size argument alone; the field adds
/// 8 whatever the total is.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=61)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock61
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=62)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock62
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=63)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock63
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=65)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock65
{
    private long longfield_0;
}

/// <summary>
/// Here the sizes jump much higher, and 116 bytes hold the long plus 108 unnamed bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=116)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock116
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=117)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock117
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=118)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock118
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=120)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock120
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=122)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock122
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=126)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock126
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=134)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock134
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=141)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock141
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=142)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock142
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=174)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock174
{
    private long longfield_0;
}

/// <summary>
/// Size 204 puts 8 bytes in the field and 196 after it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=204)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock204
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=212)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock212
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=220)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock220
{
    private long longfield_0;
}

[StructLayout(LayoutKind.Sequential, Size=224)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock224
{
    private long longfield_0;
}

/// <summary>
/// At 248 bytes this is the largest block, and the long names only its first 8; changing any Size
/// here changes the layout of any type that embeds that block.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=248)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock248
{
    private long longfield_0;
}
