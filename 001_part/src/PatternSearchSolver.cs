/* NX-ECO */

using System;
using System.Management;
using System.Windows.Forms;

/// <summary>
/// Pattern search solver that keeps one slot per parameter in parallel arrays, all of length
/// capacity. Run runs the search on these arrays. Optimize runs it on arrays and a
/// callback that the caller supplies.
/// </summary>
internal sealed class PatternSearchSolver : IIndexedWorker, IDisposable, IBatchItem
{
        private bool disposed;
        /// <summary>
        /// Length of every per-parameter array, fixed at construction and at least 1.
        /// </summary>
        private int capacity;
        /// <summary>
        /// Number of leading slots the search walks; Run passes it as NumberOfParameters, so slots
        /// from activeCount up to capacity are clamped by Run but never searched.
        /// </summary>
        private int activeCount;
        private int offset;
        /// <summary>
        /// Current point of the search. EcoliAlgorithm writes each trial value here before calling
        /// the objective, so the objective sees the point under test through Values, and after a
        /// successful run it holds the best point.
        /// </summary>
        private double[] values;
        /// <summary>
        /// Run clamps values into [lower, upper] before searching, and the walks, scans and random
        /// starts only try values inside this range.
        /// </summary>
        private double[] lowerBounds;
        private double[] upperBounds;
        /// <summary>
        /// Base step per parameter. A run overwrites entries with the scaled step of each level; a
        /// completed level loop ends on the base step again, but a run stopped early can leave a
        /// scaled step here.
        /// </summary>
        private double[] increments;
        /// <summary>
        /// Non-zero makes step levels grow geometrically by the step factor, zero makes them grow
        /// linearly; the default is 1.
        /// </summary>
        private Byte[] logarithmicSteps;
        /// <summary>
        /// Ratio between neighbouring step levels; the search raises any value below 2 to 2 and
        /// writes it back here.
        /// </summary>
        private double[] stepFactors;
        /// <summary>
        /// Zero or negative: level counts come from stepLevels and levelsPerPass, and a negative
        /// value also caps the coarsest step at factor^(-limit) times the base. Positive: levels
        /// are computed so the coarsest step is at most about range/limit, e.g. range 100, base 1,
        /// limit 2 allows steps up to 50.
        /// </summary>
        private int[] stepLimits;
        /// <summary>
        /// Number of levels above the base step; read when stepLimits is zero or less and
        /// overwritten with the computed count when it is positive.
        /// </summary>
        private int[] stepLevels;
        /// <summary>
        /// Levels dropped per round (at least 1); set to 1 by the search when stepLimits is
        /// positive.
        /// </summary>
        private int[] levelsPerPass;
        /// <summary>
        /// Non-zero marks a parameter as searched; a zero entry keeps its start value through every
        /// pass, since random starts also require this flag.
        /// </summary>
        private Byte[] enabled;
        /// <summary>
        /// Non-zero makes the search scan the whole range at the current step instead of walking
        /// out from the current value.
        /// </summary>
        private Byte[] discrete;
        /// <summary>
        /// Receives the best point when a run ends; Run seeds it with the clamped start values.
        /// </summary>
        private double[] bestValues;
        /// <summary>
        /// Objective value at the best point, refreshed only after a run that returns 0.
        /// </summary>
        private double bestCost;
        /// <summary>
        /// Non-zero lets restarts draw a random start for an enabled parameter; any non-zero entry,
        /// enabled or not, turns restarts on when maxRestarts is above zero.
        /// </summary>
        private Byte[] randomStart;
        /// <summary>
        /// Passed by Run as the search's Restart flag, not as a stop request.
        /// </summary>
        private Byte stopped;
        /// <summary>
        /// Passed by Run as the search's Stop flag; Dispose sets it to 1.
        /// </summary>
        private Byte cancelled;
        /// <summary>
        /// Passed by Run as the search's Pause flag.
        /// </summary>
        private Byte paused;
        /// <summary>
        /// Called through Evaluate with this solver as argument; Run refuses to start without it.
        /// </summary>
        private ObjectiveFunction objective;
        /// <summary>
        /// Picks the per-parameter move: Newton, FirstImprovement or Standard; any mode other than
        /// Standard also disables discrete scans.
        /// </summary>
        private SearchMode mode;
        /// <summary>
        /// Extra random-restart passes; the setter keeps it at zero or more.
        /// </summary>
        private int maxRestarts;
        /// <summary>
        /// 1 while Run or Optimize is inside the search; both return -4 instead of starting a
        /// second search on the same instance.
        /// </summary>
        private Byte running;
        /// <summary>
        /// Passed by Run as Maximise: non-zero maximises the objective, zero minimises it, and the
        /// default 1 maximises.
        /// </summary>
        private Byte phase = 1;

        /// <summary>
        /// Allocates every per-parameter array at capacity and fills the defaults: zero values,
        /// bounds and increments, geometric steps with factor 2, no extra levels, one level per
        /// pass, every parameter enabled, and none discrete or random-start.
        /// </summary>
        public PatternSearchSolver(int costSize)
        {
                // A size of zero or less still yields one slot, so every array has at least one
                // entry.
                costSize = Math.Max(1, costSize);
                capacity = costSize;
                activeCount = capacity;
                values = new double[capacity];
                lowerBounds = new double[capacity];
                upperBounds = new double[capacity];
                increments = new double[capacity];
                bestValues = new double[capacity];
                logarithmicSteps = new Byte[capacity];
                stepFactors = new double[capacity];
                stepLimits = new int[capacity];
                stepLevels = new int[capacity];
                levelsPerPass = new int[capacity];
                enabled = new Byte[capacity];
                discrete = new Byte[capacity];
                randomStart = new Byte[capacity];

                for (Int32 i = 0; i < capacity; i++)
                {
                        values[i] = 0;
                        lowerBounds[i] = 0;
                        upperBounds[i] = 0;
                        increments[i] = 0;
                        logarithmicSteps[i] = 1;
                        stepFactors[i] = 2.0;
                        stepLimits[i] = 0;
                        stepLevels[i] = 0;
                        levelsPerPass[i] = 1;
                        enabled[i] = 1;
                        discrete[i] = 0;
                        bestValues[i] = 0;
                        randomStart[i] = 0;
                }
        }

