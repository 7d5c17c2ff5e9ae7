/*
 * Declares the contracts for motion polynomials and splines. ISpline holds one ISpline1D per
 * dimension. Each ISpline1D computes its segments through raw methods of rising order, holds IPoly
 * pieces for segments and smoothing, and reports time-based position, velocity, acceleration, jerk
 * and their extrema. Three enums pick the law of motion and the spline order.
 */
namespace QuateTra;

/// <summary>
/// Values from Poly1 to Poly11 equal the digit in the name. After that they continue in odd steps
/// (Poly9a = 13, Poly11a = 15, up to e_Optimized = 27), then S_Curving = 28 and Sinus = 29, for
/// sixteen members in all.
/// </summary>
public enum PolyGrades
{
    Poly1 = 1,
    Poly3 = 3,
    Poly5 = 5,
    Poly7 = 7,
    Poly9 = 9,
    Poly11 = 11,
    Poly9a = 13,
    Poly11a = 15,
    Linear = 17,
    ModSin = 19,
    ModTrapez = 21,
    a_Optimized = 23,
    P_Optimized = 25,
    e_Optimized = 27,
    S_Curving = 28,
    Sinus = 29
}

/// <summary>
/// The sixteen names match PolyGrades, but the values run 1 to 16 in a different order, with Poly9a
/// before Poly11. Converting by integer cast maps to the wrong member:
/// (MovementTypes)PolyGrades.Poly3 gives value 3, which is MovementTypes.Poly5. Convert by name
/// instead.
/// </summary>
public enum MovementTypes
{
    Poly1 = 1,
    Poly3 = 2,
    Poly5 = 3,
    Poly7 = 4,
    Poly9 = 5,
    Poly9a = 6,
    Poly11 = 7,
    Poly11a = 8,
    Linear = 9,
    ModSin = 10,
    ModTrapez = 11,
    a_Optimized = 12,
    P_Optimized = 13,
    e_Optimized = 14,
    S_Curving = 15,
    Sinus = 16
}

/// <summary>
/// Values run 0 to 5 and then 7, with nothing declared for 6, so casting 6 to SplineTypes yields an
/// unnamed value.
/// </summary>
public enum SplineTypes
{
    PTP = 0,
    Linear = 1,
    Quadratic = 2,
    Cubic = 3,
    Quartic = 4,
    Quintic = 5,
    Septimic = 7
}

/// <summary>
/// A single motion polynomial. Setting sX or Time selects the evaluation point, and Position,
/// Velocity, Acceleration and Jerk are read back. The Define, Evaluate and Integrate methods report
/// success as a bool.
/// </summary>
public interface IPoly
{
    bool DefineWithConstraints();
    bool DefineWithFactors();
    bool EvaluateMinMax();
    bool EvaluateExtrema();
    bool Integrate();

    double sX { get; set; }
    double[] Factor { get; }
    bool auto_define { get; set; }
    double sMin { get; }
    double sMax { get; }
    double aStart { get; }
    double aEnd { get; }
    string LicenseKey { get; set; }

    PolyGrades Grade { get; set; }
    double Displacement { get; set; }
    double StartValue { get; set; }
    double EndValue { get; set; }
    double StartCurvature { get; set; }
    double EndCurvature { get; set; }
    double Time { get; set; }
    double Position { get; }
    double Velocity { get; }
    double Acceleration { get; }
    double Jerk { get; }
    double MinSlope { get; }
    double MaxSlope { get; }
    double MinCurvature { get; }
    double MaxCurvature { get; }
    double MinJerk { get; }
    double MaxJerk { get; }
    bool UseConstraints { get; set; }
    bool IsSymmetric { get; set; }
    string Identifier { get; set; }
}

/// <summary>
/// A multi-dimensional spline whose Splines1D array holds the per-axis splines. Calculate returns
/// an int, and the start and end velocity, smoothing and extrema arrays are read per axis.
/// </summary>
public interface ISpline
{
    int Calculate();
    bool EvaluateExtrema();

    int Dimension { get; set; }
    int PointCount { get; set; }
    SplineTypes SplineType { get; set; }
    double[] StartVelocities { get; }
    double[] EndVelocities { get; }
    ISpline1D[] Splines1D { get; }
    double[] SmoothingDistances { get; }
    double[] ExtremaMinimums { get; }
    double[] ExtremaMaximums { get; }
    string LicenseKey { get; set; }
}

