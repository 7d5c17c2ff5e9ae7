/// <summary>
/// Sorts every index with QuickSortIndices, which leaves the best individual last, then walks ranks
/// from best downward, writing copies entries per rank until PopulationSize slots are filled. With
/// PopulationSize 5 and copies 2, the best two each appear twice, the third-best once, and lower
/// ranks not at all.
/// </summary>
public class ShuffleGroupSelection : SelectionOperator {
	private int copies;
	public ShuffleGroupSelection(int copyCount, PopulationOptimizer pop) : base(pop) {
		this.copies = copyCount;
	}
	public override void Select(ref GaConfig config, int[] selected) {
		int rank, k, count;
		int[]order = new int[pop.Problem.PopulationSize];
		int[]chosen = new int[pop.Problem.PopulationSize];
		for(rank = 0; rank < pop.Problem.PopulationSize; rank++) {
			order[rank] = rank;
		}
		QuickSortIndices(ref config, pop, order, 0, pop.Problem.PopulationSize);
		rank = 0;
		// Each rank contributes copies entries; the last rank gets fewer when PopulationSize is not
		// a multiple of copies.
		for(count = 0; count < pop.Problem.PopulationSize; ) {
			for(k = 0; k < this.copies && count < pop.Problem.PopulationSize; k++) {
				chosen[count++] = order[pop.Problem.PopulationSize - 1 - rank];
			}
			rank++;
		}
		for(rank = 0; rank < pop.Problem.PopulationSize; rank++) {
			selected[rank] = chosen[rank];
		}
	}
}
