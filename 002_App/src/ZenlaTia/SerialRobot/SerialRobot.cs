/*
 * Wraps a six-joint DH robot model with licensed kinematics and dynamics: forward and inverse
 * position, velocity and acceleration mappings, recursive Newton–Euler joint torques and powers,
 * and per-link kinetic energy. Each public entry point first calls CheckLicense, whose state is
 * held in static fields shared by every instance, and returns a zero vector or -1 when that check
 * fails. Data moves through base-class state (q, qp, qpp and the w, wp, vp, F, N, f, n work
 * arrays), so each call overwrites what the previous one left. For the DTTT robot type, a TCP
 * offset rotated about z by x[5] is added in the forward mappings and removed in the inverse ones.
 */
namespace ZenlaTia.SerialRobot {
	using global::System;
	using global::MathNet.Numerics.LinearAlgebra.Double;
	public class SerialRobot : RobotDH, IRobot {
		private const int JointCount = 6;
		/// <summary>
		/// Validates once and caches success in the static licenseValidated flag, so later calls
		/// from any instance skip the check. A failed check leaves the flag false, so the next call
		/// retries it.
		/// </summary>
		bool CheckLicense() {
			if (!licenseValidated) {
				licenseKey = licenseCheck.License(6, licenseData, Security.HardwareIdentifier.GetIdentifier(6));
				// StringSlot51() is the sentinel that marks "no license"; getting it back means
				// validation failed.
				if (licenseKey == App.Localization.Messages.StringSlot51()) {
					return false;
				}
				licenseValidated = true;
				return true;
			}
			return true;
		}
		public string LicenseKey {
			get {
				// Reading the key can itself trigger validation, so the returned value reflects
				// the latest check.
				this.CheckLicense();
				return licenseKey;
			}
			set {
				// Assigning the sentinel clears the key and forces every instance to revalidate on
				// its next call.
				if (value == App.Localization.Messages.StringSlot51()) {
					licenseKey = App.Localization.Messages.StringSlot51();
					licenseValidated = false;
					return;
				}
				// licenseData is passed by ref and may be updated by the validator. When the
				// result is the sentinel, nothing below runs and the previous key and flag stay as
				// they were.
				string validated = App.Splines.LicenseValidator.DecryptAndValidate(6, value, ref licenseData);
				if (validated != App.Localization.Messages.StringSlot51()) {
					licenseKey = validated;
					licenseValidated = true;
				}
			}
		}
		public DenseVector JointPositions {
			get {
				// Exposes the base pose vector directly; writing it changes the pose that
				// jacobian() and kine() callers in this class share.
				return base.q;
			}
			set {
				base.q = value;
			}
		}
		public DenseVector TCP_Offset {
			get {
				// Returns the field itself with no setter; it starts as three zeros, so the DTTT
				// offset terms add nothing until its contents are changed.
				return tcpOffset;
			}
		}
		private License.LicenseCheck licenseCheck = new License.LicenseCheck();
		private DenseVector tcpOffset = new DenseVector(3);
		/// <summary>
		/// Static: license state is shared by all robots in the process, not held per instance.
		/// </summary>
		private static bool licenseValidated = false;
		private static string licenseKey = App.Localization.Messages.StringSlot51();
		private static string licenseData = App.Localization.Messages.StringSlot51();
		public SerialRobot(DenseMatrix initrobot, DenseMatrix initmotor) : 
		base(initrobot, initmotor) {
							// Runs once after the base constructor has built the model from both
							// matrices.
							this.robotType_inv_kin();
		}





        public override void Dispose()
		{
			// Holds no resources of its own, so it only forwards to the base.
			base.Dispose();
		}

