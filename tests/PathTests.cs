using QuateTra;
using Xunit;

public class PathTests
{
    static ISpline Path(ISpline model, SplineTypes type, double[,] points)
    {
        model.Dimension = 2;
        model.PointCount = points.GetLength(0);
        model.SplineType = type;
        // Each axis has its own 1D spline with 1-based base points, so point i goes to index i +
        // 1.
        for (int i = 0; i < model.PointCount; i++)
            for (int d = 0; d < 2; d++)
                model.Splines1D[d].baseY[i + 1] = points[i, d];
        return model;
    }

    [Fact]
    public void PathModelsHitTheirVerticesAndRefuseExtremaWithoutLicence()
    {
        double[,] points = { { 0, 0 }, { 3, 4 }, { 3, 10 }, { 6, 10 } };
        // CreateModels(0) still gives one model.
        foreach (var model in new[] { SplineFactory.CreateObject(), SplineFactory.Create(2)[1], ModelFactory.CreateModel(), ModelFactory.CreateModels(0)[0] })
        {
            // Two equal points give no rising knots.
            Assert.Equal(-3, model.Calculate());
            Assert.Equal(0, Path(model, SplineTypes.Cubic, points).Calculate());
            for (int d = 0; d < 2; d++)
            {
                double position = points[0, d];
                for (int i = 1; i < 4; i++)
                {
                    // A segment's Position is its displacement from its own start, so at Time = sX
                    // the running sum from the first point must reach each vertex.
                    var segment = model.Splines1D[d].Poly[i];
                    segment.Time = segment.sX;
                    position += segment.Position;
                    Assert.Equal(points[i, d], position, 9);
                }
            }
            Assert.False(model.EvaluateExtrema());
        }
    }

    static ISpline ThreePointPath(SplineTypes type)
    {
        var model = Path(SplineFactory.CreateObject(), type, new double[,] { { 0, 0 }, { 3, 4 }, { 3, 10 } });
        model.StartVelocities[0] = 2; model.StartVelocities[1] = 0;
        model.EndVelocities[0] = 0; model.EndVelocities[1] = 3;
        return model;
    }

    [Fact]
    public void CubicPathHitsItsPointsAtChordLengthKnots()
    {
        var model = ThreePointPath(SplineTypes.Cubic);
        Assert.Equal(0, model.Calculate());
        // Chord-length knots: |(3,4)| = 5 and |(0,6)| = 6, giving 0, 5 and 11.
        double[] knots = { 0, 5, 11 };
        double[,] points = { { 0, 0 }, { 3, 4 }, { 3, 10 } };
        for (int d = 0; d < 2; d++)
        {
            var axis = model.Splines1D[d];
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(knots[i], axis.baseX[i + 1], 9);
                axis.CurrentTime = knots[i];
                Assert.Equal(points[i, d], axis.Position, 9);
            }
            axis.CurrentTime = 0;
            // The start velocity (2, 0) and end velocity (0, 3) come out as the unit vectors (1,
            // 0) and (0, 1) against the chord-length parameter.
            Assert.Equal(d == 0 ? 1 : 0, axis.Velocity, 9);
            axis.CurrentTime = 11;
            Assert.Equal(d == 0 ? 0 : 1, axis.Velocity, 9);
        }
    }

    [Fact]
    public void QuinticPathAndSmoothingNeedALicence()
    {
        // The quintic type and any nonzero smoothing distance need a licence and give -1.
        Assert.Equal(-1, ThreePointPath(SplineTypes.Quintic).Calculate());
        var smoothed = ThreePointPath(SplineTypes.Cubic);
        smoothed.SmoothingDistances[2] = 0.5;
        Assert.Equal(-1, smoothed.Calculate());
    }
}
