using System;
using System.Threading;
using System.Collections.Generic;

namespace DordeNor.GA
{
    /// <summary>
    /// Creates GeneticOptimizer instances and runs them on one thread each.
    /// </summary>
    public class GeneticAlgorithmsFactory
    {
        /// <summary>
        /// Progress delegate. Defines a function for Genetic Algorithm execution
        /// progress.
        /// </summary>
        public delegate void Progress(int ProgressCounter);

        /// <summary>
        /// Creates a Genetic Algorithm object.
        /// Creates an object of the class which implements the interface.
        /// </summary>
        /// <param name="MaxDimension">Maximum dimension of the solution.</param>
        /// <returns>Object of a class that implements the interface IGeneticAlgorithms.</returns>
        public static IGeneticAlgorithms CreateObject(int MaxDimension = 25)
        {

            // Checks the limit value of the maximum dimension.
            if (MaxDimension > 0 && MaxDimension <= 100_000)
            {
                // Returns null, not an exception, when MaxDimension falls outside 1 to 100000.
                return new App.Splines.GeneticOptimizer(MaxDimension);
            }
            return null;
        }

        /// <summary>
        /// Creates multiple Genetic Algorithm objects.
        /// Creates an array of the class which implements the interface.
        /// </summary>
        /// <param name="Number">Number of Genetic Algorithms.</param>
        /// <param name="MaxDimension">Maximum dimension of the solution.</param>
        /// <returns>Array of Genetic Algorithm objects.</returns>
        public static IGeneticAlgorithms[] Create(int Number, int MaxDimension = 25)
        {
            // Checks the number of objects to be created.
            Number = Math.Max(1, Number);

            // Checks number limit values.
            if (MaxDimension > 0 && MaxDimension <= 100_000)
            {

                // Creates one or more Genetic Algorithm objects.
                IGeneticAlgorithms[] geneticAlgorithms = new IGeneticAlgorithms[Number];

                // Id follows the array index, so instances can be told apart after a parallel run.
                for (int i = 0; i < geneticAlgorithms.Length; i++)
                {
                    geneticAlgorithms[i] = new App.Splines.GeneticOptimizer(MaxDimension);
                    geneticAlgorithms[i].Id = i;
                }

                return geneticAlgorithms;
            }
            return null;
        }

        /// <summary>
        /// Implements the execution of the Genetic Algorithms.
        /// Implements a thread manager for instance execution.
        /// </summary>
        /// <param name="GeneticAlgorithmObjects">Object array of Genetic Algorithms.</param>
        /// <param name="ProgressFunction">Progress function.</param>
        /// <returns>0 once all executions have ended.</returns>
        public static int Evaluate(IGeneticAlgorithms[] GeneticAlgorithmObjects, GeneticAlgorithmsFactory.Progress ProgressFunction)
        {
            // Blocks the caller until every thread has finished. Progress is reported once before
            // the threads start and then about once per second, so the counter roughly counts
            // elapsed seconds.
            List<Thread> threadObjs = new List<Thread>();

            // Counter to invoke the progress function.
            int progressFunctionCounter = 0;
            
            // Updates the progress function.
            if (ProgressFunction != null)
            {
                ProgressFunction(progressFunctionCounter);
            }

            // Creates and initializes a thread for each Genetic Algorithm object.
            foreach (IGeneticAlgorithms geneticAlgorithm in GeneticAlgorithmObjects)
            {
                Thread threadObj = new Thread(new ParameterizedThreadStart(ThreadTask));
                threadObjs.Add(threadObj);
                threadObj.Start(geneticAlgorithm);
            }

            // Checks terminated threads.
            while (IsAnyThreadWorking(threadObjs))
            {
                // Suspends and wait for 1 second.
                Thread.Sleep(1_000);

                // Increments the progress counter.
                progressFunctionCounter++;

                // Updates the progress function.
                if (ProgressFunction != null)
                {
                    ProgressFunction(progressFunctionCounter);
                }
            }

            // Always 0. Results must be read from the individual objects.
            return 0;
        }

        /// <summary>
        /// A method used to identify the terminated threads.
        /// </summary>
        /// <param name="threadObjs">Thread object list.</param>
        /// <returns>True, there is a working thread. False, no longer 
        /// working.</returns>
        private static bool IsAnyThreadWorking(List<Thread> threadObjs)
        {
            foreach (Thread threadObj in threadObjs)
            {
                if (threadObj.IsAlive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The task performed by the thread.
        /// The task of calling the object execution.
        /// </summary>
        /// <param name="geneticAlgorithm">Object.</param>
        private static void ThreadTask(object geneticAlgorithm)
        {
            ((IGeneticAlgorithms)geneticAlgorithm).Start();
        }

        /// <summary>
        /// Deallocate the object array memory.
        /// </summary>
        /// <param name="GeneticAlgorithms">Object array.</param>
        public static void Dispose(IGeneticAlgorithms[] GeneticAlgorithms)
        {
            // Stops at the first element whose Dispose throws, including a null entry, and leaves
            // the rest undisposed.
            try
            {
                for (int i = 0; i < GeneticAlgorithms.Length; i++)
                {
                    GeneticAlgorithms[i].Dispose();
                }
            }
            catch { }
        }
    }
}
