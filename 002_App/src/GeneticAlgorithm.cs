/*
 * Runs a genetic algorithm one generation per call over a population object chosen by
 * config.Encoding: a PopulationOptimizer in standard encoding, otherwise an EncodedPopulation.
 * Step runs a single-objective generation: select, copy into Offspring, cross, mutate, evaluate,
 * update statistics and sort. StepEncoded merges parents and offspring into CombinedPopulation and
 * refills Population front by front, then by crowding distance. Both check IsTerminated first and
 * return false without touching the population when a stop rule fires. The generation, evaluation
 * and stall counters persist across calls; Reset clears them, and the getters and setters expose
 * them.
 */
using System;
using DordeNor;

public class GeneticAlgorithm {
	private int generation;
	/// <summary>
	/// Begins at PopulationSize rather than zero, so the evaluation-count stop rule measures
	/// against the initial population plus every later EvaluateOffspring result.
	/// </summary>
	private int evaluations;
	/// <summary>
	/// Grows only by the values UpdateArchive returns, and is added to evaluations by the
	/// evaluation-count stop rule.
	/// </summary>
	private int extraEvaluations;
	private PopulationOptimizer population;
	private GaConfig config;
	/// <summary>
	/// Each stall counter is read and advanced only by its own stop rule inside IsTerminated, and
	/// only when that rule is reached.
	/// </summary>
	private int bestFitnessChangeStall;
	private int bestValueChangeStall;
	private int frontCountChangeStall;
	private int meanValueChangeStall;
	private int meanFitnessChangeStall;
	private int bestFitnessStall;
	/// <summary>
	/// Checks the global generation limit first, then each of the first StopRuleCount stop rules in
	/// order, returning at the first that fires, so rules after it are not reached that call and
	/// their stall counters are not updated.
	/// </summary>
	private bool IsTerminated() {
		bool result = false;
		if (this.generation >= this.config.TerminationLimit) {
			result = true;
		} else {
			// StopRules and StopLimits are indexed together, so both must hold at least StopRuleCount
			// entries; an unknown rule kind throws.
			for (int i = 0; i < this.config.StopRuleCount; i++) {
				switch (this.config.StopRules[i]) {
				default:
					throw new Exception(Messages.InvalidOption());
				case OptionKind.Option0: 
					// Local-search evaluations count toward this limit along with ordinary ones.
					if (this.evaluations + this.extraEvaluations >= this.config.StopLimits[i]) {
						result = true;
					}
					break;
				case OptionKind.Option1: 
					switch (this.config.Encoding) {
					case OperatorPhase.Standard: 
						// In standard encoding the rule fires when variance drops to the limit or
						// below. The encoded branch tests the opposite direction.
						if (this.population.GetFitnessVariance() <= this.config.StopLimits[i]) {
							result = true;
						}
						break;
					case OperatorPhase.Encoded: 
						for (int j = 0; j < this.config.ObjectiveCount; j++) {
							// Fires as soon as any one of the ObjectiveCount scale values reaches
							// the threshold.
							if (((EncodedPopulation)this.population).GetFitnessVariance(j) >= this.config.StopLimits[i]) {
								result = true;
								break;
							}
						}
						break;
					}
					break;
				case OptionKind.Option3: 
					if (this.population.GetMeanFitness() >= this.config.StopLimits[i]) {
						result = true;
					}
					break;
				case OptionKind.Option4: 
					if (this.population.GetMeanValue() >= this.config.StopLimits[i]) {
						result = true;
					}
					break;
				case OptionKind.Option2: 
					// Direction comes from the first entry of ObjectiveSenses only, so it must be set to
					// minimization or maximization; any other value never fires this rule.
					switch (this.config.ObjectiveSenses[0]) {
					case ChromosomeState.Minimization: 
						if (this.population.GetBestValue() <= this.config.StopLimits[i]) {
							result = true;
						}
						break;
					case ChromosomeState.Maximization: 
						if (this.population.GetBestValue() >= this.config.StopLimits[i]) {
							result = true;
						}
						break;
					}
					break;
				case OptionKind.Option5: 
					// The stop test reads the counter before this generation's update, so it fires
					// one call after the streak reaches StallGenerations; with StallGenerations 3, three
					// qualifying generations are followed by a stop on the fourth check. A streak
					// that began in the first generations has passed StallGenerations by then and stops too.
					if (this.generation > this.config.StallGenerations && this.bestFitnessChangeStall >= this.config.StallGenerations) {
						result = true;
					}
					if (this.population.GetBestFitnessChange() <= this.config.StopLimits[i]) {
						this.bestFitnessChangeStall++;
					} else {
						this.bestFitnessChangeStall = 0;
					}
					break;
				case OptionKind.Option6: 
					// Unlike the rule above, the counter is neither tested nor advanced until the
					// generation exceeds StallGenerations.
					if (this.generation > this.config.StallGenerations) {
						// Fires only on exact equality. Because the counter rises by at most one
						// per call and is tested before the update, it matches on the call after
						// the streak reaches StallGenerations.
						if (this.meanFitnessChangeStall == this.config.StallGenerations) {
							result = true;
						}
						if (this.population.GetMeanFitnessChange() <= this.config.StopLimits[i]) {
							this.meanFitnessChangeStall++;
						} else {
							this.meanFitnessChangeStall = 0;
						}
					}
					break;
				case OptionKind.Option7: 
					if (this.generation > this.config.StallGenerations) {
						if (this.bestFitnessStall == this.config.StallGenerations) {
							result = true;
						}
						// Counts consecutive generations whose best fitness is at or below the
						// limit, not generations without change.
						if (this.population.GetBestFitness() <= this.config.StopLimits[i]) {
							this.bestFitnessStall++;
						} else {
							this.bestFitnessStall = 0;
						}
					}
					break;
				case OptionKind.Option8: 
					if (this.generation > this.config.StallGenerations) {
						if (this.bestValueChangeStall == this.config.StallGenerations) {
							result = true;
						}
						if (this.population.GetBestValueChange() <= this.config.StopLimits[i]) {
							this.bestValueChangeStall++;
						} else {
							this.bestValueChangeStall = 0;
						}
					}
					break;
				case OptionKind.Option9: 
					if (this.generation > this.config.StallGenerations) {
						if (this.meanValueChangeStall == this.config.StallGenerations) {
							result = true;
						}
						if (this.population.GetMeanValueChange() <= this.config.StopLimits[i]) {
							this.meanValueChangeStall++;
						} else {
							this.meanValueChangeStall = 0;
						}
					}
					break;
				case OptionKind.Option10: 
					// This cast and the two below require an encoded population. On a
					// PopulationOptimizer the cast throws InvalidCastException.
					if (((EncodedPopulation)this.population).GetWorstFitness() <= this.config.StopLimits[i]) {
						result = true;
					}
					break;
				case OptionKind.Option11: 
					if (((EncodedPopulation)this.population).GetFrontCount() <= this.config.StopLimits[i]) {
						result = true;
					}
					break;
				case OptionKind.Option12: 
					if (this.generation > this.config.StallGenerations) {
						if (this.frontCountChangeStall == this.config.StallGenerations) {
							result = true;
						}
						if (((EncodedPopulation)this.population).GetFrontCountChange() <= this.config.StopLimits[i]) {
							this.frontCountChangeStall++;
						} else {
							this.frontCountChangeStall = 0;
						}
					}
					break;
				}
				if (result) {
					return result;
				}
			}
		}
		return result;
	}

