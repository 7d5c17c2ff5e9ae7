/*
 * Declares a robot kinematics and dynamics contract on Math.NET dense vectors. It maps joint
 * positions to positions through forward kinematics and back through inv_kine, in plain and full
 * forms, and derives power and torque from joint position, velocity and acceleration vectors.
 */
using MathNet.Numerics.LinearAlgebra.Double;

namespace ZenlaTia;

public interface IRobot
{
    string LicenseKey { get; set; }
    int degrees_of_freedom { get; }
    DenseVector JointPositions { get; set; }
    DenseVector TCP_Offset { get; }

    DenseVector ForwardKinematics(DenseVector q);
    /// <summary>
    /// The full form returns an int and delivers its three result vectors through ref parameters,
    /// which the implementation may replace with new vector objects.
    /// </summary>
    int ForwardKinematicsFull(DenseVector q, DenseVector qp, DenseVector qpp, ref DenseVector x, ref DenseVector xp, ref DenseVector xpp);

    /// <summary>
    /// The two inv_kine overloads differ only in their parameters. One returns a vector, and the
    /// other returns an int with ref outputs for the joint values and their derivatives.
    /// </summary>
    DenseVector inv_kine(DenseVector x);
    int inv_kine(DenseVector x, DenseVector xp, DenseVector xpp, ref DenseVector q, ref DenseVector qp, ref DenseVector qpp);

    DenseVector power(DenseVector q, DenseVector qp, DenseVector qpp);

    DenseVector torque(DenseVector q, DenseVector qp, DenseVector qpp);
}
