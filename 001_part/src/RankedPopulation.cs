/*
 * Ranks a pool of Solutions into Pareto fronts, grades them by crowding distance and keeps summary
 * statistics per objective. The constructor runs three steps on the population in the order later
 * calls need. ComputeObjectiveBounds reads the Fitness values. FlipMinimizedObjectives then turns
 * them into ranking values, negated for minimized objectives so larger is always better, and
 * ComputeObjectiveStatistics summarizes those. SortFronts sets FrontCount, FrontSizes and
 * FrontMembers, which AssignCrowding reads, so it must run first on the same data.
 */
using System;
/// <summary>
/// Pool of 2*PopulationSize solutions ranked into Pareto fronts. In every method, GA selects the
/// data: 0 is Individuals (PopulationSize long), 1 is Offspring (PopulationSize long, statistics
/// methods only) and 2 is Solutions (2*PopulationSize long).
/// </summary>
public sealed class RankedPopulation : Population
{
	/// <summary>
	/// FrontSizes[f] is the member count of front f, and FrontMembers[f, 0..FrontSizes[f]-1] holds
	/// their indices into the ranked array.
	/// </summary>
	public int[] FrontSizes;
	public int[,] FrontMembers;
	public Solution[] Solutions;
	/// <summary>
	/// Number of non-empty fronts from the last SortFronts; FrontCountChange is its difference from
	/// the count before that call.
	/// </summary>
	protected int FrontCount;
	protected int FrontCountChange;

	public RankedPopulation()
	{
		int i;
		int size=2*Config.PopulationSize;

		FrontCount = 0;
		FrontCountChange = 0;
		// One slot more than the pool, for the empty front after the last one.
		FrontSizes = new int[size + 1];
		FrontMembers = new int[size,size];
		Solutions = new Solution[size];

		for(i=0; i<size; i++)
			Solutions[i]=new Solution(ref Config);

		MinFitness = new double[Config.ObjectiveCount];
		MaxFitness = new double[Config.ObjectiveCount];
		MeanFitness = new double[Config.ObjectiveCount];
		MinObjective = new double[Config.ObjectiveCount];
		MaxObjective = new double[Config.ObjectiveCount];
		MeanObjective = new double[Config.ObjectiveCount];
		ObjectiveVariance = new double[Config.ObjectiveCount];

		ComputeObjectiveBounds(0);
		FlipMinimizedObjectives(0);
		ComputeObjectiveStatistics(0);
		return;
	}


	public void SortFronts(int GA)
	{
		int i, j;
		int size=2;
		int nn, fromSol;
		int[] z;
		int[] nd;
		int[,] F;
		int nf;
		Solution[] ch;


		ch = (Solution[])Individuals; // 0: Population
		nf= FrontCount;


		if(GA==0)
			size=Config.PopulationSize;

		else if(GA==2)
		{
			size=2*Config.PopulationSize;
			ch = Solutions;
		}


		nd=new int[size]; // the count of solutions which dominate the solution i
		z = new int[size]; // count of solut dominated by sol i
		// F[i, 0..z[i]-1] lists the members that i dominates.
		F = new int[size,size];

		for(i=0; i<size; i++)
		{
			nd[i]=z[i]=0;
		}
		

		// Each pair is compared once: 1 means i dominates j, -1 means j dominates i, and 0 records
		// nothing. CompareDominance reads only its arguments, so calling it through ch[0] only
		// reaches the method.
		for(i=0; i<size-1; i++) 
		{
			for(j=i+1; j<size; j++)
			{
				fromSol = ch[0].CompareDominance(ref Config, ch[i], ch[j]);
				if(fromSol == 1)
				{
					F[i,z[i]] = j;
					z[i]++;
					nd[j]++;
				}

				else if(fromSol == -1)
				{
					F[j,z[j]] = i;
					z[j]++;
					nd[i]++;
				}
			}
		}


		// Members that nothing dominates form front 0 with rank 0.
		nn = 0;
		for(i=0; i<size;i++)
		{
			if(nd[i]==0) // no one (in P) dominated sol i
			{
				FrontMembers[0,nn++]=i;
				ch[i].SetRank(0);
			}
		}

		FrontSizes[0]=nn; // nn members in F_0

		// Removing front f lowers the count of every member it dominates, and members reaching 0
		// form front f+1. Example: A dominates B and C, and B dominates C, giving nd 0, 1, 2 and
		// fronts {A}, {B}, {C}; the next front is empty, which ends the loop with FrontCount 3.
		fromSol = 0;
		while(FrontSizes[fromSol]!=0)
		{
			nn = 0;
			for(i=0; i<FrontSizes[fromSol]; i++)
			{
				for(j=0; j<z[FrontMembers[fromSol,i]]; j++)
				{
					nd[F[FrontMembers[fromSol,i],j]]--;
					if(nd[F[FrontMembers[fromSol,i],j]]==0)
					{
						FrontMembers[fromSol+1,nn++]=F[FrontMembers[fromSol,i],j];

						ch[F[FrontMembers[fromSol,i],j]].SetRank(fromSol+1);

					}
				}
			}
			fromSol++;

			FrontSizes[fromSol]=nn;
		}

		// fromSol now indexes the first empty front, which equals the number of non-empty fronts.
		FrontCount = fromSol;


		FrontCountChange= Math.Abs(nf-FrontCount);  // current front (new), previous front


		if(GA==0)
		{
			for(i=0; i<size; i++)
				Individuals[i]=ch[i];
		}

		else if(GA==2)
		{
			for(i=0; i<size; i++)
				Solutions[i]=ch[i];
		}

		return ;
	}



