/// <summary>
/// Base for the selection operators, which share the optimizer in pop and fill selected with chosen
/// population indices. CompareIndividuals returns 1 when first is preferred and 0 otherwise. Under
/// Standard encoding, Fitness and ScaledFitness modes prefer strictly greater GetFitness, Gaussian
/// mode defers to IsBetterConstrained, and any other mode throws. Ranking encoding casts both to
/// RankedIndividual and uses CrowdedCompare, and any other encoding always yields 0.
/// QuickSortIndices sorts indices[low, high) in place around the last entry as pivot, keeping
/// entries not preferred over the pivot on its left, so the most preferred individual ends up last.
/// </summary>
public abstract class SelectionOperator {
	protected readonly PopulationOptimizer pop;
	public abstract void Select(ref GaConfig config, int[] selected);
	protected void QuickSortIndices(ref GaConfig config, PopulationOptimizer pop, int[] indices, int low, int high) {
		if(high > low) {
			int left, right, swap;
			Individual pivot = pop[indices[high - 1]];
			left = low - 1;
			right = high - 1;
			while(true) {
				while(left < high - 1 && CompareIndividuals(ref config, pop[indices[++left]], pivot) == 0) {
				}
				if(left >= right) {
					break;
				}
				while(CompareIndividuals(ref config, pop[indices[--right]], pivot) != 0 && right > 0) {
				}
				if(left < right) {
					swap = indices[left];
					indices[left] = indices[right];
					indices[right] = swap;
				} else {
					break;
				}
			}
			swap = indices[left];
			indices[left] = indices[high - 1];
			indices[high - 1] = swap;
			QuickSortIndices(ref config, pop, indices, low, left);
			QuickSortIndices(ref config, pop, indices, left + 1, high);
		}
	}
	public SelectionOperator(PopulationOptimizer optimizer) {
		pop = optimizer;
	}
	public int CompareIndividuals(ref GaConfig config, Individual first, Individual second) {
		if(pop.Problem.Encoding == OperatorPhase.Standard) {
			ComparisonMode mode = pop.Problem.ConstraintHandling;
			if(mode == ComparisonMode.Fitness || mode == ComparisonMode.ScaledFitness) {
				if(first.GetFitness() > second.GetFitness()) {
					return 1;
				} else {
					return 0;
				}
			} else if(mode == ComparisonMode.Gaussian) {
				if(first.IsBetterConstrained(ref config, first, second, 1)) {
					return 1;
				} else {
					return 0;
				}
			} else {
				throw new System.Exception(Messages.InvalidMode());
			}
		} else {
			switch(pop.Problem.Encoding) {
				case OperatorPhase.Ranking:
					if(((RankedIndividual) (object) first).CrowdedCompare((RankedIndividual) (object) first, (RankedIndividual) (object) second)) {
						return 1;
					} else {
						return 0;
					}
				default:
					return 0;
			}
		}
	}
}
