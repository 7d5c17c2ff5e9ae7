/*
 * Runs a genetic algorithm whose members are Individual objects, or Solution objects when
 * Config.Encoding is not 0. The constructors fill the parent array Individuals and the working
 * array Offspring and choose selection, crossover and optional local-search operators from Config.
 * For Encoding 0 they also run a first cycle of statistics and survivor selection. After that the
 * caller drives each generation through the public steps: ranking, pairwise crossover, mutation
 * and optional repair of Offspring, evaluation, mapping fitness and violation to the auxiliary
 * value, statistics, optional scaling or sharing, and SelectPopulation. Config is passed by
 * reference into members and operators and is shared by all of them.
 */
using System;
using System.Reflection;

/// <summary>
/// Holds the current generation in Individuals and the next in Offspring, both of length
/// Config.PopulationSize. The auxiliary value is what selection, sorting and scaling compare,
/// oriented so that a larger value means a better objective.
/// </summary>
[DefaultMember("Item")]
public class Population
{
    /// <summary>
    /// These arrays are declared as Individual but hold Solution objects when Encoding is not 0, so
    /// Solution must derive from Individual. Both have PopulationSize slots from construction on.
    /// SelectPopulation may replace whole arrays, and ApplyCrowding may replace single entries.
    /// </summary>
    public Individual[] Individuals;
    public Individual[] Offspring;
    /// <summary>
    /// RankingMethod.Select fills this array in RankPopulation, and ReadRank exposes only its first
    /// entry.
    /// </summary>
    public int[] Ranks;
    /// <summary>
    /// Not a separate copy: ComputeObjectiveStatistics points it at one of the Offspring objects,
    /// so later changes to that member show through Best. ActivateVariable reads its pinned genes
    /// from here.
    /// </summary>
    public Individual Best;
    public Problem Config;
    /// <summary>
    /// Only stored and returned here, through WriteIteration and ReadIteration.
    /// </summary>
    protected int Iteration;

    /// <summary>
    /// Besides filling Ranks, it supplies CompareFitness, which ComputeObjectiveStatistics and rank
    /// scaling use to decide order and ties.
    /// </summary>
    protected SelectionOperator RankingMethod;
    protected Crossover Recombination;
    /// <summary>
    /// Null unless LocalSearchKind is Simplex. RepairPopulation uses it only when Encoding is 0 and
    /// LocalSearchKind is not None.
    /// </summary>
    protected OptimizerBase Repair;
    /// <summary>
    /// One flag per variable; 1 marks a variable pinned by ActivateVariable. Created only when
    /// Encoding is 0.
    /// </summary>
    protected int[] VariableFlags;
    /// <summary>
    /// Each statistic lives in a one-element array. These arrays are created only when Encoding
    /// is 0, so the Read and Write accessors need that mode.
    /// </summary>
    protected double[] MinFitness;
    protected double[] MaxFitness;
    protected double[] MeanFitness;
    protected double[] MinObjective;
    protected double[] MaxObjective;
    protected double[] MeanObjective;
    protected double[] ObjectiveVariance;
    protected double[] MinObjectiveChange;
    protected double[] MeanObjectiveChange;
    protected double[] VarianceChange;
    protected double[] MinFitnessChange;
    protected double[] MeanFitnessChange;
    /// <summary>
    /// Builds a random population of Config.PopulationSize members from a default Problem. Encoding
    /// 0 uses Individual. Any other value uses Solution and stops after operator setup, with no
    /// statistics, flags or first selection.
    /// </summary>
    public Population()
    {
        // All sizes and operator kinds come from a Problem built with its defaults, since this
        // constructor takes no settings from the caller.
        this.Config = new Problem();
        this.Individuals = new Individual[this.Config.PopulationSize];
        this.Offspring = new Individual[this.Config.PopulationSize];
        int index;
        if (this.Config.Encoding == 0)
        {
            this.Best = new Individual(ref this.Config);
            this.VariableFlags = new int[this.Config.VariableCount];
            for (index = 0; index < this.Config.VariableCount; index++)
            {
                this.VariableFlags[index] = 0;
            }
            for (index = 0; index < this.Config.PopulationSize; index++)
            {
                this.Individuals[index] = new Individual(ref this.Config);
                // Each offspring is built from the parent at the same index, so the two arrays
                // start aligned member by member.
                this.Offspring[index] = new Individual(ref this.Config, this.Individuals[index]);
            }
        }
        else
        {
            this.Best = new Solution(ref this.Config);
            for (index = 0; index < this.Config.PopulationSize; index++)
            {
                this.Individuals[index] = new Solution(ref this.Config);
                this.Offspring[index] = new Solution(ref this.Config, this.Individuals[index]);
            }
        }
        this.Ranks = new int[this.Config.PopulationSize];
        // Tournament, truncation and random tournament selection receive Config.Ranks[0] as their
        // parameter, and every selector gets this population. A SelectionKind outside the five
        // cases throws, after the member arrays are already built.
        switch (this.Config.SelectionKind)
        {
            case OperatorSpec.Tournament:
                this.RankingMethod = new TournamentSelection(this.Config.Ranks[0], this);
                break;

            case OperatorSpec.StochasticUniversal:
                this.RankingMethod = new StochasticUniversalSampling(this);
                break;

            case OperatorSpec.Truncation:
                this.RankingMethod = new TruncationSelection(this.Config.Ranks[0], this);
                break;

            case OperatorSpec.RandomTournament:
                this.RankingMethod = new RandomTournamentSelection(this.Config.Ranks[0], this);
                break;

            case OperatorSpec.RouletteWheel:
                this.RankingMethod = new RouletteWheelSelection(this);
                break;

            default:
                throw new Exception(MessageTable.Get(-265470671));
        }
        // Point crossover gets 1 or 2 cut points. Uniform and simulated binary crossover take
        // DistributionIndices[0] when that array is set and use their parameterless constructor
        // otherwise. Any other CrossoverKind throws.
        switch (this.Config.CrossoverKind)
        {
            case ArchiveStore.OnePoint:
                this.Recombination = new PointCrossover(1);
                break;

            case ArchiveStore.TwoPoint:
                this.Recombination = new PointCrossover(2);
                break;

            case ArchiveStore.Uniform:
                if (this.Config.DistributionIndices == null)
                {
                    this.Recombination = new UniformCrossover();
                }
                else
                {
                    this.Recombination = new UniformCrossover(this.Config.DistributionIndices[0]);
                }
                break;

            case ArchiveStore.SimulatedBinary:
                if (this.Config.DistributionIndices == null)
                {
                    this.Recombination = new SimulatedBinaryCrossover();
                }
                else
                {
                    this.Recombination = new SimulatedBinaryCrossover(this.Config.DistributionIndices[0]);
                }
                break;

            default:
                throw new Exception(MessageTable.Get(-265470611));
        }
        if (this.Config.Encoding == 0)
        {
            // Every statistic starts at 0, so the first change values equal the absolute first
            // statistics. For example, a first MeanFitness of 3.5 gives a MeanFitnessChange of
            // 3.5.
            this.MinFitness = new double[1];
            this.MinFitness[0] = 0.0;
            this.MaxFitness = new double[1];
            this.MaxFitness[0] = 0.0;
            this.MeanFitness = new double[1];
            this.MeanFitness[0] = 0.0;
            this.MinObjective = new double[1];
            this.MinObjective[0] = 0.0;
            this.MaxObjective = new double[1];
            this.MaxObjective[0] = 0.0;
            this.MeanObjective = new double[1];
            this.MeanObjective[0] = 0.0;
            this.ObjectiveVariance = new double[1];
            this.ObjectiveVariance[0] = 0.0;
            this.MinObjectiveChange = new double[1];
            this.MinObjectiveChange[0] = 0.0;
            this.MeanObjectiveChange = new double[1];
            this.MeanObjectiveChange[0] = 0.0;
            this.VarianceChange = new double[1];
            this.VarianceChange[0] = 0.0;
            this.MinFitnessChange = new double[1];
            this.MinFitnessChange[0] = 0.0;
            this.MeanFitnessChange = new double[1];
            this.MeanFitnessChange[0] = 0.0;
            // None leaves Repair null. An unknown kind throws after the statistics arrays already
            // exist.
            switch (this.Config.LocalSearchKind)
            {
                case ParameterSpec.None:
                    break;

                case ParameterSpec.Simplex:
                    this.Repair = new SimplexOptimizer(ref this.Config);
                    break;

                default:
                    throw new Exception(MessageTable.Get(-265470627));
            }
            // The first cycle runs fitness statistics, auxiliary values and objective statistics,
            // then optional scaling, then survivor selection. It then repeats the three statistics
            // steps so they describe the Offspring array as it stands after SelectPopulation.
            this.ComputeFitnessStatistics();
            this.MutateOffspring();
            this.ComputeObjectiveStatistics();
            // Rescaling happens only for these two selection kinds or for the Sharing model. Every
            // other selector sees the raw auxiliary values set by MutateOffspring.
            if (((this.Config.SelectionKind == OperatorSpec.StochasticUniversal) || (this.Config.SelectionKind == OperatorSpec.RouletteWheel)) || (this.Config.GenerationModel == LayoutKind.Sharing))
            {
                this.ApplyRankScaling();
                if (this.Config.GenerationModel == LayoutKind.Sharing)
                {
                    this.ApplyFitnessSharing();
                }
                // Scaling changed the auxiliary values, so the mean, variance, extremes and Best
                // are recomputed from the scaled values.
                this.ComputeObjectiveStatistics();
            }
            this.SelectPopulation();
            this.ComputeFitnessStatistics();
            this.MutateOffspring();
            this.ComputeObjectiveStatistics();
        }
    }

