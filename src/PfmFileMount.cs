using System;
using System.Runtime.InteropServices;

/// <summary>
/// Disposable handle to a file-based mount, started from boxed parameters, with text sent through
/// Send and Status.
/// </summary>
public interface PfmFileMount : IDisposable
{
	void Cancel();

	int Start(ValueType @params);

	void Send(string data, [MarshalAs(UnmanagedType.U1)] bool endOfLine);

	void Status(string data, [MarshalAs(UnmanagedType.U1)] bool endOfLine);

	int WaitReady();

	PfmMount GetMount();

	void Detach();
}
