/*
 * Solves dense linear systems by Gauss-Jordan elimination and linear programs by a two-phase
 * tableau simplex, both on 1-based double arrays changed in place. Each public method first calls
 * ReadLicense, which asks LicenseCheck and caches success in static fields shared by every
 * instance; the LicenseKey setter can fill that cache through LicenseValidator. SimplexRaw drives
 * simp1 to pick the entering column, simp3 to pick the leaving row and simp2 to pivot.
 */
using System;
using AlroVik;

namespace App.Splines
{
	internal class SimplexSolver : ILinearProgram
	{
		/// <summary>
		/// Product id passed to every license call; 5 for this solver.
		/// </summary>
		private static readonly int LicenseCodeId = 5;
		private static bool Init = false;
		private static string Key = "";
		private static string licenseKey = "";
		private License.LicenseCheck License = new License.LicenseCheck();


		private const int  SUBOPTIMAL=-1;
		private const int  INFEASIBLE=-2;
		private const int  UNBOUNDED= -3;
		private const int  DEGENERATE=-4;
		private const int  NUMFAILURE= -5;
		private const int  NOTDEFINED =-2;
		private const int  NOFEASIBLE =-3;


		private bool ReadLicense()
		{
			// Only success is cached; after a failure every call asks LicenseCheck again.
			if (Init == false)
			{
				Key = License.License(LicenseCodeId, licenseKey, Security.HardwareIdentifier.GetIdentifier(LicenseCodeId));
				if (Key != "") Init = true; else return false;
			} 
			return true;

		}

		public string LicenseKey
		{
			get
			{
				ReadLicense();
				return Key;
			}
			set
			{
				if (value == "") 
				{
                    Key = "";
                    Init = false;
				}
				else 
				{
					// On success licenseKey also receives the extracted key, which later
					// ReadLicense calls send to LicenseCheck; a rejected value leaves all state
					// unchanged.
					String s = LicenseValidator.DecryptAndValidate(LicenseCodeId, value, ref licenseKey);
					if (s != "") 
					{
						Key = s;
						Init = true;
					}
				}

			}
		}

		#region Member function

		public System.Int32 LinSolveRaw(System.Int32 n, ref System.Double[,] a, System.Int32 ma, ref System.Double[,] b)
		{
			//%***********************************************************************
			//%  solves   A * x = b   with Gauss-Jordan elimination (complete pivoting)
			//%***********************************************************************
			//%   n   : number of unknown variables
			//%   a(n,n) : matrix a is modified during solution !!!
			//%   b(n,mb) : right hand sides  b are replaced by solution x !! 
			//%***********************************************************************
			int col=1, row=1;
			// Without a license, -1 is returned before a or b is touched.
			if (ReadLicense() == false) return SUBOPTIMAL;
			int[] indxc =new int[n + 1]; 
			int[] indxr = new int[n+ 1]; 
			int[] ipiv = new int[n+ 1];

			for(int j = 1; j<=n; j++) ipiv[j]=0;


			// Each pass picks the largest remaining element among rows and columns not yet used as
			// pivots; ">=" lets a later tie win.
			for(int i =1; i<=n;i++) 
			{ 
				double big = 0.0; 
				for(int j =1; j<= n; j++) 
				{ 
					if(ipiv[j] != 1) 
					{
						for(int k = 1; k<=n; k++) 
						{
							if(ipiv[k] == 0) 
							{ 
								if(Math.Abs(a[j,k]) >= big) 
								{ 
									big = Math.Abs(a[j,k]); 
									row = j; 
									col = k; 
								} 
							} 
							else if(ipiv[k] >1) return INFEASIBLE;
						} 
					} 
				} 
				++(ipiv[col]); 
				if(row != col) 
				{ 
					for(int l = 1; l<= n; l++) 
					{
						double dum = a[row,l]; 
						a[row,l] = a[col,l]; 
						a[col,l] = dum; 
					}
					for(int l =1; l<=ma; l++) 
					{
						double dum = b[row,l]; 
						b[row,l] = b[col,l]; 
						b[col,l] = dum; 
					}
				} 

				indxr[i]=row; 
				indxc[i] = col; 

				// A zero pivot means the matrix is singular; -3 is returned with a and b partly
				// reduced.
				if(a[col, col]==0) return UNBOUNDED;

				double pivinv = 1.0/a[col,col]; 
				// Setting the pivot to 1 before scaling leaves 1/pivot in its place, building the
				// inverse inside a; n=1, a=[[2]], b=[[4]] ends with a=[[0.5]] and b=[[2]].
				a[col,col] = 1.0; 
				for(int l =1;l<=n;l++) a[col,l] *= pivinv; 
				for(int l =1;l<=ma; l++) b[col,l] *=pivinv; 
				for(int ll =1; ll<=n; ll++) 
					if(ll != col) 
					{
						double dum = a[ll,col];
						a[ll,col] = 0.0; 
						for(int l =1; l<=n; l++) a[ll,l] -= a[col,l]*dum; 
						for(int l =1; l<=ma; l++) b[ll,l] -= b[col,l] *dum; 
					} 
			} 

			// Columns are swapped back in reverse pivot order, leaving a as the inverse of the
			// input matrix.
			for(int l = n; l>=1; l--) 
			{
				if(indxr[l] != indxc[l])
					for(int k =1; k<=n; k++)
					{
						double dum = a[k,indxr[l]]; 
						a[k,indxr[l]] = a[k,indxc[l]]; 
						a[k, indxc[l]] =dum;
					}
			}
			indxr=null; indxc=null; ipiv=null;
			return 0;

		}