    /// <summary>
    /// Seeds the first Config.SeedCount members with the genes in sols and fills the rest randomly,
    /// so SeedCount must not exceed PopulationSize. Config becomes the caller's Problem object
    /// itself, so changes made through either reference are seen by both.
    /// </summary>
    public Population(ref Problem pso, double[] sols)
    {
        // Fields are null when a constructor starts, so this branch always runs and Config ends as
        // the caller's pso object. The Problem created first is discarded.
        if (this.Config == null)
        {
            this.Config = new Problem();
            this.Config = pso;
        }
        this.Individuals = new Individual[this.Config.PopulationSize];
        this.Offspring = new Individual[this.Config.PopulationSize];
        int index;
        if (this.Config.Encoding == 0)
        {
            this.VariableFlags = new int[this.Config.VariableCount];
            for (index = 0; index < this.Config.VariableCount; index++)
            {
                this.VariableFlags[index] = 0;
            }
            // The first SeedCount parents and offspring are all built from sols, so every seeded
            // slot starts from the same genes. The remaining slots get random parents, with
            // offspring built from those parents.
            for (index = 0; index < this.Config.SeedCount; index++)
            {
                this.Individuals[index] = new Individual(ref this.Config, sols);
                this.Offspring[index] = new Individual(ref this.Config, sols);
            }
            for (index = this.Config.SeedCount; index < this.Config.PopulationSize; index++)
            {
                this.Individuals[index] = new Individual(ref this.Config);
                this.Offspring[index] = new Individual(ref this.Config, this.Individuals[index]);
            }
            this.Best = new Individual(ref this.Config);
        }
        else
        {
            // For other encodings every slot is first created at random. SetGenes then overwrites
            // the genes of the first SeedCount parents and offspring with sols.
            for (index = 0; index < this.Config.PopulationSize; index++)
            {
                this.Individuals[index] = new Solution(ref this.Config);
                this.Offspring[index] = new Solution(ref this.Config, this.Individuals[index]);
            }
            for (index = 0; index < this.Config.SeedCount; index++)
            {
                this.Individuals[index].SetGenes(ref this.Config, sols);
                this.Offspring[index].SetGenes(ref this.Config, sols);
            }
            this.Best = new Solution(ref this.Config);
        }
        this.Ranks = new int[this.Config.PopulationSize];
        switch (this.Config.SelectionKind)
        {
            case OperatorSpec.Tournament:
                this.RankingMethod = new TournamentSelection(this.Config.Ranks[0], this);
                break;

            case OperatorSpec.StochasticUniversal:
                this.RankingMethod = new StochasticUniversalSampling(this);
                break;

            case OperatorSpec.Truncation:
                this.RankingMethod = new TruncationSelection(this.Config.Ranks[0], this);
                break;

            case OperatorSpec.RandomTournament:
                this.RankingMethod = new RandomTournamentSelection(this.Config.Ranks[0], this);
                break;

            case OperatorSpec.RouletteWheel:
                this.RankingMethod = new RouletteWheelSelection(this);
                break;

            default:
                throw new Exception(MessageTable.Get(-265470671));
        }
        switch (this.Config.CrossoverKind)
        {
            case ArchiveStore.OnePoint:
                this.Recombination = new PointCrossover(1);
                break;

            case ArchiveStore.TwoPoint:
                this.Recombination = new PointCrossover(2);
                break;

            case ArchiveStore.Uniform:
                if (this.Config.DistributionIndices == null)
                {
                    this.Recombination = new UniformCrossover();
                }
                else
                {
                    this.Recombination = new UniformCrossover(this.Config.DistributionIndices[0]);
                }
                break;

            case ArchiveStore.SimulatedBinary:
                if (this.Config.DistributionIndices == null)
                {
                    this.Recombination = new SimulatedBinaryCrossover();
                }
                else
                {
                    this.Recombination = new SimulatedBinaryCrossover(this.Config.DistributionIndices[0]);
                }
                break;

            default:
                throw new Exception(MessageTable.Get(-265470611));
        }
        if (this.Config.Encoding == 0)
        {
            this.MinFitness = new double[1];
            this.MinFitness[0] = 0.0;
            this.MaxFitness = new double[1];
            this.MaxFitness[0] = 0.0;
            this.MeanFitness = new double[1];
            this.MeanFitness[0] = 0.0;
            this.MinObjective = new double[1];
            this.MinObjective[0] = 0.0;
            this.MaxObjective = new double[1];
            this.MaxObjective[0] = 0.0;
            this.MeanObjective = new double[1];
            this.MeanObjective[0] = 0.0;
            this.ObjectiveVariance = new double[1];
            this.ObjectiveVariance[0] = 0.0;
            this.MinObjectiveChange = new double[1];
            this.MinObjectiveChange[0] = 0.0;
            this.MeanObjectiveChange = new double[1];
            this.MeanObjectiveChange[0] = 0.0;
            this.VarianceChange = new double[1];
            this.VarianceChange[0] = 0.0;
            this.MinFitnessChange = new double[1];
            this.MinFitnessChange[0] = 0.0;
            this.MeanFitnessChange = new double[1];
            this.MeanFitnessChange[0] = 0.0;
            switch (this.Config.LocalSearchKind)
            {
                case ParameterSpec.None:
                    break;

                case ParameterSpec.Simplex:
                    this.Repair = new SimplexOptimizer(ref this.Config);
                    break;

                default:
                    throw new Exception(MessageTable.Get(-265470627));
            }
            this.ComputeFitnessStatistics();
            this.MutateOffspring();
            this.ComputeObjectiveStatistics();
            if (((this.Config.SelectionKind == OperatorSpec.StochasticUniversal) || (this.Config.SelectionKind == OperatorSpec.RouletteWheel)) || (this.Config.GenerationModel == LayoutKind.Sharing))
            {
                this.ApplyRankScaling();
                if (this.Config.GenerationModel == LayoutKind.Sharing)
                {
                    this.ApplyFitnessSharing();
                }
                this.ComputeObjectiveStatistics();
            }
            // Unlike the default constructor, this one evaluates the parents and gives them
            // auxiliary values. Each Offspring slot is then set to the same object as the parent
            // at that index, so both arrays share their members until SelectPopulation replaces
            // one of them.
            this.EvaluateIndividuals();
            this.MutateIndividuals();
            for (index = 0; index < this.Config.PopulationSize; index++)
            {
                this.Offspring[index] = this.Individuals[index];
            }
            this.SelectPopulation();
            this.ComputeFitnessStatistics();
            this.MutateOffspring();
            this.ComputeObjectiveStatistics();
        }
    }

