/*
 * Runs one population of a genetic algorithm. It holds a Population array and an Offspring array
 * of equal size, and picks selection, crossover and optional local-search operators once from
 * GaConfig. Select, Cross, Mutate and UpdateArchive work on these shared arrays, and
 * SortPopulation builds the next Population from both. ScaleFitness turns objectives into fitness
 * so that larger is better; AssignFitness can then rescale it and ComputeDistances can share it.
 * ComputeObjectiveStatistics and ComputeFitnessStatistics read Offspring and store best, worst,
 * mean, variance and their change since the previous call. Standard encoding uses Individual; any
 * other encoding uses RankedIndividual and skips the visited flags and statistics.
 */
using System;
using System.Linq;

public class PopulationOptimizer
{
	/// <summary>
	/// The current generation. SortPopulation replaces the whole array rather than editing it, and
	/// Fitness and the indexer read from it.
	/// </summary>
	public Individual[] Population;
	// Temporary containers
	public Individual[] Offspring;

	/// <summary>
	/// Sized to PopulationSize and handed to Selector.Select on every Select call; GetFirstRank
	/// reads only element 0.
	/// </summary>
	public int[] Ranks;

	/// <summary>
	/// Chosen once in the constructor from SelectionKind. Besides selecting, it supplies
	/// CompareIndividuals, which the fitness statistics and the Ranking scaling use to decide which
	/// of two individuals wins.
	/// </summary>
	protected SelectionOperator Selector;
	protected Crossover Crossover;
	/// <summary>
	/// Null unless the encoding is Standard and LocalSearchKind is Custom; UpdateArchive calls it
	/// only when LocalSearchKind is not None.
	/// </summary>
	protected VariationOperator LocalSearch;

	/// <summary>
	/// Starts as a fresh individual. Each ComputeFitnessStatistics call then points it at the best
	/// Offspring object, and MarkVisited copies gene values from it.
	/// </summary>
	public Individual BestIndividual;
	public GaConfig Problem;
	/// <summary>
	/// One 0/1 flag per dimension, allocated only for Standard encoding; Mutate and the local
	/// search receive the whole array, MarkVisited sets an entry and ResetVisited clears it.
	/// </summary>
	protected int[] Visited;

	/// <summary>
	/// Nothing in this class advances it; it changes only through SetGeneration.
	/// </summary>
	protected int Generation;
	/// <summary>
	/// Each statistic lives in slot 0 of a one-element array. All twelve arrays are created and
	/// zeroed only for Standard encoding and stay null otherwise. The *Value arrays describe raw
	/// objectives and the *Fitness arrays describe scaled fitness.
	/// </summary>
	protected double[] BestValue;
	protected double[] WorstValue;
	protected double[] MeanValue;
	protected double[] BestFitness;
	protected double[] WorstFitness;
	protected double[] MeanFitness;
	protected double[] FitnessVariance;
	/// <summary>
	/// The *Change arrays hold the absolute difference between a statistic's new value and the
	/// value it had before the latest statistics call.
	/// </summary>
	protected double[] BestFitnessChange;
	protected double[] MeanFitnessChange;
	protected double[] FitnessVarianceChange;
	protected double[] BestValueChange;
	protected double[] MeanValueChange;