	/// <summary>
	/// For each objective the members of each front are sorted by value. The two ends get 1e20 and
	/// each inner member adds the normalized gap between its neighbours, so values 1, 2 and 4 with
	/// MinObjective 4 give the middle one |4-1|/5 = 0.6. Uses the fronts from the last SortFronts
	/// and MinObjective from the last ComputeObjectiveStatistics.
	/// </summary>
	public void AssignCrowding(int GA)
	{
		int i, j, k;
		int size=2;
		int[] indices;
		int first, last, current, next, previous;
		double nextValue, previousValue;
		double[] fList;
		Solution[] ch = (Solution[])Individuals; // 0: Population

		if(GA==0)
			size=Config.PopulationSize;

		else if(GA==2)
		{
			size=2*Config.PopulationSize;
			ch = Solutions;
		}


		fList=new double[size];
		for(i=0; i < size; i++)
			fList[i]=0;


		for(i=0; i< FrontCount; i++)
		{
			// In fronts of one or two members every member ends at 1e20, since the inner loop does
			// not run.
			indices = new int[FrontSizes[i]];

			for(k=0; k<Config.ObjectiveCount; k++)
			{
				for(j=0; j<FrontSizes[i]; j++)
				{
					indices[j]=FrontMembers[i,j];
				}

				SortByObjective(ch, indices, 0, FrontSizes[i], k);

				first=indices[0];
				last=indices[FrontSizes[i]-1];

				// The ends are assigned, not added, so a member that is an end in any objective
				// finishes at 1e20 or above.
				fList[first]=fList[last]=1e20;
				
				
				for(j=1; j<FrontSizes[i]-1;j++)
				{
					current=indices[j];
					next=indices[j+1];
					previous=indices[j-1];
					// 1 + |MinObjective| keeps the divisor at 1 or more, also for negated values.
					nextValue=ch[next].GetValue(k)/(1+Math.Abs(MinObjective[k]));
					previousValue=ch[previous].GetValue(k)/(1+Math.Abs(MinObjective[k]));
					fList[current]=fList[current]+Math.Abs(nextValue-previousValue);
				}
			}
		}


		if(GA==0)
		{
			for(i=0; i<size; i++)
				((Solution[])Individuals)[i].SetCrowdingDistance(fList[i]);
		}

		else if(GA==2)
		{
			for(i=0; i<size; i++)
				Solutions[i].SetCrowdingDistance(fList[i]);
		}

		return ;
	}



	/// <summary>
	/// Quicksort of indices[left..right-1], right exclusive, into ascending GetValue(objective),
	/// with the last element as pivot; only indices move. Example: values 5, 1, 3 at indices 0, 1,
	/// 2 give the order 1, 2, 0.
	/// </summary>
	public void SortByObjective(Solution[] ch, int[] indices, int left, int right, int objective)
	{
		int low, high;
		int tmp;
		double pivot;

		if(right > left)
		{
			pivot=(ch[indices[right-1]].GetValue(objective));
			low=left-1;
			high=right-1;

			do
			{
				do
				{
					low = low+1;
				}while(((ch[indices[low]].GetValue(objective)) < pivot) && (low < right-1));

				if (low<high)
				{
					do
					{
						high=high-1;
					}while(((ch[indices[high]].GetValue(objective)) > pivot) && (high > 0));
				}

				if (low<high)
				{
					tmp=indices[low];
					indices[low]=indices[high];
					indices[high]=tmp;
				}

			}while(low<high);

			// Puts the pivot at low, its final place; the recursive calls then sort the parts
			// before and after it.
			tmp=indices[low];
			indices[low]=indices[right-1];
			indices[right-1]=tmp;

			SortByObjective(ch, indices, left, low, objective);
			SortByObjective(ch, indices, low+1, right, objective);
		}

		return ;
	}


