/*
 * Models a three-arm parallel robot that also has a rotation about z. Setup places the arms 120°
 * apart and finds the rest height. forward_kine_withoutEqEE intersects three spheres to place the
 * platform, and inv_kine finds each arm's elbow on a circle to get the shoulder angles. The public
 * methods convert between a 6-entry joint vector (three shoulder angles, two zeros, yaw) and a
 * 6-entry pose whose y is negated and whose z is measured from default_height, with the TCP offset
 * ht rotated by the yaw. The Jacobian and its time derivative are rebuilt from the current arm
 * positions, so each velocity, acceleration and torque method first runs a position solve that
 * rewrites the shared arms state. ForwardKinematics, ForwardKinematicsFull, inv_kine, power,
 * torque and torque_and_forces first call CheckLicense, whose success is cached in static fields,
 * and return zeros or -1 when it fails.
 */
using System;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;
using MathNet.Numerics.LinearAlgebra;
using App.Splines;
using bb;


namespace ZenlaTia.ParallelRobot
{
    /// <summary>
    /// Methods pass data through the mutable arms and effector fields as well as through return
    /// values, so the order of calls matters: jacobian and jacobian_dot read whatever positions and
    /// shoulder angles the last forward or inverse solve left there.
    /// </summary>
    public class ParallelRobot : IRobot
    {
        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        public ParallelRobot()
        {
            // All five extreme-pose vectors must exist before setup_workspace writes
            // extremePoses[3][2] and extremePoses[4][2] in place.
            for (int i = 0; i < 5; i++)
            {
                extremePoses[i] = new DenseVector(3);
            }
            // Gravity points down the internal z axis; torque_and_forces reads this field, while
            // torque uses its own -9.81 vector.
            Gravity[2] = -9.81;
            // Setup runs after the field initializers and so uses the default link lengths; if a
            // length is changed later, Setup must be called again to rebuild arms, default_height
            // and the reach limits.
            Setup();
        }
        #endregion

        #region kinematic data
        /// <summary>
        /// +x link from origin of endeffector to origin of arm (at the top)
        /// middle in meter
        /// </summary>
        public double center_to_shoulder = 0.12;
        /// <summary>
        /// +x link from origin of arm (top) to elbow (plus side)
        /// upper in meter 
        /// </summary>
        public double shoulder_to_elbow = 0.15;
        /// <summary>
        /// +x link from elbow (plus side) to wrist of arm
        /// lower in meter
        /// </summary>
        public  double elbow_to_wrist = 0.29;
        /// <summary>
        /// link from wrist to endeffector
        /// endeffector (origin) to wrist in meter
        /// </summary>
        public double effector_to_wrist = 0.045;
        /// <summary>
        /// maximum reach of an arm (upper plus lower link) in meter
        /// </summary>
        public double MaxReach;
        /// <summary>
        /// minimum reach of an arm (lower minus upper link) in meter
        /// </summary>
        public double MinReach;
        #endregion

        #region inputs/outputs
        /// <summary>
        /// +x the arms
        /// </summary>
        public ArmModel[] arms = new ArmModel[3];
        /// <summary>
        /// endeffector geometry, position: XYZ
        /// </summary>
        public LinkGeometry effector = new LinkGeometry();

        public LinkGeometry platform = new LinkGeometry();
        /// <summary>
        /// 0..2 = extreme position along the direction of arm 0..2
        /// 3 = Minimum z
        /// 4 = Maximum z
        /// </summary>
        public DenseVector[] extremePoses = new DenseVector[5];
        /// <summary>
        /// Internal z of the effector at the rest pose, set by Setup (about 0.183 m with the
        /// default lengths). Output poses report z as default_height minus the internal z, so the
        /// rest pose has output z = 0.
        /// </summary>
        public double default_height = 0;
        #endregion

        #region dynamic data

        /// <summary>
        /// mass of endeffector and load in kg
        /// </summary>
        public double payloadMass = 0.3;
        /// <summary>
        /// mass of upper arm in kg
        /// </summary>
        public double m_upperarm = 1.063;
        /// <summary>
        /// distance from origin of upper arm to its centre of mass in m
        /// </summary>
        public double cx_upperarm = 1.0400000e-2;
        /// <summary>
        /// gyration radius of upper arm in m
        /// </summary>
        public double r_upperarm = 2.0800000e-2;
        /// <summary>
        /// moment of inertia of upper arm in kgm^2 
        /// </summary>
        public double J_upperarm = 0.0021080990799999997;
        /// <summary>
        /// mass of elbow in kg
        /// </summary>
        public double m_elbow = 2.0866666666666667e-1;
        /// <summary>
        /// mass of wrist in kg
        /// </summary>
        public double m_wrist = 0.364;
        /// <summary>
        /// Center of load to Tool Center Point (TCP) in m;
        /// </summary>
        public DenseVector c_Load = new DenseVector(3);
        /// <summary>
        /// Six inertia entries of the load; only index 5 is read, as the moment about the rotation
        /// axis in torque_and_forces, where it is combined with payloadMass and c_Load by the
        /// parallel-axis rule.
        /// </summary>
        public DenseVector I_Load = new DenseVector(6);
        /// <summary>
        /// gravity in ms^-2
        /// </summary>
        public DenseVector Gravity = new DenseVector(3);
        /// <summary>
        /// Orthogonal Projection of Torque T parallel to axis of Rotation (T_Ortho_Projection == 1) 
        /// or Calculation with the Inverse of the axis matrix (T_Ortho_Projection != 1)
        /// Default is 1
        /// </summary>
        public int T_Ortho_Projection = 1;
        #endregion

        #region private variables

        /// <summary>
        /// Tool-centre offset from the platform origin, rotated by the yaw and added to platform
        /// positions; TCP_Offset returns this same vector, so callers set the offset by writing its
        /// entries.
        /// </summary>
        DenseVector ht = new DenseVector(3);

        /// <summary>
        /// Performs the hardware-bound check that CheckLicense repeats until one attempt succeeds.
        /// </summary>
        private License.LicenseCheck licenseCheck = new License.LicenseCheck();

        /// <summary>
        /// Static, so one successful check or LicenseKey assignment applies to every ParallelRobot
        /// instance in the process.
        /// </summary>
        private static bool licenseValid = false;
        private static string licenseInfo = Messages.z();
        /// <summary>
        /// Passed by ref to LicenseValidator.DecryptAndValidate, which can update it, and then
        /// handed to licenseCheck.License on later checks.
        /// </summary>
        private static string licenseData = Messages.z();

        #endregion

        /// <summary>
        /// Returns true at once when an earlier check succeeded. Otherwise it asks licenseCheck
        /// with the stored data and the hardware identifier, stores the returned text in
        /// licenseInfo, and caches success in the static flag only when that text differs from
        /// Messages.z().
        /// </summary>
        private bool CheckLicense()
        {
            if (!licenseValid)
            {
                licenseInfo = licenseCheck.License(6, licenseData, Security.HardwareIdentifier.GetIdentifier(6));
                if (licenseInfo == Messages.z())
                {
                    return false;
                }
                licenseValid = true;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Reading runs CheckLicense first, so the returned text reflects a fresh attempt.
        /// Assigning Messages.z() resets validation; any other value is validated, and only a
        /// result different from Messages.z() marks the licence valid, so a failing value leaves
        /// the previous state unchanged.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                CheckLicense();
                return licenseInfo;
            }
            set
            {
                if (value == Messages.z())
                {
                    licenseInfo = Messages.z();
                    licenseValid = false;
                    return;
                }
                string result = LicenseValidator.DecryptAndValidate(6, value, ref licenseData);
                if (result != Messages.z())
                {
                    licenseInfo = result;
                    licenseValid = true;
                }
            }
        }

