/*
 * Declares the hill-climbing optimizer contract. It has a raw start method with the same leading
 * parameters as the GA one, plus a search type and a random population size, and properties for
 * the point, bounds, steps, log scaling, discrete flags and run control.
 */
namespace DordeNor.HC;

public enum SearchTypes
{
    /// <summary>
    /// Values are 0, 1 and 2 in declaration order, so an int cast from 0 gives
    /// SimpleCoordinateSearch.
    /// </summary>
    SimpleCoordinateSearch = 0, CoordinateGradientSearch, RandomNewtonDerivativeSearch
}

public interface IHillClimbingAlgorithms: IParameterOptimization
{
    /// <summary>
    /// The first fourteen parameters match the GA StartRaw by name and type, except
    /// TargetFunctionRaw. That one is this namespace's own delegate type, so an existing GA
    /// delegate instance cannot be passed here.
    /// </summary>
    int StartRaw(ref byte Maximization, ref int Dimension, double[] OptiPara, double[] OptiParaMin, double[] OptiParaMax, double[] OptiParaStep, byte[] OptiParaIsInvolved, byte[] OptiParaMaxIterate, double[] OptiParaOptimum, byte[] RandomizeStartParam, ref byte InfeasibleSolution, ref byte BreakOptimization, ref byte HaltOptimization, TargetFunctionCallRaw TargetFunctionRaw, SearchTypes SearchType, int RandomPopulationSize);

    int Dimension { get; set; }
    byte Direction { get; set; }
    double[] Point { get; }
    double[] LowerBound { get; }
    double[] UpperBound { get; }
    double[] StepSizes { get; }
    byte[] LogScaled { get; }
    double[] LogBases { get; }
    int[] Divisions { get; }
    int[] MinLevels { get; }
    int[] MinSteps { get; }
    byte[] ActiveParams { get; }
    byte[] ResetFlags { get; }
    double[] BestPoint { get; }
    double FinalValue { get; }
    byte[] Discrete { get; }
    byte InProgress { get; set; }
    byte Abort { get; set; }
    byte PauseRequested { get; set; }
    TargetFunctionCall ObjectiveFunction { get; set; }
    string PrimaryLicense { get; set; }
    string SecondaryLicense { get; set; }
    SearchTypes SearchType { get; set; }
    int MaxIterations { get; set; }
    byte RunState { get; }
}

/// <summary>
/// This delegate has the same name and signature as the GA one but is a distinct type in its own
/// namespace.
/// </summary>
public delegate double TargetFunctionCallRaw();
