/*
 * Genetic-algorithm machinery built from three parts: Chromosome holds a gene vector drawn within
 * problem.Bounds and provides the mutation operators, Individual wraps a chromosome with fitness,
 * a sign-adjusted auxiliary value and constraint data, and the Crossover subclasses recombine two
 * individuals in place. Evaluation runs in one of two ways: through Problem.Decode, which scales
 * genes and calls the evaluator, or, when MutationKind is SegmentSwap, through
 * Chromosome.BuildSegments, whose segment data SwapSegmentGenes then reuses, so segment swaps act
 * on the segments found at the last evaluation. Every operator receives the same Problem, and its
 * RandomSource supplies all random draws, so the order of calls determines each result. Each
 * crossover copies both parents and changes the copies' genes. It then either writes the genes
 * straight back or, under the competitive generation model, evaluates the copies and lets
 * SelectBestPairing decide which parents are replaced.
 */
using System;

public sealed class Chromosome
{
    // Private variables
    private double[] genes;		// Gene values
    /// <summary>
    /// Set to VariableCount by the base constructor and overwritten by BuildSegments with the
    /// number of segments it closes; SwapSegmentGenes also uses it as a "not yet chosen" sentinel.
    /// </summary>
    private int segmentCount;		// Number of segments
    /// <summary>
    /// Capacity minus the sum of the segment's genes, written by BuildSegments; zero means the
    /// segment is exactly full, and GetSegmentSum returns this value.
    /// </summary>
    private double[] segmentSlack;		// Unused capacity of each segment
    /// <summary>
    /// Roulette weights, sqrt(1/slack) per segment, scaled by BuildSegments so the nonzero ones add
    /// up to 1; a full segment gets weight 0 and is never picked by SwapSegmentGenes.
    /// </summary>
    private double[] segmentWeights;		// Selection weight of each segment
    /// <summary>
    /// Segment k covers genes segmentEnds[k-1]+1 through segmentEnds[k], and segment 0 starts at
    /// gene 0.
    /// </summary>
    private int[] segmentEnds;		// Index of the last gene in each segment

    //
    // Constructor functions
    //
    // Base
    public Chromosome(ref Problem problem)
    {
        // Each gene is drawn uniformly between Bounds[i,0] and Bounds[i,1] from the shared
        // problem.Random, so building a chromosome advances that stream by VariableCount draws.
        this.genes = new double[problem.VariableCount];

        // Segment data is only needed for segment swapping
        if (problem.MutationKind == MutationKind.SegmentSwap)
        {
            // The three segment arrays get one slot per gene, so BuildSegments can record up to
            // VariableCount segments; for other mutation kinds they stay null.
            segmentCount = problem.VariableCount;
            this.segmentSlack = new double[problem.VariableCount];
            this.segmentWeights = new double[problem.VariableCount];
            this.segmentEnds = new int[problem.VariableCount];
        }

        for (int i = 0; i < problem.VariableCount; i++)
        {
            this.genes[i] = problem.Random.NextDoubleInRange((problem.Bounds[i, 0]), (problem.Bounds[i, 1]));
            // Integer genes are rounded by adding 0.5 and truncating, so a draw of 3.6 becomes
            // (int)4.1 = 4 and 3.4 becomes 3.
            if (problem.IntegerFlags[i] == GeneKind.Integer)
                this.genes[i] = (int)(this.genes[i] + 0.5);
        }
    }

    // Copy
    public Chromosome(ref Problem problem, Chromosome source)
    {
        // Only gene values are copied; the segment arrays stay unallocated and segmentCount stays
        // 0 for a chromosome built this way.
        this.genes = new double[problem.VariableCount];
        for (int i = 0; i < problem.VariableCount; i++)
            this.genes[i] = source.GetValue(i);
    }

    //
    // Access functions
    //
    // Gene values

    public void SetValue(int index, double value)
    {
        this.genes[index] = value;
    }

    public double GetValue(int index)
    {
        return (this.genes[index]);
    }

    public void SetAuxiliary(int index, double value)
    {
        return;
    }
    //  Segment data
    public int GetSegmentCount() { return (this.segmentCount); }
    /// <summary>
    /// Returns the segment's slack (Capacity minus its gene sum) as computed by BuildSegments, not
    /// the sum itself.
    /// </summary>
    public double GetSegmentSum(int i) { return (this.segmentSlack[i]); }
    /// <summary>
    /// Index of the segment's last gene; meaningful only after BuildSegments has run.
    /// </summary>
    public int GetSegmentEnd(int i) { return (this.segmentEnds[i]); }

    //
    // General Functions
    //
    // Random replacement

    public void RandomReset(ref Problem problem, int[] flags)
    {
        int k;
        // Only one randomly chosen gene k is considered per call, so at most one gene changes.
        k = problem.Random.NextIntInRange(0, problem.VariableCount);

        // && binds tighter than ||. In single-objective mode a gene is eligible only when flags[k]
        // is 0; in multi-objective mode flags is never read and may be null.
        if (problem.Encoding == ComparisonMode.SingleObjective && flags[k] == 0 || problem.Encoding == ComparisonMode.MultiObjective)
        {
            // With probability MutationRate the chosen gene is redrawn across its whole range, so
            // the new value does not depend on the old one.
            if (problem.Random.NextBernoulli(problem.MutationRate))
            {
                this.genes[k] = problem.Random.NextDoubleInRange(problem.Bounds[k, 0], problem.Bounds[k, 1]);
                if (problem.IntegerFlags[k] == GeneKind.Integer)
                    this.genes[k] = (int)(this.genes[k] + 0.5);
            }
        }
    }

    // Creep