        /// <summary>
        /// These five fields are static, so Title and Description are shared by every instance;
        /// setting either one on one solver changes it for all of them.
        /// </summary>
        private static bool titleSet = false;
        private static bool descriptionSet = false;
        private static String title = String.Empty;
        private static String description = String.Empty;
        /// <summary>
        /// Passed by ref to ValueFormatter.dk from both setters, so the Title and Description calls
        /// share and update one state string.
        /// </summary>
        private static String formatState = String.Empty;

        //
        // Summary: Searches the bounded parameter space for the best value of the
        //          cost function
        // Parameters:
        //   Maximise:
        //     Non-zero to maximise the cost function, zero to minimise it
        //
        //   NumberOfParameters:
        //     An integer indicating the number of control parameters
        //
        //   CostIn:
        //     An array of doubles representing the control parameters to which the algorithm
        //     should start searching from
        //
        //   MinValue:
        //     An array of doubles representing the lower limits for the control parameters
        //
        //   MaxValue:
        //     An array of doubles representing the upper limits for the control parameters
        //
        //   Increment:
        //     An array of doubles representing the parameter search granularity for the
        //     control parameters
        //
        //   Active:
        //     Flags which indicate which control parameters take part in the search
        //
        //   Discrete:
        //     Flags which indicate which control parameters are scanned over their whole range
        //
        //   BestCost:
        //     Receives the best values found for the control parameters
        //
        //   RandomStart:
        //     Flags which indicate which control parameters get random start values on restarts
        //
        //   Restart:
        //     A flag that keeps a random restart going while it is set
        //
        //   Stop:
        //     A flag indicating that the algorithm should abandon the optimisation
        //
        //   Pause:
        //     A flag indicating that the algorithm should pause optimisation
        //
        //   Delegate:
        //     A reference to the function that will perform the cost function evaluation
        //
        //   option:
        //     The search mode
        //
        //   RestoreFactor:
        //     The number of random restarts
        //
        // Returns: An integer performance index
        //             0     : Optimisation successful
        //             < 0   : Optimisation unsuccessful
        //           If Successful:
        //             BestCost and CostIn are updated with the best values for each of the control variables
        private Int32 EcoliAlgorithm(ref Byte Maximise, ref Int32 NumberOfParameters, double[] CostIn, double[] MinValue, double[] MaxValue, double[] Increment, Byte[] Active, Byte[] Discrete, double[] BestCost, Byte[] RandomStart, ref Byte Restart, ref Byte Stop, ref Byte Pause, EvaluationCallback Delegate, SearchMode option, int RestoreFactor)
        {
                // Draws come from Random.Next(0, 32767), which gives 0 to 32766. The grid formula
                // takes that modulo the number of grid points: range 0..10 with increment 2 has 6
                // points, so a draw maps to one of 0, 2, ..., 10. The continuous formula scales
                // the draw by range/32767 above Min.
                int BigValue = 32767;
                Random RandomNumber = new Random();
                int Sign;

                double[] OriginalCost = new double[NumberOfParameters];
                // Levels still to visit plus Count; each round uses the exponent ListLength -
                // Count and then subtracts Count.
                int[] ListLength = new int[NumberOfParameters];
                // Levels consumed per round, taken from levelsPerPass or set to 1.
                int[] Count = new int[NumberOfParameters];
                double[] OriginalIncrement = new double[NumberOfParameters];
                bool reawalk;
                double StartValue, TrialValue, BestOption0Data, BestOption1Data;
                double CostData = 0.0;
                double[] Cost = new double[2];
                // Row 0 is the accepted point of the current pass and row 1 the best point over
                // all passes; Cost[0] and Cost[1] hold the matching costs.
                double[,] SearchData = new double[2, NumberOfParameters];
                double Criterion, BestOption0, BestOption1;
                bool Search1Pending, Search2Pending;
                // true tries increasing values first. Each parameter's flag follows the direction
                // that last improved and is set to true only once per call, so it carries over
                // between passes.
                bool[] ForwardSearch = new bool[NumberOfParameters];
                // Any mode other than Standard clears Discrete for enabled parameters. The array
                // belongs to the caller, so through Run this clears the solver's own discrete
                // flags for good.
                if (option != SearchMode.Standard)
                {
                        for (int i = 0; i < NumberOfParameters; i++)
                        {
                                if (Active[i] != 0)
                                {
                                        Discrete[i] = 0;
                                }
                        }
                }

                // 1 for max, otherwise min
                if (Maximise != 0)
                {
                        // Multiplying by Sign turns every comparison into greater is better: when
                        // minimising, Sign is -1 and cost 3 beats cost 5 because -3 > -5.
                        Sign = 1;
                }
                else
                {
                        Sign = -1;
                }

                // Store current costs
                for (int i = 0; i < NumberOfParameters; i++)
                {
                        // Snapshot of the start point; each pass copies it back into CostIn first,
                        // so every pass starts from the caller's values except where a random
                        // start is drawn.
                        OriginalCost[i] = CostIn[i];
                        ForwardSearch[i] = true;
                }

                // Random restarts only apply when some parameter asks for a random start
                bool AboveMinHits = false;
                // The outer loop runs HitsMinIndex + 1 passes: RestoreFactor 3 with at least one
                // RandomStart flag gives passes 0 to 3, while no flags, or RestoreFactor 0 or
                // less, give a single pass.
                Int32 HitsMinIndex = RestoreFactor;
                if (HitsMinIndex > 0)
                {
                        for (int i = 0; i < NumberOfParameters; i++)
                        {
                                if (RandomStart[i] != 0)
                                {
                                        AboveMinHits = true;
                                        break;
                                }
                        }
                        if (AboveMinHits == false)
                        {
                                HitsMinIndex = 0;
                        }
                }

                // Each pass is a full level-by-level search from a start point; passes after the
                // first start from random values, and the best pass result is kept in row 1.
                for (Int32 HitsIndex = 0; HitsIndex <= HitsMinIndex; HitsIndex++)
                {
                        for (int i = 0; i < NumberOfParameters; i++)
                        {
                                CostIn[i] = OriginalCost[i];
                        }

                        if (AboveMinHits == true)
                        {
                                // The objective is expected to clear Restart to accept the current
                                // start point; until it does, new random starts are drawn and
                                // evaluated.
                                Restart = 1;
                                if (HitsIndex == 0)
                                {
                                        // The first pass first tries the caller's start point. If
                                        // the objective leaves Restart set, that point is
                                        // rejected, one pass is dropped from the count and random
                                        // starts are drawn instead.
                                        CostData = Delegate();
                                        if (Restart != 0)
                                        {
                                                HitsMinIndex -= 1;
                                        }
                                }

                                // The loop ends only when the objective clears Restart or Stop
                                // becomes non-zero; each round draws new values for enabled
                                // random-start parameters and evaluates them.
                                while (Restart != 0)
                                {
                                        if (Stop != 0)
                                        {
                                                break;
                                        }

                                        if (Pause != 0)
                                        {
                                                // Pausing also sets Stop, so once Pause is cleared
                                                // the next Stop check ends the run with the best
                                                // point so far.
                                                Stop = 1;
                                                while (Pause != 0)
                                                {
                                                        System.Threading.Thread.Sleep(1000);
                                                }
                                        }

                                        // Compute random start values for the inputs
                                        for (int i = 0; i < NumberOfParameters; i++)
                                        {
                                                if (RandomStart[i] != 0 && Active[i] != 0)
                                                {
                                                        // An increment with no fractional part, such as 2,
                                                        // draws from the grid Min, Min + Increment, ... up
                                                        // to Max; a fractional one such as 0.5 draws a
                                                        // continuous value instead.
                                                        if ((int)Increment[i] == Increment[i])
                                                        {
                                                                CostIn[i] = (int)(RandomNumber.Next(0, BigValue) % (int)((MaxValue[i] - MinValue[i]) / Increment[i] + 1.0)) * Increment[i] + MinValue[i];
                                                        }
                                                        else
                                                        {
                                                                CostIn[i] = (MaxValue[i] - MinValue[i]) * RandomNumber.Next(0, BigValue) / BigValue + MinValue[i];
                                                        }
                                                }
                                        }

                                        // Calculate criterion value
                                        CostData = Delegate();
                                }
                        }
                        else
                        {
                                // Without random restarts every pass evaluates the caller's start
                                // point as it is.
                                CostData = Delegate();
                        }

                        // A stop before the search of this pass begins: in the first pass the
                        // current point becomes the result, and in later passes the best point of
                        // earlier passes is returned.
                        if (Stop != 0)
                        {
                                if (HitsIndex == 0)
                                {
                                        if (AboveMinHits && Restart != 0)
                                        {
                                                // -5 means the stop came before the objective
                                                // accepted any start point.
                                                return -5;
                                        }
                                        for (int i = 0; i < NumberOfParameters; i++)
                                        {
                                                BestCost[i] = CostIn[i];
                                        }
                                        return 0;
                                }
                                for (int i = 0; i < NumberOfParameters; i++)
                                {
                                        BestCost[i] = SearchData[1, i];
                                        CostIn[i] = BestCost[i];
                                }
                                return 0;
                        }

                        // The start point of this pass becomes its accepted point.
                        for (int i = 0; i < NumberOfParameters; i++)
                        {
                                SearchData[0, i] = CostIn[i];
                        }

                        // Only the first pass seeds the best-over-passes record; later passes
                        // compete with it when their level loop ends.
                        if (HitsIndex == 0)
                        {
                                Cost[1] = CostData;
                                for (int i = 0; i < NumberOfParameters; i++)
                                {
                                        SearchData[1, i] = SearchData[0, i];
                                }
                        }

                        // Builds each enabled parameter's step levels for this pass; disabled
                        // parameters keep ListLength 0 and are skipped in every round.
                        for (int i = 0; i < NumberOfParameters; i++)
                        {
                                if (Active[i] != 0)
                                {
                                        // Factors below 2 are raised to 2, which keeps each level
                                        // at least twice the next finer one.
                                        stepFactors[i] = Math.Max(2.0, stepFactors[i]);
                                        // Explicit level counts: stepLevels 3, levelsPerPass 1 and
                                        // factor 2 give ListLength 3 + 1 = 4, so the rounds use 8,
                                        // 4, 2 and then 1 times the base step.
                                        if (stepLimits[i] <= 0)
                                        {
                                                stepLevels[i] = Math.Max(0, stepLevels[i]);
                                                ListLength[i] = stepLevels[i];
                                                levelsPerPass[i] = Math.Max(1, levelsPerPass[i]);
                                                Count[i] = levelsPerPass[i];
                                        }
                                        else
                                        {
                                                // Computed level counts. Geometric: range 100, limit
                                                // 2, base 1, factor 2 gives log2(50) = 5.6,
                                                // truncated to 5, so the steps are 32, 16, 8, 4, 2
                                                // and 1. Linear: the same numbers give 100 / 2 / 1 =
                                                // 50 levels.
                                                if (logarithmicSteps[i] != 0)
                                                {
                                                        // Number of step levels when the step grows by the step factor
                                                        ListLength[i] = (int)Math.Log((MaxValue[i] - MinValue[i]) / stepLimits[i] / Increment[i], stepFactors[i]);
                                                }
                                                else
                                                {
                                                        // Number of step levels when the step grows linearly
                                                        ListLength[i] = (int)((MaxValue[i] - MinValue[i]) / stepLimits[i] / Increment[i]);
                                                }
                                                Count[i] = 1;
                                                ListLength[i] = Math.Max(0, ListLength[i]);
                                                // Written back so StepLevels and LevelsPerPass show
                                                // the counts this pass used.
                                                stepLevels[i] = ListLength[i];
                                                Count[i] = Math.Max(1, Count[i]);
                                                levelsPerPass[i] = Count[i];
                                        }

                                        // Base step that every level of this pass scales; later
                                        // passes read it again from Increment, which a completed
                                        // level loop leaves at the base step.
                                        OriginalIncrement[i] = Increment[i];
                                        // Adding Count makes the first round's exponent ListLength
                                        // - Count equal to the level count.
                                        ListLength[i] += Count[i];
                                }
                        }

                        // Runs one round per step level, coarse to fine, until a round leaves no
                        // enabled parameter with levels remaining.
                        reawalk = false;
                        while (!reawalk)
                        {
                                for (int i = 0; i < NumberOfParameters; i++)
                                {
                                        // A parameter with no levels left keeps its last step, the
                                        // base step, for the rest of the pass.
                                        if (Active[i] != 0 && ListLength[i] > 0)
                                        {
                                                // Clipping Count makes the last round land on
                                                // exponent 0: stepLevels 3 and levelsPerPass 2 give
                                                // ListLength 5, so the exponents are 3, then 1, then
                                                // Count is clipped to 1 and the exponent is 0, i.e.
                                                // 8, 2 and 1 times the base.
                                                if (ListLength[i] < Count[i])
                                                {
                                                        Count[i] = ListLength[i];
                                                }
                                                if (logarithmicSteps[i] != 0)
                                                {
                                                        // A negative stepLimits caps the coarsest level at
                                                        // factor^(-stepLimits). Example: limit -3, factor 2,
                                                        // 6 levels give steps of 8, 4, 2 and then 1 times
                                                        // the base. Setting ListLength to the cap plus Count
                                                        // makes the next round take the level below the cap.
                                                        if (stepLimits[i] < 0)
                                                        {
                                                                if (ListLength[i] - Count[i] <= -stepLimits[i])
                                                                {
                                                                        Increment[i] = OriginalIncrement[i] * Math.Pow(stepFactors[i], (ListLength[i] - Count[i]));
                                                                }
                                                                else
                                                                {
                                                                        Increment[i] = OriginalIncrement[i] * Math.Pow(stepFactors[i], (-stepLimits[i]));
                                                                        ListLength[i] = -stepLimits[i] + Count[i];
                                                                }
                                                        }
                                                        else
                                                        {
                                                                Increment[i] = OriginalIncrement[i] * Math.Pow(stepFactors[i], (ListLength[i] - Count[i]));
                                                        }
                                                }
                                                else if (ListLength[i] - Count[i] > 1)
                                                {
                                                        // Linear levels use the base step times the
                                                        // remaining level count; counts of 1 and 0 both use
                                                        // the base step, so 50 levels with Count 1 step
                                                        // through 50, 49, ..., 2 times the base and then the
                                                        // base twice.
                                                        Increment[i] = OriginalIncrement[i] * (ListLength[i] - Count[i]);
                                                }
                                                else
                                                {
                                                        Increment[i] = OriginalIncrement[i];
                                                }
                                                // Consumes this round's levels; a parameter that
                                                // reaches 0 drops out of later rounds of this pass.
                                                ListLength[i] -= Count[i];
                                        }
                                }

                                int Remaining;
                                // Looks for any enabled parameter with levels left. If there is
                                // none, this round is the last: its sweeps still run, and the
                                // level loop ends after them.
                                for (Remaining = 0; Remaining < NumberOfParameters; Remaining++)
                                {
                                        if (Active[Remaining] != 0 && ListLength[Remaining] > 0)
                                        {
                                                break;
                                        }
                                }
                                if (Remaining == NumberOfParameters)
                                {
                                        reawalk = true;
                                }

                                // Search through the hyper box with the current step sizes
                                Cost[0] = -Sign + CostData;
                                // Cost[0] starts one unit worse than CostData, so at least one
                                // sweep runs: minimising a cost of 10 sets Cost[0] to 11, and -10
                                // > -11. Sweeps repeat at the current steps while the last one
                                // improved CostData; a NaN cost fails the comparison and ends
                                // them.
                                while (Sign * CostData > Sign * Cost[0])
                                {
                                        Cost[0] = CostData;
                                        // A stop during the sweeps folds the current pass into the
                                        // best record if it is strictly better, then returns that
                                        // best point.
                                        if (Stop != 0)
                                        {
                                                if (Sign * Cost[0] > Sign * Cost[1])
                                                {
                                                        Cost[1] = Cost[0];
                                                        for (int i = 0; i < NumberOfParameters; i++)
                                                        {
                                                                SearchData[1, i] = SearchData[0, i];
                                                        }
                                                }

                                                for (int i = 0; i < NumberOfParameters; i++)
                                                {
                                                        BestCost[i] = SearchData[1, i];
                                                        CostIn[i] = BestCost[i];
                                                }
                                                return 0;
                                        }
                                        // One coordinate sweep: each parameter is moved in turn
                                        // with the others held at their accepted values, and an
                                        // accepted change stays in place before the next parameter
                                        // is tried.
                                        for (int i = 0; i < NumberOfParameters; i++)
                                        {
                                                if (Pause != 0)
                                                {
                                                        // As in the restart loop, pausing sets Stop, so the
                                                        // walks below break at their next check once Pause
                                                        // is cleared.
                                                        Stop = 1;
                                                        while (Pause != 0)
                                                        {
                                                                System.Threading.Thread.Sleep(1000);
                                                        }
                                                }
                                                if (Active[i] != 0)
                                                {
                                                        // The scan uses the current level's step, so coarse
                                                        // levels test fewer points: range 0..1 at step 0.25
                                                        // costs 5 objective calls. The best scanned value
                                                        // replaces the accepted one only if it is strictly
                                                        // better than CostData.
                                                        if (Discrete[i] != 0)
                                                        {
                                                                // scan the whole range in multiples of Increment
                                                                BestOption0 = CostData;
                                                                BestOption0Data = SearchData[0, i];
                                                                CostIn[i] = MinValue[i];
                                                                while (CostIn[i] <= MaxValue[i])
                                                                {
                                                                        if (Stop != 0)
                                                                        {
                                                                                break;
                                                                        }
                                                                        Criterion = Delegate();
                                                                        if (Sign * Criterion > Sign * BestOption0)
                                                                        {
                                                                                BestOption0 = Criterion;
                                                                                BestOption0Data = CostIn[i];
                                                                        }
                                                                        CostIn[i] += Increment[i];
                                                                }

                                                                if (Sign * BestOption0 > Sign * CostData)
                                                                {
                                                                        CostData = BestOption0;
                                                                        SearchData[0, i] = BestOption0Data;
                                                                }
                                                        }
                                                        else if (option == SearchMode.Newton)
                                                        {
                                                                int j, CostSubOption_Max;
                                                                double SecondDerivative, Step, FirstDerivative, Value, ValueUp;
                                                                // Newton settings: stop once a step is smaller than
                                                                // a tenth of the current step size, make at most 16
                                                                // iterations, and use h = 1e-6 for the finite
                                                                // differences.
                                                                double CostSubOption_Delta = Increment[i] / 10.0;
                                                                CostSubOption_Max = 16;
                                                                double CostSubOption_Tolerance = 0.000001;
                                                                Step = 0.0;
                                                                TrialValue = CostIn[i];
                                                                CostIn[i] = MinValue[i];
                                                                // The bounds are evaluated first so the result can
                                                                // fall back to Min or Max when the Newton point is
                                                                // worse.
                                                                BestOption0 = Delegate();
                                                                CostIn[i] = MaxValue[i];
                                                                BestOption1 = Delegate();

                                                                // Random start point within the limits
                                                                if ((int)Increment[i] == Increment[i])
                                                                {
                                                                        // The Newton iteration starts from a random point in
                                                                        // the range, drawn the same way as restart values,
                                                                        // not from the accepted value.
                                                                        CostIn[i] = (int)(RandomNumber.Next(0, BigValue) % (int)((MaxValue[i] - MinValue[i]) / Increment[i] + 1.0)) * Increment[i] + MinValue[i];
                                                                }
                                                                else
                                                                {
                                                                        CostIn[i] = (MaxValue[i] - MinValue[i]) * RandomNumber.Next(0, BigValue) / BigValue + MinValue[i];
                                                                }

                                                                for (j = 1; j <= CostSubOption_Max; j++)
                                                                {
                                                                        Value = Delegate();
                                                                        CostIn[i] = CostIn[i] + CostSubOption_Tolerance;
                                                                        ValueUp = Delegate();
                                                                        CostIn[i] = CostIn[i] + CostSubOption_Tolerance;
                                                                        double ValueUp2 = Delegate();
                                                                        // Forward differences from f(x), f(x+h) and f(x+2h):
                                                                        // f' is (f(x+h) - f(x)) / h and f'' is ((f(x+2h) -
                                                                        // f(x+h)) / h - f') / h. Value is reused for the
                                                                        // second difference, and x is moved back by 2h
                                                                        // before stepping.
                                                                        FirstDerivative = (ValueUp - Value) / CostSubOption_Tolerance;
                                                                        Value = (ValueUp2 - ValueUp) / CostSubOption_Tolerance;
                                                                        SecondDerivative = (Value - FirstDerivative) / CostSubOption_Tolerance;
                                                                        CostIn[i] = CostIn[i] - 2 * CostSubOption_Tolerance;
                                                                        if (SecondDerivative == 0.0)
                                                                        {
                                                                                // With a zero second derivative the previous step is
                                                                                // added back, undoing the last move; on the first
                                                                                // iteration Step is still 0, so x stays at the
                                                                                // random start.
                                                                                CostIn[i] = CostIn[i] + Step;
                                                                                break;
                                                                        }

                                                                        // Newton step: x moves to x - f'/f''. For f = (x -
                                                                        // 3)^2 at x = 1, f' is about -4 and f'' about 2, so
                                                                        // Step is -2 and x moves to 3.
                                                                        Step = FirstDerivative / SecondDerivative;
                                                                        // Check the result against a boundary condition
                                                                        if ((Step < 0.0 ? MaxValue[i] - (CostIn[i] - Step) : CostIn[i] - Step - MinValue[i]) < 0.0)
                                                                        {
                                                                                // A step that would leave [Min, Max] ends the
                                                                                // iteration with x left at the last point inside the
                                                                                // range.
                                                                                break;
                                                                        }

                                                                        CostIn[i] = CostIn[i] - Step;
                                                                        if ((Step < 0.0 ? -Step : Step) < CostSubOption_Delta)
                                                                        {
                                                                                // Converged: a step smaller than Increment/10 is
                                                                                // undone again, so x stays at the point reached
                                                                                // before that small step.
                                                                                CostIn[i] = CostIn[i] + Step;
                                                                                break;
                                                                        }
                                                                }
                                                                // The Newton point is compared with the two bounds:
                                                                // Min replaces it if better, then Max if better
                                                                // still.
                                                                Value = Delegate();

                                                                if (Sign * BestOption0 > Sign * Value)
                                                                {
                                                                        Value = BestOption0;
                                                                        CostIn[i] = MinValue[i];
                                                                }
                                                                if (Sign * BestOption1 > Sign * Value)
                                                                {
                                                                        Value = BestOption1;
                                                                        CostIn[i] = MaxValue[i];
                                                                }
                                                                // The best of the three is accepted only if strictly
                                                                // better than CostData; the inner loop also copies
                                                                // every enabled parameter's current value into row
                                                                // 0.
                                                                if (Sign * Value > Sign * CostData)
                                                                {
                                                                        CostData = Value;
                                                                        SearchData[0, i] = CostIn[i];
                                                                        for (j = 0; j < NumberOfParameters; j++)
                                                                        {
                                                                                if (Active[j] != 0)
                                                                                {
                                                                                        SearchData[0, j] = CostIn[j];
                                                                                }
                                                                        }
                                                                }
                                                                else
                                                                {
                                                                        // On rejection the value held before the Newton step
                                                                        // is restored.
                                                                        CostIn[i] = TrialValue;
                                                                }
                                                        }
                                                        else
                                                        {
                                                                // Standard Cost Minimisation Algorithm
                                                                StartValue = CostIn[i];
                                                                // BestOption1 tracks the best value walking up and
                                                                // BestOption0 walking down; both start at the
                                                                // accepted cost, so a walk only moves on strict
                                                                // gains.
                                                                BestOption0 = CostData;
                                                                BestOption0Data = SearchData[0, i];
                                                                BestOption1 = CostData;
                                                                BestOption1Data = SearchData[0, i];
                                                                Search1Pending = true;
                                                                Search2Pending = true;
                                                                // The direction that improved last time is walked
                                                                // first; this order matters in FirstImprovement
                                                                // mode, where a gain in the first direction skips
                                                                // the second.
                                                                if (ForwardSearch[i])
                                                                {
                                                                        TrialValue = StartValue + Increment[i];
                                                                        // Walks up one step at a time while each trial
                                                                        // strictly beats the best so far. The first trial
                                                                        // that does not, including a NaN result, ends the
                                                                        // walk and leaves that trial in CostIn until the
                                                                        // accepted value is put back below.
                                                                        while (TrialValue <= MaxValue[i])
                                                                        {
                                                                                if (Stop != 0)
                                                                                {
                                                                                        break;
                                                                                }
                                                                                CostIn[i] = TrialValue;
                                                                                TrialValue = TrialValue + Increment[i];
                                                                                Criterion = Delegate();
                                                                                if (!(Sign * Criterion > Sign * BestOption1))
                                                                                {
                                                                                        break;
                                                                                }
                                                                                BestOption1 = Criterion;
                                                                                BestOption1Data = CostIn[i];
                                                                                // FirstImprovement takes the first gain and skips
                                                                                // the opposite walk.
                                                                                if (option == SearchMode.FirstImprovement)
                                                                                {
                                                                                        Search2Pending = false;
                                                                                        break;
                                                                                }
                                                                        }

                                                                        // The downward walk runs when the upward one found
                                                                        // nothing, or in any mode other than
                                                                        // FirstImprovement.
                                                                        if (Search2Pending)
                                                                        {
                                                                                TrialValue = StartValue - Increment[i];
                                                                                while (TrialValue >= MinValue[i])
                                                                                {
                                                                                        if (Stop != 0)
                                                                                        {
                                                                                                break;
                                                                                        }
                                                                                        CostIn[i] = TrialValue;
                                                                                        TrialValue = TrialValue - Increment[i];
                                                                                        Criterion = Delegate();
                                                                                        if (!(Sign * Criterion > Sign * BestOption0))
                                                                                        {
                                                                                                break;
                                                                                        }
                                                                                        BestOption0 = Criterion;
                                                                                        BestOption0Data = CostIn[i];
                                                                                        if (option == SearchMode.FirstImprovement)
                                                                                        {
                                                                                                break;
                                                                                        }
                                                                                }
                                                                        }

                                                                        // Reorder the forward and backwards search directions
                                                                        // for future iterations based on this iteration's calc
                                                                        if (Search2Pending && Sign * BestOption0 > Sign * CostData)
                                                                        {
                                                                                CostData = BestOption0;
                                                                                SearchData[0, i] = BestOption0Data;
                                                                                ForwardSearch[i] = false;
                                                                        }

                                                                        // The downward result is applied first, so the
                                                                        // upward one wins only if strictly better than it;
                                                                        // on a tie the downward value is kept and
                                                                        // ForwardSearch becomes false.
                                                                        if (Sign * BestOption1 > Sign * CostData)
                                                                        {
                                                                                CostData = BestOption1;
                                                                                SearchData[0, i] = BestOption1Data;
                                                                                ForwardSearch[i] = true;
                                                                        }
                                                                }
                                                                else
                                                                {
                                                                        // Mirror of the branch above, walking down first and
                                                                        // up second.
                                                                        TrialValue = StartValue - Increment[i];
                                                                        while (TrialValue >= MinValue[i])
                                                                        {
                                                                                if (Stop != 0)
                                                                                {
                                                                                        break;
                                                                                }
                                                                                CostIn[i] = TrialValue;
                                                                                TrialValue = TrialValue - Increment[i];
                                                                                Criterion = Delegate();
                                                                                if (!(Sign * Criterion > Sign * BestOption0))
                                                                                {
                                                                                        break;
                                                                                }
                                                                                BestOption0 = Criterion;
                                                                                BestOption0Data = CostIn[i];
                                                                                if (option == SearchMode.FirstImprovement)
                                                                                {
                                                                                        Search1Pending = false;
                                                                                        break;
                                                                                }
                                                                        }

                                                                        if (Search1Pending)
                                                                        {
                                                                                TrialValue = StartValue + Increment[i];
                                                                                while (TrialValue <= MaxValue[i])
                                                                                {
                                                                                        if (Stop != 0)
                                                                                        {
                                                                                                break;
                                                                                        }
                                                                                        CostIn[i] = TrialValue;
                                                                                        TrialValue = TrialValue + Increment[i];
                                                                                        Criterion = Delegate();
                                                                                        if (!(Sign * Criterion > Sign * BestOption1))
                                                                                        {
                                                                                                break;
                                                                                        }
                                                                                        BestOption1 = Criterion;
                                                                                        BestOption1Data = CostIn[i];
                                                                                        if (option == SearchMode.FirstImprovement)
                                                                                        {
                                                                                                break;
                                                                                        }
                                                                                }
                                                                        }

                                                                        // Mirror order: the upward result is applied first
                                                                        // here, so on a tie between directions the upward
                                                                        // value is kept and ForwardSearch stays true.
                                                                        if (Search1Pending && Sign * BestOption1 > Sign * CostData)
                                                                        {
                                                                                CostData = BestOption1;
                                                                                SearchData[0, i] = BestOption1Data;
                                                                                ForwardSearch[i] = true;
                                                                        }
                                                                        if (Sign * BestOption0 > Sign * CostData)
                                                                        {
                                                                                CostData = BestOption0;
                                                                                SearchData[0, i] = BestOption0Data;
                                                                                ForwardSearch[i] = false;
                                                                        }
                                                                }
                                                        }

                                                        // Puts the accepted value back into CostIn,
                                                        // replacing any trial value the walks or scans left
                                                        // there.
                                                        CostIn[i] = SearchData[0, i];
                                                }
                                        }
                                }
                        }
                        // When the level loop ends, Cost[0] equals the pass's final cost, since
                        // sweeps stop only when CostData fails to beat it. The pass replaces the
                        // best record only if strictly better, so earlier passes win ties.
                        if (Sign * Cost[0] > Sign * Cost[1])
                        {
                                Cost[1] = Cost[0];
                                for (int i = 0; i < NumberOfParameters; i++)
                                {
                                        SearchData[1, i] = SearchData[0, i];
                                }
                        }
                }

                // Both the BestCost array and CostIn receive the best point over all passes.
                for (int i = 0; i < NumberOfParameters; i++)
                {
                        BestCost[i] = SearchData[1, i];
                        CostIn[i] = BestCost[i];
                }
                return 0;
        }

