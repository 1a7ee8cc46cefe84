using Microsoft.Win32.SafeHandles;

/// <summary>
/// Parameters for creating a mount, including four SafeFileHandle ends.
/// </summary>
public struct PfmMountCreateParams
{
	public string mountSourceName;

	public int mountFlags;

	public char driveLetter;

	public string ownerId;

	public SafeFileHandle toFormatterWrite;

	public SafeFileHandle fromFormatterRead;

	public SafeFileHandle toAuthWrite;

	public SafeFileHandle fromAuthRead;

	public void Init()
	{
		// Same default as the file-mount parameters: 262144 | 16384 = 278528.
		mountFlags = PfmMountFlag.unmountOnDisconnect | PfmMountFlag.cacheNameSpace;
	}
}
