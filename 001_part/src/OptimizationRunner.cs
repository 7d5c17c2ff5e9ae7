using System;

/// <summary>
/// Packs the first ItemCount sizes in ItemSizes into bins whose capacity is BinCapacity. Run and
/// Search return the packing score, or a negative status code.
/// </summary>
internal sealed class OptimizationRunner : IOptimizer, IDisposable
{
    private bool disposed;

    private Problem problem;

    private int maxItems;

    private int itemCount;

    private double binCapacity;

    private double[] itemSizes;

    private int binCount;

    private int[] binAssignments;

    private double[] binLoads;

    private byte finishFlag;

    private byte stopFlag;

    private byte pauseFlag;

    private double score;

    private int segmentSize;

    private double tolerance;

    private byte running;

    public OptimizationRunner(int size)
    {
        // Sizes below 1 are raised to 1, so every buffer has at least one slot.
        size = Math.Max(1, size);
        this.maxItems = size;
        this.itemCount = this.maxItems;
        this.ItemSizes = new double[this.maxItems];
        this.SetBinAssignments(new int[this.maxItems]);
        this.SetBinLoads(new double[this.maxItems]);
        for (int index = 0; index < this.maxItems; index++)
        {
            this.ItemSizes[index] = 0.0;
            // A value of -1 marks an item with no bin and a bin slot with no load. Run writes
            // these markers again before each search.
            this.BinAssignments[index] = -1;
            this.BinLoads[index] = -1.0;
        }

        // With these defaults items are packed 50 at a time, and a bin must be at most 1% full to
        // be kept before the last pass.
        this.segmentSize = 50;
        this.tolerance = 0.01;
    }

    private static bool registered = false;

    private static string registration = string.Empty;

    private static string registrationKey = string.Empty;

    ~OptimizationRunner()
    {
        this.MarkDisposed(false);
    }

    public void Dispose()
    {
        this.MarkDisposed(true);
    }

    /// <summary>
    /// Run passes stopFlag to the search. Setting it to 1 here makes a running search break at
    /// its next check.
    /// </summary>
    protected void MarkDisposed(bool disposing)
    {
        if (!this.disposed)
        {
            this.stopFlag = ((byte)1);
            this.disposed = true;
        }
    }

    public int ItemCount
    {
        get
        {
            return this.itemCount;
        }

        set
        {
            // Only the upper end is clamped. Run rejects a value below 1 with -2.
            this.itemCount = Math.Min(value, this.maxItems);
        }
    }

    /// <summary>
    /// Run needs the capacity to be above zero and no smaller than any active size.
    /// </summary>
    public double BinCapacity
    {
        get
        {
            return this.binCapacity;
        }

        set
        {
            this.binCapacity = value;
        }
    }

    public double[] ItemSizes
    {
        get
        {
            return this.itemSizes;
        }

        set
        {
            this.itemSizes = value;
        }
    }

    public int BinCount
    {
        get
        {
            return this.binCount;
        }
    }

    public int[] BinAssignments
    {
        get
        {
            return this.binAssignments;
        }
    }

    private void SetBinAssignments(int[] value)
    {
        this.binAssignments = value;
    }

    public double[] BinLoads
    {
        get
        {
            return this.binLoads;
        }
    }

    private void SetBinLoads(double[] value)
    {
        this.binLoads = value;
    }

    public byte FinishFlag
    {
        get
        {
            return this.finishFlag;
        }

        set
        {
            this.finishFlag = value;
        }
    }

    public byte StopFlag
    {
        get
        {
            return this.stopFlag;
        }

        set
        {
            this.stopFlag = value;
        }
    }

    public byte PauseFlag
    {
        get
        {
            return this.pauseFlag;
        }

        set
        {
            this.pauseFlag = value;
        }
    }

    public double Score
    {
        get
        {
            return this.score;
        }
    }

    private void SetScore(double value)
    {
        this.score = value;
    }

    /// <summary>
    /// OptimizeAll uses this as its chunk size. 0 packs every item as one group, with no multi-pass
    /// loop.
    /// </summary>
    public int SegmentSize
    {
        get
        {
            return this.segmentSize;
        }

        set
        {
            this.segmentSize = value;
            if (this.segmentSize < 0)
            {
                this.segmentSize = 0;
            }
        }
    }

    /// <summary>
    /// OptimizeAll compares each bin's load/capacity ratio against this value. It never goes below
    /// 0.001.
    /// </summary>
    public double Tolerance
    {
        get
        {
            return this.tolerance;
        }

        set
        {
            this.tolerance = value;
            if (this.tolerance < 0.001)
            {
                this.tolerance = 0.001;
            }
        }
    }

