using System;

/// <summary>
/// A solver that a runner numbers by Offset and starts with Run.
/// </summary>
public interface IIndexedWorker : IDisposable
{
    int Offset { get; set; }
    int Run();
}

/// <summary>
/// A bounded pattern search that takes its problem as arrays and a callback.
/// </summary>
public interface IBatchItem : IIndexedWorker
{
    int Optimize(ref byte Maximise, ref int NumberOfParameters, double[] CostIn, double[] MinValue, double[] MaxValue, double[] Increment, byte[] Active, byte[] Discrete, double[] BestCost, byte[] RandomStart, ref byte Restart, ref byte Stop, ref byte Pause, EvaluationCallback Delegate, SearchMode option, int RestoreFactor);

    int ActiveCount { get; set; }
    byte Phase { get; set; }
    double[] Values { get; }
    double[] LowerBounds { get; }
    double[] UpperBounds { get; }
    double[] Increments { get; }
    byte[] LogarithmicSteps { get; }
    double[] StepFactors { get; }
    int[] StepLimits { get; }
    int[] StepLevels { get; }
    int[] LevelsPerPass { get; }
    byte[] Enabled { get; }
    byte[] Discrete { get; }
    double[] BestValues { get; }
    double BestCost { get; }
    byte[] RandomStart { get; }
    byte Stopped { get; set; }
    byte Cancelled { get; set; }
    byte Paused { get; set; }
    ObjectiveFunction Objective { get; set; }
    string Title { get; set; }
    string Description { get; set; }
    SearchMode Mode { get; set; }
    int MaxRestarts { get; set; }
    byte Running { get; }
}

/// <summary>
/// The cost of the solver's current Values; the solver is passed in so the function can read them.
/// </summary>
public delegate double ObjectiveFunction(IIndexedWorker optimizer);

/// <summary>
/// The cost of the point that Optimize has just written into its CostIn array.
/// </summary>
public delegate double EvaluationCallback();

public enum SearchMode
{
    Standard = 0, FirstImprovement, Newton
}
