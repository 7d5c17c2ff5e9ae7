/// <summary>
/// Fills selected with PopulationSize tournament winners drawn with replacement: each tournament
/// starts from a random index and meets tournamentSize minus one random challengers, each redrawn
/// until it differs from the current winner. CompareIndividuals decides each bout, and when it
/// returns 0 the challenger takes over, so ties go to the challenger.
/// </summary>
public class ReplacementTournamentSelection : SelectionOperator {
	private int tournamentSize;
	public ReplacementTournamentSelection(int size, PopulationOptimizer pop) : base(pop) {
		this.tournamentSize = size;
	}
	public override void Select(ref GaConfig config, int[] selected) {
		int i, j, winner, challenger;
		int[]chosen = new int[pop.Problem.PopulationSize];
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			winner = pop.Problem.Random.NextInt(0, pop.Problem.PopulationSize);
			chosen[i] = winner;
			for(j = 1; j < this.tournamentSize; j++) {
				do {
					challenger = pop.Problem.Random.NextInt(0, pop.Problem.PopulationSize);
				} while(challenger == winner);
				if(CompareIndividuals(ref config, pop[winner], pop[challenger]) != 0) {
					chosen[i] = winner;
				} else {
					chosen[i] = challenger;
				}
				winner = chosen[i];
			}
		}
		for(i = 0; i < pop.Problem.PopulationSize; i++) {
			selected[i] = chosen[i];
		}
	}
}
