using System;
using MathNet.Numerics.LinearAlgebra.Double;

namespace ZenlaTia
{
    /// <summary>
    /// Robot types that need their own treatment of the tool offset. DTTT_ROBOT is a prismatic
    /// joint followed by three revolute joints, whose tool can only turn about z.
    /// </summary>
    public enum EnumRobotType
    {
        GENERAL_ROBOT,
        DTTT_ROBOT
    }

    /// <summary>
    /// One link in standard Denavit-Hartenberg form, with its mass data and motor terms.
    /// </summary>
    public class Link
    {
        public enum JointType { Revolute = 0, Prismatic = 1 }

        public JointType joint_type;
        public double theta, d, a, alpha;
        /// <summary>Rotation from the previous frame into this link's frame, for the current q.</summary>
        public DenseMatrix R = DenseMatrix.CreateIdentity(3);
        /// <summary>Mass, centre of mass in the link frame, and inertia about the centre of mass.</summary>
        public double m;
        public DenseVector r = new DenseVector(3);
        public DenseMatrix I = new DenseMatrix(3, 3);
        /// <summary>Rotor inertia, gear ratio, viscous and Coulomb friction of the motor.</summary>
        public double Im, Gr, B, Cf;
    }

    /// <summary>
    /// Homogeneous 4x4 transforms.
    /// </summary>
    public static class GlobalMembersHomogen
    {
        public static DenseMatrix trans(DenseVector p)
        {
            DenseMatrix T = DenseMatrix.CreateIdentity(4);
            T[0, 3] = p[0];
            T[1, 3] = p[1];
            T[2, 3] = p[2];
            return T;
        }

        public static DenseMatrix rotx(double angle)
        {
            DenseMatrix T = DenseMatrix.CreateIdentity(4);
            T[1, 1] = Math.Cos(angle); T[1, 2] = -Math.Sin(angle);
            T[2, 1] = Math.Sin(angle); T[2, 2] = Math.Cos(angle);
            return T;
        }

        public static DenseMatrix roty(double angle)
        {
            DenseMatrix T = DenseMatrix.CreateIdentity(4);
            T[0, 0] = Math.Cos(angle); T[0, 2] = Math.Sin(angle);
            T[2, 0] = -Math.Sin(angle); T[2, 2] = Math.Cos(angle);
            return T;
        }

        public static DenseMatrix rotz(double angle)
        {
            DenseMatrix T = DenseMatrix.CreateIdentity(4);
            T[0, 0] = Math.Cos(angle); T[0, 1] = -Math.Sin(angle);
            T[1, 0] = Math.Sin(angle); T[1, 1] = Math.Cos(angle);
            return T;
        }

        /// <summary>
        /// [roll, pitch, yaw] of T's rotation, so that it equals rotz(yaw)*roty(pitch)*rotx(roll).
        /// </summary>
        public static DenseVector irpy(DenseMatrix T)
        {
            DenseVector rpy = new DenseVector(3);
            rpy[0] = Math.Atan2(T[2, 1], T[2, 2]);
            rpy[1] = Math.Atan2(-T[2, 0], Math.Sqrt(T[0, 0] * T[0, 0] + T[1, 0] * T[1, 0]));
            rpy[2] = Math.Atan2(T[1, 0], T[0, 0]);
            return rpy;
        }
    }

    /// <summary>
    /// Serial robot in standard Denavit-Hartenberg form: kinematics and the per-link state that the
    /// recursive Newton-Euler dynamics of the derived robots read. One row per link:
    /// initrobot = [joint type (0 revolute, 1 prismatic), theta, d, a, alpha, m, rx, ry, rz, Ixx,
    /// Iyy, Izz, Ixy, Iyz, Ixz], initmotor = [Im, Gr, B, Cf]; missing columns count as 0. The joint
    /// variable adds to theta (revolute) or d (prismatic). The kinematics are private protected, so
    /// callers go through the derived robots' licence checks.
    /// </summary>
    public class RobotDH
    {
        private protected int dof;
        private protected Link[] links;
        private protected EnumRobotType robotType;
        private protected DenseVector z0 = new DenseVector(new double[] { 0, 0, 1 });
        private protected DenseVector gravity = new DenseVector(new double[] { 0, 0, 9.81 });
        // Newton-Euler state, index 0 is the base and 1..dof the links; p[i] is the offset of
        // frame i from frame i-1, in frame i.
        private protected DenseVector[] w, wp, vp, a, F, N, f, n, p;
        private protected DenseVector qp, qpp;
        private DenseVector joints;

