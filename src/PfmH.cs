/*
 * Wraps native objects in managed classes and provides static entry points that create them. Each
 * owning Shim constructor takes the address of a native pointer, copies the pointer into its field
 * and nulls the caller's copy, so the wrapper alone holds it. Dispose and Destroy then call
 * Release. PfmStatic's factories pass the address of a local pointer to a native factory and wrap
 * the result only when that call returns 0. ShimMarshallerListResult is different: it borrows its
 * pointer without clearing the source, and only drops it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

internal partial class ShimMount : PfmMount
{
	/// <summary>
	/// The native mount that this wrapper owns; Control and WaitReady forward to it without
	/// changes.
	/// </summary>
	public unsafe PfmNative.PfmMount* mount;

	public unsafe ShimMount(PfmNative.PfmMount** inMount)
	{
		// Copies the pointer and then writes null through inMount, so the caller's variable no
		// longer holds the object; every owning Shim constructor follows the same order.
		mount = *inMount;
		*inMount = null;
	}

	private void Destroy()
	{
		Release();
	}

	/// <summary>
	/// Returns the native result code as it is; output is passed by ref, so the callee may assign a
	/// new array.
	/// </summary>
	public virtual unsafe int Control(int controlCode, byte[] input, int inputSize, ref byte[] output, int maxOutputSize, ref int outputSize)
	{
		return mount->Control(controlCode, input, inputSize, ref output, maxOutputSize, ref outputSize);
	}

	public virtual unsafe int WaitReady(int timeoutMsecs)
	{
		return mount->WaitReady(timeoutMsecs);
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Release();
		}
		else
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		// SuppressFinalize stops the finalizer from running the teardown a second time after an
		// explicit Dispose.
		GC.SuppressFinalize(this);
	}
}

internal partial class ShimFileMount : PfmFileMount
{
	public unsafe PfmNative.PfmFileMount* fileMount;

	public PfmMount mount;

	public unsafe ShimFileMountUi* ui;

	public unsafe ShimFileMount(PfmNative.PfmFileMount** inFileMount)
	{
		fileMount = *inFileMount;
		*inFileMount = null;
		// ui starts as null, so it holds no UI object until something assigns one.
		ui = null;
	}

	private void Destroy()
	{
		Release();
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Release();
		}
		else
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}

internal partial class ShimIterator : PfmIterator
{
	public unsafe PfmNative.PfmIterator* iterator;

	public unsafe ShimIterator(PfmNative.PfmIterator** inIterator)
	{
		iterator = *inIterator;
		*inIterator = null;
	}

	private void Destroy()
	{
		Release();
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Release();
		}
		else
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}

internal partial class ShimMonitor : PfmMonitor
{
	public unsafe PfmNative.PfmMonitor* monitor;

	public unsafe ShimMonitor(PfmNative.PfmMonitor** inMonitor)
	{
		monitor = *inMonitor;
		*inMonitor = null;
	}

	private void Destroy()
	{
		Release();
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Release();
		}
		else
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}

internal partial class ShimApi : PfmApi
{
	public int initError;

	public unsafe PfmNative.PfmApi* api;

	public unsafe ShimApi(PfmNative.PfmApi** inApi)
	{
		api = *inApi;
		*inApi = null;
	}

	private void Destroy()
	{
		Release();
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Release();
		}
		else
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}

internal partial class ShimMarshallerListResult : PfmMarshallerListResult, IDisposable
{
	/// <summary>
	/// Borrowed, not owned: the constructor copies the pointer without clearing the source, and the
	/// teardown methods only set this field to null.
	/// </summary>
	public unsafe PfmNative.PfmMarshallerListResult* listResult;

	public unsafe ShimMarshallerListResult(PfmNative.PfmMarshallerListResult* inListResult)
	{
		listResult = inListResult;
	}

	/// <summary>
	/// Has nothing to free, because the pointer is borrowed.
	/// </summary>
	private void Destroy()
	{
	}

	private unsafe void Release()
	{
		listResult = null;
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		// Only the disposing path clears the pointer; a call with false leaves it set.
		if (disposing)
		{
			listResult = null;
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}

internal partial class ShimMarshaller : PfmMarshaller
{
	public unsafe PfmNative.PfmMarshaller* marshaller;

	public SafeFileHandle statusWrite;

	public unsafe ShimMarshaller(PfmNative.PfmMarshaller** inMarshaller)
	{
		marshaller = *inMarshaller;
		*inMarshaller = null;
	}

	private void Destroy()
	{
		Release();
	}

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			Release();
		}
		else
		{
			Release();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}

public class PfmStatic
{
	public static int InstallCheck()
	{
		// Returns the native install-check code without changes.
		return Module1.PfmInstallCheck();
	}

	public unsafe static int ApiFactory(out PfmApi api)
	{
		// api stays null on every failure, because it is set to null first and replaced only on
		// success.
		api = null;
		PfmNative.PfmApi* native = null;
		// The native factory writes its object through &native; a nonzero result skips the wrapper
		// and is returned to the caller.
		int error = Module1.PfmApiFactory(&native);
		if (error == 0)
		{
			// ShimApi takes native by address and nulls it, so after this line only the wrapper
			// refers to the object.
			api = new ShimApi(&native);
		}
		return error;
	}

	public static void ApiUnload()
	{
		Module1.PfmApiUnload();
	}

	public unsafe static int MarshallerFactory(out PfmMarshaller marshaller)
	{
		// Same pattern as ApiFactory: marshaller is null on failure, and ShimMarshaller owns the
		// pointer on success.
		marshaller = null;
		PfmNative.PfmMarshaller* native = null;
		int error = Module1.PfmMarshallerFactory(&native);
		if (error == 0)
		{
			marshaller = new ShimMarshaller(&native);
		}
		return error;
	}

	public static void MarshallerUnload()
	{
		Module1.PfmMarshallerUnload();
	}

	public unsafe static int Win32_GetStdoutHandle(out SafeFileHandle outHandle)
	{
		outHandle = null;
		// uint.MaxValue - 10u is 4294967285, the bit pattern of -11, which GetStdHandle reads as
		// STD_OUTPUT_HANDLE; ESafeDuplicateHandle fills outHandle and its int result is returned.
		return Module1.ESafeDuplicateHandle(Module1.GetStdHandle(uint.MaxValue - 10u), out outHandle);
	}
}
