/// <summary>
/// Holds a single flush flag bit, open, valued 1.
/// </summary>
public class PfmFlushFlag
{
	public static int open = 1;
}
