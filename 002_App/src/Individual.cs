/*
 * Represents one candidate in a genetic algorithm: a Chromosome of genes plus objective values,
 * fitness, constraint violations and the Crowding and Rank scores. Construction builds the genome,
 * sizes Violations from ConstraintCount and, for a single objective, evaluates at once. Evaluate
 * turns the genes into objectives via the configuration and, for one objective, signs fitness so
 * that larger is better. The IsBetter family compares two individuals under the configured
 * ConstraintHandling and reads only its arguments, never the instance it is called on. Copying
 * uses either the copy constructor, which allocates, or CopyFrom, which reuses existing arrays.
 */
using System;
/// <summary>
/// A candidate solution. fitness and Objectives are allocated here only for a single objective
/// (Encoding Standard); otherwise a derived class must allocate them before they are read.
/// </summary>
public class Individual
{
    /// <summary>
    /// Gene storage; every gene read and write in this class goes through it, and both copy
    /// constructors create their own Chromosome object rather than sharing other's.
    /// </summary>
    protected Chromosome Genome;
    protected double[] fitness;
    protected double[] Objectives;
    /// <summary>
    /// The comparisons read this as a constraint measure: IsBetterConstrained treats values at or
    /// below 1e-10 as zero, and IsBetterPenalized subtracts it from or adds it to the objective.
    /// </summary>
    protected double Crowding;
    /// <summary>
    /// Assign sets this to the number of violations at or above 1e-5; elsewhere in this class it is
    /// only stored, copied and passed on.
    /// </summary>
    protected int Rank;
    protected double[] Violations;
    public Individual(ref GaConfig config)
    {
        Genome = new Chromosome(ref config);
        // Violations stays null when ConstraintCount is 0, so every read of it elsewhere is guarded
        // by ConstraintCount > 0.
        if (config.ConstraintCount == 0)
        {
            Violations = null;
        }
        else
        {
            Violations = new double[config.ConstraintCount];
        }
        Rank = 0;
        Crowding = 0;
        // Only the single-objective case evaluates here; for other kinds fitness and Objectives
        // are still null, and Evaluate would fail on them.
        if (config.Encoding == OperatorPhase.Standard)
        {
            fitness = new double[1];
            fitness[0] = 0;
            Objectives = new double[1];
            Objectives[0] = 0;
            // Evaluate comes last because it writes into the fitness and Objectives arrays
            // allocated just above.
            Evaluate(ref config);
        }
    }
    /// <summary>
    /// Same as the first constructor, except the genes come from values, which needs at least
    /// DimensionCount entries, before evaluation, so a Standard individual is scored on those
    /// values.
    /// </summary>
    public Individual(ref GaConfig config, double[] values)
    {
        Genome = new Chromosome(ref config);
        SetGenes(ref config, values);
        if (config.ConstraintCount == 0)
        {
            Violations = null;
        }
        else
        {
            Violations = new double[config.ConstraintCount];
        }
        Rank = 0;
        Crowding = 0;
        if (config.Encoding == OperatorPhase.Standard)
        {
            fitness = new double[1];
            fitness[0] = 0;
            Objectives = new double[1];
            Objectives[0] = 0;
            Evaluate(ref config);
        }
    }

    /// <summary>
    /// Copy constructor. Rank, Crowding and Violations are copied only when ConstraintCount &gt; 0;
    /// otherwise Rank and Crowding keep their default of 0.
    /// </summary>
    public Individual(ref GaConfig config, Individual other)
    {
        Genome = new Chromosome(ref config);
        Genome.CopyFrom(ref config, other.Genome);
        if (config.Encoding == OperatorPhase.Standard)
        {
            fitness = new double[1];
            // Only index 0 is copied, so other must also have been built under Encoding Standard
            // for these arrays to exist.
            fitness[0] = other.fitness[0];
            Objectives = new double[1];
            Objectives[0] = other.Objectives[0];
        }
        if (config.ConstraintCount > 0)
        {
            Rank = other.Rank;
            Violations = new double[config.ConstraintCount];
            for (int ii = 0; ii < config.ConstraintCount; ii++)
            {
                Violations[ii] = other.Violations[ii];
            }
            Crowding = other.Crowding;
        }
        else
        {
            Violations = null;
        }
    }
    /// <summary>
    /// Binary, Integer and Polynomial act on the given gene indices; Encoded swaps within the
    /// genome and ignores indices; any other kind throws.
    /// </summary>
    public void Mutate(ref GaConfig config, int[] indices)
    {
        switch (config.MutationKind)
        {
            case OperatorKind.Binary: Genome.RandomMutation(ref config, indices);
                break;
            case OperatorKind.Integer: Genome.RandomStepMutation(ref config, indices);
                break;
            case OperatorKind.Polynomial: Genome.PolynomialMutation(ref config, indices);
                break;
            case OperatorKind.Encoded: Genome.SwapMutation(ref config);
                break;
            default: throw new System.Exception(Messages.UnknownReplacementKind());
        }
    }
    /// <summary>
    /// Single-gene polynomial mutation, used whatever MutationKind says.
    /// </summary>
    public void Mutate(ref GaConfig config, int index) => Genome.PolynomialMutation(ref config, index);
    public double GetGene(int ii) => Genome[ii];
    public double[] GetViolations() => Violations;

