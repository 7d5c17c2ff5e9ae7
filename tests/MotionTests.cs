using System;
using App.Splines;
using QuateTra;
using Xunit;

public class MotionTests
{
    [Fact]
    public void PolyDefinesWithoutLicenceAndRefusesTheGatedEvaluations()
    {
        Assert.Single(PolyFactory.Create(0));
        foreach (var poly in new[] { PolyFactory.CreateObject(), PolyFactory.Create(2)[1] })
        {
            Assert.True(poly.DefineWithConstraints());
            Assert.True(poly.DefineWithFactors());
            Assert.Equal("", poly.LicenseKey);
            poly.LicenseKey = "not a licence";
            Assert.False(poly.EvaluateMinMax());
            Assert.False(poly.EvaluateExtrema());
            Assert.False(poly.Integrate());
        }
    }

    static PolyMotionProfile RestToRest(PolyGrades grade)
    {
        return new PolyMotionProfile { Grade = grade, sX = 1, Displacement = 1, StartValue = 0, EndValue = 0, aStart = 0, aEnd = 0 };
    }

    [Theory]
    [InlineData(PolyGrades.Poly3, 0.15625, 0.5, 1.5)]
    [InlineData(PolyGrades.Poly5, 0.103515625, 0.5, 1.875)]
    [InlineData(PolyGrades.Poly7, 0.070556640625, 0.5, 2.1875)]
    public void RestToRestProfilesFollowTheirClosedForms(PolyGrades grade, double quarter, double middle, double middleVelocity)
    {
        var poly = RestToRest(grade);
        Assert.True(poly.DefineWithConstraints());
        poly.Time = 0.25;
        Assert.Equal(quarter, poly.Position, 9);
        poly.Time = 0.5;
        Assert.Equal(middle, poly.Position, 9);
        Assert.Equal(middleVelocity, poly.Velocity, 9);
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
        var copy = new PolyMotionProfile { sX = 1, auto_define = false };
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
