using System;

/// <summary>
/// Disposable cursor whose Next reads and updates a change instance through ref.
/// </summary>
public interface PfmIterator : IDisposable
{
	int Next(ref long changeInstance);
}