        /// <summary>
        /// The finalizer and Dispose both go through Dispose(bool).
        /// </summary>
        ~PatternSearchSolver()
        {
                Dispose(false);
        }

        public void Dispose()
        {
                Dispose(true);
        }

        /// <summary>
        /// Only the first call has an effect. cancelled is the Stop flag passed in by
        /// Run, so disposing during a run ends it at the next Stop check.
        /// </summary>
        protected void Dispose(bool disposing)
        {
                if (!disposed)
                {
                        cancelled = 1;
                        disposed = true;
                }
        }

        /// <summary>
        /// The setter caps at capacity but not at zero; a negative count makes the search's array
        /// allocations throw OverflowException, which Run reports as -101.
        /// </summary>
        public int ActiveCount
        {
                get
                {
                        return activeCount;
                }
                set
                {
                        activeCount = Math.Min(value, capacity);
                }
        }

        /// <summary>
        /// Negative values are stored as 0.
        /// </summary>
        public int Offset
        {
                get
                {
                        return offset;
                }
                set
                {
                        offset = Math.Max(0, value);
                }
        }

        /// <summary>
        /// This is the value Run passes as Maximise: non-zero maximises and zero minimises.
        /// </summary>
        public Byte Phase
        {
                get
                {
                        return phase;
                }
                set
                {
                        phase = value;
                }
        }

