/// <summary>
/// Open details: id, sequence, access level, control flags and nested file attributes.
/// </summary>
public struct PfmOpenAttribs
{
	public long openId;

	public long openSequence;

	public int accessLevel;

	public int controlFlags;

	public PfmAttribs attribs;
}
