using System;
public sealed class TournamentSelection : SelectionOperator
{
	private int tournamentSize;
	
	public TournamentSelection(int p_iofSel, Population p_sol): base(p_sol)
	{
		tournamentSize=p_iofSel;
	}



	/// <summary>
	/// Each pass shuffles and splits the candidates into consecutive groups of tournamentSize. Ties go
	/// to the challenger. When PopulationSize is not a multiple of tournamentSize, the last group
	/// takes its rivals from the start of the shuffled candidates, and the passes stop once
	/// PopulationSize winners are picked. Example: 6 and 2 give 3 winners per pass over 2 passes.
	/// </summary>
	public override void Select(ref Problem problem, int[] p_x_sort)
	{
		int i, j, k;
		int count=0;
		int winner, challenger;
		int[] candidates=new int[SourcePopulation.Config.PopulationSize];
		int[] picks=new int[SourcePopulation.Config.PopulationSize];

		for(i=0; i<SourcePopulation.Config.PopulationSize; i++)
		{
			candidates[i]=i;
		}

		for(i=0; i< tournamentSize; i++)
		{
			SourcePopulation.Config.Random.ShufflePermutation(candidates, SourcePopulation.Config.PopulationSize); // shuffling the candidates

			j=0;
			while(j<SourcePopulation.Config.PopulationSize && count<SourcePopulation.Config.PopulationSize)
			{
				winner = candidates[j]; // first of the candidates
				picks[count]=winner;

				for(k=1; k<tournamentSize; k++)
				{
					challenger=candidates[(j+k)%SourcePopulation.Config.PopulationSize];

					if(CompareFitness(ref problem, SourcePopulation.GetIndividual(winner), SourcePopulation.GetIndividual(challenger))!=0)
						picks[count]=winner;
					else
						picks[count]=challenger;

					winner=picks[count];
				}

				count++;
				j+=tournamentSize;
			}
		}


		for(i=0; i<SourcePopulation.Config.PopulationSize; i++)
		{
			p_x_sort[i]=picks[i];
		}

		return;
	}
}
