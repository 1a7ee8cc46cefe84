/*
 * Adapts the native formatter-ops interface to a managed PfmFormatterOps held in one field. Every
 * method except List passes its arguments straight through, ref parameters included, so whatever
 * the managed formatter writes into them reaches the caller's variables, and returns the
 * formatter's int code unchanged. List is the one exception: it must wrap a raw native pointer in
 * a managed object before the formatter can take it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Native ops object that the marshaller calls; each op goes on to the caller's formatter.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct ShimFormatterOps : PfmNative.PfmFormatterOps
{
	/// <summary>
	/// Set only by the constructor; in a default-constructed struct it is null, and every op would
	/// then throw NullReferenceException.
	/// </summary>
	private PfmFormatterOps formatterOps;

	public ShimFormatterOps(PfmFormatterOps inFormatterOps)
	{
		formatterOps = inFormatterOps;
	}

	public int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
	{
		// The four ref outputs are forwarded by reference, so the formatter writes straight into
		// the caller's variables and nothing is copied back afterwards.
		return formatterOps.Open(nameParts, createFileType, createFileFlags, writeTime, newCreateOpenId, existingAccessLevel, newExistingOpenId, ref existed, ref openAttribs, ref parentFileId, ref endName);
	}

	public int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags, long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs)
	{
		// Only openAttribs comes back; the target's identity arrives as an open id, a parent id
		// and an end name.
		return formatterOps.Replace(targetOpenId, targetParentFileId, targetEndName, createFileFlags, writeTime, newCreateOpenId, ref openAttribs);
	}

	public int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, bool deleteSource, long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
	{
		// deleteSource reaches the formatter as a bool, which the interface marshals as one byte;
		// the ref outputs flow back the same way as in Open.
		return formatterOps.Move(sourceOpenId, sourceParentFileId, sourceEndName, targetNameParts, deleteSource, writeTime, existingAccessLevel, newExistingOpenId, ref existed, ref openAttribs, ref parentFileId, ref endName);
	}

	public int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName, bool deleteSource, long writeTime)
	{
		// Both sides arrive as open id, parent id and end name, and no ref values come back.
		return formatterOps.MoveReplace(sourceOpenId, sourceParentFileId, sourceEndName, targetOpenId, targetParentFileId, targetEndName, deleteSource, writeTime);
	}

	public int Delete(long openId, long parentFileId, string endName, long writeTime)
	{
		// Pure pass-through; the formatter's code is the whole result.
		return formatterOps.Delete(openId, parentFileId, endName, writeTime);
	}

	public int Close(long openId, long openSequence)
	{
		// openSequence goes along with openId, so the formatter can tell which open is closing.
		return formatterOps.Close(openId, openSequence);
	}

	public int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime, long writeTime, long changeTime, ref PfmOpenAttribs openAttribs)
	{
		// The flags, color and four times are forwarded in their declared order, and openAttribs
		// comes back by reference.
		return formatterOps.FlushFile(openId, flushFlags, fileFlags, color, createTime, accessTime, writeTime, changeTime, ref openAttribs);
	}

	/// <summary>
	/// Hands the formatter a wrapper of the native list result, cleared once the op returns.
	/// </summary>
	public unsafe int List(long openId, long listId, PfmNative.PfmMarshallerListResult* listResult)
	{
		// The using block disposes result when formatterOps.List returns or throws, and that
		// clears its pointer. The return value is taken first and disposal runs before the method
		// exits, so the formatter's code still reaches the caller while the wrapper holds no
		// pointer afterwards.
		using (ShimMarshallerListResult result = new ShimMarshallerListResult(listResult))
		{
			return formatterOps.List(openId, listId, result);
		}
	}

	public int ListEnd(long openId, long listId)
	{
		// Ends the listing named by listId, with no wrapper to clean up.
		return formatterOps.ListEnd(openId, listId);
	}

	public int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize)
	{
		// data is forwarded by ref, so if the formatter assigns a new array, the caller receives
		// that array.
		return formatterOps.Read(openId, fileOffset, ref data, requestedSize, ref outActualSize);
	}

	public int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize)
	{
		// data goes by value; only outActualSize flows back by reference.
		return formatterOps.Write(openId, fileOffset, data, requestedSize, ref outActualSize);
	}

	public int SetSize(long openId, long fileSize)
	{
		// The new size passes through as given; the formatter decides what to do with it.
		return formatterOps.SetSize(openId, fileSize);
	}

	public int Capacity(ref long totalCapacity, ref long availableCapacity)
	{
		// Both capacities are ref values: if the formatter leaves them untouched, they keep
		// whatever the caller put in them.
		return formatterOps.Capacity(ref totalCapacity, ref availableCapacity);
	}

	public int FlushMedia(ref bool mediaClean)
	{
		// mediaClean comes back by reference; this method does not reset it.
		return formatterOps.FlushMedia(ref mediaClean);
	}

	public int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize)
	{
		// output and outputSize both flow back by reference, so the array may be replaced.
		return formatterOps.Control(openId, accessLevel, controlCode, input, ref output, ref outputSize);
	}

	public int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel)
	{
		// mediaInfo is a struct passed by ref, so the formatter edits the caller's copy in place,
		// and mediaLabel comes back the same way.
		return formatterOps.MediaInfo(openId, ref mediaInfo, ref mediaLabel);
	}

	public int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs)
	{
		// openAttribs is updated in place through ref, like the other attribute-returning ops.
		return formatterOps.Access(openId, accessLevel, ref openAttribs);
	}
}