	/// <summary>
	/// Builds a run from a default GaConfig with every individual random, and each Offspring built
	/// from its Population counterpart. For Standard encoding it then computes the first
	/// statistics.
	/// </summary>
	public PopulationOptimizer()
	{
		Problem = new GaConfig();
		this.Population = new Individual[Problem.PopulationSize];
		this.Offspring = new Individual[Problem.PopulationSize];
		// Standard encoding uses Individual plus the Visited flags; any other encoding uses
		// RankedIndividual and allocates neither Visited nor the statistics arrays below.
		if (Problem.Encoding == OperatorPhase.Standard)
		{
			this.BestIndividual = new Individual(ref Problem);
			this.Visited = new int[Problem.DimensionCount];
			for (int i = 0; i < Problem.DimensionCount; i++)
			{
				this.Visited[i] = 0;
			}

			for (int i = 0; i < Problem.PopulationSize; i++)
			{
				this.Population[i] = new Individual(ref Problem);
				this.Offspring[i] = new Individual(ref Problem, this.Population[i]);
			}
		}
		else
		{
			this.BestIndividual = new RankedIndividual(ref Problem);
			for (int i = 0; i < Problem.PopulationSize; i++)
			{
				this.Population[i] = new RankedIndividual(ref Problem);
				this.Offspring[i] = new RankedIndividual(ref Problem, this.Population[i]);
			}
		}
        this.Ranks = new int[Problem.PopulationSize];

        // Only five SelectionKind values are accepted, and any other throws. Tournament, Roulette
        // and Rank read SelectionParameters[0], so that array needs at least one entry for them.
        switch (Problem.SelectionKind)
        {
            case Category.Tournament:
                Selector = new TournamentSelection(Problem.SelectionParameters[0], this);
                break;
            case Category.Best:
                Selector = new StochasticUniversalSampling(this);
                break;
            case Category.Roulette:
                Selector = new ShuffleGroupSelection(Problem.SelectionParameters[0], this);
                break;
            case Category.Rank:
                Selector = new ReplacementTournamentSelection(Problem.SelectionParameters[0], this);
                break;
            case Category.Random2:
                Selector = new RouletteWheelSelection(this);
                break;
            default:
                throw new Exception("I don't know this Algorithm option");
        }
        // For Blend and Simulated, a null CrossoverParameters picks the parameterless operator;
        // otherwise only its first entry is used. Any unlisted kind throws.
        switch (Problem.CrossoverKind)
        {
            case CrossoverKind.OnePoint:
                Crossover = new CutPointCrossover(1);
                break;
            case CrossoverKind.TwoPoint:
                Crossover = new CutPointCrossover(2);
                break;
            case CrossoverKind.Blend:
                if (Problem.CrossoverParameters == null)
                {
                    Crossover = new UniformCrossover();
                }
                else
                {
                    Crossover = new UniformCrossover(Problem.CrossoverParameters[0]);
                }
                break;
            case CrossoverKind.Simulated:
                if (Problem.CrossoverParameters == null)
                {
                    Crossover = new SimulatedBinaryCrossover();
                }
                else
                {
                    Crossover = new SimulatedBinaryCrossover(Problem.CrossoverParameters[0]);
                }
                break;
            default:
                throw new Exception("I don't know this repair before evaluation");
        }

        if (Problem.Encoding == OperatorPhase.Standard)
        {
            this.BestValue = new double[1];
            this.BestValue[0] = 0.0;
            this.WorstValue = new double[1];
            this.WorstValue[0] = 0.0;
            this.MeanValue = new double[1];
            this.MeanValue[0] = 0.0;
            this.BestFitness = new double[1];
            this.BestFitness[0] = 0.0;
            this.WorstFitness = new double[1];
            this.WorstFitness[0] = 0.0;
            this.MeanFitness = new double[1];
            this.MeanFitness[0] = 0.0;
            this.FitnessVariance = new double[1];
            this.FitnessVariance[0] = 0.0;

            this.BestFitnessChange = new double[1];
            this.BestFitnessChange[0] = 0.0;
            this.MeanFitnessChange = new double[1];
            this.MeanFitnessChange[0] = 0.0;
            this.FitnessVarianceChange = new double[1];
            this.FitnessVarianceChange[0] = 0.0;
            this.BestValueChange = new double[1];
            this.BestValueChange[0] = 0.0;
            this.MeanValueChange = new double[1];
            this.MeanValueChange[0] = 0.0;
            // Only None and Custom are accepted; any other LocalSearchKind throws before
            // statistics are computed.
            switch (Problem.LocalSearchKind)
            {
                case InitKind.None:
                    break;
                case InitKind.Custom:
                    this.LocalSearch = new SimplexOptimizer(ref Problem);
                    break;
                default:
                    throw new Exception("Only repair of lost and low columns is implemented");
            }
			// ScaleFitness sets every Offspring fitness from its objective, so it must run between
			// the objective statistics and ComputeFitnessStatistics, which reads those fitnesses.
			ComputeObjectiveStatistics();
			ScaleFitness();
			ComputeFitnessStatistics();
            // For the Best and Random2 selections or the Sharing model, AssignFitness rescales
            // fitness using the statistics just computed. Under Sharing the result is also divided
            // by niche counts, and the fitness statistics are then recomputed on the new values.
            if (Problem.SelectionKind == Category.Best || Problem.SelectionKind == Category.Random2 || Problem.GenerationModel == RepairMode.Sharing)
            {
				AssignFitness();
                if (Problem.GenerationModel == RepairMode.Sharing)
                {
					ComputeDistances();
                }
				ComputeFitnessStatistics();
            }
			// After SortPopulation, the final ScaleFitness resets every Offspring fitness from its
			// objective and crowding. The statistics left by construction therefore describe
			// unrescaled, unshared fitness.
			SortPopulation();
			ComputeObjectiveStatistics();
			ScaleFitness();
			ComputeFitnessStatistics();

        }        
    }