		public DenseVector ForwardKinematics(DenseVector q) {
			// On a failed license check the caller gets six zeros rather than an exception.
			if (!this.CheckLicense()) {
				return (new DenseVector(6));
			}
			DenseMatrix T06 = (new DenseMatrix(4,4));
			DenseVector x = (new DenseVector(6));
			DenseVector pc = (new DenseVector(3));
			// Storing q first matters: kine() works from the stored pose, not from an argument.
			base.q = q;

			T06 = base.kine();
			// The three angles from irpy go into x[3..5]; inv_kine rebuilds the orientation as
			// rotz(x[5])*roty(x[4])*rotx(x[3]).
			pc = GlobalMembersHomogen.irpy(T06);
			x[3] = pc[0];
			x[4] = pc[1];
			x[5] = pc[2];


			// For DTTT the reported position is the flange position plus the TCP offset turned
			// about z by x[5]. Example: x[5]=π/2 and tcpOffset=(1,0,0) give Rz*offset=(0,1,0), so
			// the result is P06+(0,1,0).
			if (robotType == EnumRobotType.DTTT_ROBOT) {
				DenseVector P06_offset = (new DenseVector(3));
				P06_offset[0] = tcpOffset[0];
				P06_offset[1] = tcpOffset[1];
				P06_offset[2] = tcpOffset[2];


				DenseMatrix Rz = (new DenseMatrix(3,3));
				Rz[0,0] = System.Math.Cos(x[5]);
				Rz[1,0] = System.Math.Sin(x[5]);
				Rz[0,1] = -System.Math.Sin(x[5]);
				Rz[1,1] = System.Math.Cos(x[5]);
				Rz[2,2] = 1.0;

				DenseVector P06 = (new DenseVector(3));
				P06[0]=T06[0,3];
				P06[1]=T06[1,3];
				P06[2]=T06[2,3];

				DenseVector residual = (new DenseVector(3));
				residual = P06+Rz*P06_offset;

							x[0]=residual[0];
							x[1]=residual[1];
							x[2]=residual[2];
			}
			else {
				x[0]=T06[0,3];
				x[1]=T06[1,3];
				x[2]=T06[2,3];
			}



			return x;
		}

		public int ForwardKinematicsFull(DenseVector q, DenseVector qp, DenseVector qpp, ref DenseVector x, ref DenseVector xp, ref DenseVector xpp) {
			// On failure returns -1 and leaves x, xp and xpp as the caller passed them; 0 means
			// success.
			if (!this.CheckLicense()) {
				return -1;
			}
			DenseMatrix T06 = (new DenseMatrix(4,4));
			// qp and qpp are stored before the Jacobian calls, so jacobian_dot() and later
			// dynamics see the same rates.
			base.q = q;
			this.qp = qp;
			this.qpp = qpp;
			x = this.ForwardKinematics(q);

			if (robotType == EnumRobotType.DTTT_ROBOT) {
				// Cartesian velocity is J*qp; for DTTT only its position rows are then corrected
				// below.
				xp = jacobian()*qp;

				DenseVector P06_offset = (new DenseVector(3));
				P06_offset[0] = tcpOffset[0];
				P06_offset[1] = tcpOffset[1];
				P06_offset[2] = tcpOffset[2];

				// Rp is the time derivative of the Rz used in ForwardKinematics (each entry times
				// the z-angle rate xp[5]), so Rp*offset is the offset point's velocity.
				DenseMatrix Rp = (new DenseMatrix(3,3));
				Rp[0,0] = -System.Math.Sin(x[5])*xp[5];
				Rp[1,0] = System.Math.Cos(x[5])*xp[5];
				Rp[0,1] = -System.Math.Cos(x[5])*xp[5];
				Rp[1,1] = -System.Math.Sin(x[5])*xp[5];
				Rp[2,2] = 0.0;

				DenseVector xp_tfp = (new DenseVector(3));
				xp_tfp[0]=xp[0];
				xp_tfp[1]=xp[1];
				xp_tfp[2]=xp[2];

				DenseVector residual_p = (new DenseVector(3));
				residual_p = xp_tfp+Rp*P06_offset;

				xp[0]=residual_p[0];
				xp[1]=residual_p[1];
				xp[2]=residual_p[2];

				// Acceleration is d/dt(J*qp) = Jdot*qp + J*qpp; the position rows get the offset
				// correction next.
				xpp = jacobian_dot()*qp + jacobian()*qpp;

				// Rpp is the second time derivative of Rz: a centripetal part with xp[5]² and a
				// tangential part with xpp[5]. xp[5] is still the uncorrected angular rate, since
				// only xp[0..2] were overwritten.
				DenseMatrix Rpp = (new DenseMatrix(3,3));
				Rpp[0,0] = -System.Math.Cos(x[5])*xp[5]*xp[5] - System.Math.Sin(x[5])*xpp[5];
				Rpp[1,0] = -System.Math.Sin(x[5])*xp[5]*xp[5] + System.Math.Cos(x[5])*xpp[5];
				Rpp[0,1] = +System.Math.Sin(x[5])*xp[5]*xp[5] - System.Math.Cos(x[5])*xpp[5];
				Rpp[1,1] = -System.Math.Cos(x[5])*xp[5]*xp[5] - System.Math.Sin(x[5])*xpp[5];
				Rpp[2,2] = 0.0;

				DenseVector xpp_tfp = (new DenseVector(3));
				xpp_tfp[0]=xpp[0];
				xpp_tfp[1]=xpp[1];
				xpp_tfp[2]=xpp[2];

				DenseVector residual_pp = (new DenseVector(3));
				residual_pp = xpp_tfp+Rpp*P06_offset;

				xpp[0]=residual_pp[0];
				xpp[1]=residual_pp[1];
				xpp[2]=residual_pp[2];
			}
			else {
				xp = jacobian()*qp;
				xpp = ((jacobian_dot()*qp) + (jacobian()*qpp));	
			}


			return 0;
		}

