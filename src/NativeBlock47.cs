/*
 * Opaque 47-byte value type; Size, not the long field, gives the length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 47)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock47
{
	private long storage;
}
