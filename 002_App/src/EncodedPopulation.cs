/*
 * Ranks a population of RankedIndividual objects by Pareto dominance and gathers per-objective
 * statistics. Most methods take a mode: 0 works on Population with PopulationSize members and 2
 * works on CombinedPopulation with twice that many. The scaling and statistics methods also accept
 * 1, for Offspring. ScaleFitness turns objectives into fitness where larger is better, and
 * ComputeFitnessStatistics summarizes that fitness. SortNonDominated fills the shared Fronts and
 * FrontSizes tables, and ComputeCrowdingDistance reads those tables together with BestFitness. For
 * one mode the calls therefore go: scaling, then fitness statistics, then sorting, then crowding
 * distance.
 */
using System;
 
public class EncodedPopulation : PopulationOptimizer
{
  //GA
  public RankedIndividual[] CombinedPopulation;
  /// <summary>
  /// FrontSizes[f] is the member count of front f. The entry after the last non-empty front is 0,
  /// and that zero is what ends the peeling loop in SortNonDominated.
  /// </summary>
  public int[] FrontSizes;
  /// <summary>
  /// Fronts[f, k] is the k-th member of front f, as an index into whichever array the last
  /// SortNonDominated call sorted. Rows past FrontCount keep old data.
  /// </summary>
  public int[,] Fronts;

  /// <summary>
  /// FrontCount is the number of non-empty fronts from the last sort. FrontCountChange is how far
  /// it moved from the sort before, so 5 fronts followed by 3 gives 2.
  /// </summary>
  protected int FrontCount, FrontCountChange;

  public EncodedPopulation()
  {
    int i;
    int size = 2 * Problem.PopulationSize;
    FrontCount = 0; FrontCountChange = 0;
    CombinedPopulation = new RankedIndividual[size];
    // One slot more than the pool, for the empty front after the last one.
    FrontSizes = new int[size + 1];
    // Size by size covers the worst case, where every member sits alone in its own front.
    Fronts = new int[size, size];
    for (i = 0; i < size; i++)
    {
      CombinedPopulation[i] = new RankedIndividual(ref Problem);
    }
    BestValue = new double[Problem.ObjectiveCount];
    WorstValue = new double[Problem.ObjectiveCount];
    MeanValue = new double[Problem.ObjectiveCount];
    BestFitness = new double[Problem.ObjectiveCount];
    WorstFitness = new double[Problem.ObjectiveCount];
    MeanFitness = new double[Problem.ObjectiveCount];
    FitnessVariance = new double[Problem.ObjectiveCount];
    // ScaleFitness must run before ComputeFitnessStatistics, which reads the fitness it writes.
    // All three calls work on Population (mode 0).
    ComputeObjectiveStatistics(0); ScaleFitness(0); ComputeFitnessStatistics(0);
  }