        /// <summary>
        /// Always 6: entries 0–2 are the shoulder angles, entries 3 and 4 are kept at zero, and
        /// entry 5 carries the platform rotation about z, which no arm joint drives.
        /// </summary>
        public int degrees_of_freedom
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// actual joint angles of the arms
        /// </summary>
        public DenseVector JointPositions
        {
            get
            {
                DenseVector joints = new DenseVector(degrees_of_freedom);
                // The shoulders hold the three joint angles in radians.
                joints[0] = arms[0].shoulder.JointAngle;
                joints[1] = arms[1].shoulder.JointAngle;
                joints[2] = arms[2].shoulder.JointAngle;
                // Only the three shoulder angles are stored, so the other entries are rebuilt as
                // zeros; the yaw in q[5] is not kept here, and callers pass it separately.
                joints[3] = 0;
                joints[4] = 0;
                joints[5] = 0;
                return joints;
            }
            set
            {
                // Only value[0..2] are read, so value needs at least three entries.
                arms[0].shoulder.JointAngle = value[0];
                arms[1].shoulder.JointAngle = value[1];
                arms[2].shoulder.JointAngle = value[2];
            }
        }

        public DenseVector TCP_Offset
        {
            get
            {
                // Returns the field itself, so changes made through this property change the
                // offset that every kinematic call uses.
                return ht;
            }
        }