    public double GetViolation(int ii) => Violations[ii];

    public void SetViolation(int index, double violation) => Violations[index] = violation;

    public double GetCrowding() => Crowding;

    public int GetRank() => Rank;

    public void SetCrowding(double crowding) => Crowding = crowding;
    public void SetRank(int rank) => Rank = rank;

    /// <summary>
    /// Both read index 0 only, so on a multi-objective individual they return the first entry.
    /// </summary>
    public double GetObjective() => Objectives[0];
    public double GetFitness() => fitness[0];

    /// <summary>
    /// Valid only under Encoding Standard, where the arrays hold one entry; any other encoding
    /// throws, and RankedIndividual adds index overloads for several objectives.
    /// </summary>
    public void SetObjective(ref GaConfig config, double objective)
    {
        if (config.Encoding == OperatorPhase.Standard) { Objectives[0] = objective; }
        else
        { throw new System.Exception(Messages.ObjectiveNotSingle()); }
    }
    public void SetFitness(ref GaConfig config, double value)
    {
        if (config.Encoding == OperatorPhase.Standard) { fitness[0] = value; }
        else { throw new System.Exception(Messages.FitnessNotSingle()); }
    }
    public void SetGene(int index, double value) => Genome.SetGene(index, value);
    public void SetGeneValue(int index, double value) => Genome.SetGene(index, value);
    public void RandomizeGene(ref GaConfig config, int index)
    {
        // Draws from Random.NextUniform between the gene's two bound columns, Bounds[index, 0] and
        // Bounds[index, 1].
        double x = config.Random.NextUniform(config.Bounds[index, 0], config.Bounds[index, 1]);
        // A GeneKinds entry of 0 marks an integer gene. The (int) cast truncates toward zero, so
        // 2.6 becomes 3, but -2.6 becomes -2.
        if (config.GeneKinds[index] == ConstraintSpec.Fixed) { x = (int)(x + 0.5); }
        Genome.SetGene(index, x);
    }

    public int GetLength() => Genome.GetBinCount();

    public double GetGeneValue(int index) => Genome.GetFreeSpace(index);

    public int GetGeneBit(int index) => Genome.GetBinEnd(index);

    /// <summary>
    /// Fills Objectives, Violations and the rest from the current genome, then derives fitness for
    /// a single objective.
    /// </summary>
    public void Evaluate(ref GaConfig config)
    {
        // Encoded genomes are scored by ComputeBins alone, which fills only Objectives[0];
        // Violations, Crowding and Rank are left as they are.
        if (config.MutationKind == OperatorKind.Encoded)
        {
            Objectives[0] = Genome.ComputeBins(ref config);
        }
        else
        {
            // ApplyBounds gets a fresh array of the first DimensionCount genes, so writes it makes
            // to that array do not reach the genome.
            double[] phenoType = new double[config.DimensionCount];
            for (int ii = 0; ii < config.DimensionCount; ii++)
            {
                phenoType[ii] = Genome[ii];
            }
            // Objectives and Violations are array references that ApplyBounds can fill in place;
            // Crowding and Rank are passed by value, so this call cannot change them on this
            // instance.
            config.ApplyBounds(phenoType, Objectives, Violations, Crowding, Rank);
        }
        // Fitness equals the objective when maximizing and its negation otherwise: minimizing with
        // objective 4 gives fitness -4, which beats objective 6 at -6.
        if (config.Encoding == OperatorPhase.Standard)
        {
            if (config.ObjectiveSenses[0] == ChromosomeState.Maximization)
            {
                SetFitness(ref config, Objectives[0]);
            }
            else
            {
                SetFitness(ref config, -Objectives[0]);
            }
        }

    }

    public void SetGenes(ref GaConfig config, double[] values)
    {
        for (int ii = 0; ii < config.DimensionCount; ii++)
        {
            Genome.SetGene(ii, values[ii]);
        }
    }
    /// <summary>
    /// Loads genes, objectives and violations computed elsewhere without calling Evaluate; Rank and
    /// Crowding change only when constraints exist.
    /// </summary>
    public void Assign(ref GaConfig config, double[] values, double[] objectives, double[] violations, double crowding)
    {
        for (int ii = 0; ii < config.DimensionCount; ii++)
        {
            Genome.SetGene(ii, values[ii]);
        }
        // The objective count here is ObjectiveCount, so Objectives must be at least that long.
        for (int ii = 0; ii < config.ObjectiveCount; ii++)
        {
            Objectives[ii] = objectives[ii];
        }
        if (config.ConstraintCount > 0)
        {
            Rank = 0;
            for (int ii = 0; ii < config.ConstraintCount; ii++)
            {
                Violations[ii] = violations[ii];
                // Example: violations (0, 2e-5, 0.3) give Rank 2, since 0 is below the 1e-5
                // threshold.
                if (Violations[ii] >= 1e-5) Rank++;
            }
            Crowding = crowding;
        }
    }

