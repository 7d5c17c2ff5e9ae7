using QuateTra;
using Xunit;

public class SplineTests
{
    [Fact]
    public void GatedSplineJobsRefuseWithoutLicence()
    {
        // A count of 0 still gives one element.
        foreach (var spline in new[] { Spline1DFactory.CreateObject(), Spline1DFactory.Create(2)[1], ElementFactory.CreateElement(), ElementFactory.CreateElements(0)[0] })
        {
            // Arrays are 1-based with index 0 unused, so these are three points at x = 0, 1 and 2.
            double[] x = { 0, 0, 1, 2 }, y = { 0, 0, 1, 0 }, v = new double[4], a = new double[4], j = new double[4];
            Assert.Equal(-1, spline.CalculateQuinticRaw(3, ref x, ref y, ref v, ref a, ref j, 0, 0, 0, 0));
            Assert.Equal(-1, spline.CalculateSeptimicRaw(3, ref x, ref y, ref v, ref a, ref j, 0, 0, 0, 0, 0, 0));
            Assert.Equal(-1, spline.CalculateSerializedPolys());
            var other = Spline1DFactory.CreateObject();
            Assert.Equal(-1, spline.CalculateFromSerializedPolys(ref other));
            Assert.False(spline.EvaluateMinMax());
            Assert.False(spline.EvaluateExtrema());
            Assert.False(spline.Integrate());
            double[] points = { 0, 0, 1, 0, 1 }, targets = { 0, 0, 1, 0, 0 }, factors = new double[5];
            int[] orders = { 0, 0, 0, 1, 1 };
            Assert.Equal(-1, spline.CalculatePolyRaw(3, ref points, ref orders, ref targets, ref factors));
            double quality = 0;
            Assert.Equal(-1, spline.CalculateRegPoly(3, ref factors, ref quality));
            spline.MovementType = MovementTypes.Poly5;
            Assert.Equal(-1, spline.CalculateNormFunction());
            Assert.Equal(-1.0, spline.CalculateEndEffectorMove());
            Assert.Equal(-1, spline.IterateEndEffectorMove());
        }
    }

    [Fact]
    public void UngatedSolversAnswerFromTheCallersPoints()
    {
        var spline = Spline1DFactory.CreateObject();
        double[] x = { 0, 0, 1, 3 }, y = { 0, 1, 3, 4 }, v = new double[4], a = new double[4], j = new double[4];
        Assert.Equal(0, spline.CalculateLinearRaw(3, ref x, ref y, ref v));
        // The slopes are (3-1)/(1-0) = 2 and (4-3)/(3-1) = 0.5. The last point repeats the last
        // slope, and index 0 stays 0.
        Assert.Equal(new double[] { 0, 2, 0.5, 0.5 }, v);
        // End slopes of 1E+30 ask for free ends, so the second derivative at the first point is 0.
        Assert.Equal(0, spline.CalculateCubicSimple(3, ref x, ref y, ref v, ref a, 1E+30, 1E+30));
        Assert.Equal(0, a[1]);
        Assert.Equal(0, spline.CalculateCubicRaw(3, ref x, ref y, ref v, ref a, 1, 1E+30, 1E+30, 0));
        Assert.Equal(0, spline.CalculateQuarticRaw(3, ref x, ref y, ref v, ref a, ref j, 1, 1E+30, 0, 0));
        double[] factors = { 1, 2, 3, 4 }, values = new double[4];
        Assert.Equal(0, spline.EvaluatePolyRaw(3, ref factors, 2, ref values));
        // factors[k] multiplies x^k: at x = 2, 1 + 2·2 + 3·4 + 4·8 = 49.
        Assert.Equal(49, values[0], 9);
        double[] bad = { 0, 0, 0, 2 };
        // x[1] = x[2] = 0 does not rise, so the call gives -3.
        Assert.Equal(-3, spline.CalculateLinearRaw(3, ref bad, ref y, ref v));
    }

    [Fact]
    public void CubicSplinePassesThroughItsPointsWithSmoothJoins()
    {
        var spline = Spline1DFactory.CreateObject();
        spline.NumberOfPoints = 4;
        spline.SplineType = SplineTypes.Cubic;
        for (int i = 1; i <= 4; i++)
        {
            spline.baseX[i] = i - 1;
            spline.baseY[i] = (i - 1) % 2;
        }
        spline.vStart = 0.5;
        spline.vEnd = -0.5;
        spline.aStart = 0;
        spline.aEnd = 0;
        Assert.Equal(0, spline.Calculate());
        for (int i = 1; i <= 4; i++)
        {
            spline.CurrentTime = i - 1;
            Assert.Equal((i - 1) % 2, spline.Position, 9);
        }
        for (int i = 2; i <= 3; i++)
        {
            // Across a gap of 2E-7 the slope shifts by about acceleration times the gap, hence 5
            // digits for velocity and 4 for acceleration.
            spline.CurrentTime = i - 1 - 1E-7;
            double slope = spline.Velocity, curvature = spline.Acceleration;
            spline.CurrentTime = i - 1 + 1E-7;
            Assert.Equal(slope, spline.Velocity, 5);
            Assert.Equal(curvature, spline.Acceleration, 4);
        }
        spline.CurrentTime = 0;
        Assert.Equal(0.5, spline.Velocity, 9);
        spline.CurrentTime = 3;
        Assert.Equal(-0.5, spline.Velocity, 9);
    }
}