        /// <summary>
        /// Builds each arm at its rest pose: shoulder and elbow lie in the base plane along the
        /// arm's direction, and the wrist sits straight above the point effector_to_wrist from the
        /// centre, so the lower link spans elbow to wrist. Worked example for arm 0 with the
        /// defaults: shoulder (0.12,0,0), elbow (0.27,0,0), wrist foot (0.045,0,0), horizontal gap
        /// 0.225, so a = sqrt(0.29² − 0.225²) ≈ 0.183 m.
        /// </summary>
        public void Setup()
        {
            double lens;
            double a = 0;
            DenseVector ChainToZAxis = new DenseVector(3);

            DenseVector tcp_sh2wr = new DenseVector(3);

            // Arm i lies at angle 2πi/3, so the arms sit at 0°, 120° and 240° around z.
            for (int i = 0; i < 3; i++)
            {
                //------set the points for the arm.------
                arms[i] = new ArmModel();
                ArmModel act_arm = arms[i];
                act_arm.shoulder.pos = new DenseVector(3);
                act_arm.shoulder.pos[0] = Math.Cos(2 * Math.PI * i / 3) * center_to_shoulder;
                act_arm.shoulder.pos[1] = Math.Sin(2 * Math.PI * i / 3) * center_to_shoulder;
                act_arm.shoulder.pos[2] = 0;
                act_arm.elbow.pos = new DenseVector(3);
                act_arm.elbow.pos[0] = Math.Cos(2 * Math.PI * i / 3) * (center_to_shoulder + shoulder_to_elbow);
                act_arm.elbow.pos[1] = Math.Sin(2 * Math.PI * i / 3) * (center_to_shoulder + shoulder_to_elbow);
                act_arm.elbow.pos[2] = 0;
                //------TCP_SH
                ChainToZAxis = act_arm.shoulder.pos;//chain : from Shoulder to wrist
                // Normalize returns a new vector, so shoulder.pos itself stays unchanged.
                ChainToZAxis = (DenseVector)ChainToZAxis.Normalize(2);
                // Steps back from the shoulder toward the centre by center_to_shoulder −
                // effector_to_wrist, which lands on the wrist's top-view point, effector_to_wrist
                // from the origin.
                tcp_sh2wr = act_arm.shoulder.pos - ChainToZAxis * (center_to_shoulder - effector_to_wrist);
                lens = (act_arm.elbow.pos - tcp_sh2wr).L2Norm();
                double wr = elbow_to_wrist;
                // a is the height the lower link must rise to span the horizontal gap; if the gap
                // exceeds elbow_to_wrist, the square root of a negative number gives NaN, and
                // every later position inherits it.
                a = Math.Sqrt(wr * wr - lens * lens);
                //---calcute the position of wrist---
                act_arm.wrist.pos = new DenseVector(3);
                act_arm.wrist.pos[0] = tcp_sh2wr[0];
                act_arm.wrist.pos[1] = tcp_sh2wr[1];
                act_arm.wrist.pos[2] = tcp_sh2wr[2] + a;

                //---calculate the vector of arms for top view
                act_arm.elbow.Offset = act_arm.elbow.pos;
                act_arm.wrist.Offset = (DenseVector)act_arm.wrist.pos.Clone();
                // wrist.Offset keeps only the top-view vector from the platform centre to the
                // wrist, which forward and inverse kinematics add to the effector position.
                act_arm.wrist.Offset[2] = 0; //topview --> no z
            }

            // All three arms give the same a, so the value from the last loop pass is the rest
            // height.
            default_height = a;
            effector.pos[2] = a;

            // With the defaults, MaxReach = 0.44 m and MinReach = 0.14 m.
            MaxReach = elbow_to_wrist + shoulder_to_elbow;
            MinReach = elbow_to_wrist - shoulder_to_elbow;
        }
        //============================================
        //--------------Workspace---------------------
        //============================================
        void setup_workspace()
        {
            // Sweeps each shoulder angle over 100 steps from −90° to 88.2° (1.8° per step) and
            // runs forward kinematics for all 10^6 combinations. For each arm direction it records
            // the pose with the largest absolute projection on that direction, and it also records
            // the lowest and highest platform z. effector.pos is restored at the end.
            DenseVector[] ns = new DenseVector[3];
            DenseVector p_b = new DenseVector(3);

            // Keeps the current effector vector so it can be put back after the sweep overwrites
            // effector.pos.
            p_b = effector.pos;
            int i, j, k;

            for (i = 0; i < 3; i++)
            {
                ns[i] = new DenseVector(3);
            }
            double[] min = new double[3];
            min[0] = min[1] = min[2] = 0;
            // Starts the minimum-z search far above any reachable height, so the first pose
            // replaces it.
            extremePoses[3][2] = 10000;
            // Unit top-view directions of the three arms, used as projection axes.
            ns[0] = arms[0].elbow.Offset;
            ns[0] = (DenseVector)ns[0].Normalize(2);
            ns[1] = arms[1].elbow.Offset;
            ns[1] = (DenseVector)ns[1].Normalize(2);
            ns[2] = arms[2].elbow.Offset;
            ns[2] = (DenseVector)ns[2].Normalize(2);

            //---Trajektorien generieren
            for (i = 0; i < 100; i++)
            {
                arms[0].shoulder.JointAngle = (-90 + 180 * (i * 0.01)) * Math.PI / 180;
                for (j = 0; j < 100; j++)
                {
                    arms[1].shoulder.JointAngle = (-90 + 180 * (j * 0.01))
                        * Math.PI / 180;
                    for (k = 0; k < 100; k++)
                    {
                        arms[2].shoulder.JointAngle = (-90 + 180 * (k * 0.01))
                            * Math.PI / 180;
                        forward_kine_withoutEqEE();

                        double tmp0 = Math.Abs(ns[0].DotProduct(effector.pos));
                        double tmp1 = Math.Abs(ns[1].DotProduct(effector.pos));
                        double tmp2 = Math.Abs(ns[2].DotProduct(effector.pos));
                        if (min[0] < tmp0)
                        {
                            min[0] = tmp0;
                            // Storing the reference is enough, because forward_kine_withoutEqEE
                            // assigns a newly computed vector to effector.pos on each call.
                            extremePoses[0] = effector.pos;
                        }
                        if (min[1] < tmp1)
                        {
                            min[1] = tmp1;
                            extremePoses[1] = effector.pos;
                        }
                        if (min[2] < tmp2)
                        {
                            min[2] = tmp2;
                            extremePoses[2] = effector.pos;
                        }
                        // Only the z entries of extremePoses[3] and [4] are updated; their x and y
                        // stay as they were.
                        if (effector.pos[2] < extremePoses[3][2]) extremePoses[3][2] = effector.pos[2];
                        if (effector.pos[2] > extremePoses[4][2]) extremePoses[4][2] = effector.pos[2];
                    }
                }
            }
            effector.pos = p_b;
        }
        //============================================
        //---------forward kinematic------------------
        //============================================
        private void forward_kine_withoutEqEE()
        {
            // Computes the platform centre from the three shoulder angles. It places each elbow,
            // shifts it by minus the arm's wrist offset, and intersects three spheres of radius
            // elbow_to_wrist around those shifted points; the intersection is the effector centre,
            // from which the wrists are then placed.
            int i;

            for (i = 0; i < 3; i++)
            {
                // Elbow = shoulder + shoulder_to_elbow·(cos θ along the radial direction, −sin θ
                // on z), so positive angles move the elbow to negative z; at θ = 0, arm 0's elbow
                // is at (0.27,0,0).
                arms[i].elbow.pos = arms[i].elbow.Offset;
                arms[i].elbow.pos = (DenseVector)arms[i].elbow.pos.Normalize(2);
                arms[i].elbow.pos *= Math.Cos(-arms[i].shoulder.JointAngle);
                arms[i].elbow.pos[2] = Math.Sin(-arms[i].shoulder.JointAngle);
                arms[i].elbow.pos *= shoulder_to_elbow;

                arms[i].elbow.pos += arms[i].shoulder.pos;

            }

            DenseVector[] E_W = new DenseVector[3];
            //--------- calculating the spheres' radiuses ----------------
            for (i = 0; i < 3; i++)
            {
                // Moving each sphere centre by −wrist.Offset lets a single point, the effector
                // centre, satisfy all three sphere equations at once.
                E_W[i] = arms[i].elbow.pos - arms[i].wrist.Offset;
            }

            //--------- calculating the intersecting spheres -------------
            DenseVector E_0E_1 = E_W[0] - E_W[1];
            double d = E_0E_1.L2Norm();
            // With equal radii, the plane shared by the first two spheres lies at the midpoint:
            // d²/(2d) = d/2, so s is halfway between E_W[1] and E_W[0].
            double R = d * d / (2 * d);
            E_0E_1 = (DenseVector)E_0E_1.Normalize(2);
            DenseVector ex = E_0E_1;
            DenseVector s = ex * R + E_W[1];

            //-------- calculating spheres intersecting circle ------------
            double R1 = (E_W[0] - s).DotProduct(ex);
            // R1 becomes the radius of the circle where spheres 0 and 1 meet, sqrt(L² − (d/2)²).
            R1 = Math.Sqrt(elbow_to_wrist * elbow_to_wrist - R1 * R1);
            double R3 = (E_W[2] - s).DotProduct(ex);
            // E_2n is sphere 2's centre projected into that circle's plane, and R3 then becomes
            // the radius of sphere 2's cut through the plane.
            DenseVector E_2n = E_W[2] - ex * R3;
            R3 = Math.Sqrt(elbow_to_wrist * elbow_to_wrist - R3 * R3);
            DenseVector E_2E_0 = E_2n - s;
            d = E_2E_0.L2Norm();
            // Two-circle intersection within the plane: R is the distance from s toward E_2n to
            // the common chord, and R1 then becomes the half-chord height.
            R = (R1 * R1 - R3 * R3 + d * d) / (2 * d);

            E_2E_0 = (DenseVector)E_2E_0.Normalize(2);

            DenseVector E_3 = s + E_2E_0 * R;
            R1 = Math.Sqrt(R1 * R1 - R * R);

            // ez is normal to both ex and the line from s to E_2n; the two candidate points differ
            // along it.
            DenseVector ez = Cross(E_2E_0, ex);
            //---and the two solutions are:
            DenseVector p1 = E_3 - ez * R1;
            DenseVector p2 = E_3 + ez * R1;


            // The solution on the +ez side is taken as the effector centre.
            effector.pos = p2;

            //---------calculating wrist positions----------------------
            for (i = 0; i < 3; i++)
            {
                // Each wrist follows the platform at its fixed top-view offset.
                arms[i].wrist.pos = effector.pos + arms[i].wrist.Offset;
            }
        }
        //============================================
        //--------- backward kinematic ---------------
        //============================================
        void inv_kine()
        {
            // Solves each arm's shoulder angle from effector.pos. The wrist is projected into the
            // arm's vertical plane, and the elbow is found where a circle of radius
            // shoulder_to_elbow about the shoulder meets the lower link's cut circle about the
            // projected wrist.
            int i;
            DenseVector dif = new DenseVector(3);

            for (i = 0; i < 3; i++)
            {
                ArmModel arm_tmp = arms[i];
                arm_tmp.wrist.pos = effector.pos + arm_tmp.wrist.Offset;

                dif = arm_tmp.wrist.pos - arm_tmp.shoulder.pos;
                DenseVector N = arm_tmp.shoulder.pos;
                N[2] = 0;
                N = (DenseVector)N.Normalize(2);
                DenseVector h = new DenseVector(3);
                // h is the horizontal unit vector perpendicular to the arm's radial direction N,
                // i.e. the normal of the arm's vertical plane.
                h[0] = -N[1];
                h[1] = N[0];
                h[2] = 0;
                h = (DenseVector)h.Normalize(2);
                // f is how far the wrist sits off the arm plane; removing it gives m, the wrist
                // projected into the plane, relative to the shoulder.
                double f = dif.DotProduct(h);
                DenseVector m = dif - h * f;
                arm_tmp.Gripper.pos = m + arm_tmp.shoulder.pos;
                // Within the plane the lower link appears shortened to f2 = sqrt(L² − f²).
                double f2 = Math.Sqrt(elbow_to_wrist * elbow_to_wrist - f * f);
                double shw = shoulder_to_elbow;
                // Distance along m from the shoulder to the chord of the two circles with radii
                // shw and f2 whose centres are |m| apart.
                f = (shw * shw - f2 * f2 + m.L2Norm() * m.L2Norm()) / (2 * m.L2Norm());
                N = m;
                N = (DenseVector)N.Normalize(2);
                DenseVector circleCenter = arm_tmp.shoulder.pos + (N * f);
                // f3 is the half-chord; the elbow is taken on the side of the chord given by gf =
                // h×N.
                double f3 = Math.Sqrt(shw * shw - f * f);
                DenseVector gf = Cross(h, N);
                DenseVector b2 = circleCenter + gf * f3;

                arm_tmp.elbow.pos = b2;
                double height = arm_tmp.elbow.pos[2] - arm_tmp.shoulder.pos[2];
                //elbow pos could change the angle
                dif = arm_tmp.elbow.pos - arm_tmp.shoulder.pos;
                dif[2] = 0;
                double inv_length = dif.L2Norm();
                // Signs the horizontal reach: it is negative when the elbow has swung past the
                // shoulder toward the centre, against the rest elbow direction.
                if (arm_tmp.elbow.Offset.DotProduct(dif) < 0) inv_length = -inv_length;
                //lets start the REAL shit
                arm_tmp.shoulder.JointIndex = (int)arm_tmp.shoulder.JointAngle;
                // Inverts the forward placement z = −sin θ·shoulder_to_elbow: θ = atan2(−height,
                // signed reach); e.g. an elbow 0.075 m below the shoulder at a reach of 0.13 m
                // gives about 30°.
                arm_tmp.shoulder.JointAngle = Math.Atan2(-(height), (inv_length));
            }
        }

