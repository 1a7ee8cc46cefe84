using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Callbacks that a file mount's UI supplies for progress, status text, pausing, and password
/// prompts returned as SecureString.
/// </summary>
public interface PfmFileMountUi
{
	void Start();

	void Complete(string errorMessage);

	void Status(string data, [MarshalAs(UnmanagedType.U1)] bool endOfLine);

	void Suspend();

	void Resume();

	SecureString QueryPassword(string prompt, int count);

	void ClearPassword();
}