  public void SortNonDominated(int mode)
  {
    //Sorting
    int i, j;
    int count = 2;
    int[] dominationCount, dominatedSize;
    int[,] dominatedSet;
    int comparison;
    int previousFrontCount;
    RankedIndividual[] individuals;
    individuals = (RankedIndividual[])(Population);
    previousFrontCount = FrontCount;
    if (mode == 0)
    {
      count = Problem.PopulationSize;
    }
    else if (mode == 2)
    {
      count = 2 * Problem.PopulationSize;
      individuals = CombinedPopulation;
    }
    // dominatedSet[i] lists the members that i dominates and dominatedSize[i] is the length of
    // that list. dominationCount[j] counts how many members dominate j.
    dominationCount = new int[count]; dominatedSize = new int[count]; dominatedSet = new int[count, count];
    for (i = 0; i < count; i++) { dominationCount[i] = dominatedSize[i] = 0; }
    for (i = 0; i < count - 1; i++)
    {
      // Each unordered pair is compared once. A result of 1 means the first dominates the second
      // and -1 means the reverse; any other result leaves both untouched.
      for (j = i + 1; j < count; j++)
      {
        comparison = individuals[0].Dominates(ref Problem, individuals[i], individuals[j]);
        if (comparison == 1)
        {
          dominatedSet[i, dominatedSize[i]++] = j; dominationCount[j]++;
        }
        else if (comparison == -1)
        {
          dominatedSet[j, dominatedSize[j]++] = i; dominationCount[i]++;
        }
      }
    }
    int frontSize = 0;
    for (i = 0; i < count; i++)
    {
      // Members that no one dominates form front 0.
      if (dominationCount[i] == 0) { Fronts[0, frontSize++] = i; individuals[i].SetRank(0); }
    }
    FrontSizes[0] = frontSize;
    int front = 0;
    // Removing a front lowers the counts of everything its members dominate, and a member whose
    // count reaches 0 joins the next front. Example: a dominates b, b dominates c, and d is
    // dominated by no one. Front 0 is {a, d}, front 1 is {b}, front 2 is {c}, FrontSizes[3] is 0,
    // and FrontCount ends at 3.
    while (FrontSizes[front] != 0)
    {
      frontSize = 0;
      for (i = 0; i < FrontSizes[front]; i++)
      {
        for (int k = 0; k < dominatedSize[Fronts[front, i]]; k++)
        {
          dominationCount[dominatedSet[Fronts[front, i], k]]--;
          if (dominationCount[dominatedSet[Fronts[front, i], k]] == 0)
          {
            Fronts[front + 1, frontSize++] = dominatedSet[Fronts[front, i], k];
            individuals[dominatedSet[Fronts[front, i], k]].SetRank(front + 1);
          }
        }
      }
      front++; FrontSizes[front] = frontSize;
    }
    // front stops at the first empty front, so it equals the number of non-empty fronts.
    FrontCount = front; FrontCountChange = System.Math.Abs(previousFrontCount - FrontCount);
    if (mode == 0)
    {
      for (i = 0; i < count; i++) { Population[i] = individuals[i]; }
    }
    else if (mode == 2)
    {
      for (i = 0; i < count; i++) { CombinedPopulation[i] = individuals[i]; }
    }
  }

  /// <summary>
  /// Requires SortNonDominated to have run on the same mode, since it reads Fronts and FrontCount.
  /// It also uses BestFitness from ComputeFitnessStatistics. Distances add up over all objectives.
  /// </summary>
  public void ComputeCrowdingDistance(int mode)
  {
    //Crowding distance
    int i, objective, k, first, last, next, previous, current;
    int count = 2;
    int[] members;
    double nextValue, previousValue;
    double[] distance;
    RankedIndividual[] individuals;
    individuals = (RankedIndividual[])(Population);
    if (mode == 0)
    {
      count = Problem.PopulationSize;
    }
    else if (mode == 2)
    {
      count = 2 * Problem.PopulationSize;
      individuals = CombinedPopulation;
    }
    distance = new double[count];
    for (i = 0; i < count; i++) { distance[i] = 0; }
    // Distances are built one front at a time, so members of different fronts are never neighbors.
    for (i = 0; i < FrontCount; i++)
    {
      members = new int[FrontSizes[i]];
      for (objective = 0; objective < Problem.ObjectiveCount; objective++)
      {
        // members is refilled from Fronts for each objective because the previous sort reordered
        // it.
        for (k = 0; k < FrontSizes[i]; k++) { members[k] = Fronts[i, k]; }
        SortByFitness(individuals, members, 0, FrontSizes[i], objective);
        first = members[0];
        last = members[FrontSizes[i] - 1];
        // The order is ascending by fitness. Its two ends get 1e20, which replaces anything they
        // had gathered, so a front of one or two members holds only this value. An interior member
        // adds its gaps on top of whatever it already has.
        distance[first] = distance[last] = 1e20;
        for (k = 1; k < FrontSizes[i] - 1; k++)
        {
          current = members[k];
          next = members[k + 1];
          previous = members[k - 1];
          // Dividing by 1 + |BestFitness| (the largest fitness from ComputeFitnessStatistics) puts
          // objectives on comparable scales and keeps the divisor at 1 or more, also for the
          // negated fitness of a minimized objective.
          nextValue = individuals[next].GetFitness(objective) / (1.0 + System.Math.Abs(BestFitness[objective]));
          previousValue = individuals[previous].GetFitness(objective) / (1.0 + System.Math.Abs(BestFitness[objective]));
          // Example: neighbors with fitness 3 and 1 and a BestFitness of 4 add |3/5 - 1/5| = 0.4.
          distance[current] = distance[current] + System.Math.Abs(nextValue - previousValue);
        }
      }
    }
    if (mode == 0)
    {
      for (i = 0; i < count; i++) 
      { 
        ((RankedIndividual[])Population)[i].SetCrowdingDistance(distance[i]); 
      }
    }
    else if (mode == 2)
    {
      for (i = 0; i < count; i++) { CombinedPopulation[i].SetCrowdingDistance(distance[i]); }
    }
  }

