/*
 * Wraps a RobotDH arm with a license gate and adds task-space kinematics and joint-space dynamics.
 * Each public computation first calls licenseunit, which checks the license against the machine
 * key from MachineKeyProvider and keeps a success in static fields shared by all Robot instances.
 * Without a license the methods return zero vectors or -1. The kinematic methods store q, qp and
 * qpp in the base class before calling kine, jacobian or jacobian_dot, so the order of those steps
 * matters. power and torque run the same two-pass recursive Newton–Euler computation with zero end
 * loads and differ only in a final per-joint product with qp.
 */
namespace ZenlaTia
{
using System;
using MathNet.Numerics.LinearAlgebra.Double; // namespace of linear algebra methods
using System.IO;
using Security;
using License;



    public class Robot : RobotDH
    {
         /// <summary>
         /// One checker per Robot, while the license state below is static and shared.
         /// </summary>
         private LicenseCheck license = new LicenseCheck();
        public Robot(DenseMatrix initrobot, DenseMatrix initmotor)
            : base(initrobot, initmotor)
        {
            robotType_inv_kin();
           
        }

        /// <summary>
        /// Static, so one successful check unlocks every Robot in the process. A failed check is
        /// not remembered and is retried on the next call.
        /// </summary>
        private static bool islicenses = false;
        private static string licenses = string.Empty;
        /// <summary>
        /// Passed by ref to DecryptAndValidate in the LicenseKey setter, which may update it, and
        /// then handed to the license check.
        /// </summary>
        private static string licensekey = string.Empty;
        private bool licenseunit()
        {
            if (!islicenses)
            {
                // The same 6 is passed as the license argument and to GetKey, which uses
                // MachineKeyProvider's non-9 cache slot. An empty reply counts as failure.
                licenses = license.License(6, licensekey, MachineKeyProvider.GetKey(6));
                 if (licenses == string.Empty)
                 {
                     return false;
                 }
                 islicenses = true;
                 return true;
            }
            return true;
        }

        public string LicenseKey
        {
            get
            {
                // Reading the key runs the check, so it can itself unlock the other methods. The
                // check's result is ignored, and an empty string comes back on failure.
                licenseunit();
                return licenses;
            }
            set
            {
                // An empty value revokes the license for all instances. A value that
                // DecryptAndValidate rejects leaves the current state untouched.
                if (value == string.Empty)
                {
                    licenses = string.Empty;
                    islicenses = false;
                }
                else
                {

                    string information = App.Splines.LicenseValidator.DecryptAndValidate(6, value, ref licensekey);
                    if (information != string.Empty)
                    {
                        licenses =  information;
                        islicenses = true;
                    }
                }
            }
        }
      

