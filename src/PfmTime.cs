/// <summary>
/// Holds one value, invalid, equal to 0.
/// </summary>
public class PfmTime
{
	public static int invalid = 0;
}