    /// <summary>
    /// Builds from the caller's configuration. The first ElitePoolSize members get their genes from
    /// pNewLowerBnds and the rest are random, so ElitePoolSize must not exceed PopulationSize.
    /// </summary>
    public PopulationOptimizer(ref GaConfig pRef, double[] pNewLowerBnds)
    {
        // Problem is still null when a constructor body starts, so this branch always runs and
        // Problem always ends up as pRef.
        if (Problem == null)
        {
            Problem = new GaConfig();
            Problem = pRef;
        }
        this.Population = new Individual[Problem.PopulationSize];
        this.Offspring = new Individual[Problem.PopulationSize];

        //Algorithm option: Objective function
        if (Problem.Encoding == OperatorPhase.Standard)
        {
            this.Visited = new int[Problem.DimensionCount];
			for (int i = 0; i < Problem.DimensionCount; i++)
			{
				this.Visited[i] = 0;
			}

			// In Standard encoding the seeded Offspring are built from pNewLowerBnds directly
			// instead of from their Population counterparts.
			for (int i = 0; i < Problem.ElitePoolSize; i++)
			{
				this.Population[i] = new Individual(ref Problem, pNewLowerBnds);
				this.Offspring[i] = new Individual(ref Problem, pNewLowerBnds);
			}

			for (int i = Problem.ElitePoolSize; i < Problem.PopulationSize; i++)
			{
				this.Population[i] = new Individual(ref Problem);
				this.Offspring[i] = new Individual(ref Problem, this.Population[i]);
			}
			this.BestIndividual = new Individual(ref Problem);
        }
        else
        {
			// For other encodings every member is first built at random. The first ElitePoolSize
			// members of both arrays are then overwritten from pNewLowerBnds through SetGenes.
			for (int i = 0; i < Problem.PopulationSize; i++)
			{
				this.Population[i] = new RankedIndividual(ref Problem);
				this.Offspring[i] = new RankedIndividual(ref Problem, this.Population[i]);
			}
			for (int i = 0; i < Problem.ElitePoolSize; i++)
			{
				this.Population[i].SetGenes(ref Problem, pNewLowerBnds);
				this.Offspring[i].SetGenes(ref Problem, pNewLowerBnds);
			}
            this.BestIndividual = new RankedIndividual(ref Problem);
        }

        this.Ranks = new int[Problem.PopulationSize];

        switch (Problem.SelectionKind)
        {
            case Category.Tournament:
                Selector = new TournamentSelection(Problem.SelectionParameters[0], this);
                break;
            case Category.Best:
                Selector = new StochasticUniversalSampling(this);
                break;
            case Category.Roulette:
                Selector = new ShuffleGroupSelection(Problem.SelectionParameters[0], this);
                break;
            case Category.Rank:
                Selector = new ReplacementTournamentSelection(Problem.SelectionParameters[0], this);
                break;
            case Category.Random2:
                Selector = new RouletteWheelSelection(this);
                break;
            default:
                throw new Exception("I don't know this Algorithm option");
        }

        switch (Problem.CrossoverKind)
        {
            case CrossoverKind.OnePoint:
                Crossover = new CutPointCrossover(1);
                break;
            case CrossoverKind.TwoPoint:
                Crossover = new CutPointCrossover(2);
                break;
            case CrossoverKind.Blend:
                if (Problem.CrossoverParameters == null)
                {
                    Crossover = new UniformCrossover();
                }
                else
                {
                    Crossover = new UniformCrossover(Problem.CrossoverParameters[0]);
                }
                break;
            case CrossoverKind.Simulated:
                if (Problem.CrossoverParameters == null)
                {
                    Crossover = new SimulatedBinaryCrossover();
                }
                else
                {
                    Crossover = new SimulatedBinaryCrossover(Problem.CrossoverParameters[0]);
                }
                break;
            default:
                throw new Exception("I don't know this repair before evaluation");
        }

        if (Problem.Encoding == OperatorPhase.Standard)
        {
            this.BestValue = new double[1];
            this.BestValue[0] = 0.0;
            this.WorstValue = new double[1];
            this.WorstValue[0] = 0.0;
            this.MeanValue = new double[1];
            this.MeanValue[0] = 0.0;
            this.BestFitness = new double[1];
            this.BestFitness[0] = 0.0;
            this.WorstFitness = new double[1];
            this.WorstFitness[0] = 0.0;
            this.MeanFitness = new double[1];
            this.MeanFitness[0] = 0.0;
            this.FitnessVariance = new double[1];
            this.FitnessVariance[0] = 0.0;

            this.BestFitnessChange = new double[1];
            this.BestFitnessChange[0] = 0.0;
            this.MeanFitnessChange = new double[1];
            this.MeanFitnessChange[0] = 0.0;
            this.FitnessVarianceChange = new double[1];
            this.FitnessVarianceChange[0] = 0.0;
            this.BestValueChange = new double[1];
            this.BestValueChange[0] = 0.0;
            this.MeanValueChange = new double[1];
            this.MeanValueChange[0] = 0.0;
            switch (Problem.LocalSearchKind)
            {
                case InitKind.None:
                    break;
                case InitKind.Custom:
                    this.LocalSearch = new SimplexOptimizer(ref Problem);
                    break;
                default:
                    throw new Exception("Only repair of lost and low columns is implemented");
            }

			ComputeObjectiveStatistics();
			ScaleFitness();
			ComputeFitnessStatistics();
            if (Problem.SelectionKind == Category.Best || Problem.SelectionKind == Category.Random2 || Problem.GenerationModel == RepairMode.Sharing)
            {
				AssignFitness();
                if (Problem.GenerationModel == RepairMode.Sharing)
                {
					ComputeDistances();
                }
				ComputeFitnessStatistics();
            }
			// EvaluatePopulation may skip evaluation under its own gate, and ScaleOffspringFitness
			// then sets Population fitness from objectives. Copying the references makes each
			// Offspring slot the same object as its Population slot, so the sort and statistics
			// below see the evaluated population in both arrays.
			EvaluatePopulation();
			ScaleOffspringFitness();
			for (int i = 0; i < Problem.PopulationSize; ++i)
			{
				this.Offspring[i] = this.Population[i];
			}
			SortPopulation();
			ComputeObjectiveStatistics();
			ScaleFitness();
			ComputeFitnessStatistics();
        }
    }

    public int GetGeneration()
    {
        return this.Generation;
    }

    /// <summary>
    /// These getters read slot 0 of the statistics arrays. They only work for Standard encoding;
    /// elsewhere the arrays are null and the access throws NullReferenceException.
    /// </summary>
    public double GetBestValue()
    {
        return this.BestValue[0];
    }

    public double GetWorstValue()
    {
        return this.WorstValue[0];
    }

    public double GetMeanValue()
    {
        return this.MeanValue[0];
    }

    public double GetBestFitness()
    {
        return this.BestFitness[0];
    }

    public double GetWorstFitness()
    {
        return this.WorstFitness[0];
    }

    public double GetMeanFitness()
    {
        return this.MeanFitness[0];
    }

    public double GetFitnessVariance()
    {
        return this.FitnessVariance[0];
    }

    public double GetMeanValueChange()
    {
        return this.MeanValueChange[0];
    }

    public double GetBestValueChange()
    {
        return this.BestValueChange[0];
    }

    public double GetFitnessVarianceChange()
    {
        return this.FitnessVarianceChange[0];
    }

    public double GetMeanFitnessChange()
    {
        return this.MeanFitnessChange[0];
    }

    public double GetBestFitnessChange()
    {
        return this.BestFitnessChange[0];
    }

    public void SetGeneration(int pNoffspring)
    {
        this.Generation = pNoffspring;
    }

    /// <summary>
    /// These setters overwrite slot 0 directly. The next statistics call measures its change
    /// against whatever value was set here, not against the last computed one.
    /// </summary>
    public void SetBestValue(double pFsum)
    {
        this.BestValue[0] = pFsum;
    }

    public void SetWorstValue(double pFsum)
    {
        this.WorstValue[0] = pFsum;
    }

    public void SetMeanValue(double pFsum)
    {
        this.MeanValue[0] = pFsum;
    }

    public void SetBestFitness(double pFsum)
    {
        this.BestFitness[0] = pFsum;
    }

    public void SetWorstFitness(double pFsum)
    {
        this.WorstFitness[0] = pFsum;
    }

    public void SetMeanFitness(double pFsum)
    {
        this.MeanFitness[0] = pFsum;
    }

    public void SetFitnessVariance(double pFsum)
    {
        this.FitnessVariance[0] = pFsum;
    }

    public void SetMeanValueChange(double pFsum)
    {
        this.MeanValueChange[0] = pFsum;
    }

    public void SetMeanFitnessChange(double pFsum)
    {
        this.MeanFitnessChange[0] = pFsum;
    }

