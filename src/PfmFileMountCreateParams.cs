/*
 * Parameters for starting a file mount, from mount file name to UI.
 */
using System.Security;

public struct PfmFileMountCreateParams
{
	public string mountFileName;

	public int mountFlags;

	public int fileMountFlags;

	public char driveLetter;

	public string ownerId;

	public string formatterName;

	public SecureString password;

	public PfmFileMountUi ui;

	public void Init()
	{
		// Sets only mountFlags, to 262144 | 16384 = 278528; all other fields keep their defaults.
		mountFlags = PfmMountFlag.unmountOnDisconnect | PfmMountFlag.cacheNameSpace;
	}
}