    public int ReadIteration()
    {
        return this.Iteration;
    }

    public double ReadMinFitness()
    {
        return this.MinFitness[0];
    }

    public double ReadMaxFitness()
    {
        return this.MaxFitness[0];
    }

    public double ReadMeanFitness()
    {
        return this.MeanFitness[0];
    }

    public double ReadMinObjective()
    {
        return this.MinObjective[0];
    }

    public double ReadMaxObjective()
    {
        return this.MaxObjective[0];
    }

    public double ReadMeanObjective()
    {
        return this.MeanObjective[0];
    }

    public double ReadObjectiveVariance()
    {
        return this.ObjectiveVariance[0];
    }

    public double ReadMeanFitnessChange()
    {
        return this.MeanFitnessChange[0];
    }

    public double ReadMinFitnessChange()
    {
        return this.MinFitnessChange[0];
    }

    public double ReadVarianceChange()
    {
        return this.VarianceChange[0];
    }

    public double ReadMeanObjectiveChange()
    {
        return this.MeanObjectiveChange[0];
    }

    public double ReadMinObjectiveChange()
    {
        return this.MinObjectiveChange[0];
    }

    public void WriteIteration(int value)
    {
        this.Iteration = value;
    }

    public void WriteMinFitness(double value)
    {
        this.MinFitness[0] = value;
    }

    public void WriteMaxFitness(double value)
    {
        this.MaxFitness[0] = value;
    }

    public void WriteMeanFitness(double value)
    {
        this.MeanFitness[0] = value;
    }

    public void WriteMinObjective(double value)
    {
        this.MinObjective[0] = value;
    }

    public void WriteMaxObjective(double value)
    {
        this.MaxObjective[0] = value;
    }

    public void WriteMeanObjective(double value)
    {
        this.MeanObjective[0] = value;
    }

    public void WriteObjectiveVariance(double value)
    {
        this.ObjectiveVariance[0] = value;
    }

    public void WriteMeanFitnessChange(double value)
    {
        this.MeanFitnessChange[0] = value;
    }

    public void WriteMinFitnessChange(double value)
    {
        this.MinFitnessChange[0] = value;
    }

    public void WriteVarianceChange(double value)
    {
        this.VarianceChange[0] = value;
    }

    public void WriteMeanObjectiveChange(double value)
    {
        this.MeanObjectiveChange[0] = value;
    }

    public void WriteMinObjectiveChange(double value)
    {
        this.MinObjectiveChange[0] = value;
    }