	public GeneticAlgorithm(ref GaConfig config) {
		// The field is always null at this point in a constructor, so the passed config is always
		// stored. The new GaConfig is discarded at once, and the caller's object is shared rather
		// than copied.
		if (this.config == null) {
			this.config = new GaConfig();
			this.config = config;
		}
		this.generation = 0;
		this.evaluations = this.config.PopulationSize;
		this.extraEvaluations = 0;
		if (this.config.Encoding == OperatorPhase.Standard) {
			this.population = new PopulationOptimizer();
		} else {
			// Ranks and crowding distances are computed for the fresh encoded population before
			// any generation runs.
			this.population = new EncodedPopulation();
			((EncodedPopulation)this.population).SortNonDominated(0);
			((EncodedPopulation)this.population).ComputeCrowdingDistance(0);
		}
	}

	public GeneticAlgorithm(ref GaConfig config, double[] x0) {
		if (this.config == null) {
			this.config = new GaConfig();
			this.config = config;
		}
		this.generation = 0;
		this.evaluations = this.config.PopulationSize;
		this.extraEvaluations = 0;
		if (this.config.Encoding == OperatorPhase.Standard) {
			// Only this constructor hands x0 to the standard population. The encoded path ignores
			// x0 here and in Reset.
			this.population = new PopulationOptimizer(ref config, x0);
		} else {
			this.population = new EncodedPopulation();
			((EncodedPopulation)this.population).SortNonDominated(0);
			((EncodedPopulation)this.population).ComputeCrowdingDistance(0);
		}
	}

