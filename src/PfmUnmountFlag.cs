/// <summary>
/// Holds a single unmount flag bit, background, valued 1.
/// </summary>
public class PfmUnmountFlag
{
	public static int background = 1;
}
