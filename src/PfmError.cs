/// <summary>
/// Result codes for the int-returning calls: success is 0, and each failure has its own value from
/// 1 to 19. The PfmStatic factories build a wrapper only when the native call returns 0, so any
/// nonzero result means no object was made.
/// </summary>
public class PfmError
{
	public static int success = 0;

	public static int disconnect = 1;

	public static int cancelled = 2;

	public static int unsupported = 3;

	public static int invalid = 4;

	public static int accessDenied = 5;

	public static int outOfMemory = 6;

	public static int failed = 7;

	public static int notFound = 8;

	public static int parentNotFound = 9;

	public static int exists = 10;

	public static int noSpace = 11;

	public static int badName = 12;

	public static int notEmpty = 13;

	public static int endOfData = 14;

	public static int notAFile = 15;

	public static int deleted = 16;

	public static int corruptData = 17;

	public static int timeout = 18;

	public static int notAFolder = 19;
}
