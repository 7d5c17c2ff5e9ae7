using System;
using System.Threading;
using ZenlaTia;

namespace App.Splines
{
    /// <summary>
    /// Solves one-dimensional bin packing with a genetic algorithm, optionally splitting the items
    /// into segments. The license state is static and shared by every instance in the process.
    /// </summary>
    internal class CuttingStockSolver : LannoVex.ICuttingStock1D, IDisposable
    {
        // Error identification codes
        private const int ErrorUnknown = -1;
        private const int ErrorDimension = -2;
        private const int ErrorItemSize = -3;
        private const int ErrorBusy = -4;
        private const int ErrorException = -100;
        private const int ErrorArithmetic = -101;

        private bool disposed;
        private GaConfig config;

        // Object properties
        private int maxDimension;
        private int itemCount;
        private double binCapacity;
        private double[] itemSizes;
        private int binCount;
        private int[] assignment;
        private double[] binLoads;
        /// <summary>
        /// Start passes interruptFlag, stopFlag and restartFlag to RunSegmented as GO, IC and EV.
        /// </summary>
        private byte interruptFlag;
        private byte stopFlag;
        private byte restartFlag;
        private double objectiveValue;
        private int generationCount;
        private double tolerance;
        /// <summary>
        /// Process-wide: once any instance validates, no instance checks again until an empty
        /// message resets this.
        /// </summary>
        private static bool licenseValidated = false;
        private static string licenseMessage = bb.Messages.z();
        private static string licenseData = bb.Messages.z();
        private const int LicenseProduct = 3;
        // Object status
        private byte status;
        /// <summary>
        /// Each instance has its own checker, but all of them write to the shared static license
        /// fields.
        /// </summary>
        private License.LicenseCheck licenseCheck = new License.LicenseCheck();

        public CuttingStockSolver(int MaxDimension)
        {
            // Checks the maximum dimension value.
            MaxDimension = Math.Max(1, MaxDimension);
            maxDimension = MaxDimension;

            // Initializes the default dimension value for the objects.
            itemCount = maxDimension;

            // Allocates memory for objects.
            ItemSizes = new double[maxDimension];
            // Sized to maxDimension, because Start and Solve write outputs at indices up to
            // maxDimension.
            Assignment = new int[maxDimension];
            BinLoads = new double[maxDimension];

            // Initializes the values of the properties for the objects.
            for (int i = 0; i < maxDimension; i++)
            {
                ItemSizes[i] = 0.0;
                // -1 marks an item with no bin and a slot with no load.
                Assignment[i] = -1;
                BinLoads[i] = -1.0;
            }

            // GenerationCount doubles as the segment size. 50 items per segment by default.
            generationCount = 50;
            tolerance = 0.01;
        }

        /// <summary>
        /// Destructor of the class
        /// </summary>
        ~CuttingStockSolver()
        {
            // Frees memory as the destructor.
            ReleaseResources(false);
        }
        public void Dispose()
        {
            // Frees memory as the destructor.
            ReleaseResources(true);
        }

        /// <summary>
        /// Only raises the stop flag, which a running solve polls. The arrays are left in place.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            // Checks if the object has already been called.
            if (!disposed)
            {

                // Signals a running execution to stop.
                stopFlag = 1;

                // Ends freeing memory.
                disposed = true;
            }
        }

        /// <summary>
        /// The number of items to be packed into the bins.
        /// </summary>
        public int ItemCount
        {
            get { return itemCount; }
            // Clamped to maxDimension. With maxDimension 25, setting 40 stores 25. Negative values
            // are not clamped here and are rejected by Start.
            set { itemCount = Math.Min(value, maxDimension); }
        }

        /// <summary>
        /// Capacity of the bins.
        /// </summary>
        public double BinCapacity
        {
            get { return binCapacity; }
            set { binCapacity = value; }
        }

        /// <summary>
        /// Array of sizes of the items that will be packed into the bins.
        /// </summary>
        public double[] ItemSizes
        {
            get { return itemSizes; }
            set { itemSizes = value; }
        }

        /// <summary>
        /// Number of used bins.
        /// </summary>
        public int BinCount
        {
            get { return binCount; }
        }

        /// <summary>
        /// Array of bin numbers assigned to each item.
        /// </summary>
        public int[] Assignment
        {
            get { return assignment; }
            private set { assignment = value; }
        }

        /// <summary>
        /// Array of the free space left in each used bin.
        /// </summary>
        public double[] BinLoads
        {
            get { return binLoads; }
            private set { binLoads = value; }
        }