    public void CreepMutate(ref Problem problem, int[] flags)
    {
        // Every eligible gene gets its own MutationRate draw, so several genes may move in one
        // call.
        for (int i = 0; i < problem.VariableCount; i++)
        {
            if (problem.Encoding == ComparisonMode.SingleObjective && flags[i] == 0 || problem.Encoding == ComparisonMode.MultiObjective)
            {
                if (problem.Random.NextBernoulli(problem.MutationRate))
                {
                    // The step is uniform within plus or minus MutationSteps[i]; for example, gene
                    // 4 with step 2 and a draw of 0.7 becomes 5.4.
                    this.genes[i] += problem.MutationSteps[i] * problem.Random.NextDoubleInRange(-1.0, 1.0);
                    // Rounding happens before clamping, so a value pushed past a bound lands
                    // exactly on that bound; 5.4 rounds to 5 and stays 5 when the upper bound is
                    // 5.
                    if (problem.IntegerFlags[i] == GeneKind.Integer) this.genes[i] = (int)(this.genes[i] + 0.5);
                    if (this.genes[i] > problem.Bounds[i, 1]) this.genes[i] = problem.Bounds[i, 1];
                    if (this.genes[i] < problem.Bounds[i, 0]) this.genes[i] = problem.Bounds[i, 0];
                }
            }
        }
    }

    // Polynomial Mutate

    public void PolynomialMutate(ref Problem problem, int[] flags)
    {
        int i;
        double yl, yu, delta1, mut_pow, deltaq;
        int ip;

        // The distribution index ip is MutationSteps[0] truncated, or 20 when MutationSteps is
        // null; a larger ip keeps mutated values closer to the original. The same array holds
        // CreepMutate's per-gene steps.
        if (problem.MutationSteps == null)
            ip = 20;
        else
            ip = (int)problem.MutationSteps[0];

        for (i = 0; i < problem.VariableCount; i++)
        {
            if (problem.Encoding == ComparisonMode.SingleObjective && flags[i] == 0 || problem.Encoding == ComparisonMode.MultiObjective)
            {
                if (problem.Random.NextBernoulli(problem.MutationRate))
                {
                    yl = problem.Bounds[i, 0];
                    yu = problem.Bounds[i, 1];
                    // delta1 is the distance to the nearer bound as a fraction of the range: with
                    // bounds 0..10 and gene 2 it is 0.2. A gene at or below the lower bound skips
                    // this and is redrawn uniformly instead.
                    if (this.genes[i] > yl)
                    {
                        // Delta1
                        if ((this.genes[i] - yl) < (yu - this.genes[i]))
                            delta1 = (this.genes[i] - yl) / (yu - yl);
                        else
                            delta1 = (yu - this.genes[i]) / (yu - yl);

                        // Ramdom number
                        double rnd = problem.Random.NextUniform();

                        // Determine deltaq
                        if (rnd <= 0.5)
                        {
                            // xy mixes 1 and (1-delta1)^(ip+1) by weight rnd, so deltaq runs from
                            // -delta1 at rnd = 0 to 0 at rnd = 0.5. With gene 2 in 0..10 and rnd =
                            // 0, the gene moves down by 0.2*10 to 0.
                            double xy = 2.0 * rnd +
                                    (1.0 - 2.0 * rnd) * Math.Pow(1.0 - delta1, ip + 1);
                            mut_pow = Math.Pow(xy, (1.0 / (ip + 1.0))) - 1.0;
                            deltaq = mut_pow;
                        }
                        else
                        {
                            // The mirrored branch gives deltaq from 0 at rnd = 0.5 up to +delta1
                            // at rnd = 1, so for ip >= 0 neither branch moves a gene farther than
                            // its distance to the nearer bound.
                            double xy = 2.0 * (1.0 - rnd) + 2.0 * (rnd - 0.5) *
                                    Math.Pow(1.0 - delta1, ip + 1.0);
                            mut_pow = 1.0 - Math.Pow(xy, (1.0 / (ip + 1.0)));
                            deltaq = mut_pow;
                        }

                        this.genes[i] += deltaq * (yu - yl);
                    }
                    else
                        this.genes[i] = problem.Random.NextDoubleInRange(yl, yu);

                    // Integer rounding comes first and clamping last, so the stored value lies
                    // within Bounds even if rounding pushed it out.
                    if (problem.IntegerFlags[i] == GeneKind.Integer) this.genes[i] = (int)(this.genes[i] + 0.5);
                    if (this.genes[i] > problem.Bounds[i, 1]) this.genes[i] = problem.Bounds[i, 1];
                    if (this.genes[i] < problem.Bounds[i, 0]) this.genes[i] = problem.Bounds[i, 0];
                }
            }
        }
    }

    //
    // Functions for real-coded ga
    //
    // Polynomial mutation for one variable

    public void PolynomialMutateGene(ref Problem problem, int i)
    {
        double yl, yu, delta1, mut_pow, deltaq;
        int ip;

        // Reads MutationSteps[0] directly and mutates gene i unconditionally, with no flags check
        // and no MutationRate draw; the caller decides which gene mutates and when.
        ip = (int)problem.MutationSteps[0];
        yl = problem.Bounds[i, 0];
        yu = problem.Bounds[i, 1];
        // Same delta1 and deltaq computation as PolynomialMutate, with the same ranges for deltaq.
        if (this.genes[i] > yl)
        {
            // Delta1
            if ((this.genes[i] - yl) < (yu - this.genes[i]))
                delta1 = (this.genes[i] - yl) / (yu - yl);
            else
                delta1 = (yu - this.genes[i]) / (yu - yl);

            // Ramdom number
            double rnd = problem.Random.NextUniform();

            // Determine deltaq
            if (rnd <= 0.5)
            {
                double xy = 2.0 * rnd +
                        (1.0 - 2.0 * rnd) * Math.Pow(1.0 - delta1, ip + 1);
                mut_pow = Math.Pow(xy, (1.0 / (ip + 1.0))) - 1.0;
                deltaq = mut_pow;
            }
            else
            {
                double xy = 2.0 * (1.0 - rnd) + 2.0 * (rnd - 0.5) *
                        Math.Pow(1.0 - delta1, ip + 1.0);
                mut_pow = 1.0 - Math.Pow(xy, (1.0 / (ip + 1.0)));
                deltaq = mut_pow;
            }

            this.genes[i] += deltaq * (yu - yl);
        }
        else
            this.genes[i] = problem.Random.NextDoubleInRange(yl, yu);

        if (problem.IntegerFlags[i] == GeneKind.Integer) this.genes[i] = (int)(this.genes[i] + 0.5);
        // A value outside the bounds after rounding is redrawn uniformly rather than clamped, and an
        // integer gene is rounded again.
        if (this.genes[i] > yu || this.genes[i] < yl)
        {
            this.genes[i] = problem.Random.NextDoubleInRange(yl, yu);
            if (problem.IntegerFlags[i] == GeneKind.Integer) this.genes[i] = (int)(this.genes[i] + 0.5);
        }
    }

