/// <summary>
/// Bounded Nelder-Mead search over the dimensions whose SelectedIndices entry is 0; the other
/// dimensions are copied unchanged from the worst vertex, and integer dimensions are rounded.
/// </summary>
public class SimplexOptimizer : VariationOperator
{
  //NelderMeadSpecific
  private int freeCount;
  private int vertexCount, bestIndex, worstIndex, nextWorstIndex;
  private Individual[] simplex;
  private double[] centroidSum;

  /// <summary>
  /// Sums each free dimension over all vertices, the worst one included; TryStep takes the worst
  /// vertex back out through its weights. Call again whenever a vertex changes.
  /// </summary>
  private void ComputeCentroidSum()
  {
    int i, j;
    int k = 0;
    for (j = 0; j < Definition.DimensionCount; j++)
    {
      if (SelectedIndices[j] == 0)
      {
        double sum = 0;
        for (i = 0; i < vertexCount; i++)
        {
          sum += simplex[i][j];
        }
        centroidSum[k++] = sum;
      }
    }
  }

  /// <summary>
  /// Finds best, worst and next-worst using IsBetter, and needs at least two vertices. Vertex 0 is
  /// only checked as a starting value, so the loop begins at 1.
  /// </summary>
  private void RankVertices()
  {
    bestIndex = 0;
    if (simplex[0].IsBetter(ref Definition, simplex[0], simplex[1]))
    {
      worstIndex = 1;
      nextWorstIndex = 0;
    }
    else
    {
      worstIndex = 0;
      nextWorstIndex = 1;
    }
    for (int i = 1; i < vertexCount; i++)
    {
      if (simplex[0].IsBetter(ref Definition, simplex[i], simplex[bestIndex]))
      {
        bestIndex = i;
      }
      // Vertices 0 and 1 are already ranked above; ranking 1 against itself would lose 0.
      if (i == 1)
      {
        continue;
      }
      if (simplex[0].IsBetter(ref Definition, simplex[i], simplex[worstIndex]) == false)
      {
        nextWorstIndex = worstIndex; worstIndex = i;
      }
      else if (simplex[0].IsBetter(ref Definition, simplex[i], simplex[nextWorstIndex]) == false)
      {
        nextWorstIndex = i;
      }
    }
  }

  /// <summary>
  /// Places the trial point at centroid + coefficient * (worst - centroid), with the centroid taken
  /// over the non-worst vertices. Example: three vertices at 0, 2 and 4 on one free axis (freeCount
  /// 2), worst 4, coefficient -1. The sum is 6, the weights are 1 and 2, and 6*1 - 4*2 = -2, which
  /// is 4 reflected through 1.
  /// </summary>
  private double TryStep(double coefficient, Individual trial)
  {
    int i, k;
    double centroidWeight, worstWeight;
    double outcome = 1;
    centroidWeight = (1.0 - coefficient) / (1.0 * freeCount);
    worstWeight = centroidWeight - coefficient;
    k = 0;
    for (i = 0; i < Definition.DimensionCount; i++)
    {
      double value;
      if (SelectedIndices[i] == 0)
      {
        value = (centroidSum[k++] * centroidWeight) - (simplex[worstIndex][i] * worstWeight);
        // Integer dimensions round as (int)(v + 0.5), which truncates toward zero: 2.6 gives 3,
        // but -2.7 gives -2.
        if (Definition.GeneKinds[i] == ConstraintSpec.Fixed) { value = (int)(value + 0.5); }
        if (value > Definition.Bounds[i, 1])
        {
          value = Definition.Bounds[i, 1];
        }
        else if (value < Definition.Bounds[i, 0])
        {
          value = Definition.Bounds[i, 0];
        }
        trial.SetGene(i, value);
      }
      else
      {
        value = simplex[worstIndex][i];
        trial.SetGene(i, value);
      }
    }
    // Returns 2 when the trial beats the best point (expand next), 0.5 when it is worse than the
    // next-worst (contract next), 0 when a contraction fails to beat the worst (shrink next), and 1
    // otherwise (keep the reflection).
    trial.Evaluate(ref Definition);
    if (trial.IsBetter(ref Definition, trial, simplex[bestIndex]))
    {
      outcome = 2;
    }
    else if ((trial.IsBetter(ref Definition, simplex[nextWorstIndex], trial)) && (coefficient != 0.5))
    {
      outcome = 0.5;
    }
    else if ((trial.IsBetter(ref Definition, trial, simplex[worstIndex]) == false) && (coefficient == 0.5))
    {
      outcome = 0;
    }
    // The trial replaces the worst vertex only if it beats it. It is copied into the vertex, so the
    // next trial written into the caller's instance leaves the vertex alone, and the centroid sums
    // are rebuilt for the new vertex.
    if (trial.IsBetter(ref Definition, trial, simplex[worstIndex]))
    {
      simplex[worstIndex].CopyFrom(ref Definition, trial);
      ComputeCentroidSum();
    }
    return outcome;
  }

