using System;
using System.Collections.Generic;
using System.Threading;
using IWorker = DordeNor.GA.IGeneticAlgorithms;

public sealed class ParallelRunner
{
    public ParallelRunner()
    {
    }

    public static IWorker CreateWorker(int size)
    {
        // Sizes outside 1..100000 give null instead of a worker.
        if (size > 0 && size <= 100000)
        {
            return new App.Splines.GeneticOptimizer(size);
        }

        return null;
    }

    public static IWorker[] CreateWorkers(int count, int size)
    {
        count = Math.Max(1, count);
        if (size > 0 && size <= 100000)
        {
            IWorker[] workers = new IWorker[count];
            for (int index = 0; index < workers.Length; index++)
            {
                workers[index] = new App.Splines.GeneticOptimizer(size);
                workers[index].Id = index;
            }

            return workers;
        }

        return null;
    }

    /// <summary>
    /// Runs every worker on its own thread and blocks until all of them end. The callback gets 0
    /// before the start, then the count of one-second sleeps taken. Always returns 0.
    /// </summary>
    public static int RunAll(IWorker[] workers, ProgressCallback callback)
    {
        List<Thread> threads = new List<Thread>();
        int elapsed = 0;
        if (callback != null)
        {
            callback.Invoke(elapsed);
        }

        foreach (IWorker worker in workers)
        {
            Thread thread = new Thread(RunWorker);
            threads.Add(thread);
            thread.Start(worker);
        }

        while (AnyAlive(threads))
        {
            Thread.Sleep(1000);
            elapsed++;
            if (callback != null)
            {
                callback.Invoke(elapsed);
            }
        }

        return 0;
    }

    private static bool AnyAlive(List<Thread> threads)
    {
        foreach (Thread thread in threads)
        {
            if (thread.IsAlive)
            {
                return true;
            }
        }

        return false;
    }

    private static void RunWorker(object state)
    {
        ((IWorker)state).Start();
    }

    public static void DisposeAll(IWorker[] workers)
    {
        // The first Dispose that throws stops the loop and the exception is swallowed. Later
        // workers are not disposed.
        try
        {
            for (int index = 0; index < workers.Length; index++)
            {
                workers[index].Dispose();
            }
        }
        catch
        {
        }
    }

    public delegate void ProgressCallback(int elapsed);
}
