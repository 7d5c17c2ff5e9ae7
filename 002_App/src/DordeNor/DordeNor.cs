/*
 * Defines the base contract for the optimizers, which start with Start, carry an Id and are
 * disposable, and the delegate type for their target function.
 */
using System;

namespace DordeNor;

public interface IParameterOptimization: IDisposable
{
    int Start();
    int Id { get; set; }
}

/// <summary>
/// The target function receives the optimizer object itself, so it can read state through that
/// interface.
/// </summary>
public delegate double TargetFunctionCall(IParameterOptimization OptimizationAlgorithm);
