/// <summary>
/// File mount flag bits 1, 2, 4 and 32; 8 and 16 are unnamed.
/// </summary>
public class PfmFileMountFlag
{
	public static int consoleUi = 1;

	public static int inProcess = 2;

	public static int verbose = 4;

	public static int editOptions = 32;
}