        /// <summary>
        /// Returns the live array, not a copy: writing into it sets the start point of the next
        /// run, and the objective reads trial points from it during a run.
        /// </summary>
        public double[] Values
        {
                get
                {
                        return values;
                }
        }

        /// <summary>
        /// LowerBounds, UpperBounds and the arrays below are also live, so callers configure each
        /// parameter by writing into them before calling Run.
        /// </summary>
        public double[] LowerBounds
        {
                get
                {
                        return lowerBounds;
                }
        }

        public double[] UpperBounds
        {
                get
                {
                        return upperBounds;
                }
        }

        /// <summary>
        /// Set base steps here before a run; the search rewrites the entries level by level while
        /// it runs.
        /// </summary>
        public double[] Increments
        {
                get
                {
                        return increments;
                }
        }

        public Byte[] LogarithmicSteps
        {
                get
                {
                        return logarithmicSteps;
                }
        }

        public double[] StepFactors
        {
                get
                {
                        return stepFactors;
                }
        }

        public int[] StepLimits
        {
                get
                {
                        return stepLimits;
                }
        }

        /// <summary>
        /// When StepLimits is positive, a run overwrites these with the computed level counts.
        /// </summary>
        public int[] StepLevels
        {
                get
                {
                        return stepLevels;
                }
        }