    /// <summary>
    /// Reads the parent at rd, not the offspring. rd must lie between 0 and PopulationSize − 1.
    /// </summary>
    public double GetIndividualValue(int rd)
    {
        return this.Individuals[rd].GetAuxiliaryValue();
    }

    public Individual GetBest()
    {
        return this.Best;
    }

    public int ReadRank()
    {
        return this.Ranks[0];
    }

    /// <summary>
    /// Returns only the flag of variable 0, and VariableFlags is null unless Encoding is 0.
    /// </summary>
    public int ReadFlag()
    {
        return this.VariableFlags[0];
    }

    /// <summary>
    /// Scoring is skipped only for tournament layout without stochastic representation, and
    /// PopulationSize is returned either way.
    /// </summary>
    public int EvaluateOffspring()
    {
        if ((this.Config.GenerationModel != LayoutKind.Tournament) || (this.Config.MutationKind == MutationKind.Stochastic))
        {
            for (int i = 0; i < this.Config.PopulationSize; i++)
            {
                this.Offspring[i].Evaluate(ref this.Config);
            }
        }
        return this.Config.PopulationSize;
    }

    /// <summary>
    /// Applies the same rule as EvaluateOffspring to the parents. The seeding constructor calls it
    /// before giving the parents their auxiliary values.
    /// </summary>
    public int EvaluateIndividuals()
    {
        if ((this.Config.GenerationModel != LayoutKind.Tournament) || (this.Config.MutationKind == MutationKind.Stochastic))
        {
            for (int i = 0; i < this.Config.PopulationSize; i++)
            {
                this.Individuals[i].Evaluate(ref this.Config);
            }
        }
        return this.Config.PopulationSize;
    }

    public void ResetState()
    {
    }

    /// <summary>
    /// The selector fills Ranks in place, and the array keeps its PopulationSize length.
    /// </summary>
    public void RankPopulation()
    {
        this.RankingMethod.Select(ref this.Config, this.Ranks);
    }

    public void RecombinePairs()
    {
        // Works on pairs (0,1), (2,3) and so on. PopulationSize must be even, otherwise the last i
        // has no partner at i + 1.
        for (int i = 0; i < this.Config.PopulationSize; i += 2)
        {
            // Each pair is crossed independently with probability CrossoverRate. For example, a
            // rate of 0.8 over 10 pairs crosses 8 pairs on average.
            if (this.Config.Random.Flip(this.Config.CrossoverRate))
            {
                this.Recombination.Apply(ref this.Config, this.Offspring[i], this.Offspring[i + 1]);
            }
        }
    }

    public void UpdateOffspring()
    {
        for (int i = 0; i < this.Config.PopulationSize; i++)
        {
            // VariableFlags is passed along unchanged, so Mutate can see which variables
            // ActivateVariable pinned. It is null unless Encoding is 0.
            this.Offspring[i].Mutate(ref this.Config, this.VariableFlags);
        }
    }

    /// <summary>
    /// Active only when Encoding is 0 and a repair method is set; Repair is created only for
    /// Simplex. Each offspring is repaired with probability LocalSearchRate, and the method returns
    /// the sum of the Optimize results.
    /// </summary>
    public int RepairPopulation()
    {
        int iterations = 0;
        // A candidate is allocated even when no repair happens. It is always an Individual, so
        // repaired slots hold Individual objects.
        Individual candidate = new Individual(ref this.Config);
        if ((this.Config.Encoding == 0) && (this.Config.LocalSearchKind != ParameterSpec.None))
        {
            for (int i = 0; i < this.Config.PopulationSize; i++)
            {
                if (this.Config.Random.Flip(this.Config.LocalSearchRate))
                {
                    // Each Optimize result is added to the total returned to the caller, and the
                    // flags go along so pinned variables reach the optimizer.
                    iterations += this.Repair.Optimize(this.Offspring[i], candidate, this.VariableFlags);
                    // With probability LocalSearchKeepRate the repaired genes are kept. Otherwise
                    // the offspring's own genes are copied into the candidate before it takes the
                    // slot.
                    if (this.Config.Random.Flip(this.Config.LocalSearchKeepRate))
                    {
                        this.Offspring[i] = candidate;
                    }
                    else
                    {
                        for (int j = 0; j < this.Config.VariableCount; j++)
                        {
                            candidate.SetGene(j, this.Offspring[i].ReadGene(j));
                        }
                        this.Offspring[i] = candidate;
                    }
                    // The candidate now sits in Offspring, so the next repair gets a new one.
                    candidate = new Individual(ref this.Config);
                }
            }
        }
        return iterations;
    }

