/*
 * Each of PopulationSize draws picks the first member whose running total of GetIndividualValue
 * reaches a uniform point in [0, total).
 */
using System;
public sealed class RouletteWheelSelection:SelectionOperator{

	public RouletteWheelSelection(Population p_sol): base(p_sol)
	{
		return;
	}


	public override void Select(ref Problem problem, int[] p_x_sort)
	{

		int j;
		int h;
		int[] picks=new int[SourcePopulation.Config.PopulationSize];
		double r;
		double[] cumulative= new double[SourcePopulation.Config.PopulationSize]; // culsum

		cumulative[0]= SourcePopulation.GetIndividualValue(0);

		for(j=1; j< SourcePopulation.Config.PopulationSize; j++)
		{
			cumulative[j]=cumulative[j-1] + SourcePopulation.GetIndividualValue(j);
		}



		for(j=0; j< SourcePopulation.Config.PopulationSize; j++)
		{
			r= SourcePopulation.Config.Random.NextDoubleInRange(0.0, cumulative[SourcePopulation.Config.PopulationSize-1]);

			// Example: values 1 and 3 give totals 1 and 4, so a point up to 1 picks member 0 and a
			// point above 1 picks member 1.
			for(h=0; h< SourcePopulation.Config.PopulationSize; h++)
			{
				if(cumulative[h]>= r)
				{
					picks[j]=h;
					break;
				}
			}
		}

		for(j=0; j< SourcePopulation.Config.PopulationSize; j++)
		{
			p_x_sort[j]=picks[j];
		}

		return;


	}
}
