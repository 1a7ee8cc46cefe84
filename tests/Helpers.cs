using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Helpers
{
	/// <summary>
	/// Every pipe end made here, so that none closes while a test runs.
	/// </summary>
	private static readonly List<SafeFileHandle> ends = new List<SafeFileHandle>();

	[DllImport("libc")]
	private static extern int pipe(int[] fds);

	public static void Pipe(out SafeFileHandle read, out SafeFileHandle write)
	{
		int[] fds = new int[2];
		Assert.Equal(0, pipe(fds));
		read = new SafeFileHandle(fds[0], true);
		write = new SafeFileHandle(fds[1], true);
		ends.Add(read);
		ends.Add(write);
	}

	public static PfmApi Api()
	{
		Assert.Equal(0, PfmStatic.ApiFactory(out PfmApi api));
		return api;
	}

	/// <summary>
	/// Creates a mount on new pipes, closes the mount's ends as a caller does, and gives the
	/// formatter's ends.
	/// </summary>
	public static int Mount(PfmApi api, string name, char driveLetter, out PfmMount mount, out SafeFileHandle toFormatterRead, out SafeFileHandle fromFormatterWrite, string ownerId = null)
	{
		Pipe(out toFormatterRead, out SafeFileHandle toFormatterWrite);
		Pipe(out SafeFileHandle fromFormatterRead, out fromFormatterWrite);
		PfmMountCreateParams mcp = new PfmMountCreateParams();
		mcp.Init();
		mcp.mountSourceName = name;
		mcp.driveLetter = driveLetter;
		mcp.ownerId = ownerId;
		mcp.toFormatterWrite = toFormatterWrite;
		mcp.fromFormatterRead = fromFormatterRead;
		int error = api.MountCreate(mcp, out mount);
		toFormatterWrite.Dispose();
		fromFormatterRead.Dispose();
		return error;
	}

	/// <summary>
	/// Each mount's id and change instance that an iteration from start gives.
	/// </summary>
	public static List<(int, long)> List(PfmApi api, long start, out long next)
	{
		Assert.Equal(0, api.MountIterate(start, out next, out PfmIterator iterator));
		List<(int, long)> list = new List<(int, long)>();
		long changeInstance = 0;
		for (int mountId = iterator.Next(ref changeInstance); mountId != 0; mountId = iterator.Next(ref changeInstance))
		{
			list.Add((mountId, changeInstance));
		}
		iterator.Dispose();
		return list;
	}
}
