/*
 * Mounts temporary files through the file-mount wrapper with the "testfs" formatter and checks
 * what it does. The Ui stub records each callback, so a test can assert the order of start, status
 * and completion messages. Start creates a file mount, fills the create parameters and asserts the
 * start result. Each test then calls WaitReady, reads the resulting mount, and checks whether
 * Dispose, Cancel or Detach leaves a mount behind, looking it up by source name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Xunit;

public class FileMountTests
{
	/// <summary>
	/// A UI that notes each call it gets.
	/// </summary>
	private class Ui : PfmFileMountUi
	{
		/// <summary>
		/// Holds the callbacks in the order received. Status entries end with the endOfLine flag as
		/// text, so a finished line ends in "True".
		/// </summary>
		public List<string> calls = new List<string>();

		public void Start()
		{
			calls.Add("Start");
		}

		public void Complete(string errorMessage)
		{
			calls.Add("Complete:" + errorMessage);
		}

		public void Status(string data, bool endOfLine)
		{
			calls.Add("Status:" + data + endOfLine);
		}

		public void Suspend()
		{
		}

		public void Resume()
		{
		}

		public SecureString QueryPassword(string prompt, int count)
		{
			return null;
		}

		public void ClearPassword()
		{
		}
	}

	private readonly PfmApi api = Helpers.Api();

	/// <summary>
	/// Asserts that creation succeeds and that Start returns the expected error. It returns the
	/// file mount even on failure, so a test can still check WaitReady and GetMount.
	/// </summary>
	private PfmFileMount Start(string file, PfmFileMountUi ui, int error)
	{
		Assert.Equal(0, api.FileMountCreate(out PfmFileMount fileMount));
		PfmFileMountCreateParams fmp = new PfmFileMountCreateParams();
		fmp.Init();
		fmp.mountFileName = file;
		fmp.formatterName = "testfs";
		fmp.ui = ui;
		Assert.Equal(error, fileMount.Start(fmp));
		return fileMount;
	}

	[Fact]
	public void MountAFile()
	{
		string file = Path.GetTempFileName();
		Ui ui = new Ui();
		PfmFileMount fileMount = Start(file, ui, 0);
		Assert.Equal(0, fileMount.WaitReady());
		PfmMount mount = fileMount.GetMount();
		// Repeated GetMount calls must give back the same object.
		Assert.Same(mount, fileMount.GetMount());
		Assert.Equal(file, mount.GetMountSourceName());
		Assert.Equal(Path.GetFileName(file), mount.GetMountEndName());
		Assert.Equal("testfs", mount.GetFormatterName());
		Assert.Equal(0, api.MountSourceNameOpen(file, out _));
		// Single() needs exactly one mount to exist. Helpers turns off parallel tests, so other
		// tests' mounts cannot appear here.
		Assert.Equal(mount.GetMountId(), Helpers.List(api, 0, out _).Single().Item1);
		fileMount.Status("more", false);
		// On success the UI gets Start, then one finished status line naming the mount point, then
		// Complete with an empty message. A later Status call on the file mount is still passed on
		// to the UI.
		Assert.Equal(new[] { "Start", "Status:" + file + " mounted on " + mount.GetMountPoint() + "True", "Complete:", "Status:moreFalse" }, ui.calls);
		fileMount.Dispose();
		// The source-name lookup now fails, so Dispose of a started file mount removes its mount.
		Assert.Equal(PfmError.notFound, api.MountSourceNameOpen(file, out _));
		File.Delete(file);
	}

	[Fact]
	public void MissingFileIsNotFound()
	{
		Ui ui = new Ui();
		// Start itself reports notFound for a path that does not exist. WaitReady repeats it,
		// Complete carries a non-empty message, and no mount is made.
		PfmFileMount fileMount = Start("/data/missing.img", ui, PfmError.notFound);
		Assert.Equal(PfmError.notFound, fileMount.WaitReady());
		Assert.Matches("^Complete:.+", ui.calls.Last());
		Assert.Null(fileMount.GetMount());
	}

	[Fact]
	public void CancelDisposeAndDetach()
	{
		string file = Path.GetTempFileName();
		Assert.Equal(0, api.FileMountCreate(out PfmFileMount unstarted));
		// A file mount that was never started answers WaitReady with invalid.
		Assert.Equal(PfmError.invalid, unstarted.WaitReady());
		PfmFileMount fileMount = Start(file, null, 0);
		fileMount.Cancel();
		// Cancelling before the mount is ready ends the wait with cancelled and leaves no mount.
		Assert.Equal(PfmError.cancelled, fileMount.WaitReady());
		Assert.Equal(PfmError.notFound, api.MountSourceNameOpen(file, out _));
		fileMount.Dispose();
		fileMount = Start(file, null, 0);
		// After Detach, Dispose leaves the mount in place, so the test has to open it by source
		// name and unmount it.
		fileMount.Detach();
		fileMount.Dispose();
		Assert.Equal(0, api.MountSourceNameOpen(file, out PfmMount detached));
		detached.Unmount(0);
		File.Delete(file);
	}
}
