/*
 * Mounts a read-only volume whose one file, hello.txt, comes from HelloFormatter, sends a few
 * requests through it, then tears everything down. Main opens the API and a marshaller, links the
 * mount to the formatter with two pipes, creates the mount and runs Serve on its own thread, where
 * each request line becomes a call on HelloFormatter. Main's requests go through PfmNative.Request
 * by mount point, and ref results come back in the argument arrays. Unmount closes the request
 * pipe, so Serve sees end of stream and returns. Check ends the process at the first nonzero code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// A read-only formatter serving one file, hello.txt, that holds a line of text.
/// </summary>
internal class HelloFormatter : PfmFormatterOps
{
	/// <summary>
	/// Both the file size in Attribs and the bytes that Read gives come from this one array, 25
	/// bytes long.
	/// </summary>
	private static readonly byte[] text = Encoding.UTF8.GetBytes("Hello from the formatter.");

	private static PfmAttribs Attribs(int fileType)
	{
		// The file type doubles as the file id, so the root and hello.txt carry the ids of their
		// type constants, and only the file gets a nonzero size.
		return new PfmAttribs { fileType = fileType, fileId = fileType, fileSize = fileType == PfmFileType.@file ? text.Length : 0 };
	}

	public int Open(string[] nameParts, int createFileType, int createFileFlags, long writeTime, long newCreateOpenId, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
	{
		// No name parts means the root, and one part equal to hello.txt is the file, compared
		// ordinally and case-sensitively; a name of HELLO.TXT or a/hello.txt gets notFound.
		bool root = nameParts.Length == 0;
		if (!root && (nameParts.Length > 1 || nameParts[0] != "hello.txt"))
		{
			return PfmError.notFound;
		}
		// Nothing is ever created: existed is always true, and the open takes newExistingOpenId
		// with a fixed openSequence of 1, which Main's Close calls pass back.
		existed = true;
		openAttribs = new PfmOpenAttribs { openId = newExistingOpenId, openSequence = 1, accessLevel = PfmAccessLevel.readData, attribs = Attribs(root ? PfmFileType.folder : PfmFileType.@file) };
		endName = root ? "" : nameParts[0];
		return 0;
	}

	public int List(long openId, long listId, PfmMarshallerListResult listResult)
	{
		// The whole listing is answered in one call, so ListEnd needs no state; openId and listId
		// are not looked at.
		PfmAttribs attribs = Attribs(PfmFileType.@file);
		listResult.Add(ref attribs, "hello.txt", out _);
		listResult.NoMore();
		return 0;
	}

	public int Read(long openId, long fileOffset, ref byte[] data, int requestedSize, ref int outActualSize)
	{
		// Counts the bytes left from fileOffset and clamps them to the requested size: with 25
		// bytes and 256 requested, offset 20 gives 5 and offset 0 gives 25.
		outActualSize = (int)Math.Clamp(text.Length - fileOffset, 0, requestedSize);
		Array.Copy(text, fileOffset, data, 0, outActualSize);
		return 0;
	}

	public int ListEnd(long openId, long listId)
	{
		return 0;
	}

	public int Close(long openId, long openSequence)
	{
		return 0;
	}

	public int FlushMedia(ref bool mediaClean)
	{
		// Nothing is ever written, so the media is always reported clean; mount.Flush in Main
		// arrives here.
		mediaClean = true;
		return 0;
	}

	public int Replace(long targetOpenId, long targetParentFileId, string targetEndName, int createFileFlags, long writeTime, long newCreateOpenId, ref PfmOpenAttribs openAttribs)
	{
		// Every op that would change the volume returns accessDenied, in keeping with the readOnly
		// flag that Main serves with.
		return PfmError.accessDenied;
	}

	public int Move(long sourceOpenId, long sourceParentFileId, string sourceEndName, string[] targetNameParts, bool deleteSource, long writeTime, int existingAccessLevel, long newExistingOpenId, ref bool existed, ref PfmOpenAttribs openAttribs, ref long parentFileId, ref string endName)
	{
		return PfmError.accessDenied;
	}

	public int MoveReplace(long sourceOpenId, long sourceParentFileId, string sourceEndName, long targetOpenId, long targetParentFileId, string targetEndName, bool deleteSource, long writeTime)
	{
		return PfmError.accessDenied;
	}

	public int Delete(long openId, long parentFileId, string endName, long writeTime)
	{
		return PfmError.accessDenied;
	}

	public int FlushFile(long openId, int flushFlags, int fileFlags, int color, long createTime, long accessTime, long writeTime, long changeTime, ref PfmOpenAttribs openAttribs)
	{
		return PfmError.accessDenied;
	}

	public int Write(long openId, long fileOffset, byte[] data, int requestedSize, ref int outActualSize)
	{
		return PfmError.accessDenied;
	}

	public int SetSize(long openId, long fileSize)
	{
		return PfmError.accessDenied;
	}

	public int Capacity(ref long totalCapacity, ref long availableCapacity)
	{
		return PfmError.accessDenied;
	}

	public int Control(long openId, int accessLevel, int controlCode, byte[] input, ref byte[] output, ref int outputSize)
	{
		return PfmError.accessDenied;
	}

	public int MediaInfo(long openId, ref PfmMediaInfo mediaInfo, ref string mediaLabel)
	{
		return PfmError.accessDenied;
	}

	public int Access(long openId, int accessLevel, ref PfmOpenAttribs openAttribs)
	{
		return PfmError.accessDenied;
	}
}

internal static class Program
{
	/// <summary>
	/// libc pipe fills fds with the read end first and the write end second, and returns 0 or -1.
	/// </summary>
	[DllImport("libc")]
	private static extern int pipe(int[] fds);

	private static SafeFileHandle Pipe(out SafeFileHandle write)
	{
		int[] fds = new int[2];
		Check(pipe(fds), "Made a pipe");
		write = new SafeFileHandle(fds[1], true);
		return new SafeFileHandle(fds[0], true);
	}

	/// <summary>
	/// Prints what was done, or the error code of the call and exits.
	/// </summary>
	private static void Check(int error, string what)
	{
		if (error != 0)
		{
			Console.WriteLine(what + ": error " + error);
			Environment.Exit(1);
		}
		Console.WriteLine(what);
	}

	private static void Main()
	{
		Check(PfmStatic.InstallCheck(), "Install check");
		Check(PfmStatic.ApiFactory(out PfmApi api), "Opened the API");
		Console.WriteLine("API version " + api.Version());
		Check(PfmStatic.MarshallerFactory(out PfmMarshaller marshaller), "Made a marshaller");
		PfmMountCreateParams mcp = new PfmMountCreateParams();
		mcp.Init();
		// With a drive letter and no uncOnly flag, the mount point is H:; otherwise it is the UNC
		// name built from the last path part, hello.
		mcp.mountSourceName = "/example/hello";
		mcp.driveLetter = 'H';
		// Requests flow from toFormatterWrite to toFormatterRead, and answers flow from
		// fromFormatterWrite to fromFormatterRead; the mount takes the two outer ends and the
		// formatter the two inner ones.
		SafeFileHandle toFormatterRead = Pipe(out mcp.toFormatterWrite);
		mcp.fromFormatterRead = Pipe(out SafeFileHandle fromFormatterWrite);
		Check(api.MountCreate(mcp, out PfmMount mount), "Created a mount");
		// MountCreate works on duplicates of these two ends, so the originals are closed here; an
		// extra open write end would keep Serve's read from ever reaching end of stream after
		// Unmount.
		mcp.toFormatterWrite.Dispose();
		mcp.fromFormatterRead.Dispose();
		int served = -1;
		Thread serve = new Thread(() => served = marshaller.Serve(new HelloFormatter(), PfmVolumeFlag.readOnly, "hellofs", toFormatterRead, fromFormatterWrite));
		serve.Start();
		// The mount becomes ready when the formatter's first line, its volume flags and name,
		// reaches it; after 5000 ms this fails with timeout.
		Check(mount.WaitReady(5000), "Serving the mount");
		Check(api.MountIterate(0, out _, out PfmIterator iterator), "Mounts:");
		long changeInstance = 0;
		// Iterating from change instance 0 takes every mount, and Next gives 0 after the last one.
		for (int mountId = iterator.Next(ref changeInstance); mountId != 0; mountId = iterator.Next(ref changeInstance))
		{
			// The message is built before Check runs, so the null-conditional calls keep a failed
			// open from throwing before its code is reported.
			Check(api.MountIdOpen(mountId, out PfmMount listed), "  " + mountId + " " + listed?.GetMountSourceName() + " on " + listed?.GetMountPoint() + ", formatter " + listed?.GetFormatterName());
		}
		iterator.Dispose();
		string mountPoint = mount.GetMountPoint();
		// Arguments follow the formatter's Open by position: no name parts for the root, access
		// level readData and open id 1, then slots for the ref results, which Request fills in.
		object[] open = { new string[0], 0, 0, 0L, 0L, PfmAccessLevel.readData, 1L, false, new PfmOpenAttribs(), 0L, null };
		Check(PfmNative.Request(mountPoint, "Open", open), "Opened the root");
		object[] list = { 1L, 1L, null };
		Check(PfmNative.Request(mountPoint, "List", list), "Listed the root: " + string.Join(", ", ((PfmNative.ListAnswer)list[2])?.endNames ?? new()));
		// Reuses the array with one name part and open id 2; the ref slots still hold the root's
		// results, and the answer overwrites them.
		open[0] = new[] { "hello.txt" };
		open[6] = 2L;
		Check(PfmNative.Request(mountPoint, "Open", open), "Opened hello.txt");
		// Passes open id 2, offset 0, and a 256-byte buffer with a matching request size; slot 4
		// comes back as the byte count, 25 here.
		object[] read = { 2L, 0L, new byte[256], 256, 0 };
		Check(PfmNative.Request(mountPoint, "Read", read), "Read hello.txt: " + Encoding.UTF8.GetString((byte[])read[2], 0, (int)read[4]));
		Check(PfmNative.Request(mountPoint, "Close", new object[] { 2L, 1L }), "Closed hello.txt");
		Check(PfmNative.Request(mountPoint, "Close", new object[] { 1L, 1L }), "Closed the root");
		Check(mount.Flush(), "Flushed");
		// Closes the mount's request pipe, which ends Serve's loop with 0.
		Check(mount.Unmount(0), "Unmounted");
		serve.Join();
		Check(served, "Serve returned");
		toFormatterRead.Dispose();
		fromFormatterWrite.Dispose();
		mount.Dispose();
		marshaller.Dispose();
		api.Dispose();
		PfmStatic.MarshallerUnload();
		PfmStatic.ApiUnload();
	}
}