  /// <summary>
  /// Quicksort over the half-open range [left, right) of indices, ascending by the fitness of the
  /// individuals they point at; only indices is permuted. The last element is the pivot. i scans up
  /// to a value at least the pivot, j scans down to one at most the pivot, and pairs are swapped
  /// until the scans cross. The pivot then moves to i, its sorted place, and each side is sorted
  /// recursively.
  /// </summary>
  public void SortByFitness(RankedIndividual[] individuals, int[] indices, int left, int right, int objective)
  {
    //Sorting according to fitness of each obj
    if (right > left)
    {
      int i, j, swap;
      double pivot = individuals[indices[right - 1]].GetFitness(objective);
      i = left - 1;
      j = right - 1;
      do
      {
        while (i < right - 1)
        {
          if (individuals[indices[++i]].GetFitness(objective) >= pivot) { break; }
        }
        while (j > 0)
        {
          if (individuals[indices[--j]].GetFitness(objective) <= pivot) { break; }
        }
        if (i >= j) { break; } else { swap = indices[i]; indices[i] = indices[j]; indices[j] = swap; }
      } while (2 > 1);
      swap = indices[i]; indices[i] = indices[right - 1]; indices[right - 1] = swap;
      SortByFitness(individuals, indices, left, i, objective);
      SortByFitness(individuals, indices, i + 1, right, objective);
    }
  }

  /// <summary>
  /// Uses the same quicksort as SortByFitness, with values[indices[k]] as the keys; values itself
  /// is left unchanged.
  /// </summary>
  public void SortByValue(double[] values, int[] indices, int left, int right)
  {
    //Sorting according to the given values
    if (right > left)
    {
      int i, j, swap;
      double pivot = values[indices[right - 1]];
      i = left - 1;
      j = right - 1;
      do
      {
        while (i < right - 1)
        {
          if (values[indices[++i]] >= pivot) { break; }
        }
        while (j > 0)
        {
          if (values[indices[--j]] <= pivot) { break; }
        }
        if (i >= j) { break; } else { swap = indices[i]; indices[i] = indices[j]; indices[j] = swap; }
      } while (2 > 1);
      swap = indices[i]; indices[i] = indices[right - 1]; indices[right - 1] = swap;
      SortByValue(values, indices, left, i);
      SortByValue(values, indices, i + 1, right);
    }
  }

