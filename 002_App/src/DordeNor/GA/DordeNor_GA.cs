/*
 * Declares the genetic-algorithm optimizer contract. A run is driven through StartRaw or
 * StartRaw101 with flat arrays, ref flags and a parameterless raw target delegate, or is
 * configured through the properties, with FitnessFunction taking the optimizer as its argument.
 * Stop rules come in through IStoppingCriteria.
 */
namespace DordeNor.GA;

public interface IGeneticAlgorithms : IParameterOptimization
{
    /// <summary>
    /// Maximization, Dimension and the three flag bytes are passed by ref, so the method can write
    /// new values back into the caller's variables.
    /// </summary>
    int StartRaw(ref byte Maximization, ref int Dimension, double[] OptiPara, double[] OptiParaMin, double[] OptiParaMax, double[] OptiParaStep, byte[] OptiParaIsInvolved, byte[] OptiParaMaxIterate, double[] OptiParaOptimum, byte[] RandomizeStartParam, ref byte InfeasibleSolution, ref byte BreakOptimization, ref byte HaltOptimization, TargetFunctionCallRaw TargetFunctionRaw, int PopulationSize, int MaxGenerations, double CrossoverProbability, double MutationProbability, IStoppingCriteria StopCriteria);
    /// <summary>
    /// Its parameter list is identical to StartRaw's, so a call site can switch between the two by
    /// name alone.
    /// </summary>
    int StartRaw101(ref byte Maximization, ref int Dimension, double[] OptiPara, double[] OptiParaMin, double[] OptiParaMax, double[] OptiParaStep, byte[] OptiParaIsInvolved, byte[] OptiParaMaxIterate, double[] OptiParaOptimum, byte[] RandomizeStartParam, ref byte InfeasibleSolution, ref byte BreakOptimization, ref byte HaltOptimization, TargetFunctionCallRaw TargetFunctionRaw, int PopulationSize, int MaxGenerations, double CrossoverProbability, double MutationProbability, IStoppingCriteria StopCriteria);

    int ActiveDimension { get; set; }
    byte ObjectiveFlag { get; set; }
    double[] Parameters { get; }
    double[] LowerBounds { get; }
    double[] UpperBounds { get; }
    double[] Gradients { get; }
    byte[] ActiveFlags { get; }
    double[] BestValues { get; }
    double BestFitness { get; }
    double ElitePercentage { get; set; }
    byte ConvergedFlag { get; set; }
    byte AbortFlag { get; set; }
    byte RestartFlag { get; set; }
    TargetFunctionCall FitnessFunction { get; set; }
    string LicenseName { get; set; }
    string LicenseKey { get; set; }
    int PopulationSize { get; set; }
    int Generations { get; set; }
    double CrossoverRate { get; set; }
    double MutationRate { get; set; }
    byte StorePopulation { get; set; }
    double[,] PopulationData { get; }
    IStoppingCriteria StoppingCriteria { get; }
    byte RunState { get; }
}

/// <summary>
/// This delegate is a separate type from DordeNor.HC.TargetFunctionCallRaw despite the same
/// signature. A method group converts to either one, but an instance of one cannot be assigned to
/// the other.
/// </summary>
public delegate double TargetFunctionCallRaw();

/// <summary>
/// Stop rules of a GA run: the stall generations, and the best- and mean-fitness change tests.
/// </summary>
public interface IStoppingCriteria
{
    int Generations { get; set; }
    byte CheckBestFitnessChange { get; set; }
    double MinBestFitnessChange { get; set; }
    byte CheckAvgFitnessChange { get; set; }
    double MinAvgFitnessChange { get; set; }
}
