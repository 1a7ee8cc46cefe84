using System;
using System.Security;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// Serves a formatter over a pair of pipe handles; ServeCancel stops a Serve that is running.
/// </summary>
public interface PfmMarshaller : IDisposable
{
	void SetTrace(string traceChannelName);

	void SetStatus(SafeFileHandle write);

	void Print(string data);

	int ConvertSystemError(int systemError);

	int Identify(byte[] mountFileData, string formatterName);

	int GetPassword(SafeFileHandle read, string prompt, out SecureString password);

	/// <summary>
	/// Blocks until the connection ends or ServeCancel is called.
	/// </summary>
	int Serve(PfmFormatterOps formatterOps, int volumeFlags, string formatterName, SafeFileHandle toFormatterRead, SafeFileHandle fromFormatterWrite);

	void ServeCancel();
}