        public DenseVector Cross(DenseVector vector, DenseVector v)
        {
            // Right-handed cross product of two 3-vectors; any other length throws.
            if ((vector.Count != 3) || (v.Count != 3))
            {
                throw new Exception("The Cross product is defined in R^3 only");
            }

            DenseVector u = new DenseVector(3);
            u[0] = vector[1] * v[2] - vector[2] * v[1];
            u[1] = -vector[0] * v[2] + vector[2] * v[0];
            u[2] = vector[0] * v[1] - vector[1] * v[0];

            return u;
        }

        #region improved forward kinematics, version 14.10.23

        /// <summary>
        /// forward kinematics: position and orientation of the platform
        /// </summary>
        /// <param name="q">actual joint values</param>
        /// <returns>postions and orientation of robot endeffector</returns>
        public DenseVector ForwardKinematics(DenseVector q)
        {
            if (!CheckLicense())
                return new DenseVector(6);
            DenseVector x = new DenseVector(6);
            // x receives the pose without the TCP offset; this public overload discards it.
            return ForwardKinematics(q, ref x);
        }

        /// <summary>
        /// calculates foreward kinema and returns the platform position without TCP offset in x also
        /// </summary>
        /// <param name="q"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private DenseVector ForwardKinematics(DenseVector q, ref DenseVector x)
        {
            if (!CheckLicense())
                return new DenseVector(6);
            DenseVector pose = new DenseVector(6);

            // Writes q[0..2] into the shoulders, where forward_kine_withoutEqEE then reads them.
            JointPositions = q;

            forward_kine_withoutEqEE();

            // The yaw is not solved; it passes straight from q[5] to the pose.
            pose[5] = q[5];

            DenseVector q3 = new DenseVector(3);
            q3[0] = ht[0];
            q3[1] = ht[1];
            q3[2] = ht[2];

            // R2 rotates the TCP offset about z by the yaw.
            DenseMatrix R2 = new DenseMatrix(3, 3);
            R2[0, 0] = Math.Cos(pose[5]);
            R2[1, 0] = Math.Sin(pose[5]);
            R2[0, 1] = -Math.Sin(pose[5]);
            R2[1, 1] = Math.Cos(pose[5]);
            R2[2, 2] = 1;

            DenseVector p2 = new DenseVector(3);
            // Converts the internal effector position to the output frame: y is negated and z is
            // taken as default_height minus the internal z, so a platform at the rest height
            // reports z = 0.
            p2[0] = effector.pos[0];
            p2[1] = -effector.pos[1];
            p2[2] = default_height - effector.pos[2];

            for (int i = 0; i < 3; i++)
            {
                // x keeps the platform position before the TCP offset is added.
                x[i] = p2[i];
            }

            x[5] = pose[5];

            // TCP position = platform + Rz(yaw)·ht; pose entries 3 and 4 are always zero.
            DenseVector final = p2 + R2 * q3;
            pose[0] = final[0];
            pose[1] = final[1];
            pose[2] = final[2];
            pose[3] = 0;
            pose[4] = 0;

            return pose;
        }

        /// <summary>
        /// forward kinematics
        /// </summary>
        /// <param name="q">actual joint values</param>
        /// <param name="qp">one derivation</param>
        /// <param name="qpp">two derivation</param>
        /// <param name="x">postion</param>
        /// <param name="xp">one derivation</param>
        /// <param name="xpp">two derivation</param>
        /// <returns>0 on success, -1 without valid license</returns>
        public int ForwardKinematicsFull(DenseVector q, DenseVector qp, DenseVector qpp, ref DenseVector x, ref DenseVector xp, ref DenseVector xpp)
        {
            if (!CheckLicense())
                return -1;
            DenseVector x0 = new DenseVector(6);
            DenseVector xp0 = new DenseVector(6);
            DenseVector xpp0 = new DenseVector(6);

            // The discarded x0, xp0 and xpp0 hold the same motion without the TCP offset terms.
            return ForwardKinematicsFull(q, qp, qpp, ref x, ref xp, ref xpp, ref x0, ref xp0, ref xpp0);
        }


        /// <summary>
        /// private calculation of foreward kinematic
        /// </summary>
        /// <param name="q"></param>
        /// <param name="qp"></param>
        /// <param name="qpp"></param>
        /// <param name="x"></param>
        /// <param name="xp"></param>
        /// <param name="xpp"></param>
        /// <param name="x0"></param>
        /// <param name="xp0"></param>
        /// <param name="xpp0"></param>
        /// <returns></returns>
        private int ForwardKinematicsFull(DenseVector q, DenseVector qp, DenseVector qpp, ref DenseVector x, ref DenseVector xp, ref DenseVector xpp, ref DenseVector x0, ref DenseVector xp0, ref DenseVector xpp0)
        {
            if (!CheckLicense())
                return -1;
            int j;
            DenseMatrix Jinv;
            DenseMatrix Jpinv;
            DenseVector q3;

            // Order matters: ForwardKinematics updates the arm positions before jacobian reads
            // them, and jacobian_dot needs both the Jacobian and the platform velocity without the
            // TCP term (xp0).
            JointPositions = q;

            x = ForwardKinematics(q, ref x0);

            //---Calculation of Jpinv = jacobian matrix
            Jpinv = jacobian();

            // The 6×6 map puts the 3×3 Jacobian in the top-left block and passes joints 3–5
            // straight through, so xp[5] equals qp[5].
            Jinv = new DenseMatrix(6, 6);
            Jinv.SetSubMatrix(0, 0, Jpinv);
            Jinv[3, 3] = 1;
            Jinv[4, 4] = 1;
            Jinv[5, 5] = 1;

            xp = Jinv * qp;

            for (int index = 0; index < 6; index++)
            {
                // Saves the platform-centre velocity before the TCP rotation term is added to xp.
                xp0[index] = xp[index];
            }

            // Position with orientation
            q3 = new DenseVector(3);
            q3[0] = ht[0];
            q3[1] = ht[1];
            q3[2] = ht[2];

            var J1 = new DenseMatrix(3, 3);
            // J1 is dRz/dt, the yaw rate times the derivative of the rotation, so J1·ht is the TCP
            // velocity caused by turning; e.g. at yaw 0 with ht = (0.1,0,0) and a yaw rate of 1
            // rad/s it adds (0, 0.1, 0) m/s.
            J1[0, 0] = -Math.Sin(x[5]) * xp[5];
            J1[1, 0] = Math.Cos(x[5]) * xp[5];
            J1[0, 1] = -Math.Cos(x[5]) * xp[5];
            J1[1, 1] = -Math.Sin(x[5]) * xp[5];
            J1[2, 2] = 0;

            DenseVector p3 = new DenseVector(3);
            p3[0] = xp[0];
            p3[1] = xp[1];
            p3[2] = xp[2];

            DenseVector new_p3 = new DenseVector(3);
            new_p3 = p3 + J1 * q3;

            xp[0] = new_p3[0];
            xp[1] = new_p3[1];
            xp[2] = new_p3[2];

            // Uses xp0, the platform velocity before the TCP correction, because the Jacobian
            // relates shoulder rates to the platform centre.
            DenseMatrix A = jacobian_dot(ref qp, ref xp0, ref Jpinv);

            DenseMatrix first = new DenseMatrix(6, 6);
            // Only the position block of J̇ is filled; rows and columns 3–5 stay zero.
            first.SetSubMatrix(0, 0, A);

            // Acceleration: ẍ = J̇·q̇ + J·q̈; the orientation rows of J̇ are zero.
            xpp = first * qp + Jinv * qpp;

            // Saves the platform-centre acceleration before the TCP terms are added to xpp.
            for (j = 0; j < 6; j++)
                xpp0[j] = xpp[j];

            // Orientation

            var J2 = new DenseMatrix(3, 3);
            // J2 is d²Rz/dt² = −Rz·(yaw rate)² + Rz′·(yaw acceleration), which gives the
            // centripetal and tangential acceleration of the TCP.
            J2[0, 0] = -Math.Cos(x[5]) * xp[5] * xp[5] - Math.Sin(x[5]) * xpp[5];
            J2[1, 0] = -Math.Sin(x[5]) * xp[5] * xp[5] + Math.Cos(x[5]) * xpp[5];
            J2[0, 1] = Math.Sin(x[5]) * xp[5] * xp[5] - Math.Cos(x[5]) * xpp[5];
            J2[1, 1] = -Math.Cos(x[5]) * xp[5] * xp[5] - Math.Sin(x[5]) * xpp[5];
            J2[2, 2] = 0;

            DenseVector p22 = new DenseVector(3);
            p22[0] = xpp[0];
            p22[1] = xpp[1];
            p22[2] = xpp[2];

            var new_p22 = new DenseVector(3);
            new_p22 = p22 + J2 * q3;

            xpp[0] = new_p22[0];
            xpp[1] = new_p22[1];
            xpp[2] = new_p22[2];

            return 0;
        }

