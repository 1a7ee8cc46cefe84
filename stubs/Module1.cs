// Stand-in for the native mount API module's imports: the mount API, the formatter marshaller and the
// mount service behind them run only on Windows, so this process serves them from PfmNative.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

internal static unsafe class Module1
{
	[DllImport("libc")]
	private static extern int dup(int fd);

	/// <summary>
	/// The stand-in service is always present.
	/// </summary>
	public static int PfmInstallCheck()
	{
		return PfmInst.installed;
	}

	/// <summary>
	/// No API library is loaded, so there is none to unload.
	/// </summary>
	public static void PfmApiUnload()
	{
	}

	/// <summary>
	/// No marshaller library is loaded, so there is none to unload.
	/// </summary>
	public static void PfmMarshallerUnload()
	{
	}

	public static int PfmApiFactory(PfmNative.PfmApi** api)
	{
		*api = PfmNative.New<PfmNative.PfmApi>(new object());
		return 0;
	}

	public static int PfmMarshallerFactory(PfmNative.PfmMarshaller** marshaller)
	{
		*marshaller = PfmNative.New<PfmNative.PfmMarshaller>(new PfmNative.MarshallerState());
		return 0;
	}

	/// <summary>
	/// Maps the standard handle numbers (DWORD)-10, -11 and -12 to descriptors 0, 1 and 2.
	/// </summary>
	public static IntPtr GetStdHandle(uint stdHandle)
	{
		return (IntPtr)(uint.MaxValue - 9u - stdHandle);
	}

	public static int ESafeDuplicateHandle(IntPtr handle, out SafeFileHandle outHandle)
	{
		outHandle = null;
		int fd = dup((int)handle);
		if (fd < 0)
		{
			return PfmError.failed;
		}
		outHandle = new SafeFileHandle(fd, true);
		return 0;
	}
}
