using System.Runtime.InteropServices;

/// <summary>
/// Receives list entries one at a time through Add, which returns a bool and sets needMore.
/// </summary>
public interface PfmMarshallerListResult
{
	[return: MarshalAs(UnmanagedType.U1)]
	bool Add(ref PfmAttribs attribs, string endName, out bool needMore);

	void NoMore();
}
