/*
 * Bridges native UI callbacks to a managed PfmFileMountUi. The constructor allocates a GCHandle to
 * the managed object, each callback fetches it through Ui and forwards the call, and QueryPassword
 * turns the SecureString it gets back into a plain string.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Native UI object that the file mount calls; it reaches the caller's UI through a handle that
/// Free releases.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct ShimFileMountUi : PfmNative.PfmFileMountUi
{
	private GCHandle ui;

	public ShimFileMountUi(PfmFileMountUi inUi)
	{
		// A normal GCHandle keeps the managed UI alive while only native code refers to this
		// struct; after Free, reading Target throws.
		ui = GCHandle.Alloc(inUi);
	}

	private PfmFileMountUi Ui => (PfmFileMountUi)ui.Target;

	public static string Plain(SecureString password)
	{
		// Null gives null; otherwise NetworkCredential's Password property returns the
		// SecureString's contents as an ordinary string.
		return password == null ? null : new NetworkCredential(string.Empty, password).Password;
	}

	public void Free()
	{
		ui.Free();
	}

	public void Start()
	{
		Ui.Start();
	}

	public void Complete(string errorMessage)
	{
		Ui.Complete(errorMessage);
	}

	public void Status(string data, bool endOfLine)
	{
		Ui.Status(data, endOfLine);
	}

	public void Suspend()
	{
		Ui.Suspend();
	}

	public void Resume()
	{
		Ui.Resume();
	}

	public string QueryPassword(string prompt, int count)
	{
		return Plain(Ui.QueryPassword(prompt, count));
	}

	public void ClearPassword()
	{
		Ui.ClearPassword();
	}
}
