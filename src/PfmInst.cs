/// <summary>
/// Install-check states 0 to 3, with 0 named installed.
/// </summary>
public class PfmInst
{
	public static int installed = 0;

	public static int oldBuild = 1;

	public static int oldVersion = 2;

	public static int notInstalled = 3;
}