	public void Reset(double[] x0) {
		this.generation = 0;
		this.evaluations = this.config.PopulationSize;
		this.extraEvaluations = 0;
		// The constructors leave these counters at their default of zero. Reset must zero them
		// explicitly, or a streak from the previous run would carry into the stop rules.
		this.bestFitnessChangeStall = this.frontCountChangeStall = this.bestValueChangeStall = this.meanValueChangeStall = this.meanFitnessChangeStall = this.bestFitnessStall = 0;
		if (this.config.Encoding == OperatorPhase.Standard) {
			// Passes the stored config by reference, so the new population works against the same
			// GaConfig object this instance holds.
			this.population = new PopulationOptimizer(ref this.config, x0);
		} else {
			this.population = new EncodedPopulation();
			((EncodedPopulation)this.population).SortNonDominated(0);
			((EncodedPopulation)this.population).ComputeCrowdingDistance(0);
		}
	}

	public bool Step() {
		if (this.IsTerminated()) {
			return false;
		}
		// With no selection or the mutation-only kind, offspring are the current population in
		// order; otherwise they follow the ranking produced by Select.
		if (this.config.GenerationModel != RepairMode.NoSelection && this.config.MutationKind != OperatorKind.MutationOnly) {
			// Select fills Ranks. Offspring slot i then gets a new Individual built from the
			// population member ranked i.
			this.population.Select();
			for (int i = 0; i < this.config.PopulationSize; i++) {
				this.population.Offspring[i] = new Individual(ref this.config, this.population.Population[this.population.Ranks[i]]);
			}
		} else {
			for (int i = 0; i < this.config.PopulationSize; i++) {
				this.population.Offspring[i] = new Individual(ref this.config, this.population.Population[i]);
			}
		}
		if (this.config.MutationKind != OperatorKind.MutationOnly) {
			// With mutation-only, crossover is skipped and the population is mutated twice
			// instead.
			this.population.Cross();
		}
		this.population.Mutate();
		// The mutation-only kind mutates twice per generation.
		if (this.config.MutationKind == OperatorKind.MutationOnly) {
			this.population.Mutate();
		}
		// The number of evaluations EvaluateOffspring reports is added to the running count
		// checked by the evaluation stop rule.
		int Zf_hat = this.population.EvaluateOffspring();
		this.evaluations += Zf_hat;
		if (this.config.GenerationModel == RepairMode.Clustering) {
			this.population.ClusterCentroids();
		}
		// Archive work runs only when a local-search kind is set, and its count goes to
		// extraEvaluations instead of evaluations.
		if (this.config.LocalSearchKind != InitKind.None) {
			Zf_hat = this.population.UpdateArchive();
			this.extraEvaluations += Zf_hat;
		}
		if (this.config.MutationKind != OperatorKind.MutationOnly) {
			this.population.ComputeObjectiveStatistics();
		}
		// Scaling and fitness statistics run every generation, including mutation-only, which
		// skips the objective statistics above.
		this.population.ScaleFitness();
		this.population.ComputeFitnessStatistics();
		// These selection kinds and the distance model reassign fitness. Statistics are then
		// recomputed, so the next Select and stop rules read the reassigned values.
		if (this.config.SelectionKind == Category.Best || this.config.SelectionKind == Category.Random2 || this.config.GenerationModel == RepairMode.Distance) {
			this.population.AssignFitness();
			if (this.config.GenerationModel == RepairMode.Distance) {
				this.population.ComputeDistances();
			}
			this.population.ComputeFitnessStatistics();
		}
		// The generation counter advances only after sorting, and only when no stop rule fired.
		this.population.SortPopulation();
		this.generation++;
		return true;
	}

