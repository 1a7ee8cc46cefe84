/*
 * Tests mount creation, lookup, listing, change watching and unmounting through the mount API,
 * with each mount built on fresh pipes by Helpers.Mount. No formatter answers on those pipes, so
 * the mounts stay initializing unless a test closes a pipe end. A drive letter gives a mount point
 * such as "Q:". Without one, the mount point is a path under \\pfm\ named after the source file's
 * name. Each test unmounts what it creates, because later tests count mounts with Helpers.List.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Xunit;

public class MountTests
{
	[Fact]
	public void InstallCheckAndApi()
	{
		Assert.Equal(PfmInst.installed, PfmStatic.InstallCheck());
		PfmApi api = Helpers.Api();
		Assert.NotEmpty(api.Version());
		api.Dispose();
		// The API object is disposed before the library is unloaded.
		PfmStatic.ApiUnload();
	}

	[Fact]
	public void CreateMountsSideBySide()
	{
		using PfmApi api = Helpers.Api();
		Assert.Equal(0, Helpers.Mount(api, @"C:\data\one.img", 'Q', out PfmMount one, out _, out _));
		// '\0' means no drive letter, so the mount point becomes the UNC form.
		Assert.Equal(0, Helpers.Mount(api, "/data/two.img", '\0', out PfmMount two, out _, out _));
		Assert.Equal("Q:", one.GetMountPoint());
		Assert.Equal(@"\\pfm\two.img", two.GetMountPoint());
		// An empty source name is rejected with invalid, and the out mount is null.
		Assert.Equal(PfmError.invalid, Helpers.Mount(api, "", 'R', out PfmMount none, out _, out _));
		Assert.Null(none);
		// Source names match without regard to case, so "/DATA/two.img" collides with
		// "/data/two.img" even with a different drive letter.
		Assert.Equal(PfmError.exists, Helpers.Mount(api, "/DATA/two.img", 'R', out none, out _, out _));
		Assert.Null(none);
		Assert.Equal(2, Helpers.List(api, 0, out _).Count);
		one.Unmount(0);
		two.Unmount(0);
	}

	[Fact]
	public void FindAndReadMount()
	{
		using PfmApi api = Helpers.Api();
		Helpers.Mount(api, "/data/find.img", 'F', out PfmMount created, out _, out _, "owner7");
		// Lookups by source name and by mount point ignore case: "/data/FIND.img" and "f:" both
		// find the mount.
		Assert.Equal(0, api.MountSourceNameOpen("/data/FIND.img", out PfmMount bySource));
		Assert.Equal(0, api.MountPointOpen("f:", out PfmMount byPoint));
		Assert.Equal(0, api.MountEndNameOpen("find.img", out PfmMount byEndName));
		Assert.Equal(0, api.MountIdOpen(created.GetMountId(), out PfmMount mount));
		Assert.All(new[] { bySource, byPoint, byEndName }, m => Assert.Equal(created.GetMountId(), m.GetMountId()));
		Assert.Equal(0, mount.Refresh());
		// These are the flags a mount gets when the create parameters only go through Init.
		Assert.Equal(PfmMountFlag.unmountOnDisconnect | PfmMountFlag.cacheNameSpace, mount.GetMountFlags());
		// Status stays initializing because nothing serves the formatter pipes.
		Assert.Equal(PfmStatusFlag.initializing, mount.GetStatusFlags());
		Assert.Equal(0, mount.GetVolumeFlags());
		// The change instance the mount reports equals the one the iterator gave for it.
		Assert.Equal(Helpers.List(api, 0, out _).Single().Item2, mount.GetChangeInstance());
		Assert.Equal("/data/find.img", mount.GetMountSourceName());
		Assert.Equal("F:", mount.GetMountPoint());
		Assert.Equal(@"\\pfm\find.img", mount.GetUncName());
		Assert.Equal("owner7", mount.GetOwnerId());
		// When an owner id is given, the owner name equals it. The next test covers the case
		// without one.
		Assert.Equal("owner7", mount.GetOwnerName());
		Assert.Null(mount.GetFormatterName());
		Assert.Equal('F', mount.GetDriveLetter());
		Assert.Equal("find.img", mount.GetMountEndName());
		Assert.Equal(PfmError.notFound, api.MountEndNameOpen("other.img", out PfmMount none));
		Assert.Null(none);
		created.Unmount(0);
	}

	[Fact]
	public void OwnerNameIsTheUsersWithoutOwnerId()
	{
		using PfmApi api = Helpers.Api();
		Helpers.Mount(api, "/data/owner.img", '\0', out PfmMount mount, out _, out _);
		Assert.Equal(Environment.UserName, mount.GetOwnerName());
		mount.Unmount(0);
	}

	[Fact]
	public void ListMountsChangedSince()
	{
		using PfmApi api = Helpers.Api();
		Helpers.Mount(api, "/data/list1.img", '\0', out PfmMount one, out _, out _);
		Helpers.Mount(api, "/data/list2.img", '\0', out PfmMount two, out _, out _);
		// Iterating from 0 lists the mounts in creation order with their change instances. next
		// marks where a later iteration resumes.
		Assert.Equal(new[] { (one.GetMountId(), one.GetChangeInstance()), (two.GetMountId(), two.GetChangeInstance()) }, Helpers.List(api, 0, out long next));
		Helpers.Mount(api, "/data/list3.img", '\0', out PfmMount three, out _, out _);
		// Resuming from next returns only the mount created after the first listing.
		Assert.Equal(new[] { (three.GetMountId(), three.GetChangeInstance()) }, Helpers.List(api, next, out _));
		one.Unmount(0);
		two.Unmount(0);
		three.Unmount(0);
	}

	[Fact]
	public async Task WatchForChanges()
	{
		using PfmApi api = Helpers.Api();
		Helpers.List(api, 0, out long next);
		Assert.Equal(0, api.Monitor(out PfmMonitor monitor));
		// With no change after next, Wait gives up with timeout after 50 ms.
		Assert.Equal(PfmError.timeout, monitor.Wait(next, 50));
		// Creating on another task lets Wait below see the change. The task yields the mount, or
		// null if creation fails.
		Task<PfmMount> create = Task.Run(() => Helpers.Mount(api, "/data/watch.img", '\0', out PfmMount mount, out _, out _) == 0 ? mount : null);
		Assert.Equal(0, monitor.Wait(next, 5000));
		(await create).Unmount(0);
		monitor.Cancel();
		// After Cancel, Wait returns cancelled right away, even for a later instance and a long
		// timeout.
		Assert.Equal(PfmError.cancelled, monitor.Wait(next + 100, 5000));
		monitor.Dispose();
	}

	[Fact]
	public void UnmountAndDisconnect()
	{
		using PfmApi api = Helpers.Api();
		Helpers.Mount(api, "/data/unmount.img", '\0', out PfmMount mount, out _, out _);
		api.MountIdOpen(mount.GetMountId(), out PfmMount opened);
		Assert.Equal(0, mount.Unmount(0));
		Assert.Empty(Helpers.List(api, 0, out _));
		// The second handle keeps its old status until Refresh reads the mount again.
		Assert.Equal(PfmStatusFlag.initializing, opened.GetStatusFlags());
		opened.Refresh();
		Assert.Equal(PfmStatusFlag.closed, opened.GetStatusFlags());
		Helpers.Mount(api, "/data/disconnect.img", '\0', out PfmMount gone, out _, out SafeFileHandle fromFormatterWrite);
		// Closing the formatter's write end disconnects the mount. WaitReady reports disconnect,
		// and the mount is removed.
		fromFormatterWrite.Dispose();
		Assert.Equal(PfmError.disconnect, gone.WaitReady(5000));
		Assert.Equal(PfmError.notFound, api.MountSourceNameOpen("/data/disconnect.img", out _));
	}

	[Fact]
	public void StdoutHandle()
	{
		Assert.Equal(0, PfmStatic.Win32_GetStdoutHandle(out SafeFileHandle handle));
		// Comparing the /proc links shows that the handle refers to the same file as descriptor 1.
		Assert.Equal(new FileInfo("/proc/self/fd/1").LinkTarget, new FileInfo("/proc/self/fd/" + handle.DangerousGetHandle()).LinkTarget);
		using (FileStream stdout = new FileStream(handle, FileAccess.Write))
		{
			// Byte 10 writes a newline to standard output.
			stdout.Write(new byte[] { 10 });
		}
	}
}