        public RobotDH(DenseMatrix initrobot, DenseMatrix initmotor)
        {
            dof = initrobot.RowCount;
            links = new Link[dof];
            for (int i = 0; i < dof; i++)
            {
                Func<DenseMatrix, int, double> at = (m, c) => (m != null && i < m.RowCount && c < m.ColumnCount) ? m[i, c] : 0.0;
                Link link = new Link();
                link.joint_type = at(initrobot, 0) == 0 ? Link.JointType.Revolute : Link.JointType.Prismatic;
                link.theta = at(initrobot, 1);
                link.d = at(initrobot, 2);
                link.a = at(initrobot, 3);
                link.alpha = at(initrobot, 4);
                link.m = at(initrobot, 5);
                link.r = new DenseVector(new[] { at(initrobot, 6), at(initrobot, 7), at(initrobot, 8) });
                link.I = DenseMatrix.OfArray(new[,] {
                    { at(initrobot, 9), at(initrobot, 12), at(initrobot, 14) },
                    { at(initrobot, 12), at(initrobot, 10), at(initrobot, 13) },
                    { at(initrobot, 14), at(initrobot, 13), at(initrobot, 11) } });
                link.Im = at(initmotor, 0);
                link.Gr = at(initmotor, 1);
                link.B = at(initmotor, 2);
                link.Cf = at(initmotor, 3);
                links[i] = link;
            }
            w = Vectors(); wp = Vectors(); vp = Vectors(); a = Vectors(); F = Vectors();
            N = Vectors(); f = Vectors(); n = Vectors(); p = Vectors();
            qp = new DenseVector(dof);
            qpp = new DenseVector(dof);
            q = new DenseVector(dof);
        }

        private DenseVector[] Vectors()
        {
            DenseVector[] v = new DenseVector[dof + 1];
            for (int i = 0; i <= dof; i++)
            {
                v[i] = new DenseVector(3);
            }
            return v;
        }

        public int degrees_of_freedom
        {
            get { return dof; }
        }

