/*
 * Operations a formatter implements to serve a volume: open, replace, move and delete by name;
 * read, write and resize by open id; list folders; and report capacity, media and access. Each
 * returns an int result code and sends its outputs back through ref parameters. ShimFormatterOps
 * forwards native calls to an implementation of this interface.
 */
using System.Runtime.InteropServices;

public interface PfmFormatterOps
{
	/// <summary>
	/// Results come back through the four ref parameters existed, openAttribs, parentFileId and
	/// endName.
	/// </summary>
	int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName);

	int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags, long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs);

	/// <summary>
	/// deleteSource is marshaled as a single byte, as U1 states.
	/// </summary>
	int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, [MarshalAs(UnmanagedType.U1)] bool deleteSource, long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName);

	int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName, [MarshalAs(UnmanagedType.U1)] bool deleteSource, long writeTime);

	int Delete(long openId, long parentFileId, string endName, long writeTime);

	int Close(long openId, long openSequence);

	int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime, long writeTime, long changeTime, ref PfmOpenAttribs openAttribs);

	/// <summary>
	/// ShimFormatterOps clears listResult as soon as this call returns, so an implementation must
	/// not keep it for later use.
	/// </summary>
	int List(long openId, long listId, PfmMarshallerListResult listResult);

	int ListEnd(long openId, long listId);

	/// <summary>
	/// data is passed by ref, so an implementation may hand back a different array.
	/// </summary>
	int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize);

	int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize);

	int SetSize(long openId, long fileSize);

	int Capacity(ref long totalCapacity, ref long availableCapacity);

	int FlushMedia(ref bool mediaClean);

	/// <summary>
	/// Both output and outputSize come back by reference, so the array itself may be replaced.
	/// </summary>
	int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize);

	int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel);

	int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs);
}