    /// <summary>
    /// Builds the next Individuals from Individuals and Offspring. Afterwards Individuals holds
    /// fresh copies, except in the GenerationGap 1 case, where the two arrays are swapped.
    /// </summary>
    public void SelectPopulation()
    {
        if ((this.Config.GenerationModel == LayoutKind.Tournament) && (this.Config.MutationKind == MutationKind.Stochastic))
        {
            int slot;
            // scoreCounts counts entries per score, and scoreMembers holds the candidate codes for
            // score s in row s − 1. Each row has room for all 2·PopulationSize candidates.
            int[] scoreCounts = new int[10];
            int[,] scoreMembers = new int[10, 2 * this.Config.PopulationSize];
            for (int i = 0; i < 10; i++)
            {
                scoreCounts[i] = 0;
            }
            // Each parent and each offspring meets 10 opponents drawn from a joined pool of
            // 2·PopulationSize. A draw k ≥ PopulationSize means Offspring[k − PopulationSize], and
            // a draw may hit the candidate itself. The score counts opponents whose auxiliary value
            // is at most as large as the candidate's own, since a larger value is fitter.
            for (slot = 0; slot < this.Config.PopulationSize; slot++)
            {
                int opponent;
                int score = 0;
                for (int j = 0; j < 10; j++)
                {
                    opponent = (int) this.Config.Random.Next(0.0, (double) (2 * this.Config.PopulationSize));
                    if (opponent < this.Config.PopulationSize)
                    {
                        // Using >= makes ties count as wins, so a score runs from 0 to 10. For
                        // example, beating or tying 7 of the 10 opponents puts the candidate in
                        // row 6.
                        if (this.Individuals[slot].GetAuxiliaryValue() >= this.Individuals[opponent].GetAuxiliaryValue())
                        {
                            score++;
                        }
                        continue;
                    }
                    opponent -= this.Config.PopulationSize;
                    if (this.Individuals[slot].GetAuxiliaryValue() >= this.Offspring[opponent].GetAuxiliaryValue())
                    {
                        score++;
                    }
                }
                // A score of 0 has no row, so such a candidate is never picked.
                if (score != 0)
                {
                    scoreMembers[score - 1, scoreCounts[score - 1]] = slot;
                    scoreCounts[score - 1]++;
                }
                score = 0;
                for (int j = 0; j < 10; j++)
                {
                    opponent = (int) this.Config.Random.Next(0.0, (double) (2 * this.Config.PopulationSize));
                    if (opponent < this.Config.PopulationSize)
                    {
                        if (this.Offspring[slot].GetAuxiliaryValue() >= this.Individuals[opponent].GetAuxiliaryValue())
                        {
                            score++;
                        }
                        continue;
                    }
                    opponent -= this.Config.PopulationSize;
                    if (this.Offspring[slot].GetAuxiliaryValue() >= this.Offspring[opponent].GetAuxiliaryValue())
                    {
                        score++;
                    }
                }
                if (score != 0)
                {
                    // Offspring are stored as PopulationSize + i to tell them apart from parents.
                    scoreMembers[score - 1, scoreCounts[score - 1]] = this.Config.PopulationSize + slot;
                    scoreCounts[score - 1]++;
                }
            }
            Individual[] nextGeneration = new Individual[this.Config.PopulationSize];
            slot = 0;
            // Rows are drained from score 10 downward until PopulationSize members are taken.
            // Within a row, candidates come in index order, with each parent ahead of the offspring
            // of the same index.
            int row = 9;
            while (row >= 0)
            {
                for (int j = 0; j < scoreCounts[row]; j++)
                {
                    if (scoreMembers[row, j] < this.Config.PopulationSize)
                    {
                        // Survivors are new Individual objects built from the chosen member, so
                        // after this branch Individuals shares no objects with Offspring.
                        nextGeneration[slot] = new Individual(ref this.Config, this.Individuals[scoreMembers[row, j]]);
                    }
                    else
                    {
                        // The stored code is turned back into an Offspring index in place, and the
                        // table is not used again after this loop.
                        scoreMembers[row, j] -= this.Config.PopulationSize;
                        nextGeneration[slot] = new Individual(ref this.Config, this.Offspring[scoreMembers[row, j]]);
                    }
                    slot++;
                    if (slot == this.Config.PopulationSize)
                    {
                        break;
                    }
                }
                if (slot == this.Config.PopulationSize)
                {
                    break;
                }
                row--;
            }
            // Only Individuals is replaced, and Offspring keeps its members for the next round of
            // operators.
            this.Individuals = nextGeneration;
            nextGeneration = null;
        }
        else
        {
            // GenerationGap 1 means full generational replacement. The arrays swap, so the old
            // parents become the buffer for the next offspring.
            if (Math.Abs(this.Config.GenerationGap - 1.0) <= 1E-10)
            {
                Individual[] swap = this.Offspring;
                this.Offspring = this.Individuals;
                this.Individuals = swap;
            }
            else
            {
                int slot;
                int[] offspringOrder = new int[this.Config.PopulationSize];
                int[] parentOrder = new int[this.Config.PopulationSize];
                for (int i = 0; i < this.Config.PopulationSize; i++)
                {
                    offspringOrder[i] = i;
                    parentOrder[i] = i;
                }
                // Both sorts are ascending by auxiliary value, so the best members sit at the end
                // of each order array.
                this.QuickSort(this.Offspring, offspringOrder, 0, this.Config.PopulationSize - 1);
                this.QuickSort(this.Individuals, parentOrder, 0, this.Config.PopulationSize - 1);
                Individual[] nextGeneration = new Individual[this.Config.PopulationSize];
                // Worked example: PopulationSize 8 and GenerationGap 0.75 give (int)(0.25 × 8) = 2.
                // That takes the 2 parents with the largest auxiliary values, then the 6 offspring
                // with the largest ones. The cast truncates, so a product just under a whole number
                // rounds down.
                int keptParents = (int) ((1.0 - this.Config.GenerationGap) * this.Config.PopulationSize);
                // A GenerationGap of 0 makes keptParents equal PopulationSize, so every parent is
                // kept and no offspring enters.
                for (slot = 0; slot < keptParents; slot++)
                {
                    // Slot 0 takes parentOrder[PopulationSize − 1], the parent with the largest
                    // auxiliary value, and each later slot takes the next one down.
                    nextGeneration[slot] = new Individual(ref this.Config, this.Individuals[parentOrder[(this.Config.PopulationSize - 1) - slot]]);
                }
                for (slot = keptParents; slot < this.Config.PopulationSize; slot++)
                {
                    // Offspring indices count down from the top. With PopulationSize 8 and
                    // keptParents 2, slot 2 takes offspringOrder[7] and slot 7 takes
                    // offspringOrder[2], so the two lowest offspring are left out.
                    nextGeneration[slot] = new Individual(ref this.Config, this.Offspring[offspringOrder[((this.Config.PopulationSize - 1) - slot) + keptParents]]);
                }
                this.Individuals = nextGeneration;
                nextGeneration = null;
            }
        }
    }

    /// <summary>
    /// Sets each offspring's auxiliary value so that larger means better. It uses the fitness when
    /// Senses[0] is Maximize and the negated fitness otherwise, and under Penalty the violation is
    /// subtracted in both cases. For example, minimising with fitness 5 and violation 2 gives −7.
    /// Only the first sense is read, and an unknown ConstraintHandling throws before any member is
    /// changed.
    /// </summary>
    public void MutateOffspring()
    {
        if (this.Config.Senses[0] == Neighborhood.Maximize)
        {
            switch (this.Config.ConstraintHandling)
            {
                case ConstraintMode.None:
                case ConstraintMode.Rejection:
                {
                    for (int i = 0; i < this.Config.PopulationSize; i++)
                    {
                        this.Offspring[i].SetAuxiliaryValue(ref this.Config, this.Offspring[i].GetFitness());
                    }
                    return;
                }
                case ConstraintMode.Penalty:
                {
                    for (int i = 0; i < this.Config.PopulationSize; i++)
                    {
                        this.Offspring[i].SetAuxiliaryValue(ref this.Config, this.Offspring[i].GetFitness() - this.Offspring[i].GetViolation());
                    }
                    return;
                }
            }
            throw new Exception(MessageTable.Get(-265470571));
        }
        switch (this.Config.ConstraintHandling)
        {
            case ConstraintMode.None:
            case ConstraintMode.Rejection:
            {
                for (int i = 0; i < this.Config.PopulationSize; i++)
                {
                    this.Offspring[i].SetAuxiliaryValue(ref this.Config, -this.Offspring[i].GetFitness());
                }
                return;
            }
            case ConstraintMode.Penalty:
            {
                for (int i = 0; i < this.Config.PopulationSize; i++)
                {
                    this.Offspring[i].SetAuxiliaryValue(ref this.Config, (-this.Offspring[i].GetFitness() - this.Offspring[i].GetViolation()));
                }
                return;
            }
        }
        throw new Exception(MessageTable.Get(-265470571));
    }

