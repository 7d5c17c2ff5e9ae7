using System;
using System.Threading;
using System.Collections.Generic;

namespace LannoVex
{
    /// <summary>
    /// Creates CuttingStockSolver instances, runs each on its own thread, and picks the best
    /// result.
    /// </summary>
    public class CuttingStock1DFactory
    {
        /// <summary>
        /// Progress delegate. Defines a function for Cutting Stock 1D execution
        /// progress.
        /// </summary>
        public delegate void Progress(int ProgressCounter);

        /// <summary>
        /// Creates a Cutting Stock 1D object.
        /// Creates an object of the class which implements the interface.
        /// </summary>
        /// <param name="MaxDimension">Maximum dimension of the solution.</param>
        /// <returns>Object of a class that implements the interface ICuttingStock1D.</returns>
        public static ICuttingStock1D CreateObject(int MaxDimension = 25)
        {

            // Checks the limit value of the maximum dimension.
            if (MaxDimension > 0 && MaxDimension <= 2000)
            {
                // Returns null, not an exception, when MaxDimension falls outside 1 to 2000.
                return new App.Splines.CuttingStockSolver(MaxDimension);
            }
            return null;
        }

        /// <summary>
        /// Creates multiple Cutting Stock 1D objects.
        /// Creates an array of the class which implements the interface.
        /// </summary>
        /// <param name="Number">Number of Cutting Stock 1D.</param>
        /// <param name="MaxDimension">Maximum dimension of the solution.</param>
        /// <returns>Array of Cutting Stock 1D objects.</returns>
        public static ICuttingStock1D[] Create(int Number, int MaxDimension = 25)
        {
            // Checks the number of objects to be created.
            Number = Math.Max(1, Number);

            // Checks number limit values.
            if (MaxDimension > 0 && MaxDimension <= 2000)
            {

                // Creates one or more Cutting Stock 1D objects.
                ICuttingStock1D[] CuttingStockObjects = new ICuttingStock1D[Number];

                for (int i = 0; i < CuttingStockObjects.Length; i++)
                {
                    CuttingStockObjects[i] = new App.Splines.CuttingStockSolver(MaxDimension);
                }

                return CuttingStockObjects;
            }
            return null;
        }

        /// <summary>
        /// Implements the execution of the Cutting Stock 1Ds.
        /// Implements a thread manager for instance execution.
        /// </summary>
        /// <param name="CuttingStockObjects">Object array of Cutting Stock 1Ds.</param>
        /// <param name="ProgressFunction">Progress function.</param>
        /// <returns>The Cutting Stock 1D object with the best value - 
        /// Optimum value.</returns>
        public static ICuttingStock1D Evaluate(ICuttingStock1D[] CuttingStockObjects, CuttingStock1DFactory.Progress ProgressFunction)
        {
            // Blocks until every thread has finished. Progress is reported once before the threads
            // start and then about once per second.
            List<Thread> threadObjs = new List<Thread>();

            // Counter to invoke the progress function.
            int progressFunctionCounter = 0;
            
            // Updates the progress function.
            if (ProgressFunction != null)
            {
                ProgressFunction(progressFunctionCounter);
            }

            // Creates and initializes a thread for each Cutting Stock 1D object.
            foreach (ICuttingStock1D CuttingStockObject in CuttingStockObjects)
            {
                // One thread per object. Each runs Start, so every object needs its inputs set
                // beforehand.
                Thread threadObj = new Thread(new ParameterizedThreadStart(ThreadTask));
                threadObjs.Add(threadObj);
                threadObj.Start(CuttingStockObject);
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

            // Search for the best solution given by the cutting stock 1D executions.
            ICuttingStock1D bestSolution = CuttingStockObjects[0];
            foreach (ICuttingStock1D co in CuttingStockObjects)
            {
                if (co.Optimum < bestSolution.Optimum)
                {
                    bestSolution = co;
                }
            }
            return bestSolution;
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
        /// <param name="CuttingStockObject">Object.</param>
        private static void ThreadTask(object CuttingStockObject)
        {
            ((ICuttingStock1D)CuttingStockObject).Start();
        }

        /// <summary>
        /// Deallocate the object array memory.
        /// </summary>
        /// <param name="CuttingStock1DObjects">Object array.</param>
        public static void Dispose(ICuttingStock1D[] CuttingStock1DObjects)
        {
            // Stops at the first element whose Dispose throws, including a null entry, and leaves
            // the rest undisposed.
            try
            {
                for (int i = 0; i < CuttingStock1DObjects.Length; i++)
                {
                    CuttingStock1DObjects[i].Dispose();
                }
            }
            catch { }
        }
    }
}
