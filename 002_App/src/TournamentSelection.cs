public class TournamentSelection : SelectionOperator {
	private int tournamentSize;
	public TournamentSelection(int size, PopulationOptimizer pop) : base(pop) {
		this.tournamentSize = size;
	}
	public override void Select(ref GaConfig config, int[] selected) {
		int i, start, j;
		int count = 0;
		int winner, challenger;
		int[]order = new int[pop.Problem.PopulationSize];
		int[]chosen = new int[pop.Problem.PopulationSize];
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			order[i] = i;
		}
		// Each of tournamentSize rounds runs PopulationSize / tournamentSize tournaments, rounded
		// up; a last, short tournament takes its rivals from the start of the shuffled order. The
		// rounds stop once PopulationSize slots are filled.
		for(i = 0; i < this.tournamentSize; i++) {
			pop.Problem.Random.Shuffle(order, pop.Problem.PopulationSize);
			for(start = 0; start < pop.Problem.PopulationSize && count < pop.Problem.PopulationSize; start += this.tournamentSize) {
				winner = order[start];
				chosen[count] = winner;
				for(j = 1; j < this.tournamentSize; j++) {
					challenger = order[(start + j) % pop.Problem.PopulationSize];
					// On a tie the challenger wins, so later entrants displace earlier equals.
					if(CompareIndividuals(ref config, pop[winner], pop[challenger]) != 0) {
						chosen[count] = winner;
					} else {
						chosen[count] = challenger;
					}
					winner = chosen[count];
				}
				count++;
			}
		}
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			selected[i] = chosen[i];
		}
	}
}