	/// <summary>
	/// Same quicksort as SortByObjective, ordering indices ascending by values[index].
	/// </summary>
	public void SortIndicesByValue(double[] values, int[] indices, int left, int right)
	{
		int low, high;
		int tmp;
		double pivot;

		if(right > left)
		{
			pivot=values[indices[right-1]];
			low=left-1;
			high=right-1;

			do
			{
				do
				{
					low = low+1;
				}while((values[indices[low]] < pivot) && (low < right-1));

				if (low<high)
				{
					do
					{
						high=high-1;
					}while((values[indices[high]] > pivot) && (high > 0));
				}

				if (low<high)
				{
					tmp=indices[low];
					indices[low]=indices[high];
					indices[high]=tmp;
				}

			}while(low<high);

			tmp=indices[low];
			indices[low]=indices[right-1];
			indices[right-1]=tmp;

			SortIndicesByValue(values, indices, left, low);
			SortIndicesByValue(values, indices, low+1, right);
		}

		return ;
	}
	

	/* -------------------------------------------- */
	public void ComputeObjectiveBounds(int GA)
	{
		int i, j;
		int size=2;
		double div;


		Solution[] ch = (Solution[])Individuals; // 0: Population

		if(GA ==0)
			size=Config.PopulationSize;

		else if(GA == 1)
		{
			size=Config.PopulationSize;
			ch = (Solution[])Offspring;
		}

		else if(GA == 2)
		{
			size =2 * Config.PopulationSize;
			ch = Solutions;
		}

		
		div= 1.0/(size*1.0);

		// MinFitness keeps the best Fitness value and MaxFitness the worst under Config.Senses:
		// the largest and smallest when maximizing, the reverse when minimizing. Any other sense
		// leaves both at the first member's value. The mean adds each value times 1/size.
		for(j=0; j<Config.ObjectiveCount; j++)
		{
			MinFitness[j]=MaxFitness[j]=ch[0].GetSecondaryValue(j);  // best, worst of fitness "j"
			MeanFitness[j]= div*(ch[0].GetSecondaryValue(j));


			for(i=1; i<size; i++)
			{
				MeanFitness[j]= MeanFitness[j] + div*(ch[i].GetSecondaryValue(j));  // average of fitness in j-th fitness


				if(Config.Senses[j] == Neighborhood.Maximize)
				{
					
					// fitness function is to be maximized.
					if(ch[i].GetSecondaryValue(j)>MinFitness[j])
						MinFitness[j]=ch[i].GetSecondaryValue(j);

					if(ch[i].GetSecondaryValue(j)<MaxFitness[j])
						MaxFitness[j]=ch[i].GetSecondaryValue(j);

				}

				if(Config.Senses[j] == Neighborhood.Minimize) 
				{	// fitness function is to be minimized.
					if(ch[i].GetSecondaryValue(j)<MinFitness[j])
						MinFitness[j]=ch[i].GetSecondaryValue(j);

					if(ch[i].GetSecondaryValue(j)>MaxFitness[j])
						MaxFitness[j]=ch[i].GetSecondaryValue(j);
				}
			}

		}

		return;
	}


