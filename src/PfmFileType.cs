/// <summary>
/// File type codes: 0 is none, then file, folder and symlink as 1 to 3.
/// </summary>
public class PfmFileType
{
	public static int none = 0;

	public static int @file = 1;

	public static int folder = 2;

	public static int symlink = 3;
}
