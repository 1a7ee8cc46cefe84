/*
 * Thin managed wrappers that forward each call to a native object held through a pointer field.
 * The classes with finalizers run Dispose(false) when they are collected undisposed. Their Release
 * frees the native object once and nulls the pointer, so a repeat call does nothing. ShimApi
 * passes a null pointer slot to each native open or create call and wraps the result only on code
 * 0, giving null otherwise. ShimFileMount also owns a UI bridge it allocates in Start, and
 * ShimMarshaller.Serve wraps the managed formatter ops before the native loop calls them.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

internal partial class ShimMount
{
	~ShimMount()
	{
		Dispose(false);
	}

	private unsafe void Release()
	{
		if (mount != null)
		{
			mount->Release();
			// Nulling the pointer makes a second Release skip the native call, which would
			// otherwise free the same block twice.
			mount = null;
		}
	}

	/// <summary>
	/// The getters below read a copy of the mount's state taken when it was opened; Refresh takes a
	/// new copy under the mount table lock, so their values change only after it.
	/// </summary>
	public virtual unsafe int Refresh()
	{
		return mount->Refresh();
	}

	public virtual unsafe int GetMountId()
	{
		return mount->GetMountId();
	}

	public virtual unsafe int GetMountFlags()
	{
		return mount->GetMountFlags();
	}

	public virtual unsafe int GetStatusFlags()
	{
		return mount->GetStatusFlags();
	}

	public virtual unsafe int GetVolumeFlags()
	{
		return mount->GetVolumeFlags();
	}

	public virtual unsafe long GetChangeInstance()
	{
		return mount->GetChangeInstance();
	}

	public virtual unsafe string GetMountSourceName()
	{
		return mount->GetMountSourceName();
	}

	public virtual unsafe string GetMountPoint()
	{
		return mount->GetMountPoint();
	}

	public virtual unsafe string GetUncName()
	{
		return mount->GetUncName();
	}

	public virtual unsafe string GetOwnerId()
	{
		return mount->GetOwnerId();
	}

	public virtual unsafe string GetOwnerName()
	{
		return mount->GetOwnerName();
	}

	public virtual unsafe string GetFormatterName()
	{
		return mount->GetFormatterName();
	}

	public virtual unsafe char GetDriveLetter()
	{
		return mount->GetDriveLetter();
	}

	/// <summary>
	/// Takes the mount out of the table and closes its request pipe, so the formatter's Serve loop
	/// sees end of stream.
	/// </summary>
	public virtual unsafe int Unmount(int unmountFlags)
	{
		return mount->Unmount(unmountFlags);
	}

	public virtual unsafe int Flush()
	{
		return mount->Flush();
	}

	public virtual unsafe string GetMountEndName()
	{
		return mount->GetMountEndName();
	}
}

internal partial class ShimFileMount
{
	~ShimFileMount()
	{
		Dispose(false);
	}

	/// <summary>
	/// Releases the native file mount, then the UI that it called.
	/// </summary>
	private unsafe void Release()
	{
		if (fileMount != null)
		{
			fileMount->Release();
			fileMount = null;
		}
		if (ui != null)
		{
			// The struct's own Free runs before its block goes back, and nulling ui lets a later
			// Release skip it.
			ui->Free();
			NativeMemory.Free(ui);
			ui = null;
		}
	}

	public virtual unsafe void Cancel()
	{
		fileMount->Cancel();
	}

	public virtual unsafe int Start(ValueType @params)
	{
		PfmFileMountCreateParams fmp = (PfmFileMountCreateParams)@params;
		PfmNative.PfmFileMountCreateParams native = new PfmNative.PfmFileMountCreateParams
		{
			mountFileName = fmp.mountFileName,
			mountFlags = fmp.mountFlags,
			fileMountFlags = fmp.fileMountFlags,
			driveLetter = fmp.driveLetter,
			ownerId = fmp.ownerId,
			formatterName = fmp.formatterName,
			password = ShimFileMountUi.Plain(fmp.password),
		};
		if (fmp.ui != null)
		{
			// Allocated in native memory and kept in ui so that Release can free it; native.ui
			// gets the struct's value.
			ui = (ShimFileMountUi*)NativeMemory.Alloc((nuint)sizeof(ShimFileMountUi));
			*ui = new ShimFileMountUi(fmp.ui);
			native.ui = *ui;
		}
		// Gives notFound when the file does not exist, exists when its source name or mount point
		// is already taken, else 0.
		return fileMount->Start(native);
	}

	public virtual unsafe void Send(string data, bool endOfLine)
	{
		fileMount->Send(data, endOfLine);
	}

	public virtual unsafe void Status(string data, bool endOfLine)
	{
		fileMount->Status(data, endOfLine);
	}

	public virtual unsafe int WaitReady()
	{
		return fileMount->WaitReady();
	}

	/// <summary>
	/// Wraps the mount once it exists, and gives the same wrapper after that.
	/// </summary>
	public virtual unsafe PfmMount GetMount()
	{
		PfmNative.PfmMount* native = null;
		// Only the first successful call creates a wrapper; while the native side has no mount
		// yet, null comes back and the next call tries again.
		if (mount == null && fileMount->GetMount(&native) == 0)
		{
			mount = new ShimMount(&native);
		}
		return mount;
	}

	public virtual unsafe void Detach()
	{
		fileMount->Detach();
	}
}

internal partial class ShimIterator
{
	~ShimIterator()
	{
		Dispose(false);
	}

	private unsafe void Release()
	{
		if (iterator != null)
		{
			iterator->Release();
			iterator = null;
		}
	}

	public virtual unsafe int Next(ref long changeInstance)
	{
		// Pinning lets the native side write the mount's change instance straight into the
		// caller's variable; the result is the mount id, or 0 after the last mount.
		fixed (long* native = &changeInstance)
		{
			return iterator->Next(native);
		}
	}
}

internal partial class ShimMonitor
{
	~ShimMonitor()
	{
		Dispose(false);
	}

	private unsafe void Release()
	{
		if (monitor != null)
		{
			monitor->Release();
			monitor = null;
		}
	}

	public virtual unsafe int Wait(long nextChangeInstance, int timeoutMsecs)
	{
		// Gives 0 once the change counter reaches nextChangeInstance, cancelled after Cancel, and
		// timeout otherwise; a negative timeout waits without limit.
		return monitor->Wait(nextChangeInstance, timeoutMsecs);
	}

	public virtual unsafe void Cancel()
	{
		monitor->Cancel();
	}
}

internal partial class ShimApi
{
	~ShimApi()
	{
		Dispose(false);
	}

	private unsafe void Release()
	{
		if (api != null)
		{
			api->Release();
			api = null;
		}
	}

	/// <summary>
	/// Wraps the native mount on success.
	/// </summary>
	private static unsafe int Opened(int error, PfmNative.PfmMount* native, out PfmMount mount)
	{
		// native is passed by address so the wrapper can take it from the slot; on any nonzero
		// code, mount is null and the code goes back unchanged.
		mount = error == 0 ? new ShimMount(&native) : null;
		return error;
	}

	public virtual unsafe string Version()
	{
		return api->Version();
	}

	public virtual unsafe int MountCreate(ValueType @params, out PfmMount mount)
	{
		PfmNative.PfmMount* native = null;
		return Opened(api->MountCreate((PfmMountCreateParams)@params, &native), native, out mount);
	}

	public virtual unsafe int MountSourceNameOpen(string mountSourceName, out PfmMount mount)
	{
		PfmNative.PfmMount* native = null;
		return Opened(api->MountSourceNameOpen(mountSourceName, &native), native, out mount);
	}

	public virtual unsafe int MountPointOpen(string mountPoint, out PfmMount mount)
	{
		PfmNative.PfmMount* native = null;
		return Opened(api->MountPointOpen(mountPoint, &native), native, out mount);
	}

	public virtual unsafe int MountIdOpen(int mountId, out PfmMount mount)
	{
		PfmNative.PfmMount* native = null;
		return Opened(api->MountIdOpen(mountId, &native), native, out mount);
	}

	public virtual unsafe int MountEndNameOpen(string mountEndName, out PfmMount mount)
	{
		PfmNative.PfmMount* native = null;
		return Opened(api->MountEndNameOpen(mountEndName, &native), native, out mount);
	}

	public virtual unsafe int MountIterate(long startChangeInstance, out long nextChangeInstance, out PfmIterator iterator)
	{
		PfmNative.PfmIterator* native = null;
		long next = 0;
		// next is one past the change counter, so passing it as the start of a later iteration
		// lists only mounts changed since: a counter of 3 gives 4, and a later call from 4 skips
		// mounts last stamped 1 to 3.
		int error = api->MountIterate(startChangeInstance, &next, &native);
		nextChangeInstance = next;
		iterator = error == 0 ? new ShimIterator(&native) : null;
		return error;
	}

	public virtual unsafe int Monitor(out PfmMonitor monitor)
	{
		PfmNative.PfmMonitor* native = null;
		int error = api->Monitor(&native);
		monitor = error == 0 ? new ShimMonitor(&native) : null;
		return error;
	}

	public virtual unsafe int FileMountCreate(out PfmFileMount mount)
	{
		PfmNative.PfmFileMount* native = null;
		int error = api->FileMountCreate(&native);
		mount = error == 0 ? new ShimFileMount(&native) : null;
		return error;
	}
}

internal partial class ShimMarshallerListResult
{
	public virtual unsafe bool Add(ref PfmAttribs attribs, string endName, out bool needMore)
	{
		// The native result always takes the entry and sets needMore to true.
		return listResult->Add(ref attribs, endName, out needMore);
	}

	public virtual unsafe void NoMore()
	{
		listResult->NoMore();
	}
}

internal partial class ShimMarshaller
{
	~ShimMarshaller()
	{
		Dispose(false);
	}

	private unsafe void Release()
	{
		if (marshaller != null)
		{
			marshaller->Release();
			marshaller = null;
		}
	}

	public virtual unsafe void SetTrace(string traceChannelName)
	{
		marshaller->SetTrace(traceChannelName);
	}

	public virtual unsafe void SetStatus(SafeFileHandle write)
	{
		statusWrite = write;
		// From here on, Print writes to this handle instead of to standard output.
		marshaller->SetStatus(write);
	}

	public virtual unsafe void Print(string data)
	{
		marshaller->Print(data);
	}

	/// <summary>
	/// Maps a Windows system error, for example 5 to accessDenied and 183 to exists; codes not in
	/// the table give failed.
	/// </summary>
	public virtual unsafe int ConvertSystemError(int systemError)
	{
		return marshaller->ConvertSystemError(systemError);
	}

	/// <summary>
	/// Gives 0 when the data starts with the UTF-8 bytes of formatterName, else unsupported.
	/// </summary>
	public virtual unsafe int Identify(byte[] mountFileData, string formatterName)
	{
		return marshaller->Identify(mountFileData, formatterName);
	}

	/// <summary>
	/// Gives the password read as a read-only SecureString.
	/// </summary>
	public virtual unsafe int GetPassword(SafeFileHandle read, string prompt, out SecureString password)
	{
		// Set first so the out value is null on any failure, such as cancelled when the input ends
		// before a line.
		password = null;
		int error = marshaller->GetPassword(read, prompt, out string native);
		if (error == 0)
		{
			// NetworkCredential with an empty user name turns the plain string into a
			// SecureString, and making it read-only stops later changes.
			password = new NetworkCredential(string.Empty, native).SecurePassword;
			password.MakeReadOnly();
		}
		return error;
	}

	public virtual unsafe int Serve(PfmFormatterOps formatterOps, int volumeFlags, string formatterName, SafeFileHandle toFormatterRead, SafeFileHandle fromFormatterWrite)
	{
		// Makes a fresh ShimFormatterOps per call, then blocks until the request stream ends (0)
		// or ServeCancel (cancelled), so callers run it on its own thread as Main does.
		return marshaller->Serve(new ShimFormatterOps(formatterOps), volumeFlags, formatterName, toFormatterRead, fromFormatterWrite);
	}

	/// <summary>
	/// Called from another thread, it cancels the wait for the next request line, so Serve returns
	/// cancelled.
	/// </summary>
	public virtual unsafe void ServeCancel()
	{
		marshaller->ServeCancel();
	}
}