        /// <summary>
        /// Interruption flag. A value above zero requests the end of the
        /// segmented execution.
        /// </summary>
        public byte InterruptFlag
        {
            get { return interruptFlag; }
            set { interruptFlag = value; }
        }

        /// <summary>
        /// Stop flag. A value above zero pauses or ends the execution.
        /// </summary>
        public byte StopFlag
        {
            get { return stopFlag; }
            set { stopFlag = value; }
        }

        /// <summary>
        /// Restart flag passed to each instance execution.
        /// </summary>
        public byte RestartFlag
        {
            get { return restartFlag; }
            set { restartFlag = value; }
        }

        /// <summary>
        /// Cost of the last solution.
        /// </summary>
        public double Optimum
        {
            get { return objectiveValue; }
            private set { objectiveValue = value; }
        }

        /// <summary>
        /// Segment size used to split the items into separate runs.
        /// 0 disables the segmentation.
        /// </summary>
        public int GenerationCount
        {
            get { return generationCount; }
            set
            {
                generationCount = value;
                if (generationCount < 0)
                {
                    generationCount = 0;
                }
            }
        }

        /// <summary>
        /// Ratio of a bin's free space to capacity up to which the bin is closed
        /// during the segmented execution. The minimum value is 0.001.
        /// </summary>
        public double Tolerance
        {
            get { return tolerance; }
            set
            {
                tolerance = value;
                if (tolerance < 0.001)
                {
                    tolerance = 0.001;
                }
            }
        }