	public bool StepEncoded() {
		int popSize = this.config.PopulationSize;
		EncodedPopulation localAgent = (EncodedPopulation)this.population;
		// The progress line is written before the termination test, so it also appears on the
		// final call that returns false.
		Console.Write(Messages.GenerationPrefix());
		Console.Write(this.generation);
		Console.Write(Messages.Separator());
		Console.Write(this.population);
		Console.Write(Messages.Separator());
		if (this.IsTerminated()) {
			return false;
		}
		localAgent.Select();
		for (int i = 0; i < popSize; i++) {
			// Unlike Step, no new Individual is constructed here; the ranked population entries
			// are assigned to Offspring directly.
			localAgent.Offspring[i] = (RankedIndividual)localAgent.Population[localAgent.Ranks[i]];
		}
		localAgent.Cross();
		localAgent.Mutate();
		int Zf_hat = localAgent.EvaluateOffspring();
		this.evaluations += Zf_hat;
		localAgent.ComputeObjectiveStatistics(1);
		localAgent.ScaleFitness(1);
		// CombinedPopulation holds parents in slots 0 to popSize-1 and offspring in popSize to
		// 2*popSize-1, so it needs at least 2*popSize entries.
		for (int i = 0; i < popSize; i++) {
			localAgent.CombinedPopulation[i] = (RankedIndividual)localAgent.Population[i];
		}
		for (int i = 0; i < popSize; i++) {
			localAgent.CombinedPopulation[i + popSize] = (RankedIndividual)localAgent.Offspring[i];
		}
		localAgent.ComputeFitnessStatistics(2);
		localAgent.SortNonDominated(2);
		localAgent.ComputeCrowdingDistance(2);
		int front = 0;
		int filled = 0;
		// Whole fronts are copied while they fit. With popSize 4 and front sizes 3 then 2, the
		// first front fills 3 slots; 3+2 exceeds 4, so the loop stops with filled 3 and front 1.
		while (filled + localAgent.FrontSizes[front] <= popSize) {
			for (int i = 0; i < localAgent.FrontSizes[front]; i++) {
				int k = localAgent.Fronts[front, i];
				localAgent.Population[filled + i] = localAgent.CombinedPopulation[k];
			}
			filled += localAgent.FrontSizes[front];
			front++;
		}
		// Only the first front that did not fit is split, ordered by crowding distance.
		if (filled < popSize) {
			double[] tmpMapFit = new double[localAgent.FrontSizes[front]];
			int[] tmpMap = new int[localAgent.FrontSizes[front]];
			int[] tmpMapFit_index = new int[localAgent.FrontSizes[front]];
			for (int i = 0; i < localAgent.FrontSizes[front]; i++) {
				int k = localAgent.Fronts[front, i];
				tmpMapFit[i] = localAgent.GetCrowdingDistance(k);
				tmpMap[i] = k;
				tmpMapFit_index[i] = i;
			}
			localAgent.SortByValue(tmpMapFit, tmpMapFit_index, 0, localAgent.FrontSizes[front]);
			for (int i = filled; i < popSize; i++) {
				// Reads the order SortByValue leaves from its end backward. With front size 2 and
				// filled 3, slot 3 takes sorted position 2+3-3-1 = 1.
				int k = tmpMap[tmpMapFit_index[localAgent.FrontSizes[front] + filled - i - 1]];
				localAgent.Population[i] = localAgent.CombinedPopulation[k];
			}
		}
		this.generation++;
		return true;
	}

	public Individual GetBestSolution() {
		return this.population.BestIndividual;
	}

	/// <summary>
	/// Only forwards value to the population's MarkVisited; nothing is stored on this object.
	/// </summary>
	public void SetSelectionRate(int value) {
		this.population.MarkVisited(value);
	}

	/// <summary>
	/// Only forwards value to the population's ResetVisited.
	/// </summary>
	public void SetMutationRate(int value) {
		this.population.ResetVisited(value);
	}

	public PopulationOptimizer GetPopulation() {
		return this.population;
	}

	public int GetGeneration() {
		return this.generation;
	}

	public int GetEvaluations() {
		return this.evaluations;
	}

	public int GetExtraEvaluations() {
		return this.extraEvaluations;
	}

	public int GetBestFitnessChangeStall() {
		return this.bestFitnessChangeStall;
	}

	public int GetBestValueChangeStall() {
		return this.bestValueChangeStall;
	}

	public int GetFrontCountChangeStall() {
		return this.frontCountChangeStall;
	}

	public int GetMeanValueChangeStall() {
		return this.meanValueChangeStall;
	}

	public int GetMeanFitnessChangeStall() {
		return this.meanFitnessChangeStall;
	}

	public int GetBestFitnessStall() {
		return this.bestFitnessStall;
	}

	/// <summary>
	/// These setters assign without checks, and the stop rules read the new values on the next
	/// call.
	/// </summary>
	public void SetGeneration(int value) {
		this.generation = value;
	}

	public void SetEvaluations(int value) {
		this.evaluations = value;
	}

	public void SetExtraEvaluations(int value) {
		this.extraEvaluations = value;
	}

	public void SetBestFitnessChangeStall(int value) {
		this.bestFitnessChangeStall = value;
	}

	/// <summary>
	/// Setting a counter used by an == rule above StallGenerations keeps that rule from firing
	/// until a non-qualifying generation resets it to zero.
	/// </summary>
	public void SetBestValueChangeStall(int value) {
		this.bestValueChangeStall = value;
	}

	public void SetFrontCountChangeStall(int value) {
		this.frontCountChangeStall = value;
	}

	public void SetMeanValueChangeStall(int value) {
		this.meanValueChangeStall = value;
	}

	public void SetMeanFitnessChangeStall(int value) {
		this.meanFitnessChangeStall = value;
	}

	public void SetBestFitnessStall(int value) {
		this.bestFitnessStall = value;
	}
}
