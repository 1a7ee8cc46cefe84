using System;
using System.Runtime.InteropServices;

/// <summary>
/// Disposable view of one mount: getters for its id, flags, change instance and names, plus
/// Refresh, WaitReady, Unmount, Flush and Control, which return int codes. GetDriveLetter marshals
/// its char as a two-byte U2 value.
/// </summary>
public interface PfmMount : IDisposable
{
	int Refresh();

	int GetMountId();

	int GetMountFlags();

	int GetStatusFlags();

	int GetVolumeFlags();

	long GetChangeInstance();

	string GetMountSourceName();

	string GetMountPoint();

	string GetUncName();

	string GetOwnerId();

	string GetOwnerName();

	string GetFormatterName();

	[return: MarshalAs(UnmanagedType.U2)]
	char GetDriveLetter();

	int WaitReady(int timeoutMsecs);

	int Unmount(int unmountFlags);

	int Flush();

	int Control(int controlCode, byte[] input, int inputSize, ref byte[] output, int maxOutputSize, ref int outputSize);

	string GetMountEndName();
}