		/////////////////////////////////////////////////////////////////////////////
		public System.Int32 SimplexRaw(System.Int32 n, ref System.Double[,] A, System.Int32 m, System.Int32 m1, System.Int32 m2, System.Int32 m3, ref System.Double[] Xopt)
		{
			//%*********************************************************************
			//%  solves a linear program of the type
			//% 	A(1, 2:n+1) is the cost coefficient vector
			//%   A(2:m1+1, 1) is the RHS vector for <= type conditions
			//%   A(m1+2 : m1+m2+1, 1) is the rhs vector for >= type conditions.
			//%   A(m1+m2+2:m1+m2+m3+1, 1) is the rhs vector for = type conditions.
			//%   A(2:m1+1, 2:n+1) is the coefficient matrix for 
			//%        the <= constraints.
			//%   A(m1+2:m1+m2+1,2:n+1) is the coefficient matrix
			//%        for the => constraints
			//%   A(m1+m2+2:m+2, 2:n+1) is the coefficient matrix
			//%      for the = constraints.
			//*********************************************************************
			double q1 = 0.0, bmax = 0.0;
			// Beyond the layout above, A needs row m+2 as phase-one work space, and Xopt needs
			// indices 1 to n.
			int i, k, kk, kh, i1, nl1, nl2, isdual;
			int ip = 0, kp = 0;
			// izrov labels nonbasic columns and iposv basic rows; labels above n are slacks or
			// artificials, starting as n+i for row i. l1 and l2 list the columns and rows still
			// eligible to pivot.
			int[] l1, l2, indic, iposv, izrov;
			if (ReadLicense() == false) return SUBOPTIMAL;

			if (m != m1+m2+m3)
			{
				return DEGENERATE;
			}

			l1 = new int[n+2];
			l2 = new int[m+1];
			indic = new int[m+1];
			izrov = new int[n+1];
			iposv = new int[m+1];

			nl1 = n;
			for(k=1;k<=n;k++) l1[k] = izrov[k] = k;
			nl2 = m;
			for(i=1; i<=m; i++)
			{
				// A negative right-hand side returns -5, since the starting basis needs every one
				// to be zero or more.
				if (A[i+1,1] < 0.0) return NUMFAILURE;
				l2[i] = i;
				iposv[i] = n+i;
			}
			for (i= 1; i<= m2; i++) indic[i] = 1;
			isdual = 0;
			if(m2+m3 !=0) 
			{
				//begin artificial variables preparation !
				isdual=1;
				// Row m+2 becomes the negated sum of the >= and = rows, the phase-one objective;
				// one >= row with RHS 3 and coefficients 1, 2 gives -3, -1, -2.
				for(k=1; k<=n+1; k++)
				{
					q1 = 0.0; 
					for(i=m1+1; i<= m; i++) q1 += A[i+1,k];
					A[m+2,k] = -q1;
				}
				do 
				{
					bool pivotFound = false;
					simp1(ref A, m+1, ref l1, nl1, 0, ref kp, ref bmax);
					if((bmax <= Tolerance.Epsilon) && (A[m+2,1] < -Tolerance.Epsilon)) return NOFEASIBLE;
					// Phase one reached zero, so artificials still basic in = rows are pivoted out
					// on their largest-magnitude entry; with none left, the flagged >= rows are
					// negated and phase two starts.
					if((bmax <= Tolerance.Epsilon) && (A[m+2,1] <= Tolerance.Epsilon))
					{
						//The problem has an initial feasible solution, continue preparations.
						i1 = m1+m2+1;
						if(i1 <= m)
						{
							for(ip=i1; ip<= m; ip++)
							{
								if(iposv[ip] != ip+n) continue;
								simp1(ref A, ip, ref l1, nl1, 1, ref kp, ref bmax);
								if(bmax > 0.0)
								{
									pivotFound = true;
									break;
								}
							}
						}
						if (!pivotFound)
						{
							isdual=0;
							i1 -= 1;
							if (m1+1 <= i1) 
								for(i=m1+1; i <= i1; i++) 
									if (indic[i-m1] == 1) 
										for(k=1; k<= n+1; k++)
											A[i+1, k] = -A[i+1, k];
							break;
						}
					}

					if (!pivotFound)
					{
						simp3(ref A, n, ref l2, nl2, ref ip, kp, ref q1);
						if(ip == 0)
						{
							return NOFEASIBLE;
						}
					}
                
					simp2(ref A, m+1, n, ip, kp);
					// An artificial of an = row leaving the basis has its column dropped from l1
					// for good.
					if(iposv[ip] >= n+m1+m2+1)
					{
						for(k = 1; k<= nl1; k++) if(l1[k] == kp) break;
						--nl1;
						for(kk = k; kk<= nl1; kk++) l1[kk]=l1[kk+1];
						A[m+2, kp+1] += 1.0;
						for(i=1; i<=m+2; i++) A[i, kp+1] = -A[i, kp+1];
					}
					else if(iposv[ip] >= n+m1+1)
					{
						// A >= slack leaving the basis for the first time has its column
						// sign-flipped and its flag in indic cleared.
						kh = iposv[ip]-m1-n;
						if(indic[kh] != 0)
						{
							indic[kh]=0;
							A[m+2, kp+1] += 1.0;
							for(i=1; i<= m+2; i++) A[i, kp+1] = -A[i, kp+1];
						} 
					} 

					kk = izrov[kp];
					izrov[kp] = iposv[ip];
					iposv[ip] = kk;
				} while (isdual != 0);

			}
			for(;;)
			{
				// Phase two stops when no objective coefficient is positive; basic variables then
				// take their value from column 1 and all others are 0.
				simp1(ref A, 0, ref l1, nl1, 0, ref kp, ref bmax);
				if (bmax <= 0.0) 
				{
					for(i =1; i<=n; i++)
					{
						Xopt[i] =0.0;
						for(k =1; k<=m; k++)
							if(iposv[k] == i)
							{
								Xopt[i] = A[k+1, 1];
								break;
							}
					}
					return 0; //answer obtained !
				}
				simp3(ref A, n, ref l2, nl2, ref ip, kp, ref q1);
				if(ip == 0)
				{
					return INFEASIBLE;    //unbounded
				}
                
				simp2(ref A, m, n, ip, kp);
				kk = izrov[kp];
				izrov[kp] = iposv[ip];
				iposv[ip] = kk;
			}
		}