  public SimplexOptimizer(ref GaConfig config) : base(ref config)
  {
    // Sized for the case where every dimension is free; Optimize may use fewer vertices but never
    // more.
    freeCount = Definition.DimensionCount;
    vertexCount = freeCount + 1;
    centroidSum = new double[freeCount];
    simplex = new Individual[vertexCount];
    for (int i = 0; i < vertexCount; i++)
    {
      simplex[i] = new Individual(ref Definition);
    }
  }

  /// <summary>
  /// Returns the number of evaluations used. The loop stops once the relative gap between worst and
  /// best objective falls below LocalSearchTolerance, or once evaluations exceed Budget.
  /// </summary>
  public override int Optimize(Individual start, Individual result, int[] selected)
  {
    //Nelder-Mead
    int i, j;
    int evaluations = 0;
    SelectedIndices = selected;
    double outcome, midpoint;
    Individual trial = new Individual(ref Definition);
    freeCount = Definition.DimensionCount;
    for (i = 0; i < Definition.DimensionCount; i++)
    {
      if (SelectedIndices[i] > 0) { freeCount--; }
    }
    vertexCount = freeCount + 1;
    // start is copied into each vertex made by the constructor, so moving one neither moves the
    // others nor the caller's start.
    simplex[0].CopyFrom(ref Definition, start);
    j = 1;
    for (i = 0; i < Definition.DimensionCount; i++)
    {
      simplex[j].CopyFrom(ref Definition, start);
      if (SelectedIndices[i] == 0)
      {
        simplex[j].Mutate(ref Definition, i);
        simplex[j].Evaluate(ref Definition);
        j++;
      }
    }
    evaluations += freeCount;
    ComputeCentroidSum();

    while (true)
    {
      RankVertices();
      // Relative gap: worst 1.01 and best 1.0 give 0.02 / 2.01, about 0.00995. The 1e-10 keeps the
      // divisor nonzero when both objectives are 0.
      if (((2.0 * System.Math.Abs((simplex[worstIndex].GetObjective()) - (simplex[bestIndex].GetObjective()))) / (System.Math.Abs(simplex[worstIndex].GetObjective()) + System.Math.Abs(simplex[bestIndex].GetObjective()) + 0.0000000001) < Definition.LocalSearchTolerance) || evaluations > Budget)
      {
        result.CopyFrom(ref Definition, simplex[bestIndex]); break;
      }
      // Each iteration is charged two evaluations up front; the else branch below refunds one when
      // only the reflection ran.
      evaluations = evaluations + 2;
      outcome = TryStep(-1.0, trial);
      if (outcome == 2)
      {
        outcome = TryStep(2, trial);
      }
      else if (outcome == 0.5)
      {
        outcome = TryStep(0.5, trial);
        if (outcome == 0)
        {
          // Shrink step: every vertex except the best moves halfway toward the best, with the same
          // rounding and clamping as TryStep. The centroid sums are then rebuilt.
          for (i = 0; i < vertexCount; i++)
          {
            if (i != bestIndex)
            {
              for (j = 0; j < Definition.DimensionCount; j++)
              {
                midpoint = 0.5 * (simplex[i][j] + simplex[bestIndex][j]);
                if (Definition.GeneKinds[j] == ConstraintSpec.Fixed)
                {
                  midpoint = (int)(midpoint + 0.5);
                }
                if (midpoint > Definition.Bounds[j, 1])
                {
                  midpoint = Definition.Bounds[j, 1];
                }
                else if (midpoint < Definition.Bounds[j, 0])
                {
                  midpoint = Definition.Bounds[j, 0];
                }
                simplex[i].SetGene(j, midpoint);
              }
              simplex[i].Evaluate(ref Definition);
            }
          }
          evaluations += freeCount; ComputeCentroidSum();
        }
      }
      else
      {
        evaluations--;
      }
    }
    return evaluations;
  }
}