    // Swap a random gene with genes picked from weighted segments

    public void SwapSegmentGenes(ref Problem problem)
    {
        // Relies on the segment arrays filled by the last BuildSegments call, which
        // Individual.Evaluate makes. p1 is a uniformly chosen gene, and rd1 and rd2 are two
        // independent roulette spins.
        int j, p1, p2, p11, p22, p12;
        double rd1, rd2;
        double rt = 0.0;

        p1 = (int)problem.Random.NextDoubleInRange(0.0, problem.VariableCount);
        rd1 = problem.Random.NextDoubleInRange(0.0, 1.0);
        rd2 = problem.Random.NextDoubleInRange(0.0, 1.0);
        // Starting at segmentCount marks both picks as unset; a spin the running total never
        // reaches leaves its swap skipped.
        p11 = this.segmentCount;
        p22 = this.segmentCount;

        for (j = 0; j < segmentCount; j++)
        {
            if (this.segmentWeights[j] != 0.0)
            {
                // Roulette over segments with nonzero weight: the first segment whose running
                // total reaches rd1 becomes p11, and likewise for rd2. Weights 0.5, 0, 0.5 with
                // rd1 = 0.3 and rd2 = 0.7 give p11 = 0 and p22 = 2, and the loop stops once both
                // are set.
                rt += this.segmentWeights[j];
                if (p11 == this.segmentCount && rt >= rd1)
                {
                    p11 = j;
                    if (p22 < this.segmentCount) break;
                }
                if (p22 == this.segmentCount && rt >= rd2)
                {
                    p22 = j;
                    if (p11 < this.segmentCount) break;
                }
            }
        }

        // Swap first gene
        if (p11 < this.segmentCount)
        {
            // Draws between segmentEnds[p11-1]+1 and segmentEnds[p11]+1 and truncates. With ends 2
            // and 5, segment 1 draws between 3 and 6, which truncates to 3, 4 or 5 for draws below
            // 6.
            if (p11 != 0) p12 = (int)problem.Random.NextDoubleInRange((double)(this.segmentEnds[p11 - 1] + 1), this.segmentEnds[p11] + 1.0);
            else p12 = (int)problem.Random.NextDoubleInRange(0.0, this.segmentEnds[0] + 1.0);

            // Swaps gene p1 with gene p12; when p12 equals p1 nothing changes.
            double sw = this.genes[p1];
            this.genes[p1] = this.genes[p12];
            this.genes[p12] = sw;
        }

        // Swap second gene
        if (p22 < this.segmentCount)
        {
            if (p22 != 0) p2 = (int)problem.Random.NextDoubleInRange((double)(this.segmentEnds[p22 - 1] + 1), this.segmentEnds[p22] + 1.0);
            else p2 = (int)problem.Random.NextDoubleInRange(0.0, this.segmentEnds[0] + 1.0);

            // Gene p1 takes part in both swaps, so this swap acts on the value the first one
            // placed there; if p2 equals p12, the two swaps cancel out.
            double sw = this.genes[p1];
            this.genes[p1] = this.genes[p2];
            this.genes[p2] = sw;
        }
    }

    // Split the genes into segments that fit the capacity and score how they are filled

    public double BuildSegments(ref Problem problem)
    {
        // Packs genes in order into segments whose sums stay within Capacity, records each
        // segment's end and slack, and returns a score that Individual.Evaluate stores as
        // Fitness[0]. With Capacity 10 and genes 4, 5, 3, 6, the sum reaches 12 at gene 2, so
        // segment 0 ends at gene 1 with slack 1, and genes 2 and 3 form segment 1 with slack 1.
        double sh = 0.0;
        int i;
        int Hsize;
        double n = 0.0;
        double dummy;

        Hsize = 0;
        for (i = 0; i < problem.VariableCount; i++)
        {
            dummy = n;
            // dummy keeps the open segment's sum before gene i is added.
            n += this.genes[i];

            // A gene that alone exceeds Capacity is not revisited, as that would loop forever; it
            // stays in the open segment, and the next gene closes that segment.
            if (n > problem.Capacity && dummy != 0.0)
            {
                // Stepping i back makes the loop's i++ revisit the overflowing gene as the first
                // gene of a new segment, while the closed segment ends at the gene before it.
                i--;
                this.segmentEnds[Hsize] = i;
                // Slack is taken from the sum before the overflowing gene, which is at most
                // Capacity unless one gene alone exceeds it, so it is negative only then.
                this.segmentSlack[Hsize] = problem.Capacity - dummy;
                Hsize++;
                n = 0.0;
            }
        }

        // The last, still-open segment is closed here; if its sum is exactly 0, no segment is
        // recorded for it.
        if (n != 0.0)
        {
            this.segmentEnds[Hsize] = problem.VariableCount - 1;
            this.segmentSlack[Hsize] = problem.Capacity - n;
            Hsize++;
        }

        // From here on segmentCount is the real number of segments, which SwapSegmentGenes and
        // CopyFrom use as their loop bound.
        this.segmentCount = Hsize;

        double dum = 0.0;
        double sx = 0.0;
        Hsize = 0;
        for (; Hsize < this.segmentCount; Hsize++)
        {
            if (this.segmentSlack[Hsize] != 0.0)
            {
                // Each non-full segment adds sqrt(slack/Capacity) + 1/segmentCount to the score
                // and gets weight sqrt(1/slack), so tighter segments weigh more. In the example
                // each segment adds sqrt(0.1) + 0.5 ≈ 0.816 and gets weight 1.
                dum += Math.Sqrt(this.segmentSlack[Hsize] / problem.Capacity) + 1.0 / this.segmentCount;
                this.segmentWeights[Hsize] = Math.Sqrt(1.0 / this.segmentSlack[Hsize]);
                sx += this.segmentWeights[Hsize];
            }
            else this.segmentWeights[Hsize] = 0.0;
        }

        // The sum is divided by segmentCount + 1: the example gives 1.632 / 3 ≈ 0.544.
        sh = dum / (this.segmentCount + 1);

        // Normalize
        if (sx != 0.0)
        {
            // After scaling, the nonzero weights add up to 1 (0.5 and 0.5 in the example),
            // matching the spins drawn between 0 and 1. When every segment is full, sx is 0, all
            // weights stay 0 and SwapSegmentGenes picks no segment.
            Hsize = 0;
            for (; Hsize < this.segmentCount; Hsize++)
            {
                this.segmentWeights[Hsize] /= sx;
            }
        }

        return (sh);
    }

