namespace DordeNor.HC;

/// <summary>
/// Values run 0, 1, 2, with only the first set explicitly.
/// </summary>
public enum SearchTypes
{
    SimpleCoordinateSearch = 0, CoordinateGradientSearch, RandomNewtonDerivativeSearch
}

public interface IHillClimbingAlgorithms: IParameterOptimization
{
    int StartRaw(ref byte Maximization, ref int Dimension, double[] OptiPara, double[] OptiParaMin, double[] OptiParaMax, double[] OptiParaStep, byte[] OptiParaIsInvolved, byte[] OptiParaMaxIterate, double[] OptiParaOptimum, byte[] RandomizeStartParam, ref byte InfeasibleSolution, ref byte BreakOptimization, ref byte HaltOptimization, TargetFunctionCallRaw TargetFunctionRaw, SearchTypes SearchType, int RandomPopulationSize);
}

/// <summary>
/// A separate delegate type from the GA namespace one with the same name, so the two are not
/// interchangeable.
/// </summary>
public delegate double TargetFunctionCallRaw();