		public DenseVector inv_kine(DenseVector x) {
			if (!this.CheckLicense()) {
				return (new DenseVector(6));
			}
			DenseMatrix T06 = (new DenseMatrix(4,4));
			DenseVector p = (new DenseVector(3));
			DenseVector q = (new DenseVector(6));

			// The inverse of the DTTT forward step: subtract the rotated TCP offset to get back
			// the flange position before solving. With x[5]=π/2 and tcpOffset=(1,0,0), a target at
			// (5,5,0) becomes (5,4,0).
			if (robotType == EnumRobotType.DTTT_ROBOT) {
				DenseVector P06_offset = (new DenseVector(3));
				P06_offset[0] = tcpOffset[0];
				P06_offset[1] = tcpOffset[1];
				P06_offset[2] = tcpOffset[2];

				DenseMatrix Rz = (new DenseMatrix(3,3));
				Rz[0,0] = System.Math.Cos(x[5]);
				Rz[1,0] = System.Math.Sin(x[5]);
				Rz[0,1] = -System.Math.Sin(x[5]);
				Rz[1,1] = System.Math.Cos(x[5]);
				Rz[2,2] = 1.0;

				DenseVector p_orig = (new DenseVector(3));
				p_orig[0]=x[0];
				p_orig[1]=x[1];
				p_orig[2]=x[2];

				DenseVector p_ik = (new DenseVector(3));
				p_ik = p_orig-Rz*P06_offset;

				p[0]=p_ik[0];
				p[1]=p_ik[1];
				p[2]=p_ik[2];
			}
			else {
				p[0]=x[0];
				p[1]=x[1];
				p[2]=x[2];
			}





			// Builds the target pose as translation, then rotations about z, y, x; this order must
			// mirror the angle layout ForwardKinematics writes into x[3..5].
			T06 = (((GlobalMembersHomogen.trans(p)*GlobalMembersHomogen.rotz(x[5]))*GlobalMembersHomogen.roty(x[4]))*GlobalMembersHomogen.rotx(x[3]));
			q = base.inv_kin(T06, 0);
			// Stores the solution so later Jacobian and dynamics calls see this pose.
			base.q = q;

			return q;
		}

