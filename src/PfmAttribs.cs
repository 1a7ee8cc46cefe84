/// <summary>
/// Plain value record of one file's type, flag sets, color, id, size and four timestamps.
/// </summary>
public struct PfmAttribs
{
	public int fileType;

	public int fileFlags;

	public int extraFlags;

	public int color;

	public int resourceSize;

	public long fileId;

	public long fileSize;

	public long createTime;

	public long accessTime;

	public long writeTime;

	public long changeTime;
}
