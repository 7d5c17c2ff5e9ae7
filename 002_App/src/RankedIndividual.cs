/*
 * Extends Individual to several objectives: fitness and Objectives are replaced with
 * ObjectiveCount-sized arrays after the base constructor runs, and each individual also carries a
 * front rank and crowding distance. Dominates compares two individuals entry by entry on fitness,
 * with the Gaussian handling consulting the inherited Crowding first, and returns 1, -1 or 0.
 * CrowdedCompare orders by front rank, then crowding distance. The CopyFrom overloads copy only
 * this multi-objective state, not genes or violations.
 */
using System;
/// <summary>
/// Multi-objective solution with Pareto front rank and crowding distance. Objective arrays are
/// sized by ObjectiveCount.
/// </summary>
public class RankedIndividual : Individual
{
    protected int FrontRank;
    protected double CrowdingDistance;
    /// <summary>
    /// The base constructor runs first and, under Encoding Standard, already evaluates into
    /// one-entry arrays; these are then replaced and Evaluate runs again so every objective is
    /// filled.
    /// </summary>
    public RankedIndividual(ref GaConfig config) : base(ref config)
    {
        fitness = new double[config.ObjectiveCount];
        Objectives = new double[config.ObjectiveCount];
        FrontRank = 0;
        CrowdingDistance = 0;
        Evaluate(ref config);
    }
    public RankedIndividual(ref GaConfig config, Individual other) : base(ref config, other)
    {
        // Throws InvalidCastException when other is not a RankedIndividual, after the base copy
        // has already run.
        RankedIndividual typed = (RankedIndividual)other;//转为真正类型//
        fitness = new double[config.ObjectiveCount];
        Objectives = new double[config.ObjectiveCount];
        for (int ii = 0; ii < config.ObjectiveCount; ii++) { fitness[ii] = typed.fitness[ii]; Objectives[ii] = typed.Objectives[ii]; }
        FrontRank = typed.FrontRank;
        CrowdingDistance = typed.CrowdingDistance;
    }
    /// <summary>
    /// Chosen over the Individual overload when the argument's static type is RankedIndividual, so
    /// no cast is needed.
    /// </summary>
    public RankedIndividual(ref GaConfig config, RankedIndividual other) : base(ref config, other)
    {
        fitness = new double[config.ObjectiveCount];
        Objectives = new double[config.ObjectiveCount];
        for (int ii = 0; ii < config.ObjectiveCount; ii++) { fitness[ii] = other.fitness[ii]; Objectives[ii] = other.Objectives[ii]; }
        FrontRank = other.FrontRank;
        CrowdingDistance = other.CrowdingDistance;
    }
    /// <summary>
    /// Example: fitness (3, 5) against (2, 5) gives 1, while (3, 4) against (2, 5) gives 0 because
    /// each side wins once; all-equal entries also give 0.
    /// </summary>
    public int Dominates(ref GaConfig config, RankedIndividual left, RankedIndividual right)
    {//0 for not equal or wrong; 1 for l is better; -1 for  r is better//
        int pem_l = 0, pem_r = 0;
        switch (config.ConstraintHandling)
        {
            case ComparisonMode.None:
                for (int ii = 0; ii < config.ObjectiveCount; ii++)
                {
                    if (left.fitness[ii] > right.fitness[ii])
                    {
                        pem_l = 1;
                    }
                    else if (left.fitness[ii] < right.fitness[ii])
                    {
                        pem_r = 1;
                    }
                }
                break;
            // Polynomial uses exactly the same fitness comparison as None.
            case ComparisonMode.Polynomial:
                for (int ii = 0; ii < config.ObjectiveCount; ii++)
                {
                    if (left.fitness[ii] > right.fitness[ii])
                    {
                        pem_l = 1;
                    }
                    else if (left.fitness[ii] < right.fitness[ii])
                    {
                        pem_r = 1;
                    }
                }
                break;
            case ComparisonMode.Gaussian:
                // Fitness decides when both Crowding values are at most 1e-10 or differ by at most
                // 1e-10; otherwise the smaller Crowding dominates whatever the objectives, so 0
                // against 0.4 returns 1.
                if (left.Crowding <= 1.0e-10 && right.Crowding <= 1.0e-10)
                {
                    for (int ii = 0; ii < config.ObjectiveCount; ii++)
                    {
                        if (left.fitness[ii] > right.fitness[ii])
                        {
                            pem_l = 1;
                        }
                        else if (left.fitness[ii] < right.fitness[ii])
                        {
                            pem_r = 1;
                        }
                    }
                }
                else if ((left.Crowding <= 1.0e-10 && right.Crowding <= 1.0e-10) || (Math.Abs(left.Crowding - right.Crowding) <= 1.0e-10))
                {
                    for (int ii = 0; ii < config.ObjectiveCount; ii++)
                    {
                        if (left.fitness[ii] > right.fitness[ii])
                        {
                            pem_l = 1;
                        }
                        else if (left.fitness[ii] < right.fitness[ii])
                        {
                            pem_r = 1;
                        }
                    }
                }
                else
                {
                    if (left.Crowding < right.Crowding) { pem_l = 1; }
                    else if (right.Crowding < left.Crowding) { pem_r = 1; }
                }
                break;
            default: throw new System.Exception(Messages.UnknownDominanceMode());
        }
        if (pem_l == 1 && pem_r == 1) return 0;
        else if (pem_l == 1 && pem_r == 0) return 1;
        else if (pem_l == 0 && pem_r == 1) return -1;
        return 0;
    }
    /// <summary>
    /// True for a lower FrontRank, or the same FrontRank and a larger CrowdingDistance; full ties
    /// return false.
    /// </summary>
    public bool CrowdedCompare(RankedIndividual left, RankedIndividual right)
    {
        if (left.FrontRank < right.FrontRank || ((left.FrontRank == right.FrontRank) && left.CrowdingDistance > right.CrowdingDistance))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Index overloads without the Encoding check of the base setters; index must be below
    /// ObjectiveCount.
    /// </summary>
    public void SetFitness(int index, double value) { fitness[index] = value; }
    public void SetObjective(int index, double objective) { Objectives[index] = objective; }
    public double GetFitness(int ii) => fitness[ii];
    public double GetObjective(int ii) => Objectives[ii];

    public double GetViolation(int ii) => Violations[ii];

    public int GetFrontRank()
    {
        return FrontRank;
    }
    public double GetCrowdingDistance()
    {
        return CrowdingDistance;
    }
    public void SetFrontRank(int frontRank)
    {
        FrontRank = frontRank;
    }
    public void SetCrowdingDistance(double crowdingDistance)
    {
        CrowdingDistance = crowdingDistance;
    }
    /// <summary>
    /// Writes into the existing arrays; the genome, Violations, Rank and Crowding are left
    /// untouched.
    /// </summary>
    public RankedIndividual CopyFrom(ref GaConfig config, RankedIndividual other)
    {
        for (int ii = 0; ii < config.ObjectiveCount; ii++) { fitness[ii] = other.fitness[ii]; Objectives[ii] = other.Objectives[ii]; }
        FrontRank = other.FrontRank;
        CrowdingDistance = other.CrowdingDistance;
        return this;
    }
    /// <summary>
    /// Has the same parameters as the base CopyFrom and so hides it: through a RankedIndividual
    /// reference this version runs and the genome is not copied, through an Individual reference
    /// the base version runs. A non-RankedIndividual argument throws InvalidCastException.
    /// </summary>
    public RankedIndividual CopyFrom(ref GaConfig config, Individual other)
    {
        RankedIndividual typed = (RankedIndividual)other;//转为真正类型//
        for (int ii = 0; ii < config.ObjectiveCount; ii++) { fitness[ii] = typed.fitness[ii]; Objectives[ii] = typed.Objectives[ii]; }
        FrontRank = typed.FrontRank;
        CrowdingDistance = typed.CrowdingDistance;
        return this;
    }
}
