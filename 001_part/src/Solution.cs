/*
 * Extends Individual with a Pareto rank, a crowding distance and two per-objective arrays:
 * Fitness, read by GetSecondaryValue, and AuxiliaryValue, read by GetValue and compared by
 * CompareDominance. The copy constructors and CopyFrom copy those arrays element by element, so
 * copies do not share them.
 */
using System;
public sealed class Solution: Individual
{
	protected int Rank;
	protected double CrowdingDistance;

	/// <summary>
	/// Rank and crowding distance start at 0, and the new solution is evaluated once here.
	/// </summary>
	public Solution(ref Problem problem): base(ref problem)
	{
		AuxiliaryValue = new double[problem.ObjectiveCount];
		Fitness = new double[problem.ObjectiveCount];

		Rank = 0;
		CrowdingDistance = 0.0;
		Evaluate(ref problem);
		return;
	}

	public Solution(ref Problem problem, Individual p_indiv): base(ref problem, p_indiv)
	{
		int j;
		// p_indiv must be a Solution, or the cast throws InvalidCastException.
		Solution indiv= (Solution)p_indiv;
		AuxiliaryValue = new double[problem.ObjectiveCount];
		Fitness = new double[problem.ObjectiveCount];

		for(j=0; j<problem.ObjectiveCount; j++)
		{
			AuxiliaryValue[j]=indiv.AuxiliaryValue[j];
			Fitness[j]=indiv.Fitness[j];
		}

		Rank = indiv.Rank;
		CrowdingDistance = indiv.CrowdingDistance;

		return;
	}


	/* let's copy indiv to this*/
	public Solution(ref Problem problem, Solution p_indiv): base(ref problem, (Individual)p_indiv)
	{
		int j;

		AuxiliaryValue= new double[problem.ObjectiveCount];
		Fitness= new double[problem.ObjectiveCount];

		for(j=0; j<problem.ObjectiveCount; j++)
		{
			AuxiliaryValue[j]=p_indiv.AuxiliaryValue[j];
			Fitness[j]=p_indiv.Fitness[j];
		}

		Rank=p_indiv.Rank;
		CrowdingDistance=p_indiv.CrowdingDistance;

		return;
	}




	/// <summary>
	/// Returns 1 when first dominates, -1 when second does and 0 otherwise, with larger
	/// AuxiliaryValue better: (3,1) against (2,1) gives 1 and against (2,2) gives 0. Under
	/// Dominance, two feasible solutions (violation at most 1e-10) or equal violations compare on
	/// objectives. Otherwise the smaller violation wins, so 0.3 against 0.5 gives 1.
	/// </summary>
	public int CompareDominance(ref Problem problem, Solution first, Solution second)
	{
		int k;
		int h1, h2;
		h1 = h2 = 0;

		switch(problem.ConstraintHandling)
		{
			case ConstraintMode.None:
			for(k=0; k<problem.ObjectiveCount; k++)
			{
				if(first.AuxiliaryValue[k] > second.AuxiliaryValue[k])
					h1 = 1;
				else if(first.AuxiliaryValue[k] < second.AuxiliaryValue[k])
					h2 = 1;
			}
			break;

			case ConstraintMode.Penalty:
			for(k=0; k<problem.ObjectiveCount; k++)
			{
				if(first.AuxiliaryValue[k] > second.AuxiliaryValue[k])
					h1 = 1;
				else if(first.AuxiliaryValue[k] < second.AuxiliaryValue[k])
					h2 = 1;
			}
			break;

			case ConstraintMode.Dominance:
			if(first.Violation <= 0.0000000001 && second.Violation <= 0.0000000001)
			{
				for(k=0; k<problem.ObjectiveCount; k++)
				{
					if(first.AuxiliaryValue[k] > second.AuxiliaryValue[k])
						h1 = 1;
					else if(first.AuxiliaryValue[k] < second.AuxiliaryValue[k])
						h2 = 1;
				}
			}

			else if((first.Violation <= 0.0000000001 && second.Violation <= 0.0000000001)|| Math.Abs(first.Violation - second.Violation) <= 0.0000000001)
			{
				for(k=0; k<problem.ObjectiveCount; k++)
				{
					if(first.AuxiliaryValue[k] > second.AuxiliaryValue[k])
						h1 = 1;
					else if(first.AuxiliaryValue[k] < second.AuxiliaryValue[k])
						h2 = 1;
				}
			}

			else if(first.Violation < second.Violation)
				h1 = 1;
			else if(second.Violation < first.Violation)
				h2 = 1;


			break;

			default:
			throw new System.Exception(MessageTable.vu(-265471459));
		}

		if(h1== 1 && h2==1)
			return 0;
		if(h1== 1 && h2==0)
			return 1;
		if(h1== 0 && h2==1)
			return -1;

		return 0;
	}


	/// <summary>
	/// Lower rank wins, and equal ranks go to the larger crowding distance; equal rank and distance
	/// give false in both orders.
	/// </summary>
	public bool IsCrowdedlyBetter(Solution first, Solution second)
	{
		
		if(first.Rank < second.Rank)
			return true;

		if(first.Rank == second.Rank && first.CrowdingDistance > second.CrowdingDistance)
			return true;

		return false;
	}



	/// <summary>
	/// SetValue and GetValue use AuxiliaryValue, while SetSecondaryValue and GetSecondaryValue use
	/// Fitness.
	/// </summary>
	public void SetValue(int index, double p_fit)
	{
		AuxiliaryValue[index] = p_fit;
		return;
	}

	public void SetSecondaryValue(int index, double p_fit)
	{
		Fitness[index] = p_fit;
		return;
	}


	public double GetValue(int index)
	{
		return AuxiliaryValue[index];
	}

	public double GetSecondaryValue(int index)
	{
		return Fitness[index];
	}


	/// <summary>
	/// Reads the Constraints entry at index, not AuxiliaryValue.
	/// </summary>
	public double GetAuxiliaryValue(int index)
	{
		return Constraints[index];
	}

	public int GetRank()
	{
		return Rank;
	}
	public double GetCrowdingDistance()
	{
		return CrowdingDistance;
	}
	public void SetRank(int p_clnt)
	{
		Rank = p_clnt;
		return;
	}

	public void SetCrowdingDistance(double p_totFit)
	{
		CrowdingDistance=p_totFit;
		return;
	}

	/// <summary>
	/// Copies only the objective arrays, rank and crowding distance, element by element, and
	/// returns this.
	/// </summary>
	public Solution CopyFrom(ref Problem problem, Solution p_indiv)
	{
		int k;

		for(k=0; k < problem.ObjectiveCount; k++)
		{
			AuxiliaryValue[k]=p_indiv.AuxiliaryValue[k];
			Fitness[k]=p_indiv.Fitness[k];
		}

		Rank=p_indiv.Rank;
		CrowdingDistance=p_indiv.CrowdingDistance;
		return this;
	}


	/// <summary>
	/// Same as CopyFrom after casting p_indiv to Solution, which throws if it is not one.
	/// </summary>
	public Solution CopyFromIndividual(ref Problem problem, Individual p_indiv)
	{
		int k;
		Solution indiv = (Solution)p_indiv;

		for(k=0; k < problem.ObjectiveCount; k++)
		{
			AuxiliaryValue[k]=indiv.AuxiliaryValue[k];
			Fitness[k]=indiv.Fitness[k];
		}

		Rank=indiv.Rank;
		CrowdingDistance=indiv.CrowdingDistance;
		return this;
	}
}
