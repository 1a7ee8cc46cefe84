/*
 * Keeps one shared stack of cleanup handlers and runs them when the application domain unloads or
 * the process exits. The static constructor creates the lock and then the single instance, whose
 * constructor subscribes one callback to both events. AddHandler pushes under the lock, and the
 * callback walks the stack under that same lock. Stack enumerates from the top, so the last
 * handler added runs first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails;

internal class ModuleUninitializer : Stack
{
	private static object @lock;

	internal static ModuleUninitializer _ModuleUninitializer;

	[SecuritySafeCritical]
	internal void AddHandler(EventHandler handler)
	{
		bool ltaken = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			Monitor.Enter(@lock, ref ltaken);
			// Prepares the handler for a constrained execution region before it is stored, so that
			// it is ready when the shutdown callback runs it.
			RuntimeHelpers.PrepareDelegate(handler);
			Push(handler);
		}
		finally
		{
			if (ltaken)
			{
				Monitor.Exit(@lock);
			}
		}
	}

	[SecurityCritical]
	static ModuleUninitializer()
	{
		@lock = new object();
		_ModuleUninitializer = new ModuleUninitializer();
	}

	[SecuritySafeCritical]
	private ModuleUninitializer()
	{
		EventHandler value = SingletonDomainUnload;
		AppDomain.CurrentDomain.DomainUnload += value;
		AppDomain.CurrentDomain.ProcessExit += value;
	}

	[SecurityCritical]
	[PrePrepareMethod]
	private void SingletonDomainUnload(object source, EventArgs arguments)
	{
		bool ltaken = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			RuntimeHelpers.PrepareConstrainedRegions();
			Monitor.Enter(@lock, ref ltaken);
			IEnumerator enumerator = GetEnumerator();
			try
			{
				// Each handler gets the sender and arguments of whichever event fired,
				// DomainUnload or ProcessExit.
				while (enumerator.MoveNext())
				{
					((EventHandler)enumerator.Current)(source, arguments);
				}
			}
			finally
			{
				if (enumerator is IDisposable disposable)
				{
					disposable.Dispose();
				}
			}
		}
		finally
		{
			if (ltaken)
			{
				Monitor.Exit(@lock);
			}
		}
	}
}
