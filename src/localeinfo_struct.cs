/*
 * Opaque 16-byte value type; Size doubles the 8-byte field.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct localeinfo_struct
{
	private long storage;
}