        /// <summary>
        /// The joint positions. Setting them refreshes each link's R and p.
        /// </summary>
        private protected DenseVector q
        {
            get { return joints; }
            set
            {
                joints = value;
                for (int i = 0; i < dof; i++)
                {
                    Link link = links[i];
                    double theta = link.theta, d = link.d;
                    if (link.joint_type == Link.JointType.Revolute) theta += joints[i]; else d += joints[i];
                    double ct = Math.Cos(theta), st = Math.Sin(theta), ca = Math.Cos(link.alpha), sa = Math.Sin(link.alpha);
                    link.R = DenseMatrix.OfArray(new[,] { { ct, -st * ca, st * sa }, { st, ct * ca, -ct * sa }, { 0, sa, ca } });
                    p[i + 1] = new DenseVector(new[] { link.a, d * sa, d * ca });
                }
            }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Picks the robot type from the joint types; a prismatic joint followed by three revolute
        /// ones is a DTTT_ROBOT.
        /// </summary>
        private protected void robotType_inv_kin()
        {
            robotType = (dof == 4 && links[0].joint_type == Link.JointType.Prismatic && links[1].joint_type == Link.JointType.Revolute
                && links[2].joint_type == Link.JointType.Revolute && links[3].joint_type == Link.JointType.Revolute)
                ? EnumRobotType.DTTT_ROBOT : EnumRobotType.GENERAL_ROBOT;
        }

        /// <summary>
        /// Transforms from the base to frames 0..count (frame i ends link i-1) for the stored q.
        /// </summary>
        private DenseMatrix[] Frames(int count)
        {
            DenseMatrix[] T = new DenseMatrix[count + 1];
            T[0] = DenseMatrix.CreateIdentity(4);
            for (int i = 0; i < count; i++)
            {
                DenseMatrix A = DenseMatrix.CreateIdentity(4);
                A.SetSubMatrix(0, 0, links[i].R);
                A[0, 3] = links[i].R[0, 0] * links[i].a;
                A[1, 3] = links[i].R[1, 0] * links[i].a;
                A[2, 3] = links[i].joint_type == Link.JointType.Revolute ? links[i].d : links[i].d + joints[i];
                T[i + 1] = T[i] * A;
            }
            return T;
        }

        /// <summary>
        /// Base-to-tool transform for the stored q.
        /// </summary>
        private protected DenseMatrix kine()
        {
            return Frames(dof)[dof];
        }

        /// <summary>
        /// Geometric Jacobian (6 x dof, linear rows first) of the end of the given link, in base
        /// coordinates; columns of later joints are zero.
        /// </summary>
        private protected DenseMatrix jacobian(int link)
        {
            DenseMatrix J = new DenseMatrix(6, dof);
            DenseMatrix[] T = Frames(link + 1);
            DenseVector pe = new DenseVector(new[] { T[link + 1][0, 3], T[link + 1][1, 3], T[link + 1][2, 3] });
            for (int j = 0; j <= link; j++)
            {
                DenseVector zj = new DenseVector(new[] { T[j][0, 2], T[j][1, 2], T[j][2, 2] });
                DenseVector oj = new DenseVector(new[] { T[j][0, 3], T[j][1, 3], T[j][2, 3] });
                DenseVector linear = links[j].joint_type == Link.JointType.Revolute ? CrossProduct(zj, pe - oj) : zj;
                for (int k = 0; k < 3; k++)
                {
                    J[k, j] = linear[k];
                    J[k + 3, j] = links[j].joint_type == Link.JointType.Revolute ? zj[k] : 0.0;
                }
            }
            return J;
        }

        private protected DenseMatrix jacobian()
        {
            return jacobian(dof - 1);
        }

        /// <summary>
        /// Time derivative of the Jacobian at the stored q moving with the stored qp, as the
        /// central difference along qp.
        /// </summary>
        private protected DenseMatrix jacobian_dot()
        {
            DenseVector q0 = joints;
            double h = 1E-6 / Math.Max(1.0, qp.AbsoluteMaximum());
            q = q0 + h * qp;
            DenseMatrix ahead = jacobian();
            q = q0 - h * qp;
            DenseMatrix behind = jacobian();
            q = q0;
            return (DenseMatrix)((ahead - behind) / (2.0 * h));
        }

        /// <summary>
        /// Joint positions that reach the pose T, by damped least squares on the position and
        /// orientation error, starting from the stored q. mj picks a solution branch in closed-form
        /// solvers; this general solver follows the start point instead.
        /// </summary>
        private protected DenseVector inv_kin(DenseMatrix T, int mj)
        {
            DenseVector start = joints;
            DenseVector x = (DenseVector)start.Clone();
            for (int iteration = 0; iteration < 500; iteration++)
            {
                q = x;
                DenseMatrix C = kine();
                DenseVector e = new DenseVector(6);
                for (int k = 0; k < 3; k++)
                {
                    e[k] = T[k, 3] - C[k, 3];
                }
                for (int c = 0; c < 3; c++)
                {
                    DenseVector have = new DenseVector(new[] { C[0, c], C[1, c], C[2, c] });
                    DenseVector want = new DenseVector(new[] { T[0, c], T[1, c], T[2, c] });
                    DenseVector turn = CrossProduct(have, want) * 0.5;
                    e[3] += turn[0]; e[4] += turn[1]; e[5] += turn[2];
                }
                if (e.L2Norm() < 1E-12)
                {
                    break;
                }
                DenseMatrix J = jacobian();
                DenseMatrix JJt = J * (DenseMatrix)J.Transpose() + DenseMatrix.CreateIdentity(6) * 1E-8;
                x = x + (DenseMatrix)J.Transpose() * (DenseVector)JJt.Solve(e);
            }
            q = start;
            return x;
        }

        private protected DenseVector CrossProduct(DenseVector u, DenseVector v)
        {
            return new DenseVector(new[] { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] });
        }
    }
}
