using System;
using QuateTra;
using Xunit;

public class MotionTests
{
    [Fact]
    public void PolyDefinesWithoutLicenceAndRefusesTheGatedEvaluations()
    {
        // A count of 0 still gives one object.
        Assert.Single(PolyFactory.Create(0));
        foreach (var poly in new[] { PolyFactory.CreateObject(), PolyFactory.Create(2)[1] })
        {
            // a Poly5 move of 3 over 2 that starts with slope 1 and ends with slope 0.5
            poly.Grade = PolyGrades.Poly5;
            poly.sX = 2;
            poly.Displacement = 3;
            poly.StartValue = 1;
            poly.EndValue = 0.5;
            // Position is measured from the start, so it runs from 0 at time 0 to the displacement
            // 3 at sX = 2. StartValue and EndValue are the end slopes.
            Assert.True(poly.DefineWithConstraints());
            poly.Time = 0;
            Assert.Equal(0, poly.Position, 9);
            Assert.Equal(1, poly.Velocity, 9);
            poly.Time = 2;
            Assert.Equal(3, poly.Position, 9);
            Assert.Equal(0.5, poly.Velocity, 9);
            // Defining works without a licence; only the evaluations below refuse, and a bad key
            // does not change that.
            Assert.True(poly.DefineWithFactors());
            Assert.Equal("", poly.LicenseKey);
            poly.LicenseKey = "not a licence";
            Assert.False(poly.EvaluateMinMax());
            Assert.False(poly.EvaluateExtrema());
            Assert.False(poly.Integrate());
        }
    }

    static IPoly RestToRest(PolyGrades grade)
    {
        var poly = PolyFactory.CreateObject();
        poly.Grade = grade;
        poly.sX = 1;
        poly.Displacement = 1;
        poly.StartValue = 0;
        poly.EndValue = 0;
        return poly;
    }

    [Theory]
    [InlineData(PolyGrades.Poly3, 0.15625, 0.5, 1.5)]
    [InlineData(PolyGrades.Poly5, 0.103515625, 0.5, 1.875)]
    [InlineData(PolyGrades.Poly7, 0.070556640625, 0.5, 2.1875)]
    public void RestToRestProfilesFollowTheirClosedForms(PolyGrades grade, double quarter, double middle, double middleVelocity)
    {
        // These are the rest-to-rest forms at t = 0.25 and 0.5. Poly3, 3t²-2t³, gives 0.15625 and
        // slope 1.5. Poly5, 10t³-15t⁴+6t⁵, gives 0.103515625 and 1.875. Poly7,
        // 35t⁴-84t⁵+70t⁶-20t⁷, gives 0.070556640625 and 2.1875.
        var poly = RestToRest(grade);
        Assert.True(poly.DefineWithConstraints());
        poly.Time = 0.25;
        Assert.Equal(quarter, poly.Position, 9);
        poly.Time = 0.5;
        Assert.Equal(middle, poly.Position, 9);
        Assert.Equal(middleVelocity, poly.Velocity, 9);
        // Reading Position and Velocity leaves Time as it was set.
        Assert.Equal(0.5, poly.Time);
        poly.Time = 0;
        Assert.Equal(0, poly.Velocity, 9);
        poly.Time = 1;
        Assert.Equal(1, poly.Position, 9);
        Assert.Equal(0, poly.Velocity, 9);
    }

    [Fact]
    public void ConstrainedPoly7EvaluatesAtTheTimeItIsGiven()
    {
        var poly = RestToRest(PolyGrades.Poly7);
        // Only UseConstraints is set here, with no define call, and positions must still follow
        // the time given.
        poly.UseConstraints = true;
        poly.Time = 0.25;
        Assert.Equal(0.25, poly.Time);
        double quarter = poly.Position;
        poly.Time = 1;
        Assert.NotEqual(quarter, poly.Position);
    }

    [Fact]
    public void DefineWithFactorsGivesBackTheSameProfile()
    {
        var source = RestToRest(PolyGrades.Poly5);
        Assert.True(source.DefineWithConstraints());
        var copy = PolyFactory.CreateObject();
        copy.sX = 1;
        // With auto_define off, the copy takes the factors as given, and the grade comes back as
        // Poly5 from them alone.
        copy.auto_define = false;
        Array.Copy(source.Factor, copy.Factor, source.Factor.Length);
        Assert.True(copy.DefineWithFactors());
        Assert.Equal(PolyGrades.Poly5, copy.Grade);
        foreach (double t in new[] { 0.1, 0.5, 0.9 })
        {
            source.Time = t;
            copy.Time = t;
            Assert.Equal(source.Position, copy.Position, 9);
            Assert.Equal(source.Velocity, copy.Velocity, 9);
            Assert.Equal(source.Acceleration, copy.Acceleration, 9);
        }
    }
}