  public void ComputeObjectiveStatistics(int mode)
  {
    //Bounds and mean of each objective
    int i, objective;
    int count = 2; double weight;
    RankedIndividual[] individuals;
    individuals = (RankedIndividual[])(Population);
    if (mode == 0)
    {
      count = Problem.PopulationSize;
    }
    else if (mode == 1)
    {
      count = Problem.PopulationSize;
      individuals = (RankedIndividual[])(Offspring);
    }
    else if (mode == 2)
    {
      count = 2 * Problem.PopulationSize;
      individuals = CombinedPopulation;
    }
    // Each term is scaled by 1/count as it is added, so MeanValue ends as the plain mean.
    weight = (1.0 / (1.0 * count));
    for (objective = 0; objective < Problem.ObjectiveCount; objective++)
    {
      BestValue[objective] = WorstValue[objective] = individuals[0].GetObjective(objective);
      MeanValue[objective] = weight * individuals[0].GetObjective(objective);
      for (i = 1; i < count; i++)
      {
        MeanValue[objective] = MeanValue[objective] + (weight * individuals[i].GetObjective(objective));
        // Best is the largest value for a maximized objective and the smallest for a minimized
        // one, and Worst is the opposite. A sense that is neither leaves both at the first
        // member's value.
        if (Problem.ObjectiveSenses[objective] == ChromosomeState.Maximization)
        {
          if (individuals[i].GetObjective(objective) > BestValue[objective])
          {
            BestValue[objective] = individuals[i].GetObjective(objective);
          }
          if (individuals[i].GetObjective(objective) < WorstValue[objective])
          {
            WorstValue[objective] = individuals[i].GetObjective(objective);
          }
        }
        if (Problem.ObjectiveSenses[objective] == ChromosomeState.Minimization)
        {
          if (individuals[i].GetObjective(objective) < BestValue[objective])
          {
            BestValue[objective] = individuals[i].GetObjective(objective);
          }
          if (individuals[i].GetObjective(objective) > WorstValue[objective])
          {
            WorstValue[objective] = individuals[i].GetObjective(objective);
          }
        }
      }
    }
  }

  /// <summary>
  /// Works on fitness, not raw objectives. BestFitness gets the maximum, WorstFitness the minimum,
  /// MeanFitness the mean and FitnessVariance the population variance.
  /// </summary>
  public void ComputeFitnessStatistics(int mode)
  {
    //Bounds, mean and variance of the fitness in each objective
    int i, objective;
    int count = 2; double weight;
    RankedIndividual[] individuals;
    individuals = (RankedIndividual[])(Population);
    if (mode == 0)
    {
      count = Problem.PopulationSize;
    }
    else if (mode == 1)
    {
      count = Problem.PopulationSize;
      individuals = (RankedIndividual[])(Offspring);
    }
    else if (mode == 2)
    {
      count = 2 * Problem.PopulationSize;
      individuals = CombinedPopulation;
    }
    weight = (1.0 / (1.0 * count));
    for (objective = 0; objective < Problem.ObjectiveCount; objective++)
    {
      BestFitness[objective] = WorstFitness[objective] = individuals[0].GetFitness(objective);
      MeanFitness[objective] = weight * individuals[0].GetFitness(objective);
      FitnessVariance[objective] = weight * individuals[0].GetFitness(objective) * individuals[0].GetFitness(objective);
      for (i = 1; i < count; i++)
      {
        MeanFitness[objective] = MeanFitness[objective] + (weight * individuals[i].GetFitness(objective));
        FitnessVariance[objective] = FitnessVariance[objective] + (weight * individuals[i].GetFitness(objective) * individuals[i].GetFitness(objective));
        // ScaleFitness makes larger fitness better for every objective, so the maximum is the best
        // here without any check of the sense.
        if (individuals[i].GetFitness(objective) > BestFitness[objective])
        {
          BestFitness[objective] = individuals[i].GetFitness(objective);
        }
        if (individuals[i].GetFitness(objective) < WorstFitness[objective])
        {
          WorstFitness[objective] = individuals[i].GetFitness(objective);
        }
      }
      // Population variance is the mean of the squares minus the square of the mean, so fitness 1
      // and 3 give 5 - 2*2 = 1.
      FitnessVariance[objective] = FitnessVariance[objective] - (MeanFitness[objective] * MeanFitness[objective]);
    }
  }

