/*
 * Opaque 38-byte value type; Size, not the 8-byte field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 38)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock38
{
	private long storage;
}
