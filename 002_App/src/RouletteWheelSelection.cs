/// <summary>
/// Picks PopulationSize indices with probability proportional to pop.Fitness by building running
/// fitness totals. For each pick it spins a uniform value up to the grand total and takes the first
/// index whose running total reaches it. For example, fitnesses 1 and 3 give totals 1 and 4, so a
/// spin of 2.5 picks index 1.
/// </summary>
public class RouletteWheelSelection : SelectionOperator {
	public RouletteWheelSelection(PopulationOptimizer pop) : base(pop) {
	}
	public override void Select(ref GaConfig config, int[] selected) {
		int i, j;
		int[]chosen = new int[pop.Problem.PopulationSize];
		double spin;
		double[]cumulative = new double[pop.Problem.PopulationSize];
		cumulative[0] = pop.Fitness(0);
		for(i = 1; i < pop.Problem.PopulationSize; i++) {
			cumulative[i] = cumulative[i - 1] + pop.Fitness(i);
		}
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			spin = pop.Problem.Random.NextUniform(0d, cumulative[pop.Problem.PopulationSize - 1]);
			for(j = 0; j < pop.Problem.PopulationSize; j++) {
				if(cumulative[j] >= spin) {
					chosen[i] = j;
					break;
				}
			}
		}
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			selected[i] = chosen[i];
		}
	}
}