  public void ScaleFitness(int mode)
  {
    //Fitness of each objective: the objective itself when maximized, its negation otherwise.
    int i, objective;
    int count = 2;
    RankedIndividual[] individuals;
    individuals = (RankedIndividual[])(Population);
    if (mode == 0)
    {
      count = Problem.PopulationSize;
    }
    else if (mode == 1)
    {
      count = Problem.PopulationSize;
      individuals = (RankedIndividual[])(Offspring);
    }
    else if (mode == 2)
    {
      count = 2 * Problem.PopulationSize;
      individuals = CombinedPopulation;
    }
    for (objective = 0; objective < Problem.ObjectiveCount; objective++)
    {
      // Any sense other than Maximization is negated, so a minimized objective of 5 gets fitness
      // -5 and a lower objective ranks higher.
      if (Problem.ObjectiveSenses[objective] == ChromosomeState.Maximization)
      {
        for (i = 0; i < count; i++)
        {
          individuals[i].SetFitness(objective, individuals[i].GetObjective(objective));
        }
      }
      else
      {
        for (i = 0; i < count; i++)
        {
          individuals[i].SetFitness(objective, -individuals[i].GetObjective(objective));
        }
      }
    }
  }

  /// <summary>
  /// Reads CombinedPopulation, so it reflects only a ComputeCrowdingDistance call made with mode 2.
  /// </summary>
  public double GetCrowdingDistance(int index)
  {
    return CombinedPopulation[index].GetCrowdingDistance();
  }

  public int GetFirstFrontSize()
  {
    return FrontSizes[0];
  }

  public int GetParetoFrontSize()
  {
    // Returns the same value as GetFirstFrontSize, the size of front 0.
    return FrontSizes[0];
  }

  public int[,] GetFronts()
  {
    // Returns the array itself, so any change the caller makes lands in the table that
    // ComputeCrowdingDistance reads.
    return Fronts;
  }

  public RankedIndividual[] GetCombinedPopulation()
  {
    return CombinedPopulation;
  }

  public int GetFrontCount()
  {
    return FrontCount;
  }

  public int GetFrontCountChange()
  {
    return FrontCountChange;
  }

  //obj specific
  public double GetBestValue(int index)
  {
    return BestValue[index];
  }

  public double GetWorstValue(int index)
  {
    return WorstValue[index];
  }

  public double RankSorter(int index)
  {
    // Returns the mean objective value from the last ComputeObjectiveStatistics call.
    return MeanValue[index];
  }

  public double GetBestFitness(int index)
  {
    return BestFitness[index];
  }

  public double GetWorstFitness(int index)
  {
    return WorstFitness[index];
  }

  public double GetMeanFitness(int index)
  {
    return MeanFitness[index];
  }

  public double GetFitnessVariance(int index)
  {
    return FitnessVariance[index];
  }

  public void SetFrontCount(int value)
  {
    // The next SortNonDominated call measures FrontCountChange against this value and then
    // overwrites it.
    FrontCount = value;
  }

  public void SetFrontCountChange(int value)
  {
    FrontCountChange = value;
  }

  public void SetBestValue(int index, double value)
  {
    BestValue[index] = value;
  }

  public void SetWorstValue(int index, double value)
  {
    WorstValue[index] = value;
  }

  public void SetMeanValue(int index, double value)
  {
    MeanValue[index] = value;
  }

  public void SetBestFitness(int index, double value)
  {
    // Overwrites the divisor used by ComputeCrowdingDistance until the next
    // ComputeFitnessStatistics call.
    BestFitness[index] = value;
  }

  public void SetWorstFitness(int index, double value)
  {
    WorstFitness[index] = value;
  }

  public void SetMeanFitness(int index, double value)
  {
    MeanFitness[index] = value;
  }

  public void SetFitnessVariance(int index, double value)
  {
    FitnessVariance[index] = value;
  }
}