    public void SetFitnessVarianceChange(double pFsum)
    {
        this.FitnessVarianceChange[0] = pFsum;
    }

    public void SetBestValueChange(double pFsum)
    {
        this.BestValueChange[0] = pFsum;
    }

    public void SetBestFitnessChange(double pFsum)
    {
        this.BestFitnessChange[0] = pFsum;
    }

    /// <summary>
    /// Reads from Population, whereas the statistics methods read Offspring; pParentIndex must lie
    /// in 0..PopulationSize-1.
    /// </summary>
    public double Fitness(int pParentIndex)
    {
        double ret =this.Population[pParentIndex].GetFitness();
        return ret;
    }

    public Individual GetBestIndividual()
    {
        return this.BestIndividual;
    }

    /// <summary>
    /// Returns whatever the selector last left in element 0 of Ranks, or 0 before any Select call.
    /// </summary>
    public int GetFirstRank()
    {
        return this.Ranks[0];
    }

    /// <summary>
    /// Reports only the flag of dimension 0, not whether any dimension is visited.
    /// </summary>
    public int GetVisitedFlag()
    {
        return this.Visited[0];
    }

    /// <summary>
    /// With the Standard generation model and any mutation kind other than Tournament, nothing is
    /// evaluated; otherwise every Offspring is evaluated. The return value is PopulationSize either
    /// way, so it does not tell the caller whether work was done.
    /// </summary>
    public int EvaluateOffspring()
    {
        if (Problem.GenerationModel == RepairMode.Standard && Problem.MutationKind != OperatorKind.Tournament)
        {
            return Problem.PopulationSize;
        }
        else
        {
            for (int i = 0; i < Problem.PopulationSize; i++)
            {
                Offspring[i].Evaluate(ref Problem);
            }
            return Problem.PopulationSize;
        }


    }

    /// <summary>
    /// Same gate and return value as EvaluateOffspring, applied to Population.
    /// </summary>
    public int EvaluatePopulation()
    {
        if (Problem.GenerationModel == RepairMode.Standard && Problem.MutationKind != OperatorKind.Tournament)
        {
            return Problem.PopulationSize;
        }
        else
        {
            for (int i = 0; i < Problem.PopulationSize; i++)
            {
                Population[i].Evaluate(ref Problem);
            }
            return Problem.PopulationSize;
        }


    }

    public void Reset()
    {
    }

    /// <summary>
    /// Delegates entirely to the operator chosen in the constructor, passing the shared Ranks
    /// buffer.
    /// </summary>
    public void Select()
    {
        this.Selector.Select(ref Problem, Ranks);
    }

	/// <summary>
	/// Crosses neighbouring Offspring pairs (0,1), (2,3), and so on, in place. PopulationSize must
	/// be even; with an odd size the last pair reaches past the array and throws
	/// IndexOutOfRangeException.
	/// </summary>
	public void Cross()
	{
		for (int i = 0; i < Problem.PopulationSize; i+=2)
		{
			// Each pair is crossed with a probability taken from Problem.CrossoverRate.
			if (Problem.Random.NextChance(Problem.CrossoverRate))
			{
				this.Crossover.Cross(ref Problem, Offspring[i], Offspring[i + 1]);
			}
		}
	}

	/// <summary>
	/// Every Offspring is mutated in place, and each call also receives the shared Visited flags.
	/// </summary>
	public void Mutate()
	{
		for (int i = 0; i < Problem.PopulationSize; i++)
		{
			this.Offspring[i].Mutate(ref Problem, this.Visited);
		}
	}

    /// <summary>
    /// Runs local search on Offspring only for Standard encoding with a LocalSearchKind other than
    /// None. Returns the summed iteration count, which is 0 when nothing ran.
    /// </summary>
    public int UpdateArchive()
    {
        int i, j, noIterations = 0;
        // pTemp receives the result of Optimize and takes over the Offspring slot. A new pTemp is
        // made after each use, so no two slots ever share one object.
        Individual pTemp = new Individual(ref Problem);

        //Algorithm option: Objective function
        if (Problem.Encoding == OperatorPhase.Standard)
        {
            if (Problem.LocalSearchKind != InitKind.None)
            {
                for (i = 0; i < Problem.PopulationSize; i++)
                {
                    // Local refinement runs on each offspring with a probability of
                    // Problem.LocalSearchRate. The return value adds up the iterations the sampler
                    // reports.
                    if (Problem.Random.NextChance(Problem.LocalSearchRate))
                    {
                        noIterations += this.LocalSearch.Optimize(Offspring[i], pTemp, Visited);
                        // With a probability of LocalSearchKeepRate the refined result replaces the
                        // offspring. Otherwise the offspring's genes are copied into a fresh
                        // individual that takes its place.
                        if (Problem.Random.NextChance(Problem.LocalSearchKeepRate))
                        {
                            this.Offspring[i] = pTemp;
                        }
                        else
                        {
                            for (j = 0; j < Problem.DimensionCount; j++)
                            {
                                pTemp.SetGene(j, this.Offspring[i][j]);
                            }
                            this.Offspring[i] = pTemp;
                        }
                        pTemp = new Individual(ref Problem);
                    }
                }
            }
        }

        return noIterations;
    }