    /// <summary>
    /// Applies the same mapping as MutateOffspring to the parents, with its own error message key.
    /// </summary>
    public void MutateIndividuals()
    {
        if (this.Config.Senses[0] == Neighborhood.Maximize)
        {
            switch (this.Config.ConstraintHandling)
            {
                case ConstraintMode.None:
                case ConstraintMode.Rejection:
                {
                    for (int i = 0; i < this.Config.PopulationSize; i++)
                    {
                        this.Individuals[i].SetAuxiliaryValue(ref this.Config, this.Individuals[i].GetFitness());
                    }
                    return;
                }
                case ConstraintMode.Penalty:
                {
                    for (int i = 0; i < this.Config.PopulationSize; i++)
                    {
                        this.Individuals[i].SetAuxiliaryValue(ref this.Config, this.Individuals[i].GetFitness() - this.Individuals[i].GetViolation());
                    }
                    return;
                }
            }
            throw new Exception(MessageTable.Get(-265470509));
        }
        switch (this.Config.ConstraintHandling)
        {
            case ConstraintMode.None:
            case ConstraintMode.Rejection:
            {
                for (int i = 0; i < this.Config.PopulationSize; i++)
                {
                    this.Individuals[i].SetAuxiliaryValue(ref this.Config, -this.Individuals[i].GetFitness());
                }
                return;
            }
            case ConstraintMode.Penalty:
            {
                for (int i = 0; i < this.Config.PopulationSize; i++)
                {
                    this.Individuals[i].SetAuxiliaryValue(ref this.Config, (-this.Individuals[i].GetFitness() - this.Individuals[i].GetViolation()));
                }
                return;
            }
        }
        throw new Exception(MessageTable.Get(-265470509));
    }

    /// <summary>
    /// Computes the mean of Offspring fitness and the two extremes chosen by IsPreferred. The
    /// change fields are absolute differences from the previous call's values, which start at 0.
    /// Needs PopulationSize ≥ 1.
    /// </summary>
    public void ComputeFitnessStatistics()
    {
        // The mean is built as the sum of fitness × 1/PopulationSize. For example, four offspring
        // with fitness 1, 2, 3 and 6 give 0.25 × 12 = 3.
        double oldMean = this.MeanFitness[0];
        double weight = 1.0 / (1.0 * this.Config.PopulationSize);
        double oldMin = this.MinFitness[0];
        int minIndex = 0;
        int maxIndex = 0;
        this.MeanFitness[0] = weight * this.Offspring[0].GetFitness();
        for (int i = 1; i < this.Config.PopulationSize; i++)
        {
            this.MeanFitness[0] += weight * this.Offspring[i].GetFitness();
            // The argument order decides which extreme lands in minIndex and which in maxIndex.
            // Swapping the arguments swaps MinFitness and MaxFitness.
            if (this.Offspring[0].IsPreferred(ref this.Config, this.Offspring[i], this.Offspring[minIndex]))
            {
                minIndex = i;
            }
            if (this.Offspring[0].IsPreferred(ref this.Config, this.Offspring[maxIndex], this.Offspring[i]))
            {
                maxIndex = i;
            }
        }
        this.MinFitness[0] = this.Offspring[minIndex].GetFitness();
        this.MaxFitness[0] = this.Offspring[maxIndex].GetFitness();
        // Change values are kept only for the minimum and the mean, each compared with the value
        // from the previous call.
        this.MinFitnessChange[0] = Math.Abs(oldMin - this.MinFitness[0]);
        this.MeanFitnessChange[0] = Math.Abs(oldMean - this.MeanFitness[0]);
    }

    public void ComputeObjectiveStatistics()
    {
        double oldMean = this.MeanObjective[0];
        double oldVariance = this.ObjectiveVariance[0];
        double weight = 1.0 / (1.0 * this.Config.PopulationSize);
        double oldMin = this.MinObjective[0];
        int minIndex = 0;
        int maxIndex = 0;
        // The variance is the population form E[x²] − mean². For example, auxiliary values 1 and 3
        // give E[x²] of 5 and a mean of 2, so the variance is 5 − 4 = 1.
        this.ObjectiveVariance[0] = weight * this.Offspring[0].GetAuxiliaryValue() * this.Offspring[0].GetAuxiliaryValue();
        this.MeanObjective[0] = weight * this.Offspring[0].GetAuxiliaryValue();
        for (int i = 1; i < this.Config.PopulationSize; i++)
        {
            this.MeanObjective[0] += weight * this.Offspring[i].GetAuxiliaryValue();
            this.ObjectiveVariance[0] += weight * this.Offspring[i].GetAuxiliaryValue() * this.Offspring[i].GetAuxiliaryValue();
            // minIndex and maxIndex move whenever CompareFitness returns non-zero for the pair in
            // that argument order. CompareFitness therefore decides which end of the range each
            // field holds.
            if (this.RankingMethod.CompareFitness(ref this.Config, this.Offspring[i], this.Offspring[minIndex]) != 0)
            {
                minIndex = i;
            }
            if (this.RankingMethod.CompareFitness(ref this.Config, this.Offspring[maxIndex], this.Offspring[i]) != 0)
            {
                maxIndex = i;
            }
        }
        this.ObjectiveVariance[0] -= this.MeanObjective[0] * this.MeanObjective[0];
        this.MinObjective[0] = this.Offspring[minIndex].GetAuxiliaryValue();
        this.MaxObjective[0] = this.Offspring[maxIndex].GetAuxiliaryValue();
        // Best is the Offspring object at minIndex itself, not a copy, so Best follows any later
        // change to that object.
        this.Best = this.Offspring[minIndex];
        this.MinObjectiveChange[0] = Math.Abs(oldMin - this.MinObjective[0]);
        this.MeanObjectiveChange[0] = Math.Abs(oldMean - this.MeanObjective[0]);
        this.VarianceChange[0] = Math.Abs(oldVariance - this.ObjectiveVariance[0]);
    }

