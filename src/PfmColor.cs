/// <summary>
/// Color codes as consecutive integers 0 to 8, with 0 named invalid and 1 default.
/// </summary>
public class PfmColor
{
	public static int invalid = 0;

	public static int @default = 1;

	public static int gray = 2;

	public static int green = 3;

	public static int purple = 4;

	public static int blue = 5;

	public static int yellow = 6;

	public static int red = 7;

	public static int orange = 8;
}
