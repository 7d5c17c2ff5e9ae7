public sealed class TruncationSelection: SelectionOperator
{
	private int copies;

	public TruncationSelection(int p_k, Population p_min): base(p_min)
	{
		copies=p_k;
	}


	/// <summary>
	/// The best PopulationSize/copies members are taken, each copies times; the last one fewer times
	/// when PopulationSize is not a multiple of copies. Example: 6 and 2 give the best three, twice
	/// each.
	/// </summary>
	public override void Select(ref Problem problem, int[] p_x_sort)
	{
		int j;
		int h;
		int[] ranked=new int[SourcePopulation.Config.PopulationSize];
		int[] picks=new int[SourcePopulation.Config.PopulationSize];

		for(j=0; j<SourcePopulation.Config.PopulationSize; j++)
		{
			ranked[j]=j;
		}

		SortIndices(ref problem, SourcePopulation, ranked, 0, SourcePopulation.Config.PopulationSize);

		j=0;
		h=0;
		while(h< SourcePopulation.Config.PopulationSize)
		{
			for(int i=0; i<copies && h<SourcePopulation.Config.PopulationSize; i++)
			{
				picks[h++]=ranked[SourcePopulation.Config.PopulationSize-1-j];
			}

			j++;
		}

		for(j=0; j<SourcePopulation.Config.PopulationSize; j++)
		{
			p_x_sort[j]=picks[j];
		}
	}
}
