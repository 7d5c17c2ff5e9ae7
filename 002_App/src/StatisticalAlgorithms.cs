using System;

//-----------------------------------------------
// the PopulationSelector base class
//-----------------------------------------------
public abstract class PopulationSelector
{
  protected readonly Population pop;

  public abstract void Sort(ref EvolutionState state, int[] order);

  public PopulationSelector(Population population)
  {
    pop = population;
  }

  /// <summary>
  /// Sorts index[low..high) in place, with high exclusive. The pivot is the last element, and
  /// elements that compare as 0 against the pivot end up before it.
  /// </summary>
  protected void QuickSortPartition(ref EvolutionState state, Population pop, int[] index, int low, int high)
  {
    if (high > low)
    {
      int i, j, swap;
      Individual pivot = pop[index[high - 1]];
      i = low - 1;
      j = high - 1;
      for (;;)
      {
        while (CompareFitness(ref state, pop[index[++i]], pivot) == 0 && i < high - 1)
        {
        }
        if (i >= j)
          break;
        while (CompareFitness(ref state, pop[index[--j]], pivot) != 0 && j > 0)
        {
        }
        if (i >= j)
          break;
        swap = index[i];
        index[i] = index[j];
        index[j] = swap;
      }
      swap = index[i];
      index[i] = index[high - 1];
      index[high - 1] = swap;
      QuickSortPartition(ref state, pop, index, low, i);
      QuickSortPartition(ref state, pop, index, i + 1, high);
    }
  }

  /// <summary>
  /// Returns 1 when the first individual wins the comparison and 0 otherwise, so ties count as a
  /// loss for the first.
  /// </summary>
  public int CompareFitness(ref EvolutionState state, Individual first, Individual second)
  {
    if (pop.sXXYYXXYY.sXYXXYXXY == default(ValueKind))
    {
      OperandKind kind = pop.sXXYYXXYY.sYYYXXYYX;
      if (kind == default(OperandKind) || kind == default(OperandKind) + 1)
      {
        return first.sYYYYXXYX() > second.sYYYYXXYX() ? 1 : 0;
      }
      if (kind == OperandKind.sXYYYXYYXX)
      {
        return first.sYXXYYYYXX(ref state, first, second, 1) ? 1 : 0;
      }
      throw new Exception(StringTable.kd(-1942467426));
    }
    if (pop.sXXYYXXYY.sXYXXYXXY == ValueKind.sXYXXYYYX)
    {
      return ((FitnessComparer)(object)first).sYXYXXYXYX((FitnessComparer)(object)first, (FitnessComparer)(object)second) ? 1 : 0;
    }
    return 0;
  }
}

//-----------------------------------------------
// the TournamentSelector class
//-----------------------------------------------
public class TournamentSelector : PopulationSelector
{
  int tournamentSize;

  /**
  \brief Constructor for the TournamentSelector class

  \param size The size of the tournament. 
  \param pop Reference to the population on which the selection is applied. 
  */
  public TournamentSelector(int size, Population pop) : base(pop)
  {
    tournamentSize = size;
  }

  public override void Sort(ref EvolutionState state, int[] order)
  {
    int i, start, k;
    int count = 0;
    int winner, challenger;
    // Over tournamentSize rounds, each round reshuffles and runs count / tournamentSize
    // tournaments, rounded up; a last, short tournament takes its rivals from the start of the
    // shuffled order. For example, 12 individuals with size 3 run 4 tournaments per round, giving
    // 12 winners after 3 rounds. The rounds stop once every slot is filled.
    int[] shuffled = new int[pop.sXXYYXXYY.sYYXYYXXX];
    int[] selected = new int[pop.sXXYYXXYY.sYYXYYXXX];

    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      shuffled[i] = i;
    }

    for (i = 0; i < tournamentSize; ++i)
    {
      pop.sXXYYXXYY.sXXYYYXXX.sXYXXYXYYYX(shuffled, pop.sXXYYXXYY.sYYXYYXXX);
      start = 0;
      while (start < pop.sXXYYXXYY.sYYXYYXXX && count < pop.sXXYYXXYY.sYYXYYXXX)
      {
        winner = shuffled[start];
        selected[count] = winner;
        for (k = 1; k < tournamentSize; ++k)
        {
          challenger = shuffled[(start + k) % pop.sXXYYXXYY.sYYXYYXXX];
          // The winner carries forward, so each tournament is a chain of pairwise comparisons.
          if (CompareFitness(ref state, pop[winner], pop[challenger]) != 0)
            selected[count] = winner;
          else
            selected[count] = challenger;
          winner = selected[count];
        }
        count++;
        start += tournamentSize;
      }
    }

    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      order[i] = selected[i];
    }
  }
}

