/// <summary>
/// Single-bit file flags from 1 to 64; invalid, 255, also sets bit 7, so no combination of the
/// named flags equals it.
/// </summary>
public class PfmFileFlag
{
	public static int invalid = 255;

	public static int readOnly = 1;

	public static int hidden = 2;

	public static int system = 4;

	public static int execute = 8;

	public static int hasIcon = 16;

	public static int archive = 32;

	public static int @alias = 64;
}
