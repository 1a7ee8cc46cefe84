/// <summary>
/// Status bits 1, 2, 4 and 8, which can be combined in one int.
/// </summary>
public class PfmStatusFlag
{
	public static int initializing = 1;

	public static int ready = 2;

	public static int disconnect = 4;

	public static int closed = 8;
}
