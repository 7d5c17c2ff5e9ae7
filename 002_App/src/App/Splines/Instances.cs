/*
 * Holds the numeric constants for the spline code and a struct with the same five stop-rule fields
 * as IStoppingCriteria.
 */
namespace App.Splines;

internal static class NumericConstants
{
    public const int UnitValue = 1;
    /// <summary>
    /// Epsilon (1e-10) is almost three orders of magnitude smaller than SmallTolerance (1.2e-7), so
    /// the two are not interchangeable as zero tests.
    /// </summary>
    public const double Epsilon = 1e-10;
    public const int NegativeOne    = -1;
    public const int SelectorZero    =  0;
    public const int ZeroValue    =  0;
    public const int SelectorOne    =  1;
    public const int TwoValue    =  2;
    public const int ModeZero    =  0;
    public const int ModeOne    =  1;
    public const int FlagZero    =  0;
    public const int FlagOne    =  1;
    public const int LevelZero    =  0;
    public const int LevelOne    =  1;
    public const double MinusOneReal =   -1d;
    public const double TwoReal =    2d;
    public const double HalfReal =   0.5;
    public const double ZeroReal =   0d;
    /// <summary>
    /// Each High/Low set satisfies modulus = multiplier × quotient + step: 40014 × 53668 + 12211 =
    /// 2147483563 and 40692 × 52774 + 3791 = 2147483399. This is the split Schrage's method uses to
    /// compute multiplier × x mod modulus in 32-bit integers without overflow, so changing one
    /// value means recomputing the others in its set.
    /// </summary>
    public const int RngModulusHigh =      2147483563;
    public const int RngModulusLow =      2147483399;
    public const int RngMultiplierHigh =      40014;
    public const int RngMultiplierLow =      40692;
    public const int RngQuotientHigh =      53668;
    public const int RngQuotientLow =      52774;
    public const int RngStepHigh =      12211;
    public const int RngStepLow =      3791;
    public const int BitShiftWidth =      32;
    public const int ByteLimit         = 128;
    public const double SmallTolerance = 1.2e-7; /* float data (32bit) machine precision eps */
    public const string NumericKey = "143860843";
    public const int TableSizeHigh = 1281;
    public const int TableSizeLow = 1281;
    public const int BlockSizeHigh = 1040;
    public const int BlockSizeLow = 1536;
};

/// <summary>
/// Each field matches an IStoppingCriteria property in name and type, so values copy across member
/// by member with no conversion.
/// </summary>
internal struct DataRecord
{
    public int Generations;
    public byte CheckBestFitnessChange;
    public double MinBestFitnessChange;
    public byte CheckAvgFitnessChange;
    public double MinAvgFitnessChange;
}
