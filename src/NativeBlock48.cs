/*
 * Opaque 48-byte value type; Size sets six times the field's 8 bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 48)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock48
{
	private long storage;
}