    /// <summary>
    /// Replaces Population with a new array drawn from Population and Offspring. The first matching
    /// case wins: a ten-round tournament over both arrays, a plain swap when GenerationGap is 1, or
    /// the best parents plus the best offspring by fitness.
    /// </summary>
    public void SortPopulation()
    {
		int i, j;
		Individual[] newPart;
		int count, test;
		int[] fcount;
		int[,] check;

		// Each of the 2*PopulationSize candidates plays ten opponents drawn from the same combined
		// pool; parents are numbered i and offspring PopulationSize+i. Opponents may repeat and
		// may be the candidate itself. check has one row per tally from 1 to 10 and
		// 2*PopulationSize columns, so one row can hold every candidate.
		if (Problem.GenerationModel == RepairMode.Standard && Problem.MutationKind == OperatorKind.Tournament)
		{
			fcount = new int[10];
			check = new int[10, 2 * Problem.PopulationSize];
			for (j = 0; j < 10; j++)
			{
				fcount[j] = 0;
			}

			for (i = 0; i < Problem.PopulationSize; i++)
			{
				count = 0;
				for (j = 0; j < 10; j++)
				{
					// A draw below PopulationSize names a parent, and any higher draw names
					// Offspring[draw - PopulationSize]. For PopulationSize 5, a draw of 7 picks
					// Offspring[2].
					test = (int)Problem.Random.NextUniform(0.0, 2 * Problem.PopulationSize);
					if (test < Problem.PopulationSize)
					{
						if (this.Population[i].GetFitness() >= this.Population[test].GetFitness())
						{
							count++;
						}
					}
					else
					{
						test = test - Problem.PopulationSize;
						if (this.Population[i].GetFitness() >= this.Offspring[test].GetFitness())
						{
							count++;
						}
					}
					//This ends the tournament selection
				}
				// Each tally is an opponent this one matches or beats, since larger fitness is
				// better. An individual is filed in bucket count-1, so 10 tallies fill bucket 9. One
				// that scores no tally is left out of every bucket.
				if (count != 0)
				{
					check[count - 1, fcount[count - 1]] = i;
					fcount[count - 1] += 1;
				}

				// The offspring at the same index plays its own ten rounds. It is filed as
				// PopulationSize + i so the fill loop can tell it from a parent.
				count = 0;
				for (j = 0; j < 10; j++)
				{
					test = (int)Problem.Random.NextUniform(0.0, 2 * Problem.PopulationSize);
					if (test < Problem.PopulationSize)
					{
						if (this.Offspring[i].GetFitness() >= this.Population[test].GetFitness())
						{
							count++;
						}
					}
					else
					{
						test = test - Problem.PopulationSize;
						if (this.Offspring[i].GetFitness() >= this.Offspring[test].GetFitness())
						{
							count++;
						}
					}
					//This ends the tournament selection
				}
				if (count != 0)
				{
					check[count - 1, fcount[count - 1]] = Problem.PopulationSize + i;
					fcount[count - 1] += 1;
				}
			}
			// Slots are filled from the ten-tally bucket downward and, within a bucket, in filing
			// order: lower i first, with parent i before offspring i. Each chosen individual is
			// copied until PopulationSize slots are taken.
			newPart = new Individual[Problem.PopulationSize];
			i = 0;
			for (j = 9; j >= 0; j--)
			{
				count = 0;
				while (count < fcount[j])
				{
					if (check[j, count] < Problem.PopulationSize)
					{
						newPart[i] = new Individual(ref Problem, this.Population[check[j,count]]);
					}
					else
					{
						newPart[i] = new Individual(ref Problem, this.Offspring[check[j,count] - Problem.PopulationSize]);
					}
						i++;
					count++;
					if (i == Problem.PopulationSize)
					{
						break;
					}
				}
				if (i == Problem.PopulationSize)
				{
					break;
				}
			}
			//Tournament selection finished
			this.Population = newPart;
			newPart = null;
			return;
		}

		// With GenerationGap equal to 1 within 1e-10, the offspring become the population without
		// sorting or copying. The old population's array becomes the Offspring buffer for reuse.
		if (Math.Abs(Problem.GenerationGap - 1.0) <= 1e-10)  //Single parent approach
		{
			Individual[] temp = this.Offspring;
			this.Offspring = this.Population;
			this.Population = temp;
			return;
		}

		// The sorts permute only these index arrays, into ascending fitness order, so their last
		// entries point at the fittest; both Individual arrays keep their order.
		int[] toSort, newOrder;
		toSort = new int[Problem.PopulationSize];
		newOrder = new int[Problem.PopulationSize];
		for (j = 0; j < Problem.PopulationSize; j++)
		{
			toSort[j] = j;
			newOrder[j] = j;
		}
		QuickSort(this.Offspring, toSort, 0, Problem.PopulationSize - 1);
		QuickSort(this.Population, newOrder, 0, Problem.PopulationSize - 1);
		newPart = new Individual[Problem.PopulationSize];


		// Number of best parents kept. For N = 10 and GenerationGap 0.8, (int)(0.2*10) = 2 parents and
		// 8 offspring survive.
		int offspring = (int)((1.0 - Problem.GenerationGap) * Problem.PopulationSize);
		// Slot j takes a copy of the (j+1)-th best parent, read from the top of newOrder downward.
		for (j = 0; j < offspring; j++)
		{
			newPart[j] = new Individual(ref Problem, this.Population[newOrder[Problem.PopulationSize - 1 - j]]);
		}
		// The remaining slots take copies of the best offspring. For N = 10 with 2 kept parents, j
		// = 2 reads toSort[9] and j = 9 reads toSort[2], so the 8 fittest offspring fill slots 2
		// to 9.
		for (j = offspring; j < Problem.PopulationSize; j++)
		{
			newPart[j] = new Individual(ref Problem, this.Offspring[toSort[Problem.PopulationSize - 1 - j + offspring]]);
		}
		this.Population = newPart;
		newPart = null;
	}

