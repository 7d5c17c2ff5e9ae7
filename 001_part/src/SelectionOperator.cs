/*
 * Base for selection operators over one Population: subclasses fill p_x_sort, and CompareFitness
 * gives a better-than test used by SortIndices and open to subclasses.
 */
using System;
/// <summary>
/// Select writes PopulationSize indices into SourcePopulation to p_x_sort.
/// </summary>
public abstract class SelectionOperator
{
	protected readonly Population SourcePopulation;

	public abstract void Select(ref Problem problem, int[] p_x_sort);

	public SelectionOperator(Population p_sol)
	{
		SourcePopulation=p_sol;
		return;
	}

	/// <summary>
	/// Quicksort of p_members[p_left..p_right-1] by CompareFitness against the last element;
	/// members better than the pivot move right, so the best ends up last.
	/// </summary>
	protected void SortIndices(ref Problem problem, Population p_sol, int[] p_members, int p_left, int p_right)
	{
		if(p_right > p_left)
		{
			int low, high;
			int tmp;
			
			Individual pivot= p_sol.GetIndividual(p_members[p_right-1]);
			
			low = p_left-1;
			high = p_right-1;


			do
			{
				do
				{
					low = low+1;
				}while((CompareFitness(ref problem, p_sol.GetIndividual(p_members[low]), pivot)==0) && (low < p_right-1));
				
				if (low<high)
				{
					do
					{
						high=high-1;
					}while((CompareFitness(ref problem, p_sol.GetIndividual(p_members[high]), pivot)!=0) && (high > 0));
				}

				if (low<high)
				{
					tmp=p_members[low];
					p_members[low]=p_members[high];
					p_members[high]=tmp;
				}
						
			}while(low<high);
			
			tmp=p_members[low];
			p_members[low]=p_members[p_right-1];
			p_members[p_right-1]=tmp;

			SortIndices(ref problem, p_sol, p_members, p_left, low);
			SortIndices(ref problem, p_sol, p_members, low+1, p_right);
		}
	}
	
	/// <summary>
	/// Returns 1 only when p_indv is strictly better, and 0 otherwise, ties included. Fitness mode
	/// compares GetAuxiliaryValue with larger better, or defers to IsBetterByObjective under
	/// Dominance. Pareto mode ranks by front, then crowding distance, and any other encoding gives
	/// 0.
	/// </summary>
	public int CompareFitness(ref Problem problem, Individual p_indv, Individual p_target)
	{
		if(SourcePopulation.Config.Encoding == ComparisonMode.Fitness)
		{
			switch(SourcePopulation.Config.ConstraintHandling)
			{
				case ConstraintMode.None:
				case ConstraintMode.Penalty:
				if(p_indv.GetAuxiliaryValue() > p_target.GetAuxiliaryValue())
					return 1;

				return 0;

				case ConstraintMode.Dominance:
				if(p_indv.IsBetterByObjective(ref problem, p_indv, p_target, 1))
					return 1;

				return 0;

				default:
				throw new System.Exception(MessageTable.vu(-265471401));
			}
		}

		else if(SourcePopulation.Config.Encoding == ComparisonMode.Pareto)
		{

			if(((Solution)p_indv).IsCrowdedlyBetter((Solution)p_indv, (Solution)p_target))
				return 1;

			return 0;
		}

		return 0;

	}


}