	/// <summary>
	/// Works on the ranking values from GetValue, where larger is always better: MinObjective keeps
	/// the largest and MaxObjective the smallest, and GetMaxValue and GetMinValue read them in that
	/// crossed order.
	/// </summary>
	public void ComputeObjectiveStatistics(int GA)
	{
		int i, j;
		int size=2;
		double div;
		Solution[] ch = (Solution[])Individuals;  // 0: Population
		
		if(GA ==0)
			size=Config.PopulationSize;

		else if(GA == 1)
		{
			size=Config.PopulationSize;
			ch = (Solution[])Offspring;
		}

		else if(GA == 2)
		{
			size =2 * Config.PopulationSize;
			ch = Solutions;
		}

		div= 1.0/(size*1.0);

		for(j=0; j<Config.ObjectiveCount; j++)
		{
			MinObjective[j]=MaxObjective[j]=ch[0].GetValue(j);  // max, min of fitness "j"
			double x = ch[0].GetValue(j);
			MeanObjective[j]= div*x;  // average of fitness "j"
			ObjectiveVariance[j]= div*x*x;

			for(i=1; i<size; i++)
			{
				x = ch[i].GetValue(j);
				MeanObjective[j]= MeanObjective[j] + div*x;
				

				ObjectiveVariance[j] = ObjectiveVariance[j]+div*x*x;

				if(x>MinObjective[j])
					MinObjective[j]=x;

				if(x<MaxObjective[j])
					MaxObjective[j]=x;
			}

			// Variance is the mean of squares minus the squared mean; values 1 and 3 give 5 - 4 =
			// 1.
			ObjectiveVariance[j]=ObjectiveVariance[j]-MeanObjective[j]*MeanObjective[j];

		}

		return;

	}


	/// <summary>
	/// Sets each ranking value from the Fitness value, unchanged for maximized objectives and
	/// negated otherwise, so a 3 on a minimized objective ranks as -3 and larger stays better
	/// everywhere.
	/// </summary>
	public void FlipMinimizedObjectives(int GA)
	{
		int i, j;
		int size=2;
		Solution[] ch = (Solution[])Individuals;  // 0: Population

		if(GA ==0)
			size=Config.PopulationSize;

		else if(GA == 1)
		{
			size=Config.PopulationSize;
			ch = (Solution[])Offspring;
		}

		else if(GA == 2)
		{
			size =2 * Config.PopulationSize;
			ch = Solutions;
		}

		for(j=0; j<Config.ObjectiveCount; j++)
		{
			if(Config.Senses[j] == Neighborhood.Maximize)
			{
				for(i=0; i<size; i++)
					ch[i].SetValue(j, ch[i].GetSecondaryValue(j));
			}

			else
			{
				for(i=0; i<size; i++)
					ch[i].SetValue(j, -ch[i].GetSecondaryValue(j));
			}
		}

		return;
	}
	
	
	/// <summary>
	/// Reads the crowding distance from the Solutions pool, not from Individuals.
	/// </summary>
	public double GetCrowdingDistance(int index)
	{
		return(Solutions[index].GetCrowdingDistance());
	}


	public int GetFirstFrontSize()
	{
		return(FrontSizes[0]);
	}

	
	public int GetNondominatedCount()
	{
		return(FrontSizes[0]);
	}

	
	public int[,] GetFrontMembers()
	{
		return(FrontMembers);
	}


	public Solution[] GetSolutions()
	{
		return(Solutions);
	}



	public int GetFrontCount()
	{
		return(FrontCount);
	}



	public int GetFrontCountChange()
	{
		return(FrontCountChange);
	}


	/// <summary>
	/// Best and worst follow the sense of each objective, as ComputeObjectiveBounds set them.
	/// </summary>
	public double GetBestValue(int index)
	{
		return(MinFitness[index]);
	}



	public double GetWorstValue(int index)
	{
		return(MaxFitness[index]);
	}


	public double GetAverageValue(int index)
	{
		return(MeanFitness[index]);
	}


	public double GetMaxValue(int index)
	{
		return(MinObjective[index]);
	}


	public double GetMinValue(int index)
	{
		return(MaxObjective[index]);
	}

	public double GetMeanValue(int index)
	{
		return(MeanObjective[index]);
	}

	
	public double GetVarianceValue(int index)
	{
		return(ObjectiveVariance[index]);

	}


	public void SetFrontCount(int index)
	{
		FrontCount=index;
	}

	public void SetFrontCountChange(int index)
	{
		FrontCountChange=index;
	}

	public void SetBestValue(int index, double value)
	{
		MinFitness[index]=value;
	}

	public void SetWorstValue(int index, double value)
	{
		MaxFitness[index]=value;
	}
	
	public void SetAverageValue(int index, double value)
	{
		MeanFitness[index]=value;
	}

	/// <summary>
	/// SetMaxValue writes MinObjective and SetMinValue writes MaxObjective, matching the getters.
	/// </summary>
	public void SetMaxValue(int index, double value)
	{
		MinObjective[index]=value;
	}

	public void SetMinValue(int index, double value)
	{
		MaxObjective[index]=value;
	}

	public void SetMeanValue(int index, double value)
	{
		MeanObjective[index]=value;
	}

	public void SetVarianceValue(int index, double value)
	{
		ObjectiveVariance[index]=value;
	}
}
