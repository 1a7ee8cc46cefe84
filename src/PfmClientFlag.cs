/// <summary>
/// Holds a single client flag bit, xattr, valued 1.
/// </summary>
public class PfmClientFlag
{
	public static int xattr = 1;
}