    //
    // Copy Function
    //

    public Chromosome CopyFrom(ref Problem problem, Chromosome source)
    {
        // Copies into the existing arrays, so both chromosomes must come from the same problem.
        // Segment data is copied only for SegmentSwap and only for the source's segmentCount
        // entries, and the method returns this for chaining.
        int i = 0;
        for (; i < problem.VariableCount; i++)
        {
            this.genes[i] = source.genes[i];
        }

        if (problem.MutationKind == MutationKind.SegmentSwap)
        {
            this.segmentCount = source.segmentCount;
            i = 0;
            for (; i < this.segmentCount; i++)
            {
                this.segmentSlack[i] = source.segmentSlack[i];
                this.segmentWeights[i] = source.segmentWeights[i];
                this.segmentEnds[i] = source.segmentEnds[i];
            }
        }

        return this;
    }
}

/// <summary>
/// Shared configuration and state passed by ref to every operator: bounds, rates, operator choices,
/// the evaluator and the single random generator.
/// </summary>
public sealed class Problem
{
    //
    // Input parameters public to the class
    //
    public int VariableCount; // Number of variables
    public int PopulationCount;
    public int EvaluationLimit;
    public int ObjectiveCount; // Number of objectives
    public int ConstraintCount; // Number of constraints
    public double SelectionPressure;
    public int Iteration;
    /// <summary>
    /// Written by Decode with each active variable's scaled value.
    /// </summary>
    public double[] DecodedValues;
    /// <summary>
    /// LowerBounds, UpperBounds, Steps and ActiveFlags drive Decode only; the chromosome operators
    /// use Bounds instead.
    /// </summary>
    public double[] LowerBounds;
    public double[] UpperBounds;
    public double[] Steps;
    public byte[] ActiveFlags;
    public EvaluatorFunction Evaluator; // Objective function
    /// <summary>
    /// Upper limit on a segment's gene sum in Chromosome.BuildSegments.
    /// </summary>
    public double Capacity;

    /// <summary>
    /// Genes flagged Integer are rounded by the operators that draw or move values.
    /// </summary>
    public GeneKind[] IntegerFlags; // Integer or real
    //  Lower and upper bounds of the variables
    public double[,] Bounds;

    /// <summary>
    /// Only Senses[0] is read here; it decides whether a larger or a smaller Fitness is better.
    /// </summary>
    public Neighborhood[] Senses;	// Maximize or minimize
    /// <summary>
    /// SingleObjective enables the one-element fitness arrays and the evaluator call;
    /// MultiObjective makes the mutation operators ignore their flags argument.
    /// </summary>
    public ComparisonMode Encoding;
    public int PopulationSize;
    public int SeedCount;
    public int TerminationLimit;
    public double CrossoverRate;
    public double MutationRate;
    public double LocalSearchKeepRate;
    public double LocalSearchRate;
    public ParameterSpec LocalSearchKind;
    public OperatorSpec SelectionKind;
    public ArchiveStore CrossoverKind;
    /// <summary>
    /// Also decides whether Chromosome allocates segment data and whether Individual.Evaluate
    /// scores by BuildSegments instead of Decode.
    /// </summary>
    public MutationKind MutationKind;	// Mutation operator type
    /// <summary>
    /// Competitive makes crossovers evaluate the children and keep them only where IsPreferred
    /// favours them; any other value copies the children's genes over the parents.
    /// </summary>
    public LayoutKind GenerationModel;
    public ConstraintMode ConstraintHandling;	// Comparison used between individuals
    public DistributionKind ScalingKind;
    public double[] ScalingParameters;
    public int[] Ranks;
    /// <summary>
    /// Index 1 holds the simulated binary crossover's distribution index eta.
    /// </summary>
    public double[] DistributionIndices;
    public double[] GenerationModelParameters;
    /// <summary>
    /// Per-gene step sizes for CreepMutate; element 0 is also read as the polynomial mutation
    /// index.
    /// </summary>
    public double[] MutationSteps;
    public int ReplicaCount;
    public int GroupCount;
    public double[] Crowding;
    public Stage[] Stages;

    //  Processing
    public double GenerationGap;
    /// <summary>
    /// The one generator behind every draw in this code, so the order of calls fixes which numbers
    /// each operator receives.
    /// </summary>
    public RandomSource Random = new RandomSource();		// Random Number Generator

    //
    // Functions for dynamic change parameters
    //

    // Map the values onto the variables' ranges and evaluate

    internal void Decode(double[] values, double[] objectives, double[] constraints, ref double violation, ref int violatedCount)
    {
        // Zeroes the first ObjectiveCount objectives, maps each active value into DecodedValues,
        // calls Evaluator for single-objective problems, and resets violation and violatedCount to
        // 0; constraints is not written.
        int i = 0;
        for (; i < this.ObjectiveCount; i++)
            objectives[i] = 0.0;

        i = 0;

        // Scale each active variable into its range
        for (; i < this.VariableCount; i++)
        {
            // Inactive variables keep whatever DecodedValues held before.
            if (this.ActiveFlags[i] > 0)
            {
                // An integral Steps[i] quantizes into (U-L)/step + 1 levels chosen by values[i]
                // and truncated. With L = 0, U = 10, step 2 and value 0.55, 6 * 0.55 = 3.3
                // truncates to 3, giving 6; value 1.0 gives 12, which is clamped to 10.
                if ((int)this.Steps[i] == this.Steps[i])
                {
                    this.DecodedValues[i] = (int)(((this.UpperBounds[i] - this.LowerBounds[i]) / this.Steps[i] + 1) * values[i]) * this.Steps[i] + this.LowerBounds[i];
                }
                else
                {
                    // A fractional step maps linearly: value 0.25 with bounds 0..10 gives 2.5.
                    this.DecodedValues[i] = (this.UpperBounds[i] - this.LowerBounds[i]) * values[i] + this.LowerBounds[i];
                }

                if (this.DecodedValues[i] > this.UpperBounds[i]) this.DecodedValues[i] = this.UpperBounds[i];
                if (this.DecodedValues[i] < this.LowerBounds[i]) this.DecodedValues[i] = this.LowerBounds[i];
            }
        }

        // Evaluator takes no arguments; its result becomes objectives[0], which is the caller's
        // Fitness array when Individual.Evaluate calls this.
        if (this.Encoding == ComparisonMode.SingleObjective) objectives[0] = this.Evaluator();
        violation = 0.0;
        violatedCount = 0;
    }
}