        /// <summary>
        /// the Jacobian J(q) relates the joint velocities of the arms to the velocities of the mobile platform
        /// </summary>
        /// <returns>jacobian</returns>
        public DenseMatrix jacobian()
        {
            // Builds J from the fixed length of each lower link. With L1 the wrist-minus-elbow
            // vector and L2 the elbow velocity per unit shoulder rate, L1·ẋ = (L1·L2)·θ̇ for each
            // arm, so Q1 (rows L1) times ẋ equals diag(L1·L2) times θ̇, and J = Q1⁻¹·Q2. It reads
            // the current arm positions and shoulder angles, so a position solve must come first,
            // and Q1 must be invertible.
            var A = new DenseMatrix[3];
            DenseVector[] L1 = new DenseVector[3];
            DenseVector[] L2 = new DenseVector[3];
            var L = new DenseVector(3);
            var Q1 = new DenseMatrix(3, 3);
            var Q2 = new DenseMatrix(3, 3);

            for (int i = 0; i <= 2; i++)
            {
                A[i] = new DenseMatrix(3, 3);

                // A[i] is a rotation about z by −2πi/3, the arm direction with its angle sign
                // flipped to match the output frame's negated y.
                L[0] = Math.Cos(-2 * Math.PI * i / 3);
                L[1] = Math.Sin(-2 * Math.PI * i / 3);
                L[2] = 0;
                A[i].SetColumn(0, L);

                L[0] = -Math.Sin(-2 * Math.PI * i / 3);
                L[1] = Math.Cos(-2 * Math.PI * i / 3);
                L[2] = 0;
                A[i].SetColumn(1, L);

                L[0] = 0;
                L[1] = 0;
                L[2] = 1;
                A[i].SetColumn(2, L);

                L1[i] = new DenseVector(3);
                L1[i] = arms[i].wrist.pos - arms[i].elbow.pos;
                // y and z are negated the same way ForwardKinematics mirrors positions into the
                // output frame.
                L1[i][1] = -L1[i][1];
                L1[i][2] = -L1[i][2];

                L2[i] = new DenseVector(3);
                // Derivative of the elbow position with respect to the shoulder angle in the arm's
                // local frame, carried into the output frame by A[i]; at θ = 0 it is (0,0,0.15),
                // straight along output z.
                L[0] = -shoulder_to_elbow * Math.Sin(JointPositions[i]);
                L[1] = 0;
                L[2] = shoulder_to_elbow * Math.Cos(JointPositions[i]);
                L2[i] = (DenseVector)A[i].Multiply(L);

                Q1.SetRow(i, L1[i]);
                Q2[i, i] = L1[i].DotProduct(L2[i]);
            }
            return (DenseMatrix)(Q1.Inverse() * Q2);
        }

        /// <summary>
        /// time derivative of the jacobian
        /// </summary>
        /// <param name="qp"></param>
        /// <param name="xp"></param>
        /// <param name="jacobian"></param>
        /// <returns>derivative of the jacobian matrix</returns>
        public DenseMatrix jacobian_dot(ref DenseVector qp, ref DenseVector xp, ref DenseMatrix jacobian)
        {
            // Differentiates the same link conditions in time. With L the lower link, L1 = ẋ −
            // L2·θ̇ its rate of change and L3 the rate of change of L2, each row gives L·ẍ =
            // (L1·L2 + L·L3)·θ̇ + (L·L2)·θ̈ − L1·ẋ, so J̇ = Q1⁻¹·(−Q2·J + D). The ref parameters
            // are only read: xp must be the platform-centre velocity and jacobian the matrix for
            // the current state.
            var A = new DenseMatrix[3];
            DenseVector[] L = new DenseVector[3];
            DenseVector[] L1 = new DenseVector[3];
            DenseVector[] L2 = new DenseVector[3];
            DenseVector[] L3 = new DenseVector[3];

            DenseVector L0 = new DenseVector(3);
            DenseMatrix Q1 = new DenseMatrix(3, 3);
            DenseMatrix Q2 = new DenseMatrix(3, 3);
            DenseMatrix D = new DenseMatrix(3, 3);

            DenseVector b = new DenseVector(3);

            //---Calculate V=xp-jacobian* qp
            b[0] = xp[0];
            b[1] = xp[1];
            b[2] = xp[2];




            for (int i = 0; i <= 2; i++)
            {
                A[i] = new DenseMatrix(3, 3);

                L0[0] = Math.Cos(-2 * Math.PI * i / 3);
                L0[1] = Math.Sin(-2 * Math.PI * i / 3);
                L0[2] = 0; // {e1}
                A[i].SetColumn(0, L0);

                L0[0] = -Math.Sin(-2 * Math.PI * i / 3);
                L0[1] = Math.Cos(-2 * Math.PI * i / 3);
                L0[2] = 0; // {e2}
                A[i].SetColumn(1, L0);

                L0[0] = 0;
                L0[1] = 0;
                L0[2] = 1; //{e3}
                A[i].SetColumn(2, L0);

                L[i] = new DenseVector(3);
                L[i] = arms[i].wrist.pos - arms[i].elbow.pos; //{OTBi-OTAi}
                L[i][1] = -L[i][1];
                L[i][2] = -L[i][2];

                //------------------------------------------------------------
                //---Calculate Jacobian
                L2[i] = new DenseVector(3);
                L0[0] = -shoulder_to_elbow * Math.Sin(JointPositions[i]);
                L0[1] = 0;
                L0[2] = shoulder_to_elbow * Math.Cos(JointPositions[i]);
                L2[i] = (DenseVector)A[i].Multiply(L0);

                //------------------------------------------------------------
                //---Calculate dJacobian
                L1[i] = new DenseVector(3);

                // Rate of change of the lower link: platform velocity minus elbow velocity, which
                // is why xp must not include the TCP correction.
                L1[i] = b - L2[i] * qp[i];

                L3[i] = new DenseVector(3);
                // Second derivative of the elbow position per shoulder angle, times the joint
                // rate, gives the rate of change of L2.
                L0[0] = -shoulder_to_elbow * Math.Cos(JointPositions[i]);
                L0[1] = 0;
                L0[2] = -shoulder_to_elbow * Math.Sin(JointPositions[i]);
                L3[i] = (DenseVector)A[i].Multiply(L0) * qp[i];

                Q1.SetRow(i, L[i]);
                Q2.SetRow(i, L1[i]);
                D[i, i] = (L1[i].DotProduct(L2[i])) + (L[i].DotProduct(L3[i]));
            }
            // Here Q2 holds the link-rate rows, not the diagonal matrix that jacobian builds under
            // the same name.
            return (DenseMatrix)(Q1.Inverse() * (-Q2 * jacobian + D));
        }

