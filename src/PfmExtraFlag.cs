/// <summary>
/// Holds one extra flag bit, offLine, valued 1.
/// </summary>
public class PfmExtraFlag
{
	public static int offLine = 1;
}