// Base class for crossover operators
public abstract class Crossover
{
    // Required Function
    public abstract void Apply(ref Problem problem, Individual first, Individual second);

    // Base class : provide basic function
    protected void SelectBestPairing(ref Problem problem, Individual first, Individual second, Individual childA, Individual childB)
    {
        // Pair each parent with the closer offspring
        double[] c = new double[4];	// To compare Euclidean distances
        // c[0] and c[3] are the squared distances first–childA and second–childB; c[1] and c[2]
        // are the crossed ones.
        int i = 0;

        for (; i < problem.VariableCount; i++)
        {
            c[0] += (first.ReadGene(i) - childA.ReadGene(i)) * (first.ReadGene(i) - childA.ReadGene(i));
            c[1] += (first.ReadGene(i) - childB.ReadGene(i)) * (first.ReadGene(i) - childB.ReadGene(i));
            c[2] += (second.ReadGene(i) - childA.ReadGene(i)) * (second.ReadGene(i) - childA.ReadGene(i));
            c[3] += (second.ReadGene(i) - childB.ReadGene(i)) * (second.ReadGene(i) - childB.ReadGene(i));
        }

        // The pairing with the smaller total distance wins, and a tie goes to first–childA; c = 1,
        // 4, 4, 1 keeps first with childA. Each parent takes its child's genes only where
        // IsPreferred rates the child better, and the parent's stored fitness and constraint
        // values are left unchanged.
        if (c[0] + c[3] <= c[1] + c[2])
        {
            // IsPreferred is called on first only to reach the method; the comparison uses just
            // problem and its two arguments.
            if (first.IsPreferred(ref problem, childA, first))
            {
                i = 0;
                for (; i < problem.VariableCount; i++)
                    first.SetGene(i, childA.ReadGene(i));
            }
            if (first.IsPreferred(ref problem, childB, second))
            {
                i = 0;
                for (; i < problem.VariableCount; i++)
                    second.SetGene(i, childB.ReadGene(i));
            }
        }
        else
        {
            if (first.IsPreferred(ref problem, childB, first))
            {
                i = 0;
                for (; i < problem.VariableCount; i++)
                    first.SetGene(i, childB.ReadGene(i));
            }
            if (first.IsPreferred(ref problem, childA, second))
            {
                i = 0;
                for (; i < problem.VariableCount; i++)
                    second.SetGene(i, childA.ReadGene(i));
            }
        }
    }
}

public class Individual
{
    // Gene representation
    protected Chromosome Genome;

    // Store the objective value
    protected double[] AuxiliaryValue;
    /// <summary>
    /// Fitness holds the raw objective from Decode or BuildSegments, and AuxiliaryValue holds it
    /// signed so that larger is better; both have length 1 for single-objective problems and are
    /// null otherwise.
    /// </summary>
    protected double[] Fitness;

    // Store the constraint value
    protected double Violation;
    /// <summary>
    /// Count of constraints whose value is at least 0.00001, as set by Load.
    /// </summary>
    protected int ViolatedCount;
    /// <summary>
    /// Null when the problem has no constraints.
    /// </summary>
    protected double[] Constraints;

    // Constructor
    public Individual(ref Problem problem)
    {
        // Builds a random chromosome and, for single-objective problems, evaluates it at once, so
        // each construction costs one evaluation and advances problem.Random.
        this.Genome = new Chromosome(ref problem);

        // Memory allocation for constraint storage
        if (problem.ConstraintCount == 0) this.Constraints = null;
        else this.Constraints = new double[problem.ConstraintCount];

        this.ViolatedCount = 0;
        this.Violation = 0;

        if (problem.Encoding == ComparisonMode.SingleObjective)
        {
            this.AuxiliaryValue = new double[1];
            this.AuxiliaryValue[0] = 0;
            this.Fitness = new double[1];
            this.Fitness[0] = 0;
            Evaluate(ref problem);
        }
    }

    public Individual(ref Problem problem, double[] values)
    {
        // Copy the representation
        this.Genome = new Chromosome(ref problem);
        // The random chromosome drawn just above is overwritten by values, which needs at least
        // VariableCount entries; those draws still advance problem.Random.
        SetGenes(ref problem, values);

        // Memory allocation for constraint storage
        if (problem.ConstraintCount == 0) this.Constraints = null;
        else this.Constraints = new double[problem.ConstraintCount];

        this.ViolatedCount = 0;
        this.Violation = 0;

        if (problem.Encoding == ComparisonMode.SingleObjective)
        {
            this.AuxiliaryValue = new double[1];
            this.AuxiliaryValue[0] = 0;
            this.Fitness = new double[1];
            this.Fitness[0] = 0;
            Evaluate(ref problem);
        }
    }

    public Individual(ref Problem problem, Individual source)
    {
        // Copy the representation
        this.Genome = new Chromosome(ref problem);
        // A random chromosome is built and then overwritten, so copying still consumes
        // VariableCount random draws. The copy is not re-evaluated; it inherits the source's
        // fitness and constraint data.
        this.Genome.CopyFrom(ref problem, source.Genome);

        // Copy the objective value
        if (problem.Encoding == ComparisonMode.SingleObjective)
        {
            this.AuxiliaryValue = new double[1];
            this.AuxiliaryValue[0] = source.AuxiliaryValue[0];
            this.Fitness = new double[1];
            this.Fitness[0] = source.Fitness[0];
        }

        // Without constraints, Violation and ViolatedCount stay 0 rather than being copied from
        // the source.
        if (problem.ConstraintCount > 0)
        {
            this.ViolatedCount = source.ViolatedCount;
            this.Constraints = new double[problem.ConstraintCount];
            int i = 0;
            for (; i < problem.ConstraintCount; i++)
            {
                this.Constraints[i] = source.Constraints[i];
            }

            this.Violation = source.Violation;
        }
        else this.Constraints = null;
    }