    /// <summary>
    /// Sets each Offspring fitness from its objective so that larger fitness is always better.
    /// Maximization keeps the objective, anything else negates it, and Polynomial also subtracts
    /// GetCrowding. A minimized objective of 5 with crowding 1 under Polynomial gives -5 - 1 = -6.
    /// Only ObjectiveSenses[0] is consulted, and other ConstraintHandling values throw.
    /// </summary>
    public void ScaleFitness()
    {
        int j;
        if (Problem.ObjectiveSenses[0] == ChromosomeState.Maximization)
        {
            switch (Problem.ConstraintHandling)
            {
                case ComparisonMode.None:
                case ComparisonMode.Gaussian:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Offspring[j].SetFitness(ref Problem, this.Offspring[j].GetObjective());
                    }
                    break;
                case ComparisonMode.Polynomial:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Offspring[j].SetFitness(ref Problem, this.Offspring[j].GetObjective() - this.Offspring[j].GetCrowding());
                    }
                    break;
                default:
                    throw new Exception("I don't know this repair at boundaries");
            }
        }
        else
        {
            switch (Problem.ConstraintHandling)
            {
                case ComparisonMode.None:
                case ComparisonMode.Gaussian:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Offspring[j].SetFitness(ref Problem, -this.Offspring[j].GetObjective());
                    }
                    break;
                case ComparisonMode.Polynomial:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Offspring[j].SetFitness(ref Problem, -this.Offspring[j].GetObjective() - this.Offspring[j].GetCrowding());
                    }
                    break;
                default:
                    throw new Exception("I don't know this repair at boundaries");
            }
        }
    }

    /// <summary>
    /// Same mapping as ScaleFitness, but written to the Population array instead of Offspring.
    /// </summary>
    public void ScaleOffspringFitness()
    {
        int j;

        //Algorithm option: Objective function
        if (Problem.ObjectiveSenses[0] == ChromosomeState.Maximization)
        {
            switch (Problem.ConstraintHandling)
            {
                case ComparisonMode.None:
                case ComparisonMode.Gaussian:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Population[j].SetFitness(ref Problem, this.Population[j].GetObjective());
                    }
                    break;
                case ComparisonMode.Polynomial:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Population[j].SetFitness(ref Problem, this.Population[j].GetObjective() - this.Population[j].GetCrowding());
                    }
                    break;
                default:
                    throw new Exception("I don't know this repair at boundaries");
            }
        }
        else
        {
            switch (Problem.ConstraintHandling)
            {
                case ComparisonMode.None:
                case ComparisonMode.Gaussian:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Population[j].SetFitness(ref Problem, -this.Population[j].GetObjective());
                    }
                    break;
                case ComparisonMode.Polynomial:
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        this.Population[j].SetFitness(ref Problem, -this.Population[j].GetObjective() - this.Population[j].GetCrowding());
                    }
                    break;
                default:
                    throw new Exception("I don't know this repair at boundaries");
            }
        }
    }

    /// <summary>
    /// Computes the mean, best and worst objective over Offspring. IsBetter decides best and worst,
    /// with Offspring[0] serving only as the object it is called on. An index moves only when
    /// IsBetter returns true, so ties keep the earlier index.
    /// </summary>
    public void ComputeObjectiveStatistics()
    {
        int j, i1, i2;
        // Each term is scaled by 1/N as it is added instead of dividing the sum at the end.
        // PopulationSize must be at least 1, because Offspring[0] is read unconditionally.
        double div = 1.0 / (1.0 * Problem.PopulationSize);
        // The old values are read before they are overwritten so the Change fields measure the
        // step since the previous call. On the first call they compare against the zeros set at
        // construction.
        double oldBest = this.BestValue[0];
        double oldMean = this.MeanValue[0];

		i1 = i2 = 0;
		this.MeanValue[0] = div * this.Offspring[0].GetObjective();
		for (j = 1; j < Problem.PopulationSize; j++)
		{
			this.MeanValue[0] += div * this.Offspring[j].GetObjective();

			if (this.Offspring[0].IsBetter(ref Problem, this.Offspring[j], this.Offspring[i1]))
			{
				i1 = j;
			}
			// Worst tracking reverses the arguments: i2 moves to j when the current worst is
			// reported better than j.
			if (this.Offspring[0].IsBetter(ref Problem, this.Offspring[i2], this.Offspring[j]))
			{
				i2 = j;
			}
		}

        this.BestValue[0] = this.Offspring[i1].GetObjective();
        this.WorstValue[0] = this.Offspring[i2].GetObjective();
        this.BestValueChange[0] = Math.Abs(oldBest - this.BestValue[0]);
        this.MeanValueChange[0] = Math.Abs(oldMean - this.MeanValue[0]);        
    }

    /// <summary>
    /// Makes the same pass over Offspring for fitness, also accumulating the mean of squared
    /// fitness. Best and worst come from Selector.CompareIndividuals, where any nonzero result
    /// counts as the first argument winning.
    /// </summary>
    public void ComputeFitnessStatistics()
    {
        int j, i1, i2;
        double div = 1.0 / (1.0 * Problem.PopulationSize);
        // Previous values are captured first, for the same reason as in ComputeObjectiveStatistics.
        double oldBest = this.BestFitness[0];
        double oldMean = this.MeanFitness[0];
        double oldVariance = this.FitnessVariance[0];

		this.FitnessVariance[0] = (div * this.Offspring[0].GetFitness() * this.Offspring[0].GetFitness());
		this.MeanFitness[0] = div * this.Offspring[0].GetFitness();
		i1 = i2 = 0;
		for (j = 1; j < Problem.PopulationSize; j++)
		{
			this.MeanFitness[0] += div * this.Offspring[j].GetFitness();
			this.FitnessVariance[0] += div * this.Offspring[j].GetFitness() * this.Offspring[j].GetFitness();

			if (this.Selector.CompareIndividuals(ref Problem, this.Offspring[j], this.Offspring[i1]) != 0)
			{
				i1 = j;
			}
			if (this.Selector.CompareIndividuals(ref Problem, this.Offspring[i2], this.Offspring[j]) != 0)
			{
				i2 = j;
			}
		}

        // The variance comes out as E[f^2] - mean^2. For fitnesses 1 and 3: 5 - 2^2 = 1.
        this.FitnessVariance[0] -= (this.MeanFitness[0] * this.MeanFitness[0]);

        this.BestFitness[0] = this.Offspring[i1].GetFitness();
        this.WorstFitness[0] = this.Offspring[i2].GetFitness();
        // BestIndividual becomes a reference to that Offspring object, not a copy, so later
        // changes to the object show through it.
        this.BestIndividual = this.Offspring[i1];
        this.BestFitnessChange[0] = Math.Abs(oldBest - this.BestFitness[0]);
        this.MeanFitnessChange[0] = Math.Abs(oldMean - this.MeanFitness[0]);
        this.FitnessVarianceChange[0] = Math.Abs(oldVariance - this.FitnessVariance[0]);
    }

    /// <summary>
    /// Rescales Offspring fitness according to ScalingKind: Ranking, Sigma, or for any other kind a
    /// shift that makes fitness non-negative. Sigma and the shift read MeanFitness, FitnessVariance
    /// and WorstFitness, so ComputeFitnessStatistics must have run on the current fitness first.
    /// </summary>
    public void AssignFitness()
    {
        double sigma;
        int[] newOrder = new int[Problem.PopulationSize];
        int j;
        double squared;
        double tmp;

        switch (Problem.ScalingKind)
        {
            case ReplacementKind.Ranking:
                for (j = 0; j < Problem.PopulationSize; j++)
                {
                    newOrder[j] = j;
                }
                // After sorting, the fittest gets PopulationSize. Walking down, each next
                // individual gets one less than its upper neighbour's new value when
                // CompareIndividuals returns nonzero for the pair; otherwise it repeats that
                // value. With four individuals and every comparison nonzero, the values come out
                // 4, 3, 2, 1.
                this.QuickSort(this.Offspring, newOrder, 0, Problem.PopulationSize - 1);
                tmp = 1.0 * Problem.PopulationSize;
                this.Offspring[newOrder[Problem.PopulationSize - 1]].SetFitness(ref Problem, tmp);
                for (j = Problem.PopulationSize - 2; j >= 0; j--)
                {
                    if (this.Selector.CompareIndividuals(ref Problem, this.Offspring[newOrder[j + 1]], this.Offspring[newOrder[j]]) != 0)
                    {
                        tmp = this.Offspring[newOrder[j + 1]].GetFitness() - 1;
                    }
                    this.Offspring[newOrder[j]].SetFitness(ref Problem, tmp);
                }
                break;
            case ReplacementKind.Sigma:
                // With factor c and standard deviation s, fitness becomes 1 + (f - mean)/(c*s).
                // For c = 2, s = 1 and mean 10: f = 12 gives 2, f = 8 gives 0, and f = 7 gives
                // -0.5, which is raised to 0.1.
                sigma = Problem.ScalingParameters[0];
                squared = Math.Sqrt(this.FitnessVariance[0]);
                for (j = 0; j < Problem.PopulationSize; j++)
                {
                    // Below a deviation of 1e-4, fitness becomes (f + mean)/(2*mean), which is 1
                    // when f equals the mean. A mean of exactly 0 yields NaN or an infinity, since
                    // double division does not throw.
                    if (squared >= 1.0e-4)
                    {
                        tmp = sigma * squared;
                        tmp = (this.Offspring[j].GetFitness() - this.MeanFitness[0] + tmp) / tmp;
                    }
                    else
                    {
                        tmp = (this.Offspring[j].GetFitness() + this.MeanFitness[0]) / (2.0 * this.MeanFitness[0]);
                    }
                    if (tmp < 0)
                    {
                        tmp = 0.1;
                    }                     
                    this.Offspring[j].SetFitness(ref Problem, tmp);
                }
                break;
            default:
                // Shifting by a negative worst fitness moves the worst to 0 and keeps the gaps.
                // For worst -3, a fitness of 2 becomes 5; with a non-negative worst nothing
                // changes.
                if (this.WorstFitness[0] < 0.0)
                {
                    for (j = 0; j < Problem.PopulationSize; j++)
                    {
                        tmp = this.Offspring[j].GetFitness() - this.WorstFitness[0];
                        this.Offspring[j].SetFitness(ref Problem, tmp);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Recursively sorts index[left..right] so that the individuals it points to are in ascending
    /// fitness; the Individual array itself is never reordered.
    /// </summary>
    private void QuickSort(Individual[] ppopulation,  int[] index, int left, int right)
    {
        if (left < right)
        {
            int mid = Partition(ppopulation, index, left, right);
            QuickSort(ppopulation, index, left, mid -1);
            QuickSort(ppopulation, index, mid+1, right);            
        }
    }

    /// <summary>
    /// Uses the fitness at index[left] as pivot, moving indices with fitness at or below it left
    /// and larger ones right, then swaps the pivot into place and returns its position. For
    /// fitnesses 5, 2, 8 and index 0, 1, 2, the scans stop with j = 1, giving index 1, 0, 2 and a
    /// return of 1.
    /// </summary>
    private int Partition(Individual[] ppopulation, int[] index, int left, int right)
    {
        int i = left + 1;
        int j = right;
        double fracPval = ppopulation[index[left]].GetFitness();
        int tmp;
        while (i <= j)
        {
            while (i <= j && ppopulation[index[i]].GetFitness() <= fracPval)
            {
                i++;
            }

            while (i <= j && ppopulation[index[j]].GetFitness() > fracPval)
            {
                j--;
            }
            if (i < j)
            {            
                tmp = index[i];
                index[i] = index[j];
                index[j] = tmp;
                i++;
                j--;
            }
        }
        tmp = index[left];
        index[left] = index[j];
        index[j] = tmp;
        return j;
    }

	/// <summary>
	/// Acts only under Standard encoding and the Standard model, and only the first time p_var is
	/// flagged. It then pins that gene in every Population and Offspring member to BestIndividual's
	/// value at call time; repeat calls do nothing.
	/// </summary>
	public void MarkVisited(int p_var)
	{
		if (Problem.Encoding == OperatorPhase.Standard && Problem.GenerationModel == RepairMode.Standard && this.Visited[p_var] == 0)
		{
			this.Visited[p_var] = 1;
			for (int index1 = 0; index1 < Problem.PopulationSize; ++index1)
			{
				this.Population[index1].SetGeneValue(p_var, this.BestIndividual[p_var]);
				this.Offspring[index1].SetGeneValue(p_var, this.BestIndividual[p_var]);
			}
		}
	}

	/// <summary>
	/// Clears the flag unconditionally, unlike MarkVisited, which checks the flag first. Gene p_var
	/// is re-randomized in every member only when both Standard conditions hold.
	/// </summary>
	public void ResetVisited(int p_var)
	{
		this.Visited[p_var] = 0;
		if (Problem.Encoding == OperatorPhase.Standard && Problem.GenerationModel == RepairMode.Standard)
		{
			for (int index1 = 0; index1 < Problem.PopulationSize; ++index1)
			{
				this.Population[index1].RandomizeGene(ref Problem, p_var);
				this.Offspring[index1].RandomizeGene(ref Problem, p_var);
			}
		}		
	}

    /// <summary>
    /// Returns the Population member itself, so changes through it alter the population.
    /// </summary>
    public Individual this[int i]
    {
        get
        {
            return Population[i];
        }
    }

	/// <summary>
	/// Applies fitness sharing to Offspring. Each fitness is divided by 1 plus the summed sharing
	/// values with every other member, measured by Euclidean distance over all dimensions. Fitness
	/// 3 with one neighbour at sharing 0.5 becomes 3 / 1.5 = 2.
	/// </summary>
	public void ComputeDistances()
	{
		// GenerationModelParameters[0] is the sharing radius and [1] the exponent of the sharing curve.
		var sharingRadius = Problem.GenerationModelParameters[0];
		var alpha = Problem.GenerationModelParameters[1];
		// Stores one value per unordered pair in a condensed upper triangle of N(N-1)/2 entries,
		// where pair i < j sits at N*i + (j-i-1) - i(i+1)/2. With N = 4 the pairs (0,1), (0,2),
		// (0,3), (1,2), (1,3) and (2,3) map to 0 through 5.
		double[] distance = new double[Problem.PopulationSize * (Problem.PopulationSize - 1) / 2];

		for (int i = 0; i < Problem.PopulationSize; i++)
		{
			// The sum starts at 1, which is each individual's sharing with itself, so the divisor
			// is never below 1.
			double sum = 1;

			for (int j = i + 1; j < Problem.PopulationSize; j++)
			{
				// get distance between x_i and x_j
				var dist = 0.0;
				for (int k = 0; k < Problem.DimensionCount; k++)
				{
					var x = this.Offspring[i][k];
					var y = this.Offspring[j][k];
					dist += (x - y) * (x - y);
				}
				dist = Math.Sqrt(dist);

				// store distance
				var index = Problem.PopulationSize * i + (j - i - 1) - i * (i + 1) / 2;
				// Sharing falls from 1 at distance 0 to 0 at the radius; with radius 2 and
				// exponent 1, a distance of 1 gives 0.5. A radius of 0 or less makes every value 0
				// and leaves fitness unchanged.
				if (dist < sharingRadius)
				{
					distance[index] = 1 - Math.Pow(dist / sharingRadius, alpha);
				}
				else
				{
					distance[index] = 0.0;
				}
				// summing sharing values
				sum += distance[index];
			}

			// summing sharing values
			for (int j = 0; j < i; j++)
			{
				// Pairs with a lower-indexed partner were stored during that partner's earlier
				// outer iteration, so this lookup depends on i counting upward from 0.
				var index = Problem.PopulationSize * j + (i - j - 1) - j * (j + 1) / 2;
				sum += distance[index];
			}

			// reduce f of x by sharing values
			var newF = this.Offspring[i].GetFitness() / sum;

			// update reduced f value
			this.Offspring[i].SetFitness(ref Problem, newF);
		}

		return;
	}
    
	/// <summary>
	/// Works on copies of Population. Each offspring is compared with the nearest of several
	/// randomly sampled members and takes that member's slot if it is better. The working array
	/// then becomes Offspring, and Population itself is left unchanged.
	/// </summary>
	public void ClusterCentroids()
	{
		// GenerationModelParameters[0] is truncated to the number of random members sampled for
		// each offspring.
		int peakNo = (int)Problem.GenerationModelParameters[0];
		int k, i, j;
		int bestIndex = 0;
		int I;
		double distance, newDistance, separationDistance;
		// Replacements are made in place, so a later offspring can be compared with, and displace,
		// an offspring placed earlier.
		Individual[] newPart = new Individual[Problem.PopulationSize];

		// initialization
		for(i=0; i<Problem.PopulationSize; i++) 
		  newPart[i] = new  Individual(ref Problem,this.Population[i]);

		// Starts at the squared diagonal of the bounds box from Bounds, so any sampled member
		// within the bounds counts as closer.
		separationDistance = 0.0;
		// separation distance of distribution bound
		for(i=0; i<Problem.DimensionCount; i++) 
			separationDistance += 
				(Problem.Bounds[i, 1] - Problem.Bounds[i, 0])
				* (Problem.Bounds[i, 1] - Problem.Bounds[i, 0]);

		for(i=0; i<Problem.PopulationSize; i++) {
			distance = separationDistance;
			// best-matched search
			for(j=0; j<peakNo; j++) {
				newDistance = 0;
				// Each sample is an independent draw, so the same member can be sampled more than
				// once for one offspring.
				k = Problem.Random.NextInt(0, Problem.PopulationSize);
				for(I=0; I<Problem.DimensionCount; I++)
					newDistance  +=  (newPart[k][I] - this.Offspring[i][I])
						              * (newPart[k][I] - this.Offspring[i][I]);
				if(newDistance < distance) {
					bestIndex = k;
					distance = newDistance;
				}
			} // j - loop

			// The offspring takes the slot only when IsBetter reports it better, and the slot then
			// holds the offspring object itself rather than a copy.
			if( this.Offspring[0].IsBetter(ref Problem,this.Offspring[i], newPart[bestIndex])) {
				newPart[bestIndex] = this.Offspring[i];
			}
		} // i-loop
		 
		// Offspring ends up holding parent copies plus the offspring that won slots; an offspring
		// that won none drops out of the array.
		for(i=0; i<Problem.PopulationSize; i++)
		   this.Offspring[i] = newPart[i];
	}
}