		public int inv_kine(DenseVector x, DenseVector xp, DenseVector xpp, ref DenseVector q, ref DenseVector qp, ref DenseVector qpp) {
			if (!this.CheckLicense()) {
				return -1;
			}
			// The position solve runs first and stores q, so the Jacobian below is taken only
			// after the new pose is set.
			q = this.inv_kine(x);
			DenseMatrix jacobian_mat = (new DenseMatrix(6,6));
			jacobian_mat = jacobian();
			// At a singular pose (rank below 6) the Jacobian cannot be inverted, so the previously
			// stored joint rates are returned unchanged instead.
			if (jacobian_mat.Rank() < 6) {
				qp=this.qp;
				qpp=this.qpp;
			}
			else {
				if (robotType == EnumRobotType.DTTT_ROBOT) {
					DenseVector P06_offset = (new DenseVector(3));
					P06_offset[0] = tcpOffset[0];
					P06_offset[1] = tcpOffset[1];
					P06_offset[2] = tcpOffset[2];

					DenseMatrix Rp = (new DenseMatrix(3,3));
					Rp[0,0] = -System.Math.Sin(x[5])*xp[5];
					Rp[1,0] = System.Math.Cos(x[5])*xp[5];
					Rp[0,1] = -System.Math.Cos(x[5])*xp[5];
					Rp[1,1] = -System.Math.Sin(x[5])*xp[5];
					Rp[2,2] = 0.0;

					DenseVector xp_ik = (new DenseVector(3));
					// Removes the offset point's velocity from the Cartesian velocity's position
					// rows, the reverse of ForwardKinematicsFull; the angular rows are kept as
					// copied from xp.
					xp_ik = (DenseVector)xp.SubVector(0,3)-Rp*P06_offset;

					DenseVector xp_real = (new DenseVector(6));
					xp.CopyTo(xp_real);
					xp_real[0]=xp_ik[0];
					xp_real[1]=xp_ik[1];
					xp_real[2]=xp_ik[2];

					DenseMatrix invjacobian_mat = (new DenseMatrix(6,6));
					invjacobian_mat = (DenseMatrix)jacobian_mat.Inverse();

					qp = invjacobian_mat*xp_real;
					this.qp = qp;



					DenseMatrix Rpp = (new DenseMatrix(3,3));
					Rpp[0,0] = -System.Math.Cos(x[5])*xp[5]*xp[5] - System.Math.Sin(x[5])*xpp[5];
					Rpp[1,0] = -System.Math.Sin(x[5])*xp[5]*xp[5] + System.Math.Cos(x[5])*xpp[5];
					Rpp[0,1] = +System.Math.Sin(x[5])*xp[5]*xp[5] - System.Math.Cos(x[5])*xpp[5];
					Rpp[1,1] = -System.Math.Cos(x[5])*xp[5]*xp[5] - System.Math.Sin(x[5])*xpp[5];
					Rpp[2,2] = 0.0;

					DenseVector xpp_ik = (new DenseVector(3));
					xpp_ik = (DenseVector)xpp.SubVector(0,3)-Rpp*P06_offset;

					DenseVector xpp_real = (new DenseVector(6));
					xpp.CopyTo(xpp_real);
					xpp_real[0]=xpp_ik[0];
					xpp_real[1]=xpp_ik[1];
					xpp_real[2]=xpp_ik[2];

					// Solves xpp = Jdot*qp + J*qpp for qpp, using the qp just computed.
					qpp = invjacobian_mat*(xpp_real - (jacobian_dot()*qp));
					this.qpp = qpp;
				}
				else {
					DenseMatrix invjacobian_mat = (new DenseMatrix(6,6));
					invjacobian_mat = (DenseMatrix)jacobian_mat.Inverse();

					qp = invjacobian_mat*xp;
					this.qp = qp;

					qpp = invjacobian_mat*(xpp - (jacobian_dot()*qp));	
					this.qpp = qpp;
				}
			}


			return 0;
		}