        /// <summary>
        /// inverse kinematics
        /// </summary>
        /// <param name="x">postions and orientation of robot endeffector</param>
        /// <returns>joint values</returns>
        public DenseVector inv_kine(DenseVector x)
        {
            if (!CheckLicense())
                return new DenseVector(6);
            // Removes the yaw-rotated TCP offset from the requested pose, maps the result back
            // into the internal frame (the inverse of ForwardKinematics), and runs inv_kine to set
            // and read the shoulder angles.
            var q3 = new DenseVector(3);
            q3[0] = ht[0];
            q3[1] = ht[1];
            q3[2] = ht[2];

            DenseMatrix R1 = new DenseMatrix(3, 3);
            R1[0, 0] = Math.Cos(x[5]);
            R1[1, 0] = Math.Sin(x[5]);
            R1[0, 1] = -Math.Sin(x[5]);
            R1[1, 1] = Math.Cos(x[5]);
            R1[2, 2] = 1;

            DenseVector p1 = new DenseVector(3);
            p1[0] = x[0];
            p1[1] = x[1];
            p1[2] = x[2];

            DenseVector q2 = new DenseVector(3);
            q2 = p1 - R1 * q3;

            DenseVector p2 = new DenseVector(3);
            p2[0] = q2[0];
            p2[1] = q2[1];
            p2[2] = q2[2];


            effector.pos[0] = p2[0];
            effector.pos[1] = -p2[1];
            // Inverse of the output mapping: internal y = −output y, internal z = default_height −
            // output z.
            effector.pos[2] = default_height - p2[2];

            inv_kine();
            var qy = new DenseVector(degrees_of_freedom);

            qy[0] = arms[0].shoulder.JointAngle;
            qy[1] = arms[1].shoulder.JointAngle;
            qy[2] = arms[2].shoulder.JointAngle;
            qy[3] = 0;
            qy[4] = 0;
            // The yaw passes through unchanged; entries 3 and 4 are zero.
            qy[5] = x[5];

            return qy;
        }

        /// <summary>
        /// angles are saved in joint 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="xp"></param>
        /// <param name="xpp"></param>
        /// <param name="q"></param>
        /// <param name="qp"></param>
        /// <param name="qpp"></param>
        /// <returns>0 on success, -1 without valid license</returns>
        public int inv_kine(DenseVector x, DenseVector xp, DenseVector xpp, ref DenseVector q, ref DenseVector qp, ref DenseVector qpp)
        {
            if (!CheckLicense())
                return -1;
            var q3 = new DenseVector(3);
            q3[0] = ht[0];
            q3[1] = ht[1];
            q3[2] = ht[2];


            // Order matters: inv_kine(x) leaves the arms in the pose for x, which jacobian and
            // jacobian_dot then read.
            q = inv_kine(x);

            DenseMatrix A = jacobian();

            var R2 = new DenseMatrix(3, 3);
            // Time derivative of Rz·ht; subtracting it gives the velocity of the platform centre,
            // which is what the Jacobian relates to.
            R2[0, 0] = -Math.Sin(x[5]) * xp[5];
            R2[1, 0] = Math.Cos(x[5]) * xp[5];
            R2[0, 1] = -Math.Cos(x[5]) * xp[5];
            R2[1, 1] = -Math.Sin(x[5]) * xp[5];
            R2[2, 2] = 0;

            //---Calculate V=xp-jacobian*qp

            var b = new DenseVector(3);
            b[0] = xp[0];
            b[1] = xp[1];
            b[2] = xp[2];

            DenseVector V = new DenseVector(3);
            V = b - R2 * q3;

            var J0 = new DenseVector(6);

            J0[0] = V[0];
            J0[1] = V[1];
            J0[2] = V[2];

            // Orientation rates 3–5 pass through unchanged.
            for (int i = 3; i < 6; i++)
                J0[i] = xp[i];
                     

            //---Calculation of Jinv=A.inverse()
            var Ainv = (DenseMatrix)A.Inverse();

            var B = new DenseMatrix(6, 6);
            B.SetSubMatrix(0, 0, Ainv);
            B[3, 3] = 1;
            B[4, 4] = 1;
            B[5, 5] = 1;

            // q̇ = J⁻¹·v for the position block, while the identity block copies the orientation
            // rates.
            qp = B * J0;

            //-------------------
            var R1 = new DenseMatrix(3, 3);
            // Second derivative of Rz·ht; subtracting it gives the acceleration of the platform
            // centre.
            R1[0, 0] = -Math.Cos(x[5]) * xp[5] * xp[5] - Math.Sin(x[5]) * xpp[5];
            R1[1, 0] = -Math.Sin(x[5]) * xp[5] * xp[5] + Math.Cos(x[5]) * xpp[5];
            R1[0, 1] = Math.Sin(x[5]) * xp[5] * xp[5] - Math.Cos(x[5]) * xpp[5];
            R1[1, 1] = -Math.Cos(x[5]) * xp[5] * xp[5] - Math.Sin(x[5]) * xpp[5];
            R1[2, 2] = 0;

            var c = new DenseVector(3);

            c[0] = xpp[0];
            c[1] = xpp[1];
            c[2] = xpp[2];



            DenseVector W = new DenseVector(3);
            W = c - R1 * q3;

            var J1 = new DenseVector(6);

            J1[0] = W[0];
            J1[1] = W[1];
            J1[2] = W[2];

            for (int i = 3; i < 6; i++)
                J1[i] = xpp[i];
            
            // J0 holds the platform-centre velocity, the same quantity ForwardKinematicsFull
            // passes as xp0.
            DenseMatrix AA = jacobian_dot(ref qp, ref J0, ref A);

            var BB = new DenseMatrix(6, 6);
            BB.SetSubMatrix(0, 0, AA);

            // From ẍ = J̇·q̇ + J·q̈ it follows that q̈ = J⁻¹·(ẍ − J̇·q̇); the orientation rows of
            // BB are zero, so joints 3–5 receive the orientation accelerations unchanged.
            qpp = B * (J1 - BB * qp);

            return 0;
        }