    //
    // Access functions
    //

    public void Mutate(ref Problem problem, int[] flags)
    {
        // SegmentSwap ignores flags; any MutationKind not listed throws.
        switch (problem.MutationKind)
        {
            case MutationKind.RandomReset:
                this.Genome.RandomReset(ref problem, flags);
                break;
            case MutationKind.Creep:
                this.Genome.CreepMutate(ref problem, flags);
                break;
            case MutationKind.Polynomial:
                this.Genome.PolynomialMutate(ref problem, flags);
                break;
            case MutationKind.SegmentSwap:
                this.Genome.SwapSegmentGenes(ref problem);
                break;
            default:
                throw new Exception("Not yet define: Use Integer GA(0) - Real GA(1) - Integer GA with Range that Vary (2) - REal GA with Integer-type of vary (3)");
        }
    }

    public void MutateGene(ref Problem problem, int i)
    {
        // Always applies polynomial mutation to gene i, whatever MutationKind is set.
        this.Genome.PolynomialMutateGene(ref problem, i);
    }

    public double GetGene(int i)
    {
        return (this.Genome.GetValue(i));
    }
    
    public double[] GetConstraints()
    {
        // Returns the stored array itself, so writes through it change this individual; it is null
        // when there are no constraints.
        return (this.Constraints);
    }
    
    public double GetConstraint(int i)
    {
        return (this.Constraints[i]);
    }
    
    public void SetConstraint(int i, double value)
    {
        this.Constraints[i] = value;
    }

    public double GetViolation() { return (this.Violation); }
    public int GetViolatedCount() { return (this.ViolatedCount); }

    public void SetViolation(double value) { this.Violation = value; }
    public void SetViolatedCount(int i) { this.ViolatedCount = i; }

    /// <summary>
    /// Both getters read element 0 only.
    /// </summary>
    public double GetFitness() { return (this.Fitness[0]); }
    public double GetAuxiliaryValue() { return (this.AuxiliaryValue[0]); }

    public void SetFitness(ref Problem problem, double value)
    {
        // Only single-objective problems have a fitness slot to write; any other encoding throws.
        if (problem.Encoding == ComparisonMode.SingleObjective)
            this.Fitness[0] = value;
        else
            throw new Exception("Not yet define for multi-objective");
    }

    public void SetAuxiliaryValue(ref Problem problem, double value)
    {
        if (problem.Encoding == ComparisonMode.SingleObjective)
            this.AuxiliaryValue[0] = value;
        else
            throw new Exception("Not yet define for multi-objective");
    }

    public void SetGene(int i, double value)
    {
        this.Genome.SetValue(i, value);
    }

    /// <summary>
    /// Same effect as SetGene.
    /// </summary>
    public void AssignGene(int i, double value)
    {
        this.Genome.SetValue(i, value);
    }

    public void RandomizeGene(ref Problem problem, int i)
    {
        // Redraws gene i over its full range with the same rounding as the chromosome constructor;
        // nothing is re-evaluated.
        double p = problem.Random.NextDoubleInRange(problem.Bounds[i, 0], problem.Bounds[i, 1]);
        if (problem.IntegerFlags[i] == GeneKind.Integer) p = (int)(p + 0.5);
        this.Genome.SetValue(i, p);
    }

    public int GetSegmentCount() { return this.Genome.GetSegmentCount(); }
    public double GetSegmentSum(int i) { return this.Genome.GetSegmentSum(i); }
    public int GetSegmentEnd(int i) { return this.Genome.GetSegmentEnd(i); }

    // Evaluate the objective
    public void Evaluate(ref Problem problem)
    {
        // Segment swapping scores the genome with BuildSegments, which also refreshes the segment
        // data SwapSegmentGenes needs; Decode and the constraint fields are skipped in that case.
        if (problem.MutationKind == MutationKind.SegmentSwap)
            Fitness[0] = this.Genome.BuildSegments(ref problem);

        else
        {
            // Genes go into a fresh array, and Fitness is passed as the objectives array, so
            // Decode writes the objective straight into it.
            double[] values = new double[problem.VariableCount];

            for (int i = 0; i < problem.VariableCount; i++)
                values[i] = this.Genome.GetValue(i);

            problem.Decode(values, Fitness, Constraints, ref Violation, ref ViolatedCount);
        }

        // Store the objective so that a larger value is better
        if (problem.Encoding == ComparisonMode.SingleObjective)
        {
            // Minimizing stores the negated fitness: a fitness of 3 gives an auxiliary value of
            // -3, so comparisons on AuxiliaryValue always prefer larger values.
            if (problem.Senses[0] == Neighborhood.Maximize) SetAuxiliaryValue(ref problem, Fitness[0]);
            else SetAuxiliaryValue(ref problem, -Fitness[0]);
        }
    }

    public void SetGenes(ref Problem problem, double[] values)
    {
        for (int i = 0; i < problem.VariableCount; i++)
            Genome.SetValue(i, values[i]);
    }

    public void Load(ref Problem problem, double[] values, double[] objectives, double[] constraints, double violation)
    {
        // Overwrites the genes, Fitness and constraint data from external results without calling
        // Decode; AuxiliaryValue is not updated.
        int i = 0;
        for (; i < problem.VariableCount; i++)
            Genome.SetValue(i, values[i]);

        i = 0;
        for (; i < problem.ObjectiveCount; i++)
            this.Fitness[i] = objectives[i];


        // Penalty function approach - Constraints
        if (problem.ConstraintCount > 0)
        {
            // Determine if feasible or not
            this.ViolatedCount = 0;

            // Function Value
            i = 0;
            for (; i < problem.ConstraintCount; i++)
            {
                this.Constraints[i] = constraints[i];

                // A constraint value of at least 0.00001 counts as violated: values 0, 0.00002 and
                // -1 give ViolatedCount 1. The total violation comes from the argument and is not
                // computed here.
                if (this.Constraints[i] >= 0.00001) this.ViolatedCount++;
            }

            this.Violation = violation;
        }
    }

    // Comparison of Function Values to determine which of the two parents are better

