/*
 * Creates hill-climbing optimizers and runs a batch of them in parallel. Create builds numbered
 * instances. Evaluate runs each instance's Start on its own thread and blocks, calling the
 * progress callback about once a second until every thread ends. Dispose sets each instance's
 * abort flag. Results are read from the instances afterwards, because Evaluate discards the codes
 * Start returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DordeNor;
using App.Splines;

namespace DordeNor.HC
{
    // ---------------------------------- 
    // Класс управления оптимизацией
    // ----------------------------------
    public class HillClimbingAlgorithmsFactory
    {
        // --------------------------------------- 
        // Создание объекта вычислителя
        // ---------------------------------------
        public static IHillClimbingAlgorithms CreateObject(int MaxDimension = 25)
        {
            // Accepts capacities from 1 to 100000 and returns null for anything else, so callers
            // have to check the result.
            if (MaxDimension > 0 && MaxDimension <= 100000)
            {
                return (new HillClimber(MaxDimension));
            }
            else
            {
                // Неверное задание числа измерений
                return null;
            }
        }

        // --------------------------------------- 
        // Создание пакета вычислителей
        // ---------------------------------------
        public static IHillClimbingAlgorithms[] Create(int Number, int MaxDimension = 25)
        {
            // A count below 1 still yields one instance; ids follow array positions 0, 1, 2 and so
            // on.
            Number = Math.Max(1, Number);
            if (MaxDimension > 0 && MaxDimension <= 100000)
            {
                IHillClimbingAlgorithms[] hillClimbingAlgorithms = new IHillClimbingAlgorithms[Number];
                for (int i = 0; i < hillClimbingAlgorithms.Length; i++)
                {
                    hillClimbingAlgorithms[i] = new HillClimber(MaxDimension);
                    // ------------------------------------------------ 
                    // Установка серийного номера вычислителей
                    // ------------------------------------------------
                    hillClimbingAlgorithms[i].Id = i;
                }
                return hillClimbingAlgorithms;
            }
            else
            {
                // Неверное задание числа измерений
                return null;
            }
        }
        
        // ----------------------------------------- 
        // Функция выполнения оптимизации
        // -----------------------------------------
        public delegate void Progress(Int32 ProgressCounter);
        public static int Evaluate(IHillClimbingAlgorithms[] HillClimbingObjects, Progress ProgressFunction)
        {
            List<Thread> lt = new List<Thread>();
            int counter = 0;   // Счетчик таймера
            if (ProgressFunction != null)
            {
                // The callback receives 0 before any thread starts, then the number of one-second
                // waits so far, which roughly counts elapsed seconds.
                ProgressFunction(counter);
            }
            foreach (IHillClimbingAlgorithms HillClimbingObjectIt in HillClimbingObjects)
            {
                var th1 = new Thread(Run);
                lt.Add(th1);
                th1.Start(HillClimbingObjectIt);
            }
            // Each second all threads are checked; the loop ends only once every one has finished.
            while (IsAlive(lt))
            {
                Thread.Sleep(1000);
                counter++;
                if (ProgressFunction != null)
                {
                    ProgressFunction(counter);
                }
            }
            // Always returns 0; the per-instance codes from Start are dropped.
            return 0;
        }

        private static bool IsAlive(List<Thread> lt)
        {
            foreach (Thread thIt in lt)
            {
                if (thIt.IsAlive)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Thread entry point; it casts the argument back to the optimizer and ignores the code
        /// Start returns.
        /// </summary>
        private static void Run(object obj)
        {
            ((IHillClimbingAlgorithms)obj).Start();
        }

        // ------------------------------------------ 
        // Завершение оптимизации
        // ------------------------------------------
        public static void Dispose(IHillClimbingAlgorithms[] HillClimbingAlgorithms)
        {
            try
            {
                // Disposing sets each instance's abort flag, which stops searches still running.
                // An exception from a null array or element is swallowed and skips the remaining
                // entries.
                for (int i = 0; i < HillClimbingAlgorithms.Length; i++)
                {
                    HillClimbingAlgorithms[i].Dispose();
                }
            }
            catch
            {
            }
        }
    }
}
