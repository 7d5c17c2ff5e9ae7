/*
 * Declares a disposable one-dimensional cutting-stock solver. It can run from the settable item
 * and capacity properties through Start, or through Solve with raw ref arguments, and exposes the
 * bin count, assignment, bin loads and status afterwards.
 */
using System;

namespace LannoVex;

public interface ICuttingStock1D : IDisposable
{
    double Start();
    double Optimum { get; }
    /// <summary>
    /// The int, double and byte arguments passed by ref can be written back by the implementation.
    /// The arrays are passed as references, so their elements can change as well.
    /// </summary>
    double Solve(ref int I, ref double L, double[] C, ref int N, int[] P, double[] D, ref byte GO, ref byte IC, ref byte EV);

    int ItemCount { get; set; }
    double BinCapacity { get; set; }
    double[] ItemSizes { get; set; }
    int BinCount { get; }
    int[] Assignment { get; }
    double[] BinLoads { get; }
    byte InterruptFlag { get; set; }
    byte StopFlag { get; set; }
    byte RestartFlag { get; set; }
    int GenerationCount { get; set; }
    double Tolerance { get; set; }
    string LicenseMessage { get; set; }
    byte Status { get; }
}
