/// <summary>
/// Access levels 1 to 6 as plain numbers, not bits: writeInfo, 3, equals readInfo | readData.
/// </summary>
public class PfmAccessLevel
{
	public static int readInfo = 1;

	public static int readData = 2;

	public static int writeInfo = 3;

	public static int delete_ = 4;

	public static int writeData = 5;

	public static int owner = 6;
}
