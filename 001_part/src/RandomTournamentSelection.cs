using System;

public sealed class RandomTournamentSelection: SelectionOperator
{
	private int tournamentSize;	
	public RandomTournamentSelection(int p_k, Population p_sol): base(p_sol)
	{
		tournamentSize = p_k;
		return;
	}

	/// <summary>
	/// A draw equal to the current winner is redrawn without counting a round, so PopulationSize must
	/// be at least 2 when tournamentSize &gt; 1. Ties go to the second draw.
	/// </summary>
	public override void Select(ref Problem problem, int[] p_x_sort)
	{
		int j, round, second;
		int first;
		int[] picks=new int[SourcePopulation.Config.PopulationSize];

		for(j=0; j<SourcePopulation.Config.PopulationSize; j++)
		{
			first = SourcePopulation.Config.Random.NextIntInRange(0,SourcePopulation.Config.PopulationSize); // first random
			picks[j]=first;

			round=1;
			while(round < tournamentSize)
			{
				second = SourcePopulation.Config.Random.NextIntInRange(0,SourcePopulation.Config.PopulationSize); //2nd random

				if(second==first) continue;

				if(CompareFitness(ref problem, SourcePopulation.GetIndividual(first),SourcePopulation.GetIndividual(second))!=0)
					picks[j]=first;
				else
					picks[j]=second;

				first=picks[j];
				round++;
			}
		}			

		for(j=0; j<SourcePopulation.Config.PopulationSize; j++)
		{
			p_x_sort[j]=picks[j];
		}
	}
}
