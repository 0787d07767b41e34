/*
 * Marks the calling thread as active while a scope object lives: the constructor records the
 * thread's managed ID in a shared, locked map, and IsCurrentThreadActive reads that map.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Resources;

using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;

/// <summary>
/// 标记当前线程处于作用域内，释放时取消标记
/// </summary>
sealed class ThreadScope : IDisposable
{
	readonly static Dictionary<int, bool> isInGUI = new Dictionary<int, bool>();
	public ThreadScope()
	{
		lock (isInGUI)
			isInGUI[System.Threading.Thread.CurrentThread.ManagedThreadId] = true;
	}
	public static bool IsCurrentThreadActive()
	{
		bool value;
		lock (isInGUI)
			return isInGUI.TryGetValue(System.Threading.Thread.CurrentThread.ManagedThreadId, out value) && value;
	}

	/// <summary>
	/// This must run on the thread that created the scope. Nested scopes on one thread share a
	/// single entry, so the first Dispose clears it.
	/// </summary>
	public void Dispose()
	{
		lock (isInGUI)
			isInGUI.Remove(System.Threading.Thread.CurrentThread.ManagedThreadId);
	}
}
