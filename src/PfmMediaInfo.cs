using System;

/// <summary>
/// Media identity record: a GUID, 64- and 32-bit ids, flags and a creation time.
/// </summary>
public struct PfmMediaInfo
{
	public Guid mediaUuid;

	public long mediaId64;

	public int mediaId32;

	public int mediaFlags;

	public long createTime;
}
