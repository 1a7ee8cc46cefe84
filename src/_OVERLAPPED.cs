/*
 * Opaque 32-byte value type holding two nested opaque layouts: an 8-byte explicit union whose
 * field sits at offset 0, and an 8-byte sequential pair declared inside that union.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct _OVERLAPPED
{
	private long storage;

	[StructLayout(LayoutKind.Explicit, Size = 8)]
	[NativeCppClass]
	internal struct OverlappedOffsetUnion
	{
		[FieldOffset(0)]
		private long storage;

		[StructLayout(LayoutKind.Sequential, Size = 8)]
		[NativeCppClass]
		internal struct OverlappedOffsetPair
		{
			private int storage;
		}
	}
}