		/// <summary>
		/// Same recursive Newton–Euler pass as ComputeTorque, but each joint's torque or force is
		/// multiplied by its rate, giving per-joint power.
		/// </summary>
		DenseVector ComputePower(DenseVector q, DenseVector qp, DenseVector qpp, DenseVector Fe, DenseVector Ne) {
        	int i;
        	DenseVector tau = (new DenseVector(dof));
        	DenseVector taucc = (new DenseVector(dof));
			base.q = q;
			this.qp = qp;
			// Seeding the base acceleration with gravity makes gravity appear as an inertial load
			// in every link's force.
			vp[0] = DenseVector.OfVector(gravity);
			for (i=1; i<=dof; i++) {
				DenseMatrix Ri_Tra = (DenseMatrix)links[i-1].R.Transpose();
				// joint_type 0 takes the rotational branch, where the joint rate adds to angular
				// velocity; otherwise the joint adds linear acceleration along z0 plus a 2·w×v
				// Coriolis term.
				if (links[i-1].joint_type == 0) {
					w[i]=Ri_Tra*(w[i-1] + z0*qp[i-1]);
					wp[i]=Ri_Tra*(wp[i-1] + (z0*qpp[i-1]) + base.CrossProduct(w[i-1],z0*qp[i-1]));
					vp[i]=base.CrossProduct(wp[i],p[i])+base.CrossProduct(w[i],base.CrossProduct(w[i],p[i]))+Ri_Tra*vp[i-1];
				}
				else {
					w[i]=Ri_Tra*w[i-1];
					wp[i]=Ri_Tra*wp[i-1];
					vp[i]=Ri_Tra*(vp[i-1]+z0*qpp[i-1]) + 2*base.CrossProduct(w[i],Ri_Tra*z0*qp[i-1]) + base.CrossProduct(wp[i],p[i])+base.CrossProduct(w[i],base.CrossProduct(w[i],p[i]));
				}
				// Acceleration at the link's r point, which F = m·a uses below.
				base.a[i]=base.CrossProduct(wp[i],links[i-1].r)+base.CrossProduct(w[i],base.CrossProduct(w[i],links[i-1].r))+vp[i];

			}

			// Backward pass from the tool to the base: the last link takes the external Fe and Ne,
			// and each inner link adds the next link's forces rotated by that link's R.
			for (i = dof; i>=1; i--) {
				F[i] = base.a[i]*links[i-1].m;
				N[i] = (links[i-1].I*wp[i]) + base.CrossProduct(w[i],(links[i-1].I*w[i]));
				if (i == dof) {
					f[i]=F[i]+Fe;
					n[i] = base.CrossProduct(p[i],f[i]) + base.CrossProduct(links[i-1].r,F[i]) + N[i] + Ne;
				}
				else {
					f[i] = links[i].R*f[i+1]+F[i];
					n[i] = links[i].R*n[i+1]+base.CrossProduct(p[i],f[i]) + base.CrossProduct(links[i-1].r,F[i]) + N[i];
				}

				DenseVector aux4;
				if (links[i-1].joint_type == 0) {
					aux4 = ((DenseMatrix)z0.ToRowMatrix())*links[i-1].R*n[i];
				}
				else {
					aux4 = ((DenseMatrix)z0.ToRowMatrix())*links[i-1].R*f[i];
				}
				// Projects the joint's moment or force onto z0, then adds rotor inertia
				// Im·Gr²·qpp, viscous Gr²·B·qp and Coulomb Gr·Cf·sign(qp); sign(0)=0, so the
				// Coulomb term vanishes at rest.
				taucc[i-1] = aux4[0] + links[i-1].Im*links[i-1].Gr*links[i-1].Gr*qpp[i-1] + links[i-1].Gr*(links[i-1].Gr*links[i-1].B*qp[i-1] + links[i-1].Cf*Math.Sign(qp[i-1]));

			}

			for (i = 0; i<dof; i++) {
				tau[i] = taucc[i]*qp[i];
			}


			return tau;
		}

