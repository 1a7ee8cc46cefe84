/*
 * Opaque 8-byte value type; the long field only reserves room.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeWord8C
{
	private long storage;
}