    /// <summary>
    /// Rewrites each offspring's auxiliary value according to ScalingKind: Rank and Sigma as below,
    /// and for any other kind only a shift when MaxObjective is negative. Sigma and the shift read
    /// MeanObjective, ObjectiveVariance and MaxObjective, so ComputeObjectiveStatistics must first
    /// have run on the current values.
    /// </summary>
    public void ApplyRankScaling()
    {
        double value = 0.0;
        int[] order = new int[this.Config.PopulationSize];
        switch (this.Config.ScalingKind)
        {
            case DistributionKind.Rank:
            {
                for (int i = 0; i < this.Config.PopulationSize; i++)
                {
                    order[i] = i;
                }
                // Sorting fills order in ascending order and leaves Offspring in place, so
                // order[PopulationSize − 1] is the member with the largest auxiliary value.
                this.QuickSort(this.Offspring, order, 0, this.Config.PopulationSize - 1);
                value = 1.0 * this.Config.PopulationSize;
                // Rank scaling gives the largest value PopulationSize and each step down one less.
                // When CompareFitness returns 0 for neighbours, the lower one gets the same
                // number. Example with three distinct values: 3, 2, 1.
                this.Offspring[order[this.Config.PopulationSize - 1]].SetAuxiliaryValue(ref this.Config, value);
                for (int i = this.Config.PopulationSize - 2; i >= 0; i--)
                {
                    if (this.RankingMethod.CompareFitness(ref this.Config, this.Offspring[order[i + 1]], this.Offspring[order[i]]) != 0)
                    {
                        value = this.Offspring[order[i + 1]].GetAuxiliaryValue() - 1.0;
                    }
                    this.Offspring[order[i]].SetAuxiliaryValue(ref this.Config, value);
                }
                return;
            }
            case DistributionKind.Sigma:
            {
                double c = this.Config.ScalingParameters[0];
                double sigma = Math.Sqrt(this.ObjectiveVariance[0]);
                for (int i = 0; i < this.Config.PopulationSize; i++)
                {
                    if (sigma >= 0.0001)
                    {
                        double cSigma = c * sigma;
                        // Sigma scaling with c = ScalingParameters[0] is (x − mean + cσ)/(cσ).
                        // Example: c 2, σ 1, mean 10 and x 11 give 3/2 = 1.5. Anything below mean −
                        // cσ would go negative and is set to 0.1 instead.
                        value = ((this.Offspring[i].GetAuxiliaryValue() - this.MeanObjective[0]) + cSigma) / cSigma;
                    }
                    else
                    {
                        // Below a σ of 0.0001 all values are nearly equal, and the formula becomes
                        // (x + mean)/(2·mean). For example, x = mean = 4 gives 8/8 = 1, so every
                        // member scores about 1.
                        value = (this.Offspring[i].GetAuxiliaryValue() + this.MeanObjective[0]) / (2.0 * this.MeanObjective[0]);
                    }
                    if (value < 0.0)
                    {
                        value = 0.1;
                    }
                    this.Offspring[i].SetAuxiliaryValue(ref this.Config, value);
                }
                return;
            }
        }
        // Subtracting a negative MaxObjective raises every value by its size. For example, a
        // MaxObjective of −2 turns −5 and −2 into −3 and 0.
        if (this.MaxObjective[0] < 0.0)
        {
            for (int i = 0; i < this.Config.PopulationSize; i++)
            {
                value = this.Offspring[i].GetAuxiliaryValue() - this.MaxObjective[0];
                this.Offspring[i].SetAuxiliaryValue(ref this.Config, value);
            }
        }
    }

    /// <summary>
    /// Sorts order[low..high] ascending by the auxiliary value of members[order[k]]; members
    /// itself is left untouched.
    /// </summary>
    private void QuickSort(Individual[] members, int[] order, int low, int high)
    {
        // A range of zero or one entry ends the recursion.
        if (low < high)
        {
            int pivot = this.Partition(members, order, low, high);
            this.QuickSort(members, order, low, pivot - 1);
            this.QuickSort(members, order, pivot + 1, high);
        }
    }

    private int Partition(Individual[] members, int[] order, int low, int high)
    {
        int left = low + 1;
        // The first entry of the range is the pivot. Entries equal to it go left along with the
        // smaller ones, so equal values keep no fixed order.
        double pivotValue = members[order[low]].GetAuxiliaryValue();
        int right = high;
        while (left <= right)
        {
            while ((left <= right) && (members[order[left]].GetAuxiliaryValue() <= pivotValue))
            {
                left++;
            }
            while ((left <= right) && (members[order[right]].GetAuxiliaryValue() > pivotValue))
            {
                right--;
            }
            if (left < right)
            {
                int temp = order[left];
                order[left] = order[right];
                order[right] = temp;
                left++;
                right--;
            }
        }
        // right ends on the last element ≤ pivot, so swapping the pivot there puts it in its final
        // place.
        int pivotEntry = order[low];
        order[low] = order[right];
        order[right] = pivotEntry;
        return right;
    }

    /// <summary>
    /// Pins the variable to Best's current value in every member, once; repeat calls do nothing
    /// while the flag is 1. Applies only to Encoding 0 with Standard layout.
    /// </summary>
    public void ActivateVariable(int variable)
    {
        if (((this.Config.Encoding == 0) && (this.Config.GenerationModel == LayoutKind.Standard)) && (this.VariableFlags[variable] == 0))
        {
            this.VariableFlags[variable] = 1;
            for (int i = 0; i < this.Config.PopulationSize; i++)
            {
                this.Individuals[i].AssignGene(variable, this.Best.ReadGene(variable));
                this.Offspring[i].AssignGene(variable, this.Best.ReadGene(variable));
            }
        }
    }