        /// <summary>
        /// License message. Setting a value validates the license key once
        /// for all the objects in the application.
        /// </summary>
        public string LicenseMessage
        {
            get
            {
                // Checks the validation of the license key for the object usage.
                if (!this.CheckLicense())
                {
                    return licenseMessage;
                }

                return licenseMessage;
            }
            set
            {
                // Verifies if the parameter is the empty string.
                if (value == bb.Messages.z())
                {
                    licenseMessage = bb.Messages.z();
                    licenseValidated = false;
                    return;
                }

                string strAux;
                // Perform the license treatment.
                strAux = LicenseValidator.DecryptAndValidate(LicenseProduct, value, ref licenseData);
                // An empty result from the validator leaves the previous license state unchanged.
                if (strAux != bb.Messages.z())
                {
                    licenseMessage = strAux;
                    licenseValidated = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Checks license key validation for object use.
        /// </summary>
        private bool CheckLicense()
        {
            // Checks the stored license data against this machine's hardware identifier, once per
            // process while it succeeds.
            if (licenseValidated == false)
            {
                licenseMessage = licenseCheck.License(LicenseProduct, licenseData, Security.HardwareIdentifier.GetIdentifier(LicenseProduct));
                if (licenseMessage == bb.Messages.z())
                {
                    return false;
                }
                licenseValidated = true;
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Implements the optimization using a Genetic Algorithm.
        /// </summary>
        /// <param name="I">Number of items to be packed in bins.</param>
        /// <param name="L">Capacity of the bins.</param>
        /// <param name="C">Array of item sizes.</param>
        /// <param name="N">Number of used bins.</param>
        /// <param name="P">Array of bin numbers.</param>
        /// <param name="D">Array of the free space left in each used bin.</param>
        /// <param name="GO">Set to 1 when a pause has been served; a value
        /// above zero ends the execution.</param>
        /// <param name="IC">A value above zero pauses the execution until it
        /// returns to zero.</param>
        /// <returns>Returns the solution cost.</returns>
        private double RunInstance(ref int I, ref double L, double[] C, ref int N, int[] P, double[] D, ref byte GO, ref byte IC)
        {
            // Runs one GA instance over C[0..I-1]. It fills N, P and D and returns the negated
            // best fitness. When called from RunSegmented, GO and IC receive that method's IC and
            // EV.
            int i, j, k, l;
            bool[] m1;
            double fit = 0.0;

            config = new GaConfig();

            config.Encoding = OperatorPhase.Standard;
            config.DimensionCount = I;
            config.BinCapacity = L;
            config.GeneKinds = new ConstraintSpec[config.DimensionCount];
            // m1 marks items already given a bin, so items with equal sizes still get distinct
            // bins.
            m1 = new bool[config.DimensionCount];
            double[] l1 = new double[config.DimensionCount];
            config.Bounds = new double[config.DimensionCount, 2];
            for (i = 0; i < config.DimensionCount; i++)
            {
                config.GeneKinds[i] = ConstraintSpec.Variable;
                config.Bounds[i, 0] = 0.0;
                config.Bounds[i, 1] = 1.0;
            }
            config.ParameterCount = 1;
            config.ObjectiveCount = config.ParameterCount;
            config.ObjectiveSenses = new ChromosomeState[config.ObjectiveCount];
            config.GenomeLength = 0;
            config.ConstraintCount = config.GenomeLength;
            config.PopulationSize = 300;
            config.TerminationLimit = 200;
            config.GenerationGap = 0.90;
            config.GenerationModel = RepairMode.Linear;
            config.SelectionKind = Category.Tournament;
            config.SelectionParameters = new int[1];
            config.SelectionParameters[0] = 2;
            config.CrossoverRate = 0.0;
            config.CrossoverKind = CrossoverKind.Simulated;
            config.CrossoverParameters = new double[2];
            config.CrossoverParameters[0] = 0.5;
            config.CrossoverParameters[1] = 10.0;
            config.MutationRate = 0.1;
            config.MutationKind = OperatorKind.BinPacking;
            config.ScalingKind = ReplacementKind.Elitist;
            config.ConstraintHandling = ComparisonMode.None;
            config.LocalSearchKind = InitKind.Random;
            config.StopRuleCount = 0;
            config.ElitePoolSize = config.PopulationSize;

            GeneticAlgorithm g = new GeneticAlgorithm(ref config, C);

            Individual b = new Individual(ref config);
            Individual p1 = new Individual(ref config);

            // Checks the problem type.
            if (config.Encoding is OperatorPhase.Standard)
            {

                // One Dimensional Cutting Stock / Bin Packing.

                b = g.GetBestSolution();

                // Updates the information of the individual with the best solution.
                b.Evaluate(ref config);

                // Updates the item dimensions.
                for (i = 0; i < config.DimensionCount; i++)
                {
                    // l1 holds the item sizes in the best individual's packing order. The bins are
                    // later read back from it.
                    l1[i] = b.GetGene(i);
                    m1[i] = false;
                }

                // Gets the current fitness.
                fit = b.GetFitness();

                // Executes while the stop condition is not satisfied.
                while (g.Step())
                {

                    // Checks the external request to pause the execution.
                    if (IC > 0)
                    {

                        // Reports that the pause has been served.
                        GO = 1;

                        // Pause.
                        while (IC > 0)
                        {

                            // Suspends the thread and wait the necessary time.
                            Thread.Sleep(1_000);
                        }
                    }

                    // Executes the instance of the Genetic Algorithm.
                    p1 = g.GetBestSolution();

                    // Updates the information of the individual with the best solution.
                    p1.Evaluate(ref config);

                    // Gets the current fitness.
                    double f = p1.GetFitness();

                    // Checks if the current fitness is greater than the previous one.
                    if (f > fit)
                    {

                        // Saves the fitness value.
                        fit = f;

                        // Updates the best individual.
                        b = p1;

                        // Updates the item dimensions.
                        for (i = 0; i < config.DimensionCount; i++)
                        {
                            l1[i] = p1.GetGene(i);
                        }
                    }

                    // Checks the external request to stop the execution.
                    if (GO > 0)
                    {

                        // End execution.
                        break;
                    }
                }

                // Gets the number of utilized bins.
                N = b.GetLength();

                for (j = 0; j < N; j++)
                {

                    // Gets the bin occupation index.
                    D[j] = b.GetGeneValue(j);

                    if (j != 0)
                    {
                        // Bin j covers packing positions from just after bin j-1's last position
                        // up to its own last position.
                        l = b.GetGeneBit(j - 1) + 1;
                    }
                    else
                    {
                        l = 0;
                    }

                    for (k = l; k <= b.GetGeneBit(j); k++)
                    {

                        // Gets the bin number for a given item.
                        for (i = 0; i < config.DimensionCount; i++)
                        {
                            if (!m1[i])
                            {
                                // Exact double comparison against the original sizes. It works
                                // because l1 holds the same values as C, taken in a different
                                // order.
                                if (l1[k] == C[i])
                                {
                                    m1[i] = true;
                                    P[i] = j;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {

                // Two Dimensional Cutting Stock.
                while (g.StepEncoded()) ;
            }

            // Negated, so a lower return value means a better fitness.
            return -fit;
        }

        /// <summary>
        /// Packs S items in segments of generationCount items. Nearly full bins are closed and their
        /// items fixed, and the remaining items are re-segmented until few remain. Returns -1.0
        /// without solving when the license check fails.
        /// </summary>
        private double RunSegmented(ref int S, ref double L, double[] C, ref int N, int[] P, double[] D, ref byte GO, ref byte IC, ref byte EV)
        {
            int i, j, k, l, m, n, t, x;
            double fit = 0.0;
            int remaining = S;
            double[] segmentSizes = new double[remaining];
            int[] itemBin = new int[remaining];
            int[] segmentBins = new int[remaining];
            double[] binLoadsAll = new double[remaining];
            double[] segmentLoads = new double[remaining];
            double[] remainingSizes = new double[remaining];
            int[] itemIndex = new int[remaining];
            bool[] packed = new bool[remaining];
            int closed = 0;
            // Counts extra rounds once the remaining items drop below the segment size. The round
            // run at passes == 0 closes every bin and ends the loop.
            int passes = 2;

            // Segment size.
            int segmentSize = generationCount;

            // Licensing procedure.
            if (!this.CheckLicense())
            {
                return -1.0;
            }

            // Segmentation off: a single instance over all items, and its negated fitness is
            // returned unchanged.
            if (segmentSize == 0)
            {

                // We do not use segmented.
                fit = this.RunInstance(ref S, ref L, C, ref N, P, D, ref IC, ref EV);
            }
            else
            {

                // We use segmented.

                // Initializes the segmentation data structures.
                for (i = 0; i < remaining; i++)
                {
                    remainingSizes[i] = C[i];
                    itemIndex[i] = i;
                    packed[i] = false;
                }

                do
                {

                    // Initializes the locators.
                    m = 0;
                    n = 0;

                    // Number of segments.
                    t = remaining / segmentSize;
                    if (t == 0)
                    {
                        t = 1;
                    }

                    for (i = 1; i <= t; i++)
                    {

                        // Checks if it is the last segment and, if yes, calculates
                        // the last segment.
                        if (i == t)
                        {

                            // We calculate the size of the last segment.
                            j = remaining - n;
                        }
                        else
                        {

                            // We calculate the size of the segment (not last).
                            j = remaining / t;
                        }

                        // Loads the segment data.
                        for (k = 0; k < j; k++)
                        {
                            segmentSizes[k] = remainingSizes[n + k];
                        }

                        // We run a segment.
                        fit = this.RunInstance(ref j, ref L, segmentSizes, ref N, segmentBins, segmentLoads, ref IC, ref EV);

                        // Stores the result of the segment run in the respective locations.
                        for (k = 0; k < j; k++)
                        {
                            // Segment bin numbers are offset by the bins already used in earlier
                            // segments, so bin numbers are unique across the round.
                            itemBin[n + k] = segmentBins[k] + m;
                        }

                        for (l = 0; l < N; l++)
                        {
                            binLoadsAll[m + l] = segmentLoads[l];
                        }

                        // Updates the input data locators and the output data.
                        n += j;
                        m += N;
                    }

                    // Updates output data information and segmentation data.
                    x = 0;
                    for (l = 0; l < m; l++)
                    {

                        // Checks if any bins are closed and loads the closed bin.
                        if (((binLoadsAll[l] / L) <= tolerance) || (passes == 0))
                        {
                            D[closed + x] = binLoadsAll[l];
                            for (k = 0; k < remaining; k++)
                            {
                                if (itemBin[k] == l)
                                {
                                    packed[itemIndex[k]] = true;
                                    // Closed bins are numbered after all bins closed in earlier
                                    // rounds.
                                    P[itemIndex[k]] = closed + x;
                                }
                            }

                            x++;
                        }
                    }

                    // Updates bin information.
                    closed += x;

                    // Updates the data to be segmented.
                    remaining = 0;
                    for (k = 0; k < S; k++)
                    {

                        // Checks if the item was not packed and includes it
                        // to the segmentation procedure.
                        if (!packed[k])
                        {
                            remainingSizes[remaining] = C[k];
                            itemIndex[remaining] = k;
                            remaining++;
                        }
                    }

                    // Checks if the dimension becomes smaller than the segment size, if the round
                    // closed no bin or if there is any request to end execution.
                    if ((remaining < segmentSize) || (x == 0) || (GO > 0) || (IC > 0))
                    {
                        if (x == 0 || GO > 0 || IC > 0)
                        {
                            // A round that closed no bin, an interrupt, a stop or a served pause
                            // forces the next round to be the final one, which closes every bin.
                            passes = Math.Min(passes, 1);
                        }
                        if (passes != 0)
                        {
                            passes--;
                        }
                        else
                        {
                            N = closed;
                            break;
                        }
                    }
                }
                while (true);
            }

            // After the segmentation process, calculates the cost of the solution.
            if (segmentSize != 0)
            {
                fit = 0.0;
                for (j = 0; j < N; j++)
                {

                    // Calculates the cost of the solution.
                    if (D[j] > 0.0)
                    {
                        // Example: N = 2, L = 100 and loads 81 and 64 give (0.9 + 0.5) + (0.8 +
                        // 0.5) = 2.7, and 2.7 / 3 = 0.9.
                        fit += Math.Sqrt(D[j] / L) + 1.0 / N;
                    }
                }

                fit = fit / (N + 1.0);
            }

            return fit;
        }

        /// <summary>
        /// Method used to execute the instance.
        /// </summary>
        /// <returns>Returns the solution cost.</returns>
        public double Start()
        {
            // Only one call to the Start method is allowed.
            if (status == 1)
            {
                return ErrorBusy;
            }

            // Loads the internal state.
            status = 1;

            // Initialization.
            binCount = 0;
            for (int i = 0; i < maxDimension; i++)
            {
                Assignment[i] = -1;
                BinLoads[i] = -1;
            }

            // Run checks.

            // Checks the maximum dimension value.
            if (itemCount < 1 || itemCount > maxDimension || binCapacity <= 0.0)
            {
                // Also rejects non-positive capacity, since RunSegmented divides loads by it.
                status = 0;
                return ErrorDimension;
            }

            // Checks the sizes of the items.
            for (int i = 0; i < itemCount; i++)
            {
                // Only the first itemCount sizes are checked. Negative or zero sizes are not
                // rejected.
                if (ItemSizes[i] > binCapacity)
                {
                    status = 0;
                    return ErrorItemSize;
                }
            }

            try
            {

                // Executes the optimization of a Cutting Stock 1D instance.
                Optimum = this.RunSegmented(ref itemCount, ref binCapacity, ItemSizes, ref binCount, Assignment, BinLoads, ref interruptFlag, ref stopFlag, ref restartFlag);

                // Restarts the internal state.
                status = 0;

                // Returns the solution cost.
                return Optimum;
            }
            catch (System.ArithmeticException e)
            {
                status = 0;
                Console.WriteLine(bb.Messages.BB(), e.ToString());
                return ErrorArithmetic;
            }
            catch (Exception e)
            {
                status = 0;
                Console.WriteLine(bb.Messages.ad(), e.ToString());
                return ErrorException;
            }
        }

        /// <summary>
        /// Gets the object state (free or used by a thread).
        /// </summary>
        /// <returns>Returns the status of the object.
        /// 0 = Object free.
        /// 1 = Object in use (used by a thread).</returns>
        public byte Status
        {
            get { return status; }
        }

        /// <summary>
        /// This method is another way to call the object for running an instance.
        /// In essence, it behaves like the "Start" method.
        /// With this method, it is possible to run an instance several times,
        /// one run after another, without having to check if the object has already
        /// executed the "Start" method.
        /// </summary>
        /// <param name="I">Number of items to be packed in bins.</param>
        /// <param name="L">Capacity of the bins.</param>
        /// <param name="C">Array of item sizes.</param>
        /// <param name="N">Number of used bins.</param>
        /// <param name="P">Array of bin numbers.</param>
        /// <param name="D">Array of the free space left in each used bin.</param>
        /// <param name="GO">Interruption flag.</param>
        /// <param name="IC">Stop flag.</param>
        /// <param name="EV">Restart flag.</param>
        /// <returns>Returns the solution cost.</returns>
        public double Solve(ref int I, ref double L, double[] C, ref int N, int[] P, double[] D, ref byte GO, ref byte IC, ref byte EV)
        {
            // P and D must hold at least maxDimension elements, or this throws
            // IndexOutOfRangeException. Unlike Start, nothing is validated and status is not
            // touched.
            for (int i = 0; i < maxDimension; i++)
            {
                P[i] = -1;
                D[i] = -1.0;
            }
            Optimum = this.RunSegmented(ref I, ref L, C, ref N, P, D, ref GO, ref IC, ref EV);

            // Returns the solution cost.
            return Optimum;
        }
    }
}