        /// <summary>
        /// Recursive Newton–Euler inverse dynamics: an outward pass for velocities and
        /// accelerations, an inward pass for forces and moments, returning one torque or force per
        /// joint (dof entries).
        /// </summary>
        DenseVector ComputeTorque(DenseVector q, DenseVector qp, DenseVector qpp, DenseVector Fe, DenseVector Ne)
        {
            int i;
            DenseVector taucc = (new DenseVector(dof));
            base.q = q;
            this.qp = qp;
            vp[0] = DenseVector.OfVector(gravity);
            for (i = 1; i <= dof; i++)
            {
                DenseMatrix Ri_Tra = (DenseMatrix)links[i - 1].R.Transpose();
                if (links[i - 1].joint_type == 0)
                {
                    w[i] = Ri_Tra * (w[i - 1] + z0 * qp[i - 1]);
                    wp[i] = Ri_Tra * (wp[i - 1] + (z0 * qpp[i - 1]) + base.CrossProduct(w[i - 1], z0 * qp[i - 1]));
                    vp[i] = base.CrossProduct(wp[i], p[i]) + base.CrossProduct(w[i], base.CrossProduct(w[i], p[i])) + Ri_Tra * vp[i - 1];
                }
                else
                {
                    w[i] = Ri_Tra * w[i - 1];
                    wp[i] = Ri_Tra * wp[i - 1];
                    vp[i] = Ri_Tra * (vp[i - 1] + z0 * qpp[i - 1]) + 2 * base.CrossProduct(w[i], Ri_Tra * z0 * qp[i - 1]) + base.CrossProduct(wp[i], p[i]) + base.CrossProduct(w[i], base.CrossProduct(w[i], p[i]));
                }
                base.a[i] = base.CrossProduct(wp[i], links[i - 1].r) + base.CrossProduct(w[i], base.CrossProduct(w[i], links[i - 1].r)) + vp[i];

            }

            for (i = dof; i >= 1; i--)
            {
                F[i] = base.a[i] * links[i - 1].m;
                N[i] = (links[i - 1].I * wp[i]) + base.CrossProduct(w[i], (links[i - 1].I * w[i]));
                if (i == dof)
                {
                    f[i] = F[i] + Fe;
                    n[i] = base.CrossProduct(p[i], f[i]) + base.CrossProduct(links[i - 1].r, F[i]) + N[i] + Ne;
                }
                else
                {
                    f[i] = links[i].R * f[i + 1] + F[i];
                    n[i] = links[i].R * n[i + 1] + base.CrossProduct(p[i], f[i]) + base.CrossProduct(links[i - 1].r, F[i]) + N[i];
                }

                DenseVector aux4;
                if (links[i - 1].joint_type == 0)
                {
                    aux4 = ((DenseMatrix)z0.ToRowMatrix()) * links[i - 1].R * n[i];
                }
                else
                {
                    aux4 = ((DenseMatrix)z0.ToRowMatrix()) * links[i - 1].R * f[i];
                }
                taucc[i - 1] = aux4[0] + links[i - 1].Im * links[i - 1].Gr * links[i - 1].Gr * qpp[i - 1] + links[i - 1].Gr * (links[i - 1].Gr * links[i - 1].B * qp[i - 1] + links[i - 1].Cf * Math.Sign(qp[i - 1]));

            }

            // Returns the drive torques; ComputePower multiplies these same values by qp.
            return taucc;
        }