/// <summary>
/// A one-dimensional spline over baseX and baseY with NumberOfPoints points, whose segment and
/// smoothing polynomials appear in Poly and SmoothingPoly.
/// </summary>
public interface ISpline1D
{
    int NumberOfPoints { get; set; }
    SplineTypes SplineType { get; set; }
    double[] baseX { get; }
    double[] baseY { get; }
    double[] SmoothingDistance { get; }
    double vStart { get; set; }
    double vEnd { get; set; }
    double aStart { get; set; }
    double aEnd { get; set; }
    IPoly[] Poly { get; }
    IPoly[] SmoothingPoly { get; }
    MovementTypes MovementType { get; set; }
    double StartRamp { get; set; }
    double StopRamp { get; set; }

    int Calculate();
    /// <summary>
    /// The raw calculators take more boundary values as the order rises. The linear one fills only
    /// v, the cubic ones add a, and the quartic and quintic ones add j with start and end values
    /// for v and a.
    /// </summary>
    int CalculateLinearRaw(int n, ref double[] x, ref double[] y, ref double[] v);
    int CalculateCubicSimple(int n, ref double[] x, ref double[] y, ref double[] v, ref double[] a, double vStart, double vEnd);
    int CalculateCubicRaw(int n, ref double[] x, ref double[] y, ref double[] v, ref double[] a, double vStart, double vEnd, double aStart, double aEnd);
    int CalculateQuarticRaw(int n, ref double[] x, ref double[] y, ref double[] v, ref double[] a, ref double[] j, double vStart, double vEnd, double aStart, double aEnd);
    int CalculateQuinticRaw(int n, ref double[] x, ref double[] y, ref double[] v, ref double[] a, ref double[] j, double vStart, double vEnd, double aStart, double aEnd);
    /// <summary>
    /// Only the septimic calculator also takes start and end values for j.
    /// </summary>
    int CalculateSeptimicRaw(int n, ref double[] x, ref double[] y, ref double[] v, ref double[] a, ref double[] j, double vStart, double vEnd, double aStart, double aEnd, double jStart, double jEnd);
    int CalculateSerializedPolys();
    /// <summary>
    /// The source spline is passed by ref, so the implementation can replace the caller's
    /// reference.
    /// </summary>
    int CalculateFromSerializedPolys(ref ISpline1D source);
    bool EvaluateMinMax();
    bool EvaluateExtrema();
    bool Integrate();

    int CreateNormPoly(int n);
    int CalculatePolyRaw(int n, ref double[] x, ref int[] deriveGrade, ref double[] evalValue, ref double[] Factor);
    int CalculateRegPoly(int n, ref double[] Factor, ref double R_squared);
    int EvaluatePolyRaw(int n, ref double[] Factor, double x, ref double[] evalValue);

    int CalculateNormFunction();
    int EvaluateNormFunction(double x, ref double[] evalValue);
    double CalculateEndEffectorMove();
    int IterateEndEffectorMove();
    int ComputeQuadraticSpline(int count, ref double[] x, ref double[] y, ref double[] slopes, ref double[] curvatures, double startSlope, double endSlope, double startCurvature, double endCurvature);

    double CurrentTime { get; set; }
    double Position { get; }
    double Velocity { get; }
    double Acceleration { get; }
    double Jerk { get; }
    double[] MinPositions { get; }
    double[] MaxPositions { get; }
    double[] MinVelocities { get; }
    double[] MaxVelocities { get; }
    double[] MinAccelerations { get; }
    double[] MaxAccelerations { get; }
    double[] MinJerks { get; }
    double[] MaxJerks { get; }
    double StartJerk { get; set; }
    double EndJerk { get; set; }
    double Displacement { get; set; }
    double Speed { get; set; }
    double Force { get; set; }
    double Frequency { get; set; }
    double Damping { get; set; }
    double Amplitude { get; set; }
    double Phase { get; set; }
    bool IsEnabled { get; set; }
    bool HasSlack { get; set; }
    int SampleCount { get; set; }
    int OutputCount { get; set; }
    string Name { get; set; }
}
