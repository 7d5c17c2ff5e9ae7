using System;
using MathNet.Numerics.LinearAlgebra.Double;
using ZenlaTia;
using ZenlaTia.SerialRobot;
using Xunit;

public class RobotTests
{
    // Two revolute links of length 1 in a plane: [joint type, theta, d, a, alpha].
    static DenseMatrix PlanarArm() => DenseMatrix.OfArray(new double[,] { { 0, 0, 0, 1, 0 }, { 0, 0, 0, 1, 0 } });

    static DenseVector V(params double[] values) => new DenseVector(values);

    static void AssertRefusals(Func<DenseVector, DenseVector> forward, Func<DenseVector, DenseVector> inverse,
        Func<DenseVector, DenseVector, DenseVector, DenseVector> power, Func<DenseVector, DenseVector, DenseVector, DenseVector> torque)
    {
        var zero6 = new DenseVector(6);
        var q = V(0.1, 0.2);
        Assert.Equal(zero6, forward(q));
        // The inverse takes a 6-entry pose.
        Assert.Equal(zero6, inverse(V(1, 1, 0, 0, 0, 1)));
        Assert.Equal(zero6, power(q, q, q));
        Assert.Equal(zero6, torque(q, q, q));
    }

    [Fact]
    public void SerialRobotRefusesWithoutLicence()
    {
        // Both robots come from the same two-row table, so each has two degrees of freedom.
        var robots = new[] { SerialRobotFactory.CreateObject(PlanarArm(), null), SerialRobotFactory.Create(new[] { PlanarArm() }, new DenseMatrix[1], 0)[0] };
        foreach (IRobot robot in robots)
        {
            Assert.Equal(2, robot.degrees_of_freedom);
            AssertRefusals(robot.ForwardKinematics, robot.inv_kine, robot.power, robot.torque);
            DenseVector x = V(7), xp = V(8), xpp = V(9);
            // Refused full calls give -1 and leave the caller's vectors, here 7, 8 and 9,
            // unchanged.
            Assert.Equal(-1, robot.ForwardKinematicsFull(V(0, 1), V(0, 0), V(0, 0), ref x, ref xp, ref xpp));
            Assert.Equal(V(7), x);
            Assert.Equal(-1, robot.inv_kine(V(1, 1, 0, 0, 0, 1), new DenseVector(6), new DenseVector(6), ref x, ref xp, ref xpp));
            Assert.Equal(V(8), xp);
            Assert.Equal("", robot.LicenseKey);
            robot.LicenseKey = "not a licence";
            Assert.Equal(3, robot.TCP_Offset.Count);
            robot.JointPositions = V(0.5, 0.25);
            Assert.Equal(V(0.5, 0.25), robot.JointPositions);
        }
    }

    [Fact]
    public void RobotRefusesWithoutLicence()
    {
        var robot = new Robot(PlanarArm(), null);
        AssertRefusals(robot.ComputeTaskPose, robot.inv_kin, robot.power, robot.torque);
        DenseVector x = V(7), xp = V(8), xpp = V(9);
        Assert.Equal(-1, robot.kine_dyn(V(0, 1), V(0, 0), V(0, 0), ref x, ref xp, ref xpp));
        Assert.Equal(-1, robot.inv_kin_dyn(V(1, 1, 0, 0, 0, 1), new DenseVector(6), new DenseVector(6), ref x, ref xp, ref xpp));
        Assert.Equal(V(9), xpp);
        robot.LicenseKey = "not a licence";
        // This robot clears a rejected key, so it reads back empty.
        Assert.Equal("", robot.LicenseKey);
    }

    // RobotDH as the robots use it: their kinematics are protected, so this reaches them the same way.
    class Arm : RobotDH
    {
        public Arm() : base(PlanarArm(), null) { }
        /// <summary>
        /// kine reads the field q, so the joints are set through it first.
        /// </summary>
        public DenseMatrix Pose(DenseVector joints) { q = joints; return kine(); }
        public DenseMatrix Jacobian(DenseVector joints) { q = joints; return jacobian(); }
        public DenseVector Solve(DenseMatrix pose) => inv_kin(pose, 0);
    }

    [Fact]
    public void DenavitHartenbergKinematicsOfAPlanarArm()
    {
        var arm = new Arm();
        var joints = V(0, Math.PI / 2);
        var pose = arm.Pose(joints);
        // At (0, π/2) the first link ends at (1, 0), and the second, turned 90°, reaches (1, 1).
        Assert.Equal(1, pose[0, 3], 12);
        Assert.Equal(1, pose[1, 3], 12);
        Assert.Equal(0, pose[2, 3], 12);
        // Moving the arm away first means the solve cannot just hand back the current joints.
        arm.Pose(V(0.3, 0.4));
        var back = arm.Solve(pose);
        Assert.Equal(0, back[0], 8);
        Assert.Equal(Math.PI / 2, back[1], 8);
        var at = V(0.3, -0.7);
        var J = arm.Jacobian(at);
        // Central differences with h = 1E-6 check the three position rows to 6 digits.
        const double h = 1E-6;
        for (int j = 0; j < 2; j++)
        {
            var step = (DenseVector)at.Clone();
            step[j] += h;
            var ahead = arm.Pose(step);
            step[j] -= 2 * h;
            var behind = arm.Pose(step);
            for (int k = 0; k < 3; k++)
                Assert.Equal((ahead[k, 3] - behind[k, 3]) / (2 * h), J[k, j], 6);
            // Both joints turn about z, so the last row is 1 for each.
            Assert.Equal(1, J[5, j], 12);
        }
    }
}