        public DenseVector power(DenseVector q, DenseVector qp, DenseVector qpp) {
			if (!this.CheckLicense()) {
				return (new DenseVector(6));
			}
			// Zero external force and moment at the tool, so the result covers only motion,
			// gravity and drive friction.
			return this.ComputePower(q, qp, qpp, DenseVector.Create(3, delegate(int c)
			{
				return 0.0;
			}), DenseVector.Create(3, delegate(int c)
			{
				return 0.0;
			}));
        }

        public DenseVector torque(DenseVector q, DenseVector qp, DenseVector qpp) {
			if (!this.CheckLicense()) {
				return (new DenseVector(6));
			}
			// Same zero tool load as power(); only the per-joint torque is returned.
			return this.ComputeTorque(q, qp, qpp, DenseVector.Create(3, delegate(int c)
			{
				return 0.0;
			}), DenseVector.Create(3, delegate(int c)
			{
				return 0.0;
			}));
        }

        /// <summary>
        /// Per-link kinetic energy 0.5*qp'*(m*Jv'*Jv + Jw'*R*I*R'*Jw)*qp, where R maps the link
        /// frame to the base. It reads the stored pose, so q must already be set by an earlier call.
        /// </summary>
        public DenseVector kinetic_energy(DenseVector qp) {
			if (!this.CheckLicense()) {
				return (new DenseVector(6));
			}
			// Only qp is stored; the Jacobians use the pose already held in base.q.
			this.qp = qp;
			DenseVector Ec = (new DenseVector(6));
			DenseMatrix[] Ji = (new DenseMatrix[6]);
			DenseMatrix[] Jvi = (new DenseMatrix[6]);
			DenseMatrix[] Jwi = (new DenseMatrix[6]);
			DenseMatrix[] Mi = (new DenseMatrix[6]);
			DenseMatrix[] Ri6x6 = (new DenseMatrix[6]);
			DenseVector mi = (new DenseVector(6));
			int i;
			for (i = 0; i<6; i++) {
				mi[i] = links[i].m;
				// jacobian(i) is this link's own 6x6 Jacobian; rows 0–2 give linear and rows 3–5
				// angular velocity.
				Ji[i] = jacobian(i);
				Mi[i] = (new DenseMatrix(6,6));
				// Only the lower-right block gets the inertia, so Mi acts only on the angular
				// part; mass is applied separately through Jvi.
				Mi[i].SetSubMatrix(3,3,3,3,links[i].I);
				if (i == 0) {
					Ri6x6[i] = DenseMatrix.CreateIdentity(6);
					Ri6x6[i].SetSubMatrix(3,3,3,3,links[i].R);
				}
				else {
					DenseMatrix Aux = DenseMatrix.CreateIdentity(6);
					Aux.SetSubMatrix(3,3,3,3,links[i].R);
					// Accumulates link rotations from the base out, in the same 3..5 block Mi
					// uses, so Ri6x6·Mi·Ri6x6ᵀ expresses the inertia in base axes.
					Ri6x6[i] = Ri6x6[i-1]*Aux;
				}

				Jvi[i] = (new DenseMatrix(6,6));
				Jwi[i] = (new DenseMatrix(6,6));
				for (int j = 0; j<6; j++)
				{
					for (int k = 0; k<6; k++)
					{
						// Splits the Jacobian into Jvi (linear rows) and Jwi (angular rows), zeros
						// elsewhere, so each product below picks up only its own part.
						if (j<3) {
							Jvi[i][j,k] = Ji[i][j,k];
						}
						else {
							Jwi[i][j,k] = Ji[i][j,k];
						}
					}
				}

				// qp*M*qp is a quadratic form returning a scalar, giving this link's kinetic
				// energy.
				Ec[i] = 0.5*(qp*(mi[i]*Jvi[i].Transpose()*Jvi[i] + Jwi[i].Transpose()*Ri6x6[i]*Mi[i]*Ri6x6[i].Transpose()*Jwi[i])*qp);

			}

			return Ec;
		}
	}
}