    // Feasibility first, then objective
    public bool IsBetterByObjective(ref Problem problem, Individual first, Individual second, int i)
    {
        double valueA = 0.0;
        double valueB = 0.0;

        // i = 0 compares Fitness signed by Senses[0]; i = 1 compares AuxiliaryValue, which
        // Evaluate has already signed; any other index throws.
        if (i == 0)
        {
            if (problem.Senses[0] == Neighborhood.Maximize)
            {
                valueA = first.Fitness[0];
                valueB = second.Fitness[0];
            }
            else
            {
                valueA = -first.Fitness[0];
                valueB = -second.Fitness[0];
            }
        }
        else if (i == 1)
        {
            valueA = first.AuxiliaryValue[0];
            valueB = second.AuxiliaryValue[0];
        }
        else throw new Exception("No such index - Weighted Sum");

        // Violations up to 1e-10 count as feasible, and a feasible first beats an infeasible
        // second outright. If both are feasible or their violations differ by at most 1e-10, the
        // larger value wins; otherwise the smaller violation wins. Equal values return false.
        if (first.Violation <= 1e-10 && second.Violation > 1e-10) return (true);
        else if (first.Violation <= 1e-10 && second.Violation <= 1e-10 || Math.Abs(first.Violation - second.Violation) <= 1e-10)
        {
            if (valueA > valueB) return (true);
        }
        else if (first.Violation < second.Violation) return (true);

        return (false);
    }

    // Objective with the violation as penalty
    public bool IsBetterWithPenalty(ref Problem problem, Individual first, Individual second)
    {
        // Violation is subtracted when maximizing and added when minimizing: fitness 10 with
        // violation 3 scores 7 and loses to fitness 8 with violation 0.
        if (problem.Senses[0] == Neighborhood.Maximize)
        {
            if (first.Fitness[0] - first.Violation > second.Fitness[0] - second.Violation) return (true);
        }
        else
        {
            if (first.Fitness[0] + first.Violation < second.Fitness[0] + second.Violation) return (true);
        }

        return (false);
    }

    public bool IsBetterFitness(ref Problem problem, Individual first, Individual second)
    {
        // Ignores constraints entirely; equal fitness returns false.
        if (problem.Senses[0] == Neighborhood.Maximize)
        {
            if (first.Fitness[0] > second.Fitness[0]) return (true);
        }
        else
        {
            if (first.Fitness[0] < second.Fitness[0]) return (true);
        }

        return (false);
    }

    // Three Comparison Function
    public bool IsPreferred(ref Problem problem, Individual first, Individual second)
    {
        bool result = false;

        // ConstraintHandling picks the comparison; Objective uses IsBetterByObjective with index
        // 0, which compares Fitness.
        switch (problem.ConstraintHandling)
        {
            case ConstraintMode.Fitness:
                result = this.IsBetterFitness(ref problem, first, second);
                break;
            case ConstraintMode.Penalty:
                result = this.IsBetterWithPenalty(ref problem, first, second);
                break;
            case ConstraintMode.Objective:
                result = this.IsBetterByObjective(ref problem, first, second, 0);
                break;
            default:
                throw new Exception("Not yet defined - Select Restricted Operator by RType to be either 0,1 or 2");
        }

        return (result);
    }

    public double ReadGene(int i)
    {
        return Genome.GetValue(i);
    }

    public void WriteGene(int i, double value)
    {
    }

    // Copy Function
    public Individual CopyFrom(ref Problem problem, Individual source)
    {
        // Writes into this individual's existing arrays, so it must have been built for the same
        // problem; the single-objective branch needs AuxiliaryValue and Fitness allocated.
        Genome.CopyFrom(ref problem, source.Genome);

        if (problem.Encoding == ComparisonMode.SingleObjective)
        {
            AuxiliaryValue[0] = source.AuxiliaryValue[0];
            Fitness[0] = source.Fitness[0];
        }

        if (problem.ConstraintCount > 0)
        {
            ViolatedCount = source.ViolatedCount;
            for (int i = 0; i < problem.ConstraintCount; i++)
                Constraints[i] = source.Constraints[i];

            Violation = source.Violation;
        }

        return (this);
    }
}

// One- or two-point crossover
public sealed class PointCrossover : Crossover
{
    /// <summary>
    /// Either 1 or 2; any other value makes Apply throw.
    /// </summary>
    private int pointCount;

    // Constructor
    public PointCrossover(int n)
    {
        pointCount = n;
    }

    public override void Apply(ref Problem problem, Individual first, Individual second)
    {
        int i, l;
        double tmp;

        // Copy Two Parents (For comparison purpose)
        Individual childA = new Individual(ref problem, first);
        // Children start as full copies of the parents, fitness included, and only their genes
        // change below.
        Individual childB = new Individual(ref problem, second);

        // No CrossoverRate draw is made here, unlike the uniform and simulated binary crossovers,
        // so an exchange always happens.
        switch (pointCount)
        {
            case 1:
                // One-point crossover: genes 0 through l inclusive are exchanged, so l = 2 swaps
                // genes 0, 1 and 2.
                l = problem.Random.NextIntInRange(0, problem.VariableCount - 1);
                i = 0;
                for (; i <= l; i++)
                {
                    // Swap Values at Chosen Crossover Point
                    tmp = childA.GetGene(i);
                    childA.SetGene(i, childB.GetGene(i));
                    childB.SetGene(i, tmp);
                }
                break;
            case 2:
                // Two-point crossover: m is redrawn until it differs from l, the pair is ordered,
                // and genes from l up to but excluding m are swapped; l = 1 and m = 3 swap genes 1
                // and 2.
                l = problem.Random.NextIntInRange(0, problem.VariableCount - 1);
                int m;

                do
                {
                    m = problem.Random.NextIntInRange(0, problem.VariableCount - 1);
                } while (l == m);

                if (l > m) { int swap = l; l = m; m = swap; }

                i = l;
                for (; i < m; i++)
                {
                    // Swap Values at Chosen Crossover Point
                    tmp = childA.GetGene(i);
                    childA.SetGene(i, childB.GetGene(i));
                    childB.SetGene(i, tmp);
                }
                break;
            default:
                throw new Exception("No such crossover operator");
        }

        // Under the competitive model the children are evaluated and may replace the parents
        // through SelectBestPairing; otherwise the parents take the children's genes
        // unconditionally and are not re-evaluated here.
        if (problem.GenerationModel == LayoutKind.Competitive)
        {
            childA.Evaluate(ref problem);
            childB.Evaluate(ref problem);

            // Choose the better pairing of parents and offspring
            SelectBestPairing(ref problem, first, second, childA, childB);
        }
        else
        {
            for (i = 0; i < problem.VariableCount; i++)
            {
                first.SetGene(i, childA.GetGene(i));
                second.SetGene(i, childB.GetGene(i));
            }
        }
    }
}

