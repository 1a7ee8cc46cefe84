/// <summary>
/// Two control flag bits, 1 and 2, which never overlap.
/// </summary>
public class PfmControlFlag
{
	public static int forceUnbuffered = 1;

	public static int forceBuffered = 2;
}