        public int[] LevelsPerPass
        {
                get
                {
                        return levelsPerPass;
                }
        }

        public Byte[] Enabled
        {
                get
                {
                        return enabled;
                }
        }

        /// <summary>
        /// A run in any mode other than Standard clears the entries of enabled parameters.
        /// </summary>
        public Byte[] Discrete
        {
                get
                {
                        return discrete;
                }
        }

        public double[] BestValues
        {
                get
                {
                        return bestValues;
                }
        }

        /// <summary>
        /// Updated only when a run returns 0, by calling the objective once more at the best point;
        /// any other result leaves the previous value.
        /// </summary>
        public double BestCost
        {
                get
                {
                        return bestCost;
                }
        }

        public Byte[] RandomStart
        {
                get
                {
                        return randomStart;
                }
        }

        /// <summary>
        /// Run passes this flag as the search's Restart: the search sets it to 1 before random
        /// starts, and the objective clears it to accept the current start point.
        /// </summary>
        public Byte Stopped
        {
                get
                {
                        return stopped;
                }
                set
                {
                        stopped = value;
                }
        }

        /// <summary>
        /// Run passes this flag as the search's Stop; setting it non-zero makes the search return
        /// its best point so far at the next check.
        /// </summary>
        public Byte Cancelled
        {
                get
                {
                        return cancelled;
                }
                set
                {
                        cancelled = value;
                }
        }