        public override void Dispose()
        {
            base.Dispose();
        }
        /// <summary>
        /// Returns x, y, z and then the three values from irpy. q is stored in base.q before kine
        /// is called, and it stays set after the call.
        /// </summary>
        public DenseVector ComputeTaskPose(DenseVector q)
        {
            if (!licenseunit())
                return new DenseVector(6);
            DenseMatrix T;
            DenseVector r = new DenseVector(6);
            DenseVector p = new DenseVector(3);
            base.q= q;
            T=base.kine();
            // Rows 0 to 2 of column 3 of a 4×4 homogeneous transform hold its translation.
            r[0] = T[0, 3];
            r[1] = T[1, 3];
            r[2] = T[2, 3];
            p = GlobalMembersHomogen.irpy(T);
            r[3] = p[0];
            r[4] = p[1];
            r[5] = p[2];
            return r;
        }
        /// <summary>
        /// On a failed license this returns -1 and leaves the ref arguments as they were. xpp is
        /// the derivative of xp = jacobian()·qp, which gives jacobian_dot()·qp + jacobian()·qpp.
        /// </summary>
        public int kine_dyn(DenseVector q, DenseVector qp, DenseVector qpp, ref DenseVector x, ref DenseVector xp, ref DenseVector xpp)
        {
            if (!licenseunit())
                return -1;
            base.q = q;
            base.qp = qp;
            base.qpp = qpp;
            x = ComputeTaskPose(q);
            xp = jacobian() * qp;
            xpp = jacobian_dot()* qp+jacobian()*qpp;
            return 0;
        }
        public DenseVector inv_kin(DenseVector x)
        {
            if (!licenseunit())
                return new DenseVector(6);
            DenseMatrix T = new DenseMatrix(4, 4);
            DenseVector r = new DenseVector(3);
            DenseVector p = new DenseVector(6);
            r[0] = x[0];
            r[1] = x[1];
            r[2] = x[2];
            // trans takes x[0..2], and x[5], x[4] and x[3] go to rotz, roty and rotx in that order
            // of multiplication.
            T = GlobalMembersHomogen.trans(r) * GlobalMembersHomogen.rotz(x[5]) * GlobalMembersHomogen.roty(x[4]) * GlobalMembersHomogen.rotx(x[3]);
            p = base.inv_kin(T, 0);
            // The solution is stored in base.q before returning, so the jacobian() call in
            // inv_kin_dyn comes after the solved joints are in place.
            base.q = p;
            return p;
        }
        public int inv_kin_dyn(DenseVector x, DenseVector xp, DenseVector xpp, ref DenseVector q, ref DenseVector qp, ref DenseVector qpp)
        {
            if (!licenseunit())
                return -1;
            q = inv_kin(x);
            // Solves xp = J·qp and xpp = J̇·qp + J·qpp for qp and qpp with a single inverse. This
            // needs a square, invertible Jacobian.
            DenseMatrix Jinv = (DenseMatrix)jacobian().Inverse();
            qp = Jinv * xp;
            // base.qp is stored before jacobian_dot() is evaluated, in the same order kine_dyn
            // uses.
            base.qp = qp;
            qpp = Jinv * (xpp - jacobian_dot() * qp);
            return 0;
        }
        private DenseVector inverse_dynamic(DenseVector q,DenseVector qp,DenseVector qpp,DenseVector fend,DenseVector pend)        
        {
            
            int i;
            DenseVector T = new DenseVector(dof);
            DenseVector TT = new DenseVector(dof);


            base.q = q;
            base.qp = qp;
            // Seeding the base entry vp[0] with gravity carries it outward into every vp[i] and
            // a[i], so F below includes it without a separate term.
            vp[0] = DenseVector.OfVector(gravity);
            // Outward pass from link 1 to dof. Slot 0 of w, wp and vp is the base, and step i uses
            // links[i-1] and the transpose of its R to bring values of frame i-1 into frame i.
            for (i = 1; i <= dof; ++i)
            {
                DenseMatrix RT = (DenseMatrix)links[i - 1].R.Transpose();
                // Iterative state of speed and angular acceleration
                if (links[i - 1].joint_type == Link.JointType.Revolute)
                {
                    w[i] = RT * (w[i - 1] + z0 * qp[i - 1]);
                    wp[i] = RT * ((wp[i - 1]) + (z0 * qpp[i - 1]) + CrossProduct(w[i - 1], (z0 * qp[i - 1])));
                    vp[i] = CrossProduct(wp[i], p[i])
                        + CrossProduct(w[i], CrossProduct(w[i], p[i]))
                        + (RT * vp[i - 1]);
                }
                else
                {
                    // For a non-revolute joint, qp and qpp add no rotation. They enter the linear
                    // term along z0, together with the 2·w×(…) cross term.
                    w[i] = RT * w[i - 1];
                    wp[i] = RT * wp[i - 1];
                    vp[i] = RT * (vp[i - 1] + z0 * qpp[i - 1]) + 2 * CrossProduct(w[i], RT * z0 * qp[i - 1]) + CrossProduct(wp[i], p[i]) + CrossProduct(w[i], CrossProduct(w[i], p[i]));
                }

                // Center of mass acceleration
                a[i] = CrossProduct(wp[i], links[i - 1].r) + CrossProduct(w[i], CrossProduct(w[i], links[i - 1].r)) + vp[i];
            }
            // Inward pass from the last link, so it must follow the outward pass that fills a, w
            // and wp. The tip adds fend and pend, and each inner link adds its child's f and n
            // rotated by links[i].R.
            for (i = dof; i >= 1; --i)
            {
                F[i] = a[i] * links[i - 1].m;
                N[i] = links[i - 1].I * wp[i] + CrossProduct(w[i], links[i - 1].I * w[i]);

                if (i == dof)
                {
                    f[i] =F[i]+fend;
                    n[i] = CrossProduct(p[i], f[i]) + CrossProduct(links[i - 1].r, F[i]) + N[i] + pend;
                }
                else
                {

                    f[i] = links[i].R * f[i + 1] + F[i];
                    n[i] = links[i].R * n[i + 1] + CrossProduct(p[i], f[i]) + CrossProduct(links[i - 1].r, F[i]) + N[i];
                }

                DenseVector tempforce;
                if (links[i-1].joint_type == Link.JointType.Revolute)
                {
                    // z0 as a row picks one component of n (revolute) or f (otherwise) after
                    // rotation by links[i-1].R. Element 0 of the 1-vector result is that
                    // component.
                    tempforce = (DenseMatrix)z0.ToRowMatrix()* links[i - 1].R * n[i];
                }
                else
                {
                    tempforce = (DenseMatrix)z0.ToRowMatrix() * links[i - 1].R * f[i];
                }
                // Adds Im·Gr²·qpp, Gr²·B·qp and Gr·Cf·sign(qp). Math.Sign gives 0 at qp = 0, so
                // the Cf term vanishes for a joint at rest and flips with the direction of motion.
                T[i-1] = tempforce[0] + links[i-1].Im * links[i-1].Gr * links[i-1].Gr * qpp[i-1] + links[i-1].Gr * (links[i-1].Gr * links[i-1].B * qp[i-1] + links[i-1].Cf * Math.Sign(qp[i-1]));
            }
            for (int m = 0; m < dof; m++)
            {
                // Per-joint product, not summed. A joint value of 2 at qp = 3 gives 6, and a joint
                // at rest gives 0.
                TT[m] = T[m] * qp[m];
            }
            return TT;
        }
        /// <summary>
        /// Same two passes as inverse_dynamic, but returns the per-joint values without the
        /// velocity product. Both methods overwrite the shared w, wp, vp, a, F, N, f and n arrays
        /// as well as base.q and base.qp.
        /// </summary>
        private DenseVector inverse_dynamic_torque(DenseVector q, DenseVector qp, DenseVector qpp,DenseVector fend,DenseVector pend)
        {

            int i;
            DenseVector T = new DenseVector(dof);
            base.q = q;
            base.qp = qp;
            vp[0] = DenseVector.OfVector(gravity);
            for (i = 1; i <= dof; ++i)
            {
                DenseMatrix RT = (DenseMatrix)links[i - 1].R.Transpose();
                // Iterative state of speed and angular acceleration
                if (links[i - 1].joint_type == Link.JointType.Revolute)
                {
                    w[i] = RT * (w[i - 1] + z0 * qp[i - 1]);
                    wp[i] = RT * ((wp[i - 1]) + (z0 * qpp[i - 1]) + CrossProduct(w[i - 1], (z0 * qp[i - 1])));
                    vp[i] = CrossProduct(wp[i], p[i])
                        + CrossProduct(w[i], CrossProduct(w[i], p[i]))
                        + (RT * vp[i - 1]);
                }
                else
                {
                    w[i] = RT * w[i - 1];
                    wp[i] = RT * wp[i - 1];
                    vp[i] = RT * (vp[i - 1] + z0 * qpp[i - 1]) + 2 * CrossProduct(w[i], RT * z0 * qp[i - 1]) + CrossProduct(wp[i], p[i]) + CrossProduct(w[i], CrossProduct(w[i], p[i]));
                }

                // Center of mass acceleration
                a[i] = CrossProduct(wp[i], links[i - 1].r) + CrossProduct(w[i], CrossProduct(w[i], links[i - 1].r)) + vp[i];
            }
            for (i = dof; i >= 1; --i)
            {
                F[i] = a[i] * links[i - 1].m;
                N[i] = links[i - 1].I * wp[i] + CrossProduct(w[i], links[i - 1].I * w[i]);

                if (i == dof)
                {
                    f[i] = F[i] + fend; 
                    n[i] = CrossProduct(p[i], f[i]) + CrossProduct(links[i - 1].r, F[i]) + N[i] + pend;
                }
                else
                {

                    f[i] = links[i].R * f[i + 1] + F[i];
                    n[i] = links[i].R * n[i + 1] + CrossProduct(p[i], f[i]) + CrossProduct(links[i - 1].r, F[i]) + N[i];
                }

                DenseVector tempforce;
                if (links[i - 1].joint_type == Link.JointType.Revolute)
                {
                    tempforce = (DenseMatrix)z0.ToRowMatrix() * links[i - 1].R * n[i];
                }
                else
                {
                    tempforce = (DenseMatrix)z0.ToRowMatrix() * links[i - 1].R * f[i];
                }
                T[i - 1] = tempforce[0] + links[i - 1].Im * links[i - 1].Gr * links[i - 1].Gr * qpp[i - 1] + links[i - 1].Gr * (links[i - 1].Gr * links[i - 1].B * qp[i - 1] + links[i - 1].Cf * Math.Sign(qp[i - 1]));
            }
            return T;
        }
        public DenseVector power(DenseVector q, DenseVector qp, DenseVector qpp)
        {
            // Without a license this returns a zero vector of length 6, whatever dof is.
            if (!licenseunit())
                return new DenseVector(6);
            // Zero three-component end force and moment, so the tip adds nothing extra in the
            // inward pass.
            DenseVector t1 = DenseVector.Create(3, i => 0);
            DenseVector t2= DenseVector.Create(3, i => 0);
            return inverse_dynamic(q, qp, qpp,t1,t2);
        }
        public DenseVector torque(DenseVector q, DenseVector qp, DenseVector qpp)
        {
            if (!licenseunit())
                return new DenseVector(6);
            DenseVector t1 = DenseVector.Create(3, i => 0);
            DenseVector t2 = DenseVector.Create(3, i => 0);
            return inverse_dynamic_torque(q, qp, qpp,t1,t2);
        }
    }

}