    /// <summary>
    /// Clears the flag first. For Encoding 0 with Standard layout only, it then gives the variable
    /// a fresh random value in every parent and offspring, so a later ActivateVariable can pin it
    /// again.
    /// </summary>
    public void DeactivateVariable(int variable)
    {
        this.VariableFlags[variable] = 0;
        if ((this.Config.Encoding == 0) && (this.Config.GenerationModel == LayoutKind.Standard))
        {
            for (int i = 0; i < this.Config.PopulationSize; i++)
            {
                this.Individuals[i].RandomizeGene(ref this.Config, variable);
                this.Offspring[i].RandomizeGene(ref this.Config, variable);
            }
        }
    }

    /// <summary>
    /// Returns the stored parent object itself, so changes made through it alter the population.
    /// </summary>
    public Individual GetIndividual(int index)
    {
        return this.Individuals[index];
    }

    /// <summary>
    /// Divides each auxiliary value by its niche count. The count is 1 plus sh(d) for every other
    /// member, where sh(d) = 1 − (d/σ)^α when the Euclidean gene distance d is below σ =
    /// GenerationModelParameters[0], and 0 otherwise; α = GenerationModelParameters[1]. Example: σ
    /// 2, α 1, d 1 gives 0.5.
    /// </summary>
    public void ApplyFitnessSharing()
    {
        double sigma = this.Config.GenerationModelParameters[0];
        double alpha = this.Config.GenerationModelParameters[1];
        // Pair values are stored once for i < j, row by row: (0,1), (0,2) and so on, then (1,2),
        // giving N(N − 1)/2 entries. For example, a PopulationSize of 4 gives 6 entries.
        double[] sharing = new double[(this.Config.PopulationSize * (this.Config.PopulationSize - 1)) / 2];
        int pair = 0;
        for (int i = 0; i < this.Config.PopulationSize; i++)
        {
            int k;
            int other = i + 1;
            double distance = 0.0;
            // The count starts at 1 for the member itself, so it never drops below 1 and the
            // division is never by zero.
            double nicheCount = 1.0;
            while (other < this.Config.PopulationSize)
            {
                distance = 0.0;
                for (k = 0; k < this.Config.VariableCount; k++)
                {
                    double gene = this.Offspring[i].ReadGene(k);
                    double otherGene = this.Offspring[other].ReadGene(k);
                    distance += (gene - otherGene) * (gene - otherGene);
                }
                distance = Math.Sqrt(distance);
                // A distance of 0 gives sh 1, and any distance at or beyond σ gives 0.
                if (distance < sigma)
                {
                    sharing[pair] = 1.0 - Math.Pow(distance / sigma, alpha);
                }
                else
                {
                    sharing[pair] = 0.0;
                }
                nicheCount += sharing[pair++];
                other++;
            }
            other = 0;
            while (other < i)
            {
                // Looks up the pair (other, i) stored by an earlier row. For example, with
                // PopulationSize 4, other 1 and i 3 give 4 + 1 − 1 = 4, which is the entry for
                // (1,3).
                k = (this.Config.PopulationSize * other) + ((i - other) - 1) - ((other * (other + 1)) / 2);
                nicheCount += sharing[k];
                other++;
            }
            // For example, an auxiliary value of 6 with one neighbour at sh 0.5 gives 6 / 1.5 = 4.
            // Later rows read only the stored pair values, never these divided results, so member
            // order does not change the outcome.
            double shared = this.Offspring[i].GetAuxiliaryValue() / nicheCount;
            this.Offspring[i].SetAuxiliaryValue(ref this.Config, shared);
        }
    }

    /// <summary>
    /// Each offspring replaces the nearest of GenerationModelParameters[0] randomly drawn members
    /// of a copy of Individuals, if IsPreferred favours the offspring. The result then becomes
    /// Offspring. Draws may repeat.
    /// </summary>
    public void ApplyCrowding()
    {
        // The cast truncates GenerationModelParameters[0], so 3.9 gives 3.
        int drawCount = (int) this.Config.GenerationModelParameters[0];
        Individual[] nextGeneration = new Individual[this.Config.PopulationSize];
        for (int i = 0; i < this.Config.PopulationSize; i++)
        {
            nextGeneration[i] = new Individual(ref this.Config, this.Individuals[i]);
        }
        // The sum of squared bound ranges is the squared length of the box diagonal. The distances
        // below are also squared, so both sides compare on the same scale, and only a draw
        // strictly closer than this becomes nearest.
        double diagonal = 0.0;
        for (int i = 0; i < this.Config.VariableCount; i++)
        {
            diagonal += (this.Config.Bounds[i, 1] - this.Config.Bounds[i, 0]) * (this.Config.Bounds[i, 1] - this.Config.Bounds[i, 0]);
        }
        // nearest is set once, before the loop over offspring, and changes only when a draw is
        // strictly closer. Without such a draw it keeps the previous offspring's choice.
        int nearest = 0;
        for (int i = 0; i < this.Config.PopulationSize; i++)
        {
            double nearestDistance = diagonal;
            for (int j = 0; j < drawCount; j++)
            {
                double distance = 0.0;
                int drawn = this.Config.Random.Next(0, this.Config.PopulationSize);
                for (int k = 0; k < this.Config.VariableCount; k++)
                {
                    distance += (nextGeneration[drawn].ReadGene(k) - this.Offspring[i].ReadGene(k)) * (nextGeneration[drawn].ReadGene(k) - this.Offspring[i].ReadGene(k));
                }
                if (distance < nearestDistance)
                {
                    nearest = drawn;
                    nearestDistance = distance;
                }
            }
            // IsPreferred receives the offspring first and the nearest member second, and the
            // offspring takes the slot only when that call returns true.
            if (this.Offspring[0].IsPreferred(ref this.Config, this.Offspring[i], nextGeneration[nearest]))
            {
                // The offspring object itself goes into the slot, and later offspring are measured
                // against it, so one slot can be replaced several times.
                nextGeneration[nearest] = this.Offspring[i];
            }
        }
        // Offspring ends up holding copies built from the parents plus any offspring objects that
        // won a slot. Individuals is left unchanged.
        for (int i = 0; i < this.Config.PopulationSize; i++)
        {
            this.Offspring[i] = nextGeneration[i];
        }
    }
}
