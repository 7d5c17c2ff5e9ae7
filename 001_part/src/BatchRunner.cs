/*
 * Creates PatternSearchSolver items and runs each one on its own thread. The caller waits, polling
 * once a second, until every thread has ended, and an optional callback gets the poll count each
 * time. DisposeAll then releases the items.
 */
using System;
using System.Collections.Generic;
using System.Threading;

public sealed class BatchRunner
{
    public delegate void ProgressCallback(int elapsedSeconds);

    /// <summary>
    /// Sizes outside 1..100000 give null instead of an item.
    /// </summary>
    public static IBatchItem CreateItem(int size)
    {
        if (size > 0 && size <= 100000)
        {
            return new PatternSearchSolver(size);
        }
        return null;
    }

    /// <summary>
    /// A count below 1 still makes one item. Each item's Offset is its array index, so a count of 3
    /// gives Offsets 0, 1 and 2.
    /// </summary>
    public static IBatchItem[] CreateItems(int count, int size)
    {
        count = Math.Max(1, count);
        if (size <= 0 || size > 100000)
        {
            return null;
        }
        IBatchItem[] ret = new IBatchItem[count];
        for (int i = 0; i < ret.Length; i++)
        {
            ret[i] = new PatternSearchSolver(size);
            ret[i].Offset = i;
        }
        return ret;
    }

    /// <summary>
    /// The callback gets 0 before any thread starts, then 1, 2, ... after each one-second sleep.
    /// The result is always 0.
    /// </summary>
    public static int RunAll(IBatchItem[] items, ProgressCallback progress)
    {
        List<Thread> list = new List<Thread>();
        int elapsed = 0;
        if (progress != null)
        {
            progress(elapsed);
        }
        foreach (IBatchItem p in items)
        {
            Thread thread = new Thread(RunWorker);
            list.Add(thread);
            thread.Start(p);
        }
        while (IsAnyAlive(list))
        {
            Thread.Sleep(1000);
            elapsed++;
            if (progress != null)
            {
                progress(elapsed);
            }
        }
        return 0;
    }

    private static bool IsAnyAlive(List<Thread> threads)
    {
        foreach (Thread item in threads)
        {
            if (item.IsAlive)
            {
                return true;
            }
        }
        return false;
    }

    private static void RunWorker(object item)
    {
        ((IBatchItem)item).Run();
    }

    /// <summary>
    /// If any Dispose throws, the loop stops and the exception is discarded, so the items after it
    /// are not disposed.
    /// </summary>
    public static void DisposeAll(IBatchItem[] items)
    {
        try
        {
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Dispose();
            }
        }
        catch
        {
        }
    }
}