//-----------------------------------------------
// the KTournamentSelector class
//-----------------------------------------------
public class KTournamentSelector : PopulationSelector
{

  int tournamentSize;

  /**
  \brief Constructor for the KTournamentSelector class

  \param size The size of the tournament. 
  \param pop Reference to the population on which the selection is applied. 
  */
  public KTournamentSelector(int size, Population pop) : base(pop)
  {
    tournamentSize = size;
  }

  public override void Sort(ref EvolutionState state, int[] order)
  {

    int i, j, best, index;
    int[] selected = new int[pop.sXXYYXXYY.sYYXYYXXX];

    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      #region TournamentSelectionPart(1)

      // Draws a random starting contestant for each slot, so the same individual can win more than
      // one slot.
      best = pop.sXXYYXXYY.sXXYYYXXX.sXYXXYXXX(0, pop.sXXYYXXYY.sYYXYYXXX);
      selected[i] = best;

      for (j = 1; j < tournamentSize; ++j)
      {
        index = pop.sXXYYXXYY.sXXYYYXXX.sXYXXYXXX(0, pop.sXXYYXXYY.sYYXYYXXX);
        // Redraws until the challenger differs from the current best, so no one is compared
        // against itself.
        while (index == best)
          index = pop.sXXYYXXYY.sXXYYYXXX.sXYXXYXXX(0, pop.sXXYYXXYY.sYYXYYXXX);
        if (CompareFitness(ref state, pop[best], pop[index]) != 0)
          selected[i] = best;
        else
          selected[i] = index;
        best = selected[i];
      }
      #endregion
    }

    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      order[i] = selected[i];
    }
  }
}


//********************
// PROPORTIONAL SELECTION
//********************


//-----------------------------------------------
// the RouletteSelector class
//-----------------------------------------------
public class RouletteSelector : PopulationSelector
{

  /**
  \brief Constructor for the RouletteSelector class

  \param pop Reference to the population on which the selection is applied.
  */
  public RouletteSelector(Population pop) : base(pop) { }

  public override void Sort(ref EvolutionState state, int[] order)
  {

    int i;
    int j = 0;
    int[] selected = new int[pop.sXXYYXXYY.sYYXYYXXX];

    // Each step of the ball moves one unit along the cumulative fitness scale. An individual is
    // picked once for each ball position that falls inside its interval.
    double ball = pop.sXXYYXXYY.sXXYYYXXX.sXYXYYXYX();
    double interval_boundary = 0.0;

    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      // Each interval's width is the individual's fitness share as returned by the population, so
      // wider intervals take more slots.
      interval_boundary += (pop.sYYYYXXYX(i) / pop.sXXYXYYXXY());
      for (; ball < interval_boundary; ball++)
        selected[j++] = i;
    }

    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      order[i] = selected[i];
    }
  }
}


//********************
// TRUNCATION SELECTION
//********************

//-----------------------------------------------
// the TruncationSelector class
//-----------------------------------------------
public class TruncationSelector : PopulationSelector
{
  int copies;

  /**
  \brief Constructor for the TruncationSelector class

  \param count No. of copies of each selected individual. 
  \param pop Reference to the population on which the selection is applied. 
  */
  public TruncationSelector(int count, Population pop) : base(pop)
  {
    copies = count;
  }

  public override void Sort(ref EvolutionState state, int[] order)
  {

    int i, j, j2;
    int[] sorted = new int[pop.sXXYYXXYY.sYYXYYXXX];
    int[] selected = new int[pop.sXXYYXXYY.sYYXYYXXX];

    // sort the population
    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      sorted[i] = i;
    }
    // high is exclusive, so the whole index range 0..count-1 is sorted.
    QuickSortPartition(ref state, pop, sorted, 0, pop.sXXYYXXYY.sYYXYYXXX);

    // calculate new population order
    i = 0;
    j2 = 0;
    while (j2 < pop.sXXYYXXYY.sYYXYYXXX)
    {
      for (j = 0; j < copies && j2 < pop.sXXYYXXYY.sYYXYYXXX; ++j)
      {
        // Takes from the end of the sorted order and places `copies` consecutive copies of each.
        // For example, copies = 2 fills the slots with the last, last, second to last, second to
        // last, and so on. The last one gets fewer copies when the slots run out.
        selected[j2] = sorted[pop.sXXYYXXYY.sYYXYYXXX - 1 - i];
        j2++;
      }
      ++i;
    }

    // export new order
    for (i = 0; i < pop.sXXYYXXYY.sYYXYYXXX; ++i)
    {
      order[i] = selected[i];
    }
  }
}