    /// <summary>
    /// Mode 0 uses the first objective, negated when minimizing; mode 1 uses fitness[0], already
    /// signed by Evaluate; other modes throw. Crowding decides first: at most 1e-10 beats above it;
    /// if both are that small or differ by at most 1e-10, the strictly larger value wins; otherwise
    /// the smaller Crowding wins, so 0.2 beats 0.5.
    /// </summary>
    public bool IsBetterConstrained(ref GaConfig config, Individual left, Individual right, int mode)
    {
        double ai = 0, bi = 0;
        switch (mode)
        {
            case 0:
                if (config.ObjectiveSenses[0] == ChromosomeState.Maximization)
                {
                    ai = left.Objectives[0];
                    bi = right.Objectives[0];
                }
                else
                {
                    ai = -left.Objectives[0];
                    bi = -right.Objectives[0];
                }
                break;
            case 1:
                ai = left.fitness[0];
                bi = right.fitness[0];
                break;
            default: throw new System.Exception(Messages.UnknownCompareMode());
        }
        if (left.Crowding <= 1.0e-10 && right.Crowding > 1.0e-10)
        {
            return true;

        }
        else if (left.Crowding <= 1.0e-10 && right.Crowding <= 1.0e-10 || (Math.Abs(left.Crowding - right.Crowding) <= 1.0e-10))
        {
            if (ai > bi)
            {
                return true;
            }

        }
        else
        {
            if (left.Crowding < right.Crowding)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Maximizing, left objective 10 with Crowding 3 scores 7 and loses to right objective 8 with
    /// Crowding 0; equal scores return false.
    /// </summary>
    public bool IsBetterPenalized(ref GaConfig config, Individual left, Individual right)
    {
        if (config.ObjectiveSenses[0] == ChromosomeState.Maximization)
        {
            if (left.Objectives[0] - left.Crowding > right.Objectives[0] - right.Crowding)
            {
                return true;
            }
        }
        else
        {
            if (left.Objectives[0] + left.Crowding < right.Objectives[0] + right.Crowding)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Strict comparison of Objectives[0] in the configured direction; equal values return false.
    /// </summary>
    public bool IsBetterUnconstrained(ref GaConfig config, Individual left, Individual right)
    {//--没有考虑约束--//
        if (config.ObjectiveSenses[0] == ChromosomeState.Maximization)
        {
            if (left.Objectives[0] > right.Objectives[0])
            {
                return true;
            }
        }
        else
        {
            if (left.Objectives[0] < right.Objectives[0])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// None maps to the plain comparison, Polynomial to the penalty one and Gaussian to
    /// IsBetterConstrained in mode 0; any other value throws.
    /// </summary>
    public bool IsBetter(ref GaConfig config, Individual left, Individual right)
    {
        bool isNoWorseThan1 = false;
        switch (config.ConstraintHandling)
        {
            case ComparisonMode.None: isNoWorseThan1 = IsBetterUnconstrained(ref config, left, right);
                break;
            case ComparisonMode.Polynomial: isNoWorseThan1 = IsBetterPenalized(ref config, left, right);
                break;
            case ComparisonMode.Gaussian: isNoWorseThan1 = IsBetterConstrained(ref config, left, right, 0);
                break;
            default: throw new System.Exception(Messages.UnknownInitKind());
        }
        return isNoWorseThan1;
    }

    public double this[int index] { get => Genome[index]; set { } }

    /// <summary>
    /// Requires fitness and Objectives to be allocated already; only index 0 is copied here.
    /// </summary>
    public Individual CopyFrom(ref GaConfig config, Individual other)
    {
        // Unlike the copy constructor this reuses this instance's arrays, so Violations must
        // already hold ConstraintCount entries when constraints exist; it returns this for
        // chaining.
        Genome.CopyFrom(ref config, other.Genome);
        if (config.Encoding == OperatorPhase.Standard)
        {
            fitness[0] = other.fitness[0];
            Objectives[0] = other.Objectives[0];
        }
        if (config.ConstraintCount > 0)
        {
            Rank = other.Rank;
            for (int ii = 0; ii < config.ConstraintCount; ii++)
            {
                Violations[ii] = other.Violations[ii];
            }
            Crowding = other.Crowding;
        }
        return this;
    }
}