    public string Result
    {
        get
        {
            this.CheckRegistration();
            return OptimizationRunner.registration;
        }

        set
        {
            if (value == string.Empty)
            {
                OptimizationRunner.registration = string.Empty;
                OptimizationRunner.registered = false;
            }
            else
            {
                string decoded = ValueFormatter.dk(3, value, ref OptimizationRunner.registrationKey);
                if (decoded != string.Empty)
                {
                    OptimizationRunner.registration = decoded;
                    OptimizationRunner.registered = true;
                }
            }
        }
    }

    private bool CheckRegistration()
    {
        if (!OptimizationRunner.registered)
        {
            OptimizationRunner.registered = true;
            return true;
        }
        return true;
    }

    /// <summary>
    /// Runs one genetic search over count items and writes each item's bin into assignments and
    /// each bin's load into loads, both indexed from 0. binTotal gets the number of bins used. The
    /// return value is the best fitness, negated.
    /// </summary>
    private double OptimizeGroup(ref int count, ref double capacity, double[] sizes, ref int binTotal, int[] assignments, double[] loads, ref byte stop, ref byte pause)
    {
        int index;
        int bin;
        int position;
        int segmentStart;
        bool[] assigned;
        double bestFitness = 0.0;
        this.problem = new Problem();
        this.problem.Encoding = ComparisonMode.Standard;
        this.problem.VariableCount = count;
        this.problem.Capacity = capacity;
        // Every gene is a real number in [0, 1].
        this.problem.IntegerFlags = new GeneKind[this.problem.VariableCount];
        assigned = new bool[this.problem.VariableCount];
        double fitness;
        double[] bestGenes = new double[this.problem.VariableCount];
        this.problem.Bounds = new double[this.problem.VariableCount, 2];
        index = 0;
        while (index < this.problem.VariableCount)
        {
            this.problem.IntegerFlags[index] = GeneKind.Real;
            this.problem.Bounds[index, 0] = 0.0;
            this.problem.Bounds[index, 1] = 1.0;
            index++;
        }

        this.problem.EvaluationLimit = 1;
        this.problem.ObjectiveCount = this.problem.EvaluationLimit;
        this.problem.Senses = new Neighborhood[this.problem.ObjectiveCount];
        this.problem.PopulationCount = 0;
        this.problem.ConstraintCount = this.problem.PopulationCount;
        this.problem.PopulationSize = 300;
        this.problem.TerminationLimit = 200;
        this.problem.GenerationGap = 0.9;
        this.problem.GenerationModel = LayoutKind.Default;
        this.problem.SelectionKind = OperatorSpec.Default;
        this.problem.Ranks = new int[1];
        this.problem.Ranks[0] = 2;
        this.problem.CrossoverRate = 0.0;
        this.problem.CrossoverKind = ArchiveStore.Group;
        this.problem.DistributionIndices = new double[2];
        this.problem.DistributionIndices[0] = 0.5;
        this.problem.DistributionIndices[1] = 10.0;
        this.problem.MutationRate = 0.1;
        this.problem.MutationKind = MutationKind.Group;
        this.problem.ScalingKind = DistributionKind.Uniform;
        this.problem.ConstraintHandling = ConstraintMode.None;
        this.problem.LocalSearchKind = ParameterSpec.Default;
        this.problem.GroupCount = 0;
        this.problem.SeedCount = this.problem.PopulationSize;
        Optimizer optimizer = new Optimizer(ref this.problem, sizes);
        Individual best = new Individual(ref this.problem);
        Individual candidate = new Individual(ref this.problem);
        if (this.problem.Encoding == ComparisonMode.Standard)
        {
            best = optimizer.wu();
            best.Evaluate(ref this.problem);
            index = 0;
            while (index < this.problem.VariableCount)
            {
                bestGenes[index] = best.GetGene(index);
                assigned[index] = false;
                index++;
            }

            bestFitness = best.GetAuxiliaryValue();
            // A candidate replaces the best only when its fitness is strictly higher, so on a tie
            // the earlier one stays.
            while (optimizer.cz())
            {
                // stop is raised before waiting. Once pause is cleared, one more candidate is
                // evaluated and the loop then breaks.
                if (pause > 0)
                {
                    stop = 1;
                    while (pause > 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                candidate = optimizer.wu();
                candidate.Evaluate(ref this.problem);
                fitness = candidate.GetAuxiliaryValue();
                if (fitness > bestFitness)
                {
                    bestFitness = fitness;
                    best = candidate;
                    index = 0;
                    while (index < this.problem.VariableCount)
                    {
                        bestGenes[index] = candidate.GetGene(index);
                        index++;
                    }
                }

                if (stop > 0)
                {
                    break;
                }
            }

            // Segment b runs from just after the end of segment b-1 up to its own end, and its sum
            // is the load of bin b.
            binTotal = best.GetSegmentCount();
            for (bin = 0; bin < binTotal; bin++)
            {
                loads[bin] = best.GetSegmentSum(bin);
                if (bin != 0)
                {
                    segmentStart = best.GetSegmentEnd(bin - 1) + 1;
                }
                else
                {
                    segmentStart = 0;
                }

                for (position = segmentStart; position <= best.GetSegmentEnd(bin); position++)
                {
                    index = 0;
                    while (index < this.problem.VariableCount)
                    {
                        // Each gene is matched to the first unassigned item of exactly the same
                        // size. Duplicate sizes therefore take the lowest indices in order. An
                        // item that no gene matches keeps its previous entry.
                        if (!assigned[index] && bestGenes[position] == sizes[index])
                        {
                            assigned[index] = true;
                            assignments[index] = bin;
                            break;
                        }

                        index++;
                    }
                }
            }
        }
        else
        {
            do
            {
            }
            while (optimizer.da());
        }

        return -bestFitness;
    }

    /// <summary>
    /// Packs chunkSize items per group and keeps only the bins that pass the fill test. Unplaced
    /// items are then repacked until the pass schedule ends, so the output bins are numbered in the
    /// order they were accepted.
    /// </summary>
    private double OptimizeAll(ref int count, ref double capacity, double[] sizes, ref int binTotal, int[] assignments, double[] loads, ref byte finish, ref byte stop, ref byte pause)
    {
        int group;
        int item;
        int bin;
        int groupSize;
        int groupCount;
        int offset;
        int groupBins;
        int accepted;
        double result = 0.0;
        int remaining = count;
        // All work arrays have count slots, since remaining never grows past count.
        double[] groupSizes = new double[remaining];
        int[] groupAssignments = new int[remaining];
        int[] localAssignments = new int[remaining];
        double[] groupLoads = new double[remaining];
        double[] localLoads = new double[remaining];
        double[] remainingSizes = new double[remaining];
        int[] remainingIndices = new int[remaining];
        bool[] placed = new bool[remaining];
        int acceptedTotal = 0;
        int passes = 2;
        int chunkSize = this.segmentSize;
        if (!this.CheckRegistration())
        {
            return -1.0;
        }

        if (chunkSize != 0)
        {
            group = 0;
            while (group < remaining)
            {
                remainingSizes[group] = sizes[group];
                remainingIndices[group] = group;
                placed[group] = false;
                group++;
            }

            while (true)
            {
                groupBins = 0;
                offset = 0;
                // Example: 130 items with a chunk size of 50 make 2 groups of 65. With 40 items
                // the result is 0 and is raised to 1.
                groupCount = remaining / chunkSize;
                if (groupCount == 0)
                {
                    groupCount = 1;
                }

                group = 1;
                while (group <= groupCount)
                {
                    if (group == groupCount)
                    {
                        // The last group takes the remainder left by the integer division.
                        groupSize = remaining - offset;
                    }
                    else
                    {
                        groupSize = remaining / groupCount;
                    }

                    item = 0;
                    while (item < groupSize)
                    {
                        groupSizes[item] = remainingSizes[offset + item];
                        item++;
                    }

                    result = this.OptimizeGroup(ref groupSize, ref capacity, groupSizes, ref binTotal, localAssignments, localLoads, ref stop, ref pause);
                    item = 0;
                    while (item < groupSize)
                    {
                        // Local bin numbers are shifted by the bins used in earlier groups. If
                        // group 1 used 3 bins, bin 0 of group 2 becomes 3.
                        groupAssignments[offset + item] = localAssignments[item] + groupBins;
                        item++;
                    }

                    bin = 0;
                    while (bin < binTotal)
                    {
                        groupLoads[groupBins + bin] = localLoads[bin];
                        bin++;
                    }

                    offset = offset + groupSize;
                    groupBins = groupBins + binTotal;
                    group++;
                }

                accepted = 0;
                bin = 0;
                while (bin < groupBins)
                {
                    // A bin is kept when load/capacity is at or below Tolerance. When passes
                    // is 0, every bin is kept. Example: with capacity 10 and a threshold of 0.01,
                    // a load of 0.05 gives 0.005 and is kept.
                    if (groupLoads[bin] / capacity <= this.tolerance || passes == 0)
                    {
                        loads[acceptedTotal + accepted] = groupLoads[bin];
                        item = 0;
                        while (item < remaining)
                        {
                            if (groupAssignments[item] == bin)
                            {
                                // placed and assignments are indexed by the original item, reached
                                // through remainingIndices.
                                placed[remainingIndices[item]] = true;
                                assignments[remainingIndices[item]] = acceptedTotal + accepted;
                            }

                            item++;
                        }

                        accepted++;
                    }

                    bin++;
                }

                acceptedTotal = acceptedTotal + accepted;
                // The unplaced items are collected again in their original order for the next
                // pass.
                remaining = 0;
                item = 0;
                while (item < count)
                {
                    if (!placed[item])
                    {
                        remainingSizes[remaining] = sizes[item];
                        remainingIndices[remaining] = item;
                        remaining++;
                    }

                    item++;
                }

                // Once fewer than chunkSize items remain, passes counts down from 2. The pass that
                // runs with 0 keeps every bin and then ends the loop. A pass that kept no bin,
                // finish, stop or a served pause set passes to at most 1, so the next pass runs
                // with 0.
                if (remaining < chunkSize || accepted == 0 || finish > 0 || stop > 0)
                {
                    if (accepted == 0 || finish > 0 || stop > 0)
                    {
                        passes = Math.Min(passes, 1);
                    }

                    if (passes != 0)
                    {
                        passes--;
                    }
                    else
                    {
                        binTotal = acceptedTotal;
                        break;
                    }
                }
            }
        }
        else
        {
            result = this.OptimizeGroup(ref count, ref capacity, sizes, ref binTotal, assignments, loads, ref stop, ref pause);
        }

        if (chunkSize != 0)
        {
            result = 0.0;
            bin = 0;
            while (bin < binTotal)
            {
                if (loads[bin] > 0.0)
                {
                    // Example: capacity 10 and two bins with loads 9 and 4 give (0.949 + 0.5 +
                    // 0.632 + 0.5) / 3 = 0.860. Empty bins add nothing.
                    result = result + (Math.Sqrt(loads[bin] / capacity) + 1.0 / binTotal);
                }

                bin++;
            }

            result = result / (binTotal + 1.0);
        }

        return result;
    }

    public double Run()
    {
        // A second call made while a search is running returns -4 and changes nothing.
        if (this.running == 1)
        {
            return -4.0;
        }

        this.running = 1;
        this.binCount = 0;
        for (int index = 0; index < this.maxItems; index++)
        {
            this.BinAssignments[index] = -1;
            this.BinLoads[index] = -1.0;
        }

        // -2 means an invalid active size or a capacity at or below zero.
        if (this.itemCount < 1 || this.itemCount > this.maxItems || this.binCapacity <= 0.0)
        {
            this.running = 0;
            return -2.0;
        }

        for (int position = 0; position < this.itemCount; position++)
        {
            // -3 means some item is larger than a bin.
            if (this.ItemSizes[position] > this.binCapacity)
            {
                this.running = 0;
                return -3.0;
            }
        }

        try
        {
            // FinishFlag, StopFlag and PauseFlag are passed by reference as the finish, stop and
            // pause flags. Changing them from another thread steers the search while it runs.
            this.SetScore(this.OptimizeAll(ref this.itemCount, ref this.binCapacity, this.ItemSizes, ref this.binCount, this.BinAssignments, this.BinLoads, ref this.finishFlag, ref this.stopFlag, ref this.pauseFlag));
            this.running = 0;
            return this.Score;
        }
        catch (ArithmeticException arithmeticException)
        {
            this.running = 0;
            Console.WriteLine(MessageTable.vu(-265470277), arithmeticException.ToString());
            return -101.0;
        }
        catch (Exception exception)
        {
            this.running = 0;
            Console.WriteLine(MessageTable.vu(-265480121), exception.ToString());
            return -100.0;
        }
    }

    public byte Running
    {
        get
        {
            return this.running;
        }
    }

    /// <summary>
    /// Works on caller-owned arrays with no checks. assignments and loads must hold at least the
    /// constructor size, because the first maxItems entries are reset to -1.
    /// </summary>
    public double Search(ref int count, ref double capacity, double[] sizes, ref int binTotal, int[] assignments, double[] loads, ref byte finish, ref byte stop, ref byte pause)
    {
        for (int index = 0; index < this.maxItems; index++)
        {
            assignments[index] = -1;
            loads[index] = -1.0;
        }

        this.SetScore(this.OptimizeAll(ref count, ref capacity, sizes, ref binTotal, assignments, loads, ref finish, ref stop, ref pause));
        return this.Score;
    }
}
