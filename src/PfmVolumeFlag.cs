/// <summary>
/// Volume flag bits, each a distinct power of two: 1 through 16, then 256 through 16384, leaving
/// 32, 64 and 128 unnamed.
/// </summary>
public class PfmVolumeFlag
{
	public static int readOnly = 1;

	public static int compressed = 2;

	public static int encrypted = 4;

	public static int caseSensitive = 8;

	public static int touchMap = 16;

	public static int noCreateTime = 256;

	public static int noAccessTime = 512;

	public static int noWriteTime = 1024;

	public static int noChangeTime = 2048;

	public static int xattr = 4096;

	public static int symlinks = 8192;

	public static int fakeNamedStreams = 16384;
}
