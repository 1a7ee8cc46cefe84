using System;

/// <summary>
/// Entry object for mount management: it reports a version, opens or creates mounts by several
/// keys, iterates and monitors changes, and builds file mounts, each int call returning its object
/// through an out parameter.
/// </summary>
public interface PfmApi : IDisposable
{
	string Version();

	int MountCreate(ValueType @params, out PfmMount mount);

	int MountSourceNameOpen(string mountSourceName, out PfmMount mount);

	int MountPointOpen(string mountPoint, out PfmMount mount);

	int MountIdOpen(int mountId, out PfmMount mount);

	int MountIterate(long startChangeInstance, out long nextChangeInstance, out PfmIterator iterator);

	int Monitor(out PfmMonitor monitor);

	int FileMountCreate(out PfmFileMount mount);

	int MountEndNameOpen(string mountEndName, out PfmMount mount);
}