        /// <summary>
        /// While non-zero, the search sets Cancelled to 1 and sleeps in one-second steps, so
        /// clearing it lets the run end with its best point rather than continue.
        /// </summary>
        public Byte Paused
        {
                get
                {
                        return paused;
                }
                set
                {
                        paused = value;
                }
        }

        /// <summary>
        /// Passes this solver to the objective, which reads the trial point through Values and can
        /// clear Stopped to accept a random start.
        /// </summary>
        private double Evaluate()
        {
                return objective(this);
        }

        /// <summary>
        /// Must be set before Run, which returns -2 while it is null.
        /// </summary>
        public ObjectiveFunction Objective
        {
                get
                {
                        return objective;
                }
                set
                {
                        objective = value;
                }
        }

        public String Title
        {
                get
                {
                        // EnsureTitle only marks the title as set, so this returns whatever title
                        // holds, String.Empty until a setter stores a result.
                        EnsureTitle();
                        return title;
                }
                set
                {
                        // Assigning String.Empty clears the shared title for every instance.
                        if (value == String.Empty)
                        {
                                title = String.Empty;
                                titleSet = false;
                                return;
                        }

                        // The value goes through ValueFormatter.dk with id 2 and the shared
                        // formatState; only a non-empty result is stored, so an empty result
                        // leaves the previous title in place.
                        String State = ValueFormatter.dk(2, value, ref formatState);

                        if (State != String.Empty)
                        {
                                title = State;
                                titleSet = true;
                        }
                }
        }

