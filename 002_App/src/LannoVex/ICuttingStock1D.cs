using System;

namespace LannoVex;

/// <summary>
/// Implementations are disposable, so release them once the double result of Start has been read.
/// </summary>
public interface ICuttingStock1D : IDisposable
{
    double Start();
    double Optimum { get; }
}