// Discrete Uniform Crossover
public sealed class UniformCrossover : Crossover
{
    private double swapProbability;

    // Constructor
    public UniformCrossover()
    {
        // Each gene is exchanged with even odds by default.
        swapProbability = 0.5;	// Uniform (prob = 0.5)
    }

    // Constructor 2
    public UniformCrossover(double p)
    {
        swapProbability = p;
    }

    public override void Apply(ref Problem problem, Individual first, Individual second)
    {
        int i;
        double tmp;

        // Copy Two Parents (For comparison purpose)
        Individual childA = new Individual(ref problem, first);
        Individual childB = new Individual(ref problem, second);

        // With probability 1 - CrossoverRate nothing happens: the parents keep their genes and the
        // child copies are discarded.
        if (problem.Random.NextBernoulli(problem.CrossoverRate))
        {
            i = 0;
            for (; i < problem.VariableCount; i++)
            {
                // Each gene is exchanged independently with probability swapProbability.
                if (problem.Random.NextBernoulli(swapProbability))
                {
                    tmp = childA.GetGene(i);
                    childA.SetGene(i, childB.GetGene(i));
                    childB.SetGene(i, tmp);
                }
            }

            if (problem.GenerationModel == LayoutKind.Competitive)
            {
                childA.Evaluate(ref problem);
                childB.Evaluate(ref problem);

                // Choose the better pairing of parents and offspring
                SelectBestPairing(ref problem, first, second, childA, childB);
            }
            else
            {
                for (i = 0; i < problem.VariableCount; i++)
                {
                    first.SetGene(i, childA.GetGene(i));
                    second.SetGene(i, childB.GetGene(i));
                }
            }
        }
    }
}

// Simulated Binary Crossover
public sealed class SimulatedBinaryCrossover : Crossover
{
    private double swapProbability;

    // Constructor
    public SimulatedBinaryCrossover()
    {
        swapProbability = 0.5;
    }

    // Constructor 2
    public SimulatedBinaryCrossover(double value)
    {
        swapProbability = value;
    }

    public override void Apply(ref Problem problem, Individual first, Individual second)
    {
        int i;
        double yl, yu, y1, y2, beta, betaq, alpha, child;
        // eta defaults to 10 and is read from DistributionIndices[1] when that array exists; a
        // larger eta keeps the children closer to their parents.
        double eta = 10;

        if (problem.DistributionIndices != null)
            eta = problem.DistributionIndices[1];

        // Copy Two Parents (For comparison purpose)
        Individual childA = new Individual(ref problem, first);
        Individual childB = new Individual(ref problem, second);

        if (problem.Random.NextBernoulli(problem.CrossoverRate))
        {
            i = 0;
            for (; i < problem.VariableCount; i++)
            {
                // A gene is recombined with probability swapProbability, and only when the two
                // values differ by at least 1e-10, which keeps y2 - y1 and beta nonzero.
                if (problem.Random.NextBernoulli(swapProbability) && Math.Abs(childA.ReadGene(i) - childB.ReadGene(i)) >= 1e-10)
                {
                    yl = problem.Bounds[i, 0];
                    yu = problem.Bounds[i, 1];

                    // Determine which one of x1 and x2 is greater
                    if (childB.ReadGene(i) > childA.ReadGene(i))
                    {
                        // y1 is the smaller value and y2 the larger, whichever child holds it.
                        y1 = childA.ReadGene(i);
                        y2 = childB.ReadGene(i);
                    }
                    else
                    {
                        y1 = childB.ReadGene(i);
                        y2 = childA.ReadGene(i);
                    }

                    // Compute Beta
                    if (y1 - yl > yu - y2) beta = (y2 - y1) / (2 * yu - y2 - y1);
                    else beta = (y2 - y1) / (y2 + y1 - 2 * yl);

                    // Compute Alpha
                    alpha = problem.Random.NextUniform() * (2.0 - Math.Pow(beta, eta + 1.0));

                    // Determine BetaQ
                    if (alpha <= 1.0) betaq = Math.Pow(alpha, 1.0 / (eta + 1.0));
                    else betaq = Math.Pow(1.0 / (2.0 - alpha), 1.0 / (eta + 1.0));

                    // Compute Offspring
                    child = 0.5 * (y1 + y2 - betaq * (y2 - y1));
                    // With bounds 0..10, y1 = 4, y2 = 6 and eta 10, the lower bound counts as
                    // nearer on a tie, so beta = 2/10 = 0.2. A uniform draw of 0.25 gives alpha ≈
                    // 0.5 and betaq = 0.5^(1/11) ≈ 0.939, making this child 0.5*(10 - 1.878) ≈
                    // 4.061 and the other ≈ 5.939.
                    if (problem.IntegerFlags[i] == GeneKind.Integer) child = (int)(child + 0.5);
                    // childA always gets the lower child and childB the upper, whichever parent
                    // held the smaller value; the two lie symmetric about the parents' midpoint.
                    childA.SetGene(i, child);

                    child = 0.5 * (y1 + y2 + betaq * (y2 - y1));
                    if (problem.IntegerFlags[i] == GeneKind.Integer) child = (int)(child + 0.5);
                    childB.SetGene(i, child);
                }
            }

            // Same competitive or direct write-back as the other crossovers, reached only when the
            // CrossoverRate draw succeeded.
            if (problem.GenerationModel == LayoutKind.Competitive)
            {
                childA.Evaluate(ref problem);
                childB.Evaluate(ref problem);

                // Choose the better pairing of parents and offspring
                SelectBestPairing(ref problem, first, second, childA, childB);
            }
            else
            {
                for (i = 0; i < problem.VariableCount; i++)
                {
                    first.SetGene(i, childA.GetGene(i));
                    second.SetGene(i, childB.GetGene(i));
                }
            }
        }
    }
}