        /// <summary>
        /// Power {W}, jeweils delta W/delta t
        /// </summary>
        /// <returns>power</returns>
        public DenseVector power(DenseVector q, DenseVector qp, DenseVector qpp)
        {
            if (!CheckLicense())
                return new DenseVector(6);
            // Per-joint mechanical power: each of entries 0–2 is that joint's torque times its
            // velocity, entries 3–5 stay zero, and the values are not summed.
            var tau = new DenseVector(6);

            //---calculate torque vector T {tau} --> length 6 (but just 3 values are used..)

            DenseVector T = torque(q, qp, qpp);

            for (int i = 0; i < 3; i++)
            {
                tau[i] = T[i] * qp[i]; //W = dot {T} . {qp}
            }

            return tau;
        }

        /// <summary>
        /// Preperation of torque Traction
        /// {tau} = J' {F}
        /// </summary>
        /// <param name="q"></param>
        /// <param name="qp"></param>
        /// <param name="qpp"></param>
        /// <returns>joint torque {tau} = J' {F}</returns>
        public DenseVector torque(DenseVector q, DenseVector qp, DenseVector qpp)
        {
            if (!CheckLicense())
                return new DenseVector(6);
            // Rigid-body model of the three driven joints: the platform and wrist masses act
            // through J, and each upper arm with its elbow mass swings as a pendulum about its
            // shoulder. τ = (I + m·JᵀJ)·q̈ + m·Jᵀ·J̇·q̇ − m·Jᵀ·g − s4·g_z·cos q, with m =
            // payloadMass + m_wrist.
            var x = new DenseVector(6);
            var xp = new DenseVector(6);
            var xpp = new DenseVector(6);

            var x0 = new DenseVector(6);
            var xp0 = new DenseVector(6);
            var xpp0 = new DenseVector(6);



            // Called for its effects: it sets the arm state for q and fills xp0 for jacobian_dot.
            ForwardKinematicsFull(q, qp, qpp, ref x, ref xp, ref xpp, ref x0, ref xp0, ref xpp0);

            DenseMatrix A = jacobian();

            DenseMatrix B = jacobian_dot(ref qp, ref xp0, ref A);

            var degrees_of_freedom0 = new DenseVector(3);
            var qp1 = new DenseVector(3);
            var qpp1 = new DenseVector(3);
            var x1 = new DenseVector(3);
            DenseMatrix inertia = new DenseMatrix(3, 3);

            var g = new DenseVector(3);
            // Uses its own gravity of −9.81 on z, not the Gravity field.
            g[2] = -9.81;

            // Static moment of the upper arm plus elbow about the shoulder: with the defaults
            // 0.0104·1.063 + 0.15·0.2087 ≈ 0.0424 kg·m, which gives about 0.416 N·m of gravity
            // torque at q = 0.
            double s4 = cx_upperarm * m_upperarm + shoulder_to_elbow * m_elbow;

            for (int i = 0; i < 3; i++)
            {
                degrees_of_freedom0[i] = q[i];
                qp1[i] = qp[i];
                qpp1[i] = qpp[i];
                x1[i] = Math.Cos(degrees_of_freedom0[i]);

                // Inertia about each shoulder: the upper arm by the parallel-axis rule plus the
                // elbow mass as a point at shoulder_to_elbow; about 0.00692 kg·m² with the
                // defaults.
                inertia[i, i] = J_upperarm + m_upperarm * cx_upperarm * cx_upperarm + m_elbow * shoulder_to_elbow * shoulder_to_elbow;
            }

            var F1 = new DenseVector(3);
            var s2 = new DenseVector(3);
            var s3 = new DenseVector(3);

            F1 = (DenseVector)A.Transpose().Multiply((payloadMass + m_wrist) * g);

            s2 = s4 * g[2] * x1;

            s3 = (DenseVector)((inertia + (payloadMass + m_wrist) * A.Transpose() * A).Multiply(qpp1)
                + A.Transpose().Multiply((payloadMass + m_wrist) * B).Multiply(qp1) - (F1 + s2));

            var T = new DenseVector(6);

            // Only the three driven joints get torques; entries 3–5 stay zero.
            for (int i = 0; i < 3; i++)
                T[i] = s3[i];
            
            return T;
        }

