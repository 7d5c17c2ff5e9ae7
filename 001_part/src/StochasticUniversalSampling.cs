/*
 * Stochastic universal sampling: one uniform start, then pointers spaced one apart over running
 * totals of each value divided by ReadMeanObjective.
 */
using System;
public sealed class StochasticUniversalSampling: SelectionOperator
{
	public StochasticUniversalSampling(Population p_sol): base(p_sol)
	{
		return;
	}


	public override void Select(ref Problem problem, int[] p_x_sort)
	{
		int j=0;
		int count=0;
		int[] picks=new int[SourcePopulation.Config.PopulationSize];
		double pointer;
		double cumulative=0;

		pointer= SourcePopulation.Config.Random.NextUniform();

		for(j=0; j<SourcePopulation.Config.PopulationSize; j++)
		{
			cumulative+= SourcePopulation.GetIndividualValue(j)/SourcePopulation.ReadMeanObjective();

			// Values 1 and 3 with mean 2 add 0.5 and 1.5, so a start of 0.3 picks member 0 at 0.3
			// and member 1 at 1.3.
			while(cumulative> pointer)
			{
				picks[count]=j;
				count++;
				pointer++;
			}
		}

		for(j=0; j<SourcePopulation.Config.PopulationSize; j++)
		{
			p_x_sort[j]=picks[j];
		}

		return;
	}
}
