/*
 * Opaque 36-byte value type; Size, not the 4-byte field, sets its length.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
[UnsafeValueType]
internal struct _s__RTTIBaseClassDescriptor2
{
	private int storage;
}
