public class StochasticUniversalSampling : SelectionOperator {
	public StochasticUniversalSampling(PopulationOptimizer pop) : base(pop) {
	}
	public override void Select(ref GaConfig config, int[] selected) {
		int i;
		int count = 0;
		int[]chosen = new int[pop.Problem.PopulationSize];
		// One random offset in [0, 1) places evenly spaced pointers one unit apart.
		double pointer = pop.Problem.Random.NextDouble();
		double sum = 0d;
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			// Each share is fitness divided by GetMeanFitness; an individual receives one copy per
			// pointer its share covers.
			sum += pop.Fitness(i) / pop.GetMeanFitness();
			while(sum > pointer) {
				chosen[count++] = i;
				pointer++;
			}
		}
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			selected[i] = chosen[i];
		}
	}
}
