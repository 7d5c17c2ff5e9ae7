using System.Linq;
using MathNet.Numerics.LinearAlgebra.Double;
using ZenlaTia;
using ZenlaTia.ParallelRobot;
using Xunit;

public class ParallelRobotTests
{
    [Fact]
    public void ParallelRobotRefusesWithoutLicence()
    {
        // A count of 0 still gives one robot.
        Assert.Single(ParallelRobotFactory.Create(0));
        foreach (IRobot robot in new[] { ParallelRobotFactory.CreateObject(), ParallelRobotFactory.Create(2)[1] })
        {
            var zero6 = new DenseVector(6);
            var q = new DenseVector(new[] { 0.1, 0.2, 0.3, 0, 0, 0.1 });
            Assert.Equal(zero6, robot.ForwardKinematics(q));
            Assert.Equal(zero6, robot.inv_kine(q));
            Assert.Equal(zero6, robot.power(q, q, q));
            Assert.Equal(zero6, robot.torque(q, q, q));
            DenseVector x = new DenseVector(1), xp = new DenseVector(2), xpp = new DenseVector(3);
            // Refused full calls give -1 and leave x, xp and xpp at their sizes 1, 2 and 3, which
            // differ so that any replacement shows.
            Assert.Equal(-1, robot.ForwardKinematicsFull(q, q, q, ref x, ref xp, ref xpp));
            Assert.Equal(-1, robot.inv_kine(q, q, q, ref x, ref xp, ref xpp));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { x.Count, xp.Count, xpp.Count });
            DenseVector traction = new DenseVector(1), shear = null, driving = null, holding = null, holdingTorque = null;
            // When refused, the force output keeps its single entry and the null outputs stay
            // null.
            Assert.Equal(zero6, ((ParallelRobot)robot).torque_and_forces(q, q, q, new DenseVector(3), new DenseVector(3), ref traction, ref shear, ref driving, ref holding, ref holdingTorque));
            Assert.Single(traction);
            Assert.Null(shear);
            Assert.Equal("", robot.LicenseKey);
        }
    }

    [Fact]
    public void JacobiansAreFiniteAndFollowTheJoints()
    {
        var robot = new ParallelRobot();
        // The Jacobian works without a licence and must be finite at the default pose.
        var J = robot.jacobian();
        Assert.True(J.Enumerate().All(v => !double.IsNaN(v) && !double.IsInfinity(v)));
        // J * qp needs J to have three columns, one per joint rate.
        DenseVector qp = new DenseVector(new[] { 0.1, 0.2, 0.3 }), xp = (DenseVector)(J * qp);
        var Jdot = robot.jacobian_dot(ref qp, ref xp, ref J);
        Assert.True(Jdot.Enumerate().All(v => !double.IsNaN(v) && !double.IsInfinity(v)));
        robot.JointPositions = new DenseVector(new[] { 0.2, 0.1, -0.1, 0, 0, 0 });
        // Moving the joints must give a new Jacobian, not the one from the first call.
        Assert.NotEqual(J, robot.jacobian());
    }
}