        public String Description
        {
                get
                {
                        // Same as Title, but the setter below passes id 9 to ValueFormatter.dk.
                        EnsureDescription();
                        return description;
                }
                set
                {
                        if (value == String.Empty)
                        {
                                description = String.Empty;
                                descriptionSet = false;
                                return;
                        }

                        String State = ValueFormatter.dk(9, value, ref formatState);

                        if (State != String.Empty)
                        {
                                description = State;
                                descriptionSet = true;
                        }
                }
        }

        /// <summary>
        /// Sets titleSet and returns true on every path.
        /// </summary>
        private bool EnsureTitle()
        {
                if (titleSet == false)
                {
                        titleSet = true;
                        return true;
                }
                return true;
        }

        /// <summary>
        /// Sets descriptionSet and returns true on every path.
        /// </summary>
        private bool EnsureDescription()
        {
                if (descriptionSet == false)
                {
                        descriptionSet = true;
                        return true;
                }
                return true;
        }

        public SearchMode Mode
        {
                get
                {
                        return mode;
                }
                set
                {
                        mode = value;
                }
        }

        /// <summary>
        /// Number of extra restart passes; it has an effect only when some RandomStart entry is
        /// non-zero.
        /// </summary>
        public Int32 MaxRestarts
        {
                get
                {
                        return maxRestarts;
                }
                set
                {
                        maxRestarts = value;

                        if (maxRestarts < 0)
                        {
                                maxRestarts = 0;
                        }
                }
        }

