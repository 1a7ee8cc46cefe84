/*
 * Opaque 64-byte value type; Size, not the long field, fixes its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct _TP_CALLBACK_ENVIRON_V1
{
	private long storage;
}