        /// <summary>
        /// Prepartion of torque including forces
        /// {tau} = J' {F}
        /// </summary>
        /// <param name="q"></param>
        /// <param name="qp"></param>
        /// <param name="qpp"></param>
        /// <param name="External_Force"></param>
        /// <param name="External_Torque"></param>
        /// <param name="Traction_Force"></param>
        /// <param name="Shear_Force"></param>
        /// <param name="Driving_Force"></param>
        /// <param name="Holding_Force"></param>
        /// <param name="Holding_Torque"></param>
        /// <returns>joint torque {tau} = J' {F}</returns>
        public DenseVector torque_and_forces(DenseVector q, DenseVector qp, DenseVector qpp, DenseVector External_Force, DenseVector External_Torque, ref DenseVector Traction_Force, ref DenseVector Shear_Force, ref DenseVector Driving_Force, ref DenseVector Holding_Force, ref DenseVector Holding_Torque)
        {
            if (!CheckLicense())
                return new DenseVector(6);
            // Computes joint torques plus per-link forces and the total holding load. The platform
            // load (inertial, gravity and external) is split among the lower links, each link
            // force is resolved in its upper arm's frame, and the shoulder torques add the
            // upper-arm inertia and gravity. Holding_Force and Holding_Torque are added to, so
            // callers pass the starting value; Traction_Force, Shear_Force and Driving_Force need
            // at least three entries.
            var x = new DenseVector(6);
            var xp = new DenseVector(6);
            var xpp = new DenseVector(6);

            var x0 = new DenseVector(6);
            var xp0 = new DenseVector(6);
            var xpp0 = new DenseVector(6);


            // Updates the arms for q and fills xpp0, the platform-centre acceleration used below.
            ForwardKinematicsFull(q, qp, qpp, ref x, ref xp, ref xpp, ref x0, ref xp0, ref xpp0);

            var T = new DenseVector(6);
            var Tq = new DenseVector[3];
            var L2 = new DenseVector[3];
            var L3 = new DenseVector[3];
            var L4 = new DenseVector[3];
            var L5 = new DenseVector[3];
            var L6 = new DenseVector[3];
            DenseMatrix AA = new DenseMatrix(3, 3);
            for (int i = 0; i < 3; i++)
            {
                Tq[i] = new DenseVector(3);
                L2[i] = new DenseVector(3);
                L3[i] = new DenseVector(3);
                L4[i] = new DenseVector(3);
                L5[i] = new DenseVector(3);
                L6[i] = new DenseVector(3);

                // L2 points from the wrist to the platform centre, L3 is the lower link and L4 the
                // upper link of each arm.
                L2[i] = effector.pos - arms[i].wrist.pos;
                L3[i] = arms[i].wrist.pos - arms[i].elbow.pos;
                L4[i] = arms[i].elbow.pos - arms[i].shoulder.pos;
            }

            // --- Calculation of external Loads ---
            var PS = new DenseVector(3);
            // The external force is mirrored into the output frame by negating y and z.
            PS[0] = External_Force[0];
            PS[1] = -External_Force[1];
            PS[2] = -External_Force[2];

            var H20 = new DenseVector(3);
            H20[0] = xpp0[0];
            H20[1] = xpp0[1];
            H20[2] = xpp0[2];


            var p = new DenseVector(3);
            p[0] = ht[0];
            p[1] = ht[1];
            p[2] = ht[2];

            DenseMatrix R = new DenseMatrix(3, 3);
            R[0, 0] = Math.Cos(q[5]);
            R[1, 0] = Math.Sin(q[5]);
            R[0, 1] = -Math.Sin(q[5]);
            R[1, 1] = Math.Cos(q[5]);
            R[2, 2] = 1;

            // Moment, about the platform centre, of the payload's inertial force −m·a acting at
            // the yaw-rotated TCP offset plus load centre.
            DenseVector payloadMoment = Cross(R * (p + c_Load), payloadMass * -H20);

            // Torque needed to spin the load about z: (I_zz + m·(cx² + cy²))·yaw acceleration, the
            // parallel-axis rule with I_Load[5] as I_zz.
            var q00 = (I_Load[5] + payloadMass * (c_Load[0] * c_Load[0] + c_Load[1] * c_Load[1])) * qpp[5];
            var q1 = new DenseVector(3);

            q1[0] = External_Torque[0] + payloadMoment[0];
            q1[1] = -External_Torque[1] - payloadMoment[1];
            q1[2] = -External_Torque[2] - payloadMoment[2] - q00;

            // The yaw drive takes the z component of the total torque with its sign restored.
            T[5] = -(-External_Torque[2] - payloadMoment[2] - q00);

            DenseVector[] E0 = new DenseVector[3];

            for (int i = 0; i < 3; i++)
            {
                // E0[i] is the unit normal of the plane spanned by the platform-side vector and
                // the lower link of arm i.
                E0[i] = (DenseVector)(Cross(L2[i], L3[i])).Normalize(2);
                AA.SetColumn(i, E0[i]);
            }

            if (T_Ortho_Projection == 1)
            {
                // Vector·vector is the dot product here, so each entry is the torque component
                // along that arm's normal.
                Tq[0][0] = q1 * E0[0];
                Tq[0][1] = q1 * E0[1];
                Tq[0][2] = q1 * E0[2];
            }
            else
            {
                Tq[0] = (DenseMatrix)AA.Inverse() * q1;
            }

            //--- Calculation of Force (Tgrust) ---

            for (int i = 0; i < 3; i++)
            {
                double cosine = (DenseVector)L2[i].Normalize(2) * (DenseVector)L3[i].Normalize(2);
                // Divides by the sine of the angle between L2 and L3; if they are parallel the
                // sine is zero and the result is infinite.
                Tq[1][i] = Tq[0][i] / Math.Sqrt(1 - cosine * cosine);
            }

            var FF = new DenseVector(3);

            // Net force the links must supply: (payloadMass + m_wrist)·(a − g) plus the external
            // force, with the y and z of the mass term negated into the output frame.
            FF[0] = (payloadMass + m_wrist) * (-Gravity[0] + H20[0]) + PS[0];
            // PS is already in the mirrored frame, so it is added like in x, not mirrored again.
            FF[1] = -((payloadMass + m_wrist) * (-Gravity[1] + H20[1])) + PS[1];
            FF[2] = -((payloadMass + m_wrist) * (-Gravity[2] + H20[2])) + PS[2];

            for (int i = 0; i < 3; i++)
                AA.SetColumn(i, L3[i]);

            // Solves for coefficients c_i with Σ c_i·L3_i = FF, so c_i·L3_i is link i's share of
            // the force; the three lower links must be linearly independent.
            Tq[0] = (DenseMatrix)AA.Inverse() * FF;

            //--- Calculation of Holding Force 
            for (int i = 0; i < 3; i++)
            {
                // L6 is the force in each lower link: the axial share plus the torque-derived term
                // along the link's unit vector. It must be complete before the next loop, which
                // reuses Tq for frame axes.
                L6[i] = Tq[0][i] * L3[i] + Tq[1][i] * (DenseVector)L3[i].Normalize(2);
            }
            // Unit vector opposite gravity, the "up" reference for each upper arm's frame.
            var OS = -(DenseVector)Gravity.Normalize(2);

            for (int i = 0; i < 3; i++)
            {
                // Builds an orthonormal frame for each upper arm: Tq[0] along the link, Tq[1]
                // horizontal across it, and Tq[2] completing the right-handed set within the arm's
                // vertical plane. A link parallel to gravity makes the cross product zero and the
                // normalisation fail.
                Tq[0] = (DenseVector)L4[i].Normalize(2);
                AA.SetColumn(0, Tq[0]);
                Tq[1] = (DenseVector)(Cross(Tq[0], OS)).Normalize(2);
                AA.SetColumn(1, Tq[1]);
                Tq[2] = Cross(Tq[0], Tq[1]);
                AA.SetColumn(2, Tq[2]);

                Holding_Force = Holding_Force + L6[i];

                // Tangential inertial forces of the upper-arm centre of mass and the elbow mass,
                // both along Tq[2].
                var e0 = m_upperarm * cx_upperarm * qpp[i] * Tq[2]; // x

                Holding_Force = Holding_Force + e0;

                var e1 = m_elbow * shoulder_to_elbow * qpp[i] * Tq[2]; // y

                Holding_Force = Holding_Force + e1;

                // Weights of the upper arm and the elbow, at 9.81 N/kg along gravity.
                var e2 = m_upperarm * 9.81 * -OS; // z

                Holding_Force = Holding_Force + e2;

                var e3 = m_elbow * 9.81 * -OS;

                Holding_Force = Holding_Force + e3;

                // Moments about the shoulder: the link and elbow forces act at shoulder_to_elbow
                // along the link, and the upper-arm forces act at its centre of mass, cx_upperarm.
                Holding_Torque = Holding_Torque + Cross(shoulder_to_elbow * Tq[0], L6[i] + e1 + e3);
                Holding_Torque = Holding_Torque + Cross(cx_upperarm * Tq[0], e0 + e2);

                // Components of the link force in the upper-arm frame: along the link (traction),
                // horizontally across it (shear), and in the swing direction, which times the arm
                // length gives the shoulder torque.
                Tq[0] = (DenseMatrix)AA.Inverse() * L6[i];

                Traction_Force[i] = Tq[0][0];
                Shear_Force[i] = Tq[0][1];

                T[i] = Tq[0][2] * L4[i].L2Norm();

                // Adds shoulder inertia times joint acceleration, the same inertia that torque
                // uses.
                T[i] = T[i] + (J_upperarm + m_upperarm * cx_upperarm * cx_upperarm + m_elbow * shoulder_to_elbow * shoulder_to_elbow) * qpp[i];

                // Gravity torque −Gravity[2]·static moment·cos q, about 0.416 N·m at q = 0 with
                // the defaults.
                T[i] = T[i] + (m_upperarm * cx_upperarm + m_elbow * shoulder_to_elbow) * -Gravity[2] * Math.Cos(q[i]);

                // Equivalent tangential force at the elbow; after a forward solve L4 has length
                // shoulder_to_elbow, so this is T/0.15 with the defaults.
                Driving_Force[i] = T[i] / L4[i].L2Norm();
            }

            // Negates y and z of the accumulated holding loads before they are returned.
            Holding_Force[1] = -Holding_Force[1];
            Holding_Force[2] = -Holding_Force[2];

            Holding_Torque[1] = -Holding_Torque[1];
            Holding_Torque[2] = -Holding_Torque[2];
            
            return T;
        }



        #endregion
    }
}