        //
        // Summary: Attempts to find a solution to a given control and
        //          optimisation problem
        //
        // Returns: An integer performance index
        //             0     : Optimisation successful
        //             < 0   : Optimisation unsuccessful
        //    If Successful:
        //             BestCost is updated with the best cost achieved
        //             Values and BestValues are updated with the best values for each of the
        //                    control variables
        public Int32 Run()
        {
                if (EnsureTitle() == false)
                {
                        return -1;
                }

                // -2 when no objective is set.
                if (objective == null)
                {
                        return -2;
                }

                if (activeCount > capacity)
                {
                        return -3;
                }

                // -4 while a run started by Run or Optimize on this instance is still in progress.
                if (running == 1)
                {
                        return -4;
                }

                // Set before the clamping below so a second call sees the run in progress.
                running = 1;
                // Clamps every slot up to capacity, upper bound first, so an inverted range
                // resolves to the lower bound: lower 5, upper 3 and value 4 give min(4,3) = 3,
                // then max(3,5) = 5. With the default zero bounds every value becomes 0.
                for (int i = 0; i < capacity; i++)
                {
                        values[i] = Math.Min(values[i], upperBounds[i]);
                        values[i] = Math.Max(values[i], lowerBounds[i]);
                        bestValues[i] = values[i];
                }

                try
                {
                        // Argument mapping: phase is Maximise, stopped is Restart, cancelled is
                        // Stop and paused is Pause, so these properties steer the search while it
                        // runs.
                        Int32 SolutionFound = EcoliAlgorithm(ref phase, ref activeCount, values, lowerBounds, upperBounds, increments, enabled, discrete, bestValues, randomStart, ref stopped, ref cancelled, ref paused, new EvaluationCallback(Evaluate), mode, maxRestarts);

                        if (SolutionFound == 0)
                        {
                                // The extra call evaluates the best point, which the search has
                                // just written into values; a non-zero result leaves bestCost
                                // unchanged.
                                bestCost = Evaluate();
                        }
                        running = 0;

                        return SolutionFound;
                }
                catch (Exception ex)
                {
                        // Cleared on every exit path, so an exception does not block later runs.
                        running = 0;
                        // ArithmeticException covers DivideByZeroException and OverflowException,
                        // for example from a negative ActiveCount reaching the array allocations
                        // in the search; any other exception gives -100.
                        if (ex is ArithmeticException)
                        {
                                Console.WriteLine("Unexpected Arithmetic error occurred! " + ex.ToString());

                                return -101;
                        }
                        else
                        {
                                Console.WriteLine("Unexpected error occurred! " + ex.ToString());

                                return -100;
                        }
                }

        }

        /// <summary>
        /// 1 while Run or Optimize is inside the search.
        /// </summary>
        public Byte Running
        {
                get
                {
                        return running;
                }
        }

        /// <summary>
        /// Same search run on caller-supplied arrays and callback. It shares the running flag with
        /// Run, so each instance allows only one run at a time.
        /// </summary>
        public Int32 Optimize(ref Byte Maximise, ref Int32 NumberOfParameters, double[] CostIn, double[] MinValue, double[] MaxValue, double[] Increment, Byte[] Active, Byte[] Discrete, double[] BestCost, Byte[] RandomStart, ref Byte Restart, ref Byte Stop, ref Byte Pause, EvaluationCallback Delegate, SearchMode option, int RestoreFactor)
        {
                if (!EnsureDescription() && !EnsureTitle())
                {
                        return -1;
                }

                if (running == 1)
                {
                        return -4;
                }

                running = 1;
                try
                {
                        // Step settings (log flags, factors, limits and levels) still come from
                        // this solver's arrays and are rewritten by the search, so
                        // NumberOfParameters above capacity fails on an index and gives -100. The
                        // flags come from the caller, so Cancelled, Paused and Dispose do not
                        // reach this search.
                        Int32 SolutionFound = EcoliAlgorithm(ref Maximise, ref NumberOfParameters, CostIn, MinValue, MaxValue, Increment, Active, Discrete, BestCost, RandomStart, ref Restart, ref Stop, ref Pause, Delegate, option, RestoreFactor);

                        if (SolutionFound == 0)
                        {
                                // bestCost comes from the caller's delegate, evaluated after
                                // CostIn was set to the best point.
                                bestCost = Delegate();
                        }
                        running = 0;

                        return SolutionFound;
                }
                catch (Exception ex)
                {
                        running = 0;
                        if (ex is ArithmeticException)
                        {
                                Console.WriteLine("Unexpected Arithmetic error occurred! " + ex.ToString());

                                return -101;
                        }
                        else
                        {
                                Console.WriteLine("Unexpected error occurred! " + ex.ToString());

                                return -100;
                        }
                }
        }
}
