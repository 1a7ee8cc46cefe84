/// <summary>
/// Mount option bits, each a distinct power of two from 1 to 524288, with 2, 64, 512 and 32768 left
/// unnamed, so any OR of these fields splits back into its parts bit by bit.
/// </summary>
public class PfmMountFlag
{
	public static int readOnly = 1;

	public static int worldRead = 4;

	public static int worldWrite = 8;

	public static int uncOnly = 16;

	public static int verbose = 32;

	public static int forceUnbuffered = 128;

	public static int forceBuffered = 256;

	public static int groupRead = 1024;

	public static int groupWrite = 2048;

	public static int groupOwned = 4096;

	public static int worldOwned = 8192;

	public static int cacheNameSpace = 16384;

	public static int browse = 65536;

	public static int unmountOnRelease = 131072;

	public static int unmountOnDisconnect = 262144;

	public static int localDriveType = 524288;
}