	    #endregion

		/// <summary>
		/// Chooses, among the first nll columns listed in ll, the one with the largest entry in row
		/// mm, or the largest magnitude when iabf is nonzero; the first of equal values wins.
		/// </summary>
		private void simp1(ref double[,] A, int mm, ref int[] ll, int nll, int iabf, ref int kp, ref double bmax)
		{
			// With no column left, as when the equality rows fix every variable, the maximum is 0.
			if (nll < 1)
			{
				bmax = 0.0;
				return;
			}
			kp = ll[1];
			bmax = A[mm+1, kp+1];
			for(int k = 2; k<=nll; k++)
			{
				double test;
				if(iabf == 0) test = A[mm+1, ll[k]+1] - bmax;
				else test = Math.Abs(A[mm+1, ll[k]+1]) - Math.Abs(bmax);
				if(test > 0.0)
				{
					bmax = A[mm+1, ll[k]+1];
					kp = ll[k];
				}
			}
		}

		/// <summary>
		/// Ratio test: among rows in l2 whose entry in column kp is below -Epsilon, picks the
		/// smallest -RHS/entry, breaking ties by the same ratio on later columns; ip stays 0 when
		/// no row qualifies.
		/// </summary>
		private void simp3(ref double[,] A, int n, ref int[] l2, int nl2, ref int ip, int kp, ref double q1)
		{
			int k, ii, i;
			double qp = 0.0, q0 = 0.0;
			ip = 0;
			for(i = 1; i<=nl2; i++)
			{
				if(A[l2[i]+1, kp+1] < -Tolerance.Epsilon)
				{
					q1 = -A[l2[i]+1, 1] / A[l2[i]+1, kp+1];
					ip = l2[i];
					for(i++; i<=nl2; i++)
					{
						ii = l2[i];
						if(A[ii+1, kp+1] < -Tolerance.Epsilon)
						{
							double q = -A[ii+1, 1] / A[ii+1, kp+1];
							if(q < q1)
							{
								ip = ii;
								q1 = q;
							}
							else if(q == q1)
							{
								for(k = 1; k<=n; k++)
								{
									qp = -A[ip+1, k+1] / A[ip+1, kp+1];
									q0 = -A[ii+1, k+1] / A[ii+1, kp+1];
									if(q0 != qp) break;
								}
								if(q0 < qp) ip = ii;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Exchanges basic row ip with nonbasic column kp over rows 0 to i1 and columns 0 to k1,
		/// stored one index higher: the pivot becomes its reciprocal, its column is scaled by it,
		/// its row by its negation, and every other entry is reduced accordingly.
		/// </summary>
		private void simp2(ref double[,] A, int i1, int k1, int ip, int kp)
		{
			int kk, ii;
			double piv = 1.0 / A[ip+1, kp+1];
			for(ii = 1; ii<=i1+1; ii++)
			{
				if(ii-1 != ip)
				{
					A[ii, kp+1] *= piv;
					for(kk = 1; kk<=k1+1; kk++)
						if(kk-1 != kp)
							A[ii, kk] -= A[ip+1, kk] * A[ii, kp+1];
				}
			}
			for(kk = 1; kk<=k1+1; kk++)
				if(kk-1 != kp) A[ip+1, kk] *= -piv;
			A[ip+1, kp+1] = piv;
		}

		internal static class Tolerance
		{
			public const double Epsilon = 1e-06;
		}

	}
}
