/*
 * Opaque 16-byte value type; its int field only reserves room.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[UnsafeValueType]
[NativeCppClass]
internal struct __s_GUID
{
	private int storage;
}
