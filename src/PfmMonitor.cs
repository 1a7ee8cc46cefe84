using System;

/// <summary>
/// Disposable waiter on a change instance with a timeout, plus Cancel.
/// </summary>
public interface PfmMonitor : IDisposable
{
	int Wait(long nextChangeInstance, int timeoutMsecs);

	void Cancel();
}
