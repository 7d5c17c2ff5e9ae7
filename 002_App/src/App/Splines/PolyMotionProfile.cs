/*
 * Builds a one-dimensional motion profile over an interval from 0 to h out of boundary values,
 * then evaluates position, velocity, acceleration and jerk at a chosen time and finds their
 * extremes. DefineWithConstraints turns the boundary values into polynomial coefficients for
 * grades Poly1 to Poly11, or sets up a norm-function spline from the QuateTra library for the
 * shaped movement grades; DefineWithFactors goes the other way and reads boundary values back out
 * of coefficients the caller has set. Setting Time runs CalculateValues, which first redefines the
 * coefficients when auto_define is on and otherwise needs an earlier successful definition.
 * EvaluateMinMax and EvaluateExtrema differentiate the coefficient array and find interior
 * critical points with a companion-matrix eigenvalue root finder, caching the results for the
 * min/max properties. Those two methods and Integrate first pass a license check whose outcome is
 * kept in static fields shared by all instances.
 */
using System;
using Security;
using QuateTra; // ZenlaTiaModul Poly
using License; // ZenlaTiaModul Poly.Lib

namespace App.Splines {
  /// <summary>
  /// One instance holds one segment. Time, the Define methods and the Evaluate methods all read and
  /// overwrite the same private fields, so the results of one call depend on which calls ran before
  /// it on the same instance.
  /// </summary>
  internal class PolyMotionProfile : QuateTra.IPoly { // Methods of Poly
    /// <summary>
    /// Coefficients start at zero and auto_define starts on, so the first Time assignment fits the
    /// default grade Poly3 with h = 100 and deltaq = 100. With q1 = q2 = 0 that gives coeff[2] =
    /// 0.03 and coeff[3] = −0.0002, and a Time of 50 yields a position of 75 − 25 = 50.
    /// </summary>
    public PolyMotionProfile() {
      this.Factor = new double[CoefficientCount];
      for (int i = 0; i < CoefficientCount; i++) {
        this.Factor[i] = 0.0;
      }
      negMinMax = 0.0;
      posMinMax = 0.0;
      dwne = 0.0;
      dwpe = 0.0;
      ddwne = 0.0;
      ddwpe = 0.0;
      dddwne = 0.0;
      dddwpe = 0.0;
      useExtremas = false;
      autoCalc = true;
    }

    /// <summary>
    /// The grade selects the branch taken by DefineWithConstraints, CalculateValues and the extrema
    /// methods, and the extrema methods also cast it to int and use that number as the polynomial
    /// degree. Setting it recomputes nothing by itself.
    /// </summary>
    public PolyGrades Grade {
      get { return grade; }
      set { grade = value; }
    }
    /// <summary>
    /// Returns the live array, not a copy, so writing through the getter changes the profile
    /// directly; coeff[k] multiplies u^k. The methods index up to coeff[11] without checking the
    /// length, so a shorter array assigned here makes them raise IndexOutOfRangeException inside
    /// their try blocks and return false.
    /// </summary>
    public double[] Factor {
      get { return coeff; }
      set { coeff = value; }
    }
    /// <summary>
    /// A zero is ignored, so this setter can never make h, which the Poly branches divide by, equal
    /// to zero. Negative lengths are accepted; the extrema searches then test roots against the
    /// interval (h, 0) instead of (0, h).
    /// </summary>
    public double sX {
      get { return h; }
      set {
        if (value != 0.0) {
          h = value;
        }
      }
    }
    /// <summary>
    /// This is the position the fits reach at u = h. DefineWithFactors instead writes into it the
    /// position at the current Time.
    /// </summary>
    public double Displacement {
      get { return deltaq; }
      set { deltaq = value; }
    }
    /// <summary>
    /// Used as the first derivative at u = 0: the polynomial fits set coeff[1] to it. The spline
    /// grades compare it with EndValue to decide between a rising and a falling move, and Poly1 and
    /// DefineWithFactors overwrite it.
    /// </summary>
    public double StartValue {
      get { return q1; }
      set { q1 = value; }
    }
    /// <summary>
    /// Used as the first derivative at u = h. Poly1 and DefineWithFactors overwrite it.
    /// </summary>
    public double EndValue {
      get { return q2; }
      set { q2 = value; }
    }
    /// <summary>
    /// Used as the second derivative at u = 0 (coeff[2] = a1 / 2). Poly3, Poly1 and
    /// DefineWithFactors compute it as an output instead of reading it.
    /// </summary>
    public double aStart {
      get { return a1; }
      set { a1 = value; }
    }
    /// <summary>
    /// Used as the second derivative at u = h. Poly3, Poly1 and DefineWithFactors overwrite it.
    /// </summary>
    public double aEnd {
      get { return a2; }
      set { a2 = value; }
    }
    /// <summary>
    /// Used as the third derivative at u = 0 (coeff[3] = y1 / 6 in the unconstrained Poly7 to
    /// Poly11 fits). Poly5, Poly3, Poly1 and the constrained Poly7 fit compute it instead of
    /// reading it.
    /// </summary>
    public double StartCurvature {
      get { return y1; }
      set { y1 = value; }
    }
    /// <summary>
    /// Used as the third derivative at u = h. It is an input for the Poly9 and Poly11 fits and is
    /// recomputed by Poly5, Poly3, Poly1 and the constrained Poly7 fit.
    /// </summary>
    public double EndCurvature {
      get { return y2; }
      set { y2 = value; }
    }
    public double Time {
      get { return u; }
      set {
        u = value;
        // The bool result is dropped. If CalculateValues fails before writing anything, for
        // instance because auto_define is off and nothing has been defined yet, the outputs keep
        // their earlier values while u still takes the new time.
        this.CalculateValues();
      }
    }
    /// <summary>
    /// Position, Velocity, Acceleration and Jerk are written by CalculateValues. The constrained
    /// Poly7 fit also calls it at u = 0 and then u = h, so right after that fit these outputs hold
    /// the values at h until Time is set again.
    /// </summary>
    public double Position {
      get { return position; }
    }
    public double Velocity {
      get { return velocity; }
    }
    public double Acceleration {
      get { return acceleration; }
    }
    public double Jerk {
      get { return jerk; }
    }
    /// <summary>
    /// Smallest and largest position found by EvaluateMinMax over the interval, offset by coeff[0].
    /// Both stay 0 until it has run successfully.
    /// </summary>
    public double sMin {
      get { return negMinMax; }
    }
    public double sMax {
      get { return posMinMax; }
    }
    /// <summary>
    /// Extremes of the first derivative, written by EvaluateExtrema.
    /// </summary>
    public double MinSlope {
      get { return dwne; }
    }
    public double MaxSlope {
      get { return dwpe; }
    }
    /// <summary>
    /// Extremes of the second derivative, written by EvaluateExtrema. The constrained Poly7, Poly9
    /// and Poly11 fits compare their magnitudes to choose where to place extra conditions.
    /// </summary>
    public double MinCurvature {
      get { return ddwne; }
    }
    public double MaxCurvature {
      get { return ddwpe; }
    }
    /// <summary>
    /// When true, Poly7, Poly9 and Poly11 first fit the next lower grade, find where its second
    /// derivative has its largest magnitude, and add conditions at that point. The other grades do
    /// not read it.
    /// </summary>
    public bool UseConstraints {
      get { return useExtremas; }
      set { useExtremas = value; }
    }
    // Carried along with a spline's segments; the profile itself does not use it.
    public bool IsSymmetric { get; set; }
    /// <summary>
    /// Extremes of the third derivative, written by EvaluateExtrema.
    /// </summary>
    public double MinJerk {
      get { return dddwne; }
    }
    public double MaxJerk {
      get { return dddwpe; }
    }
    /// <summary>
    /// When true, CalculateValues, EvaluateMinMax, EvaluateExtrema and Integrate each call
    /// DefineWithConstraints first, which replaces coefficients set by hand. When false, they use
    /// the last definition and return false if none has succeeded yet.
    /// </summary>
    public bool auto_define {
      get { return autoCalc; }
      set { autoCalc = value; }
    }
    /// <summary>
    /// Reading runs the cached license lookup with code 4. When that yields a non-empty code, the
    /// getter also stores it as the second license and marks that license as satisfied. Because
    /// these fields are static, the change applies to every instance.
    /// </summary>
    public string LicenseKey { // resultCodePoly
      get {
        this.CheckLicense();
        if (resultCodePoly != Messages.EmptyCode()) {
          resultCodePolyDrv = resultCodePoly;
          resultCodePolyDrvOk = true;
        }
        return resultCodePoly;
      }
      // Assigning the empty code clears the first license state. Any other value goes to
      // LicenseValidator with code 4; a non-empty result sets both license states, and a rejected
      // value leaves the earlier state as it was.
      set {
        if (value == Messages.EmptyCode()) {
          resultCodePoly = Messages.EmptyCode();
          resultCodePolyOk = false;
        }
        else {
          string text = LicenseValidator.DecryptAndValidate(4, value, ref claPoly);
          if (text != Messages.EmptyCode()) {
            resultCodePoly = text;
            resultCodePolyOk = true;
            resultCodePolyDrv = text;
            resultCodePolyDrvOk = true;
          }
        }
      }
    }
    /// <summary>
    /// Reading runs the cached lookup for the second license, code 9, and returns its stored code,
    /// which may be the empty code.
    /// </summary>
    public string Identifier { // resultCodePolyDrv
      get {
        this.CheckLicenseDrv();
        return resultCodePolyDrv;
      }
      // Same pattern as LicenseKey but with code 9. A non-empty result sets only the second
      // license state.
      set {
        if (value == Messages.EmptyCode()) {
          resultCodePolyDrv = Messages.EmptyCode();
          resultCodePolyDrvOk = false;
        }
        else {
          string text = LicenseValidator.DecryptAndValidate(9, value, ref claPoly);
          if (text != Messages.EmptyCode()) {
            resultCodePolyDrv = text;
            resultCodePolyDrvOk = true;
          }
        }
      }
    }

    /// <summary>
    /// Calls licenseCheck with code 4 and the identifier from HardwareIdentifier.GetIdentifier(4)
    /// only while the static flag is unset. After the first non-empty result the flag stays set,
    /// and later calls return true without another lookup.
    /// </summary>
    private bool CheckLicense() {
      if (!resultCodePolyOk) {
        resultCodePoly = this.licenseCheck.License(4, claPoly, HardwareIdentifier.GetIdentifier(4));
        if (resultCodePoly == Messages.EmptyCode()) {
          return false;
        }
        resultCodePolyOk = true;
        return true;
      }
      return true;
    }

    /// <summary>
    /// Same caching as CheckLicense for code 9, reading claPolyDrv.
    /// </summary>
    private bool CheckLicenseDrv() {
      if (!resultCodePolyDrvOk) {
        resultCodePolyDrv = this.licenseCheck.License(9, claPolyDrv, HardwareIdentifier.GetIdentifier(9));
        if (resultCodePolyDrv == Messages.EmptyCode()) {
          return false;
        }
        resultCodePolyDrvOk = true;
        return true;
      }
      return true;
    }



    // Evaluate coefficients
    public bool DefineWithConstraints() { // define the polynomial coefficients with constraints
      // Turns the boundary values into coefficients for the current grade and sets isCalculated.
      // On any exception, including the one thrown for a grade with no branch, it returns false
      // and leaves isCalculated as it was, while coefficients already written stay in place.
      try {
        // --- Linear movements
        if ((this.grade == PolyGrades.Poly9a)
         || (this.grade == PolyGrades.Poly11a)
         || (this.grade == PolyGrades.Linear)
         || (this.grade == PolyGrades.ModSin)
         || (this.grade == PolyGrades.ModTrapez)
         || (this.grade == PolyGrades.a_Optimized)
         || (this.grade == PolyGrades.P_Optimized)
         || (this.grade == PolyGrades.e_Optimized)
         || (this.grade == PolyGrades.S_Curving)
         || (this.grade == PolyGrades.Sinus)
         ) {
          // A new spline object is created on each call, so ramp settings from an earlier
          // definition do not carry over.
          this.spline = QuateTra.Spline1DFactory.CreateObject();
          //
          if (this.grade == PolyGrades.Poly9a) {
            // Each shaped grade maps to the MovementType of the same name; the outer condition has
            // already limited the grade to these ten.
            this.spline.MovementType = MovementTypes.Poly9a;
          }
          else if (this.grade == PolyGrades.Poly11a) {
            this.spline.MovementType = MovementTypes.Poly11a;
          }
          else if (this.grade == PolyGrades.Linear) {
            this.spline.MovementType = MovementTypes.Linear;
          }
          else if (this.grade == PolyGrades.ModSin) {
            this.spline.MovementType = MovementTypes.ModSin;
          }
          else if (this.grade == PolyGrades.ModTrapez) {
            this.spline.MovementType = MovementTypes.ModTrapez;
          }
          else if (this.grade == PolyGrades.a_Optimized) {
            this.spline.MovementType = MovementTypes.a_Optimized;
          }
          else if (this.grade == PolyGrades.P_Optimized) {
            this.spline.MovementType = MovementTypes.P_Optimized;
          }
          else if (this.grade == PolyGrades.e_Optimized) {
            this.spline.MovementType = MovementTypes.e_Optimized;
          }
          else if (this.grade == PolyGrades.S_Curving) {
            this.spline.MovementType = MovementTypes.S_Curving;
          }
          else if (this.grade == PolyGrades.Sinus) {
            this.spline.MovementType = MovementTypes.Sinus;
          }
          // The norm function is sampled at the middle of its normalized range. NormFunHalf
          // receives four values, which CalculateValues scales as position, velocity, acceleration
          // and jerk; index 1 is kept as g1.
          this.spline.CalculateNormFunction();
          double[] NormFunHalf = new double[4];
          // Both ramps are set to 0.5 so the midpoint sample sees the full-ramp shape. They also
          // keep 0.5 if the ramp formula below is skipped.
          this.spline.StartRamp = 0.5; this.spline.StopRamp = 0.5;
          this.spline.EvaluateNormFunction(0.5, ref NormFunHalf);
          g1 = NormFunHalf[1]; // = max. velocity factor
          //
          if (this.q2 >= this.q1) {
            // dq is twice the displacement left after removing the lower end velocity times h.
            // With deltaq = 100, h = 100, q1 = 0 and q2 = 2, dq = (100 − 0 · 100) · 2 = 200; with
            // q1 = 2 and q2 = 0 the falling branch uses q2 and also gives 200.
            dq = (this.deltaq - this.q1 * this.h) * 2;
          }
          else {
            dq = (this.deltaq - this.q2 * this.h) * 2;
          }
          // If dq is zero, because the base velocity already covers the displacement, or if v1 is
          // zero because the end velocities are equal, the ramp formula is skipped and the ramps
          // stay at 0.5.
          if (this.dq != 0.0) {
            // v1 compares the velocity change with the mean extra velocity dq / 2 / h. Continuing
            // the example, 2 / (200 / 2 / 100) = 2.
            v1 = (Math.Abs(this.q2 - this.q1)) / (Math.Abs(this.dq) / 2 / this.h);
            if (this.v1 != 0.0) {
              //TA=TV (0->StopRamp)
              this.spline.StartRamp = (this.g1 / this.v1 - this.g1) / (-this.g1 * 2 + 2);
            }
          }
          // If g1 were 1.5 with v1 = 2, the formula above would give (0.75 − 1.5) / (−3 + 2) =
          // 0.75, which these two lines clamp to 0.5. Results below 0.001, negative ones included,
          // become 0.001.
          this.spline.StartRamp = Math.Max(0.001, this.spline.StartRamp); // we need at least a small ramp
          this.spline.StartRamp = Math.Min(0.5, this.spline.StartRamp); // we need a ramping phase
          // Both ramps take the same clamped value, so a single ramp length is derived from the
          // velocities.
          this.spline.StopRamp = this.spline.StartRamp;
        }

        // --- 11th grade polynomial for a quiet start
        else if (this.grade == PolyGrades.Poly11) {
          // powers of trajektory length
          this.ll2 = this.h * this.h;
          this.ll3 = this.ll2 * this.h;
          this.ll4 = this.ll3 * this.h;
          this.ll5 = this.ll4 * this.h;
          this.ll6 = this.ll5 * this.h;
          this.ll7 = this.ll6 * this.h;
          this.ll8 = this.ll7 * this.h;
          this.ll9 = this.ll8 * this.h;
          this.ll10 = this.ll9 * this.h;
          this.ll11 = this.ll10 * this.h;
          // The constrained Poly11 path fits an unconstrained Poly9, locates its second-derivative
          // extreme, and then solves a twelve-condition system. useExtremas is cleared before the
          // nested call so that the call takes the closed-form Poly9 path instead of recursing.
          // autoCalc is cleared so that EvaluateExtrema reads those Poly9 coefficients through
          // isCalculated instead of defining them again.
          if (this.useExtremas) {
            this.grade = PolyGrades.Poly9;
            this.useExtremas = false;
            bool oldAutoCalc;
            oldAutoCalc = this.autoCalc;
            this.autoCalc = false;
            this.DefineWithConstraints();
            this.EvaluateExtrema();
            this.autoCalc = oldAutoCalc;
            // Grade and flag are restored so that the solve below and later calls see Poly11
            // again.
            this.grade = PolyGrades.Poly11;
            this.useExtremas = true;
            //
            double ex = this.go;
            //
            if (Math.Abs(this.ddwne) > Math.Abs(this.ddwpe)) {
              // ex becomes the location, gu or go as last written by EvaluateExtrema, of whichever
              // second-derivative extreme has the larger magnitude. On a tie, go is kept. For
              // example, ddwne = −3 and ddwpe = 2 give ex = gu.
              ex = this.gu;
            }
            //
            const int MaxGrade = 11;
            // The conditions sit at indices 1 to 12 of these arrays, and index 0 is left at its
            // default.
            double[] x_C = new double[MaxGrade + 2];
            int[] deriv = new int[MaxGrade + 2];
            double[] y_C = new double[MaxGrade + 2];
            // Read together by index, the arrays list a derivative order, a location and a value.
            // They give position 0 at 0 and deltaq at h; first derivatives q1 and q2; second
            // derivatives a1 and a2; third derivatives y1 and y2; a zero fourth derivative at both
            // ends; and a zero third and fourth derivative at ex. That makes twelve conditions for
            // the twelve coefficients of degree 0 to 11.
            deriv[1] = 0; deriv[2] = 0;
            deriv[3] = 1; deriv[4] = 1;
            deriv[5] = 2; deriv[6] = 2;
            deriv[7] = 3; deriv[8] = 3;
            deriv[9] = 4; deriv[10] = 4;
            deriv[11] = 3; deriv[12] = 4;
            //
            x_C[1] = 0.0; x_C[2] = this.h;
            x_C[3] = 0.0; x_C[4] = this.h;
            x_C[5] = 0.0; x_C[6] = this.h;
            x_C[7] = 0.0; x_C[8] = this.h;
            x_C[9] = 0.0; x_C[10] = this.h;
            x_C[11] = ex; x_C[12] = ex;
            //
            y_C[1] = 0.0; y_C[2] = this.deltaq;
            y_C[3] = this.q1; y_C[4] = this.q2;
            y_C[5] = this.a1; y_C[6] = this.a2;
            y_C[7] = this.y1; y_C[8] = this.y2;
            y_C[9] = 0.0; y_C[10] = 0.0;
            y_C[11] = 0.0; y_C[12] = 0.0;
            //
            ISpline1D SP1D = QuateTra.Spline1DFactory.CreateObject();
            SP1D.CalculatePolyRaw(MaxGrade, ref x_C, ref deriv, ref y_C, ref this.coeff);
          }
          else {
            // coeff[1] to coeff[3] take the start derivatives directly (P′(0) = coeff[1], P″(0) =
            // 2·coeff[2], P‴(0) = 6·coeff[3]), and the zero coeff[4] and coeff[5] make the fourth
            // and fifth derivatives vanish at 0. For h = 1 and deltaq = 1 with all other inputs
            // zero, coeff[6] to coeff[11] come out as 462, −1980, 3465, −3080, 1386 and −252.
            // These sum to 1 and give zero fourth and fifth derivatives at u = 1.
            this.coeff[1] = this.q1;
            this.coeff[2] = this.a1 / 2;
            this.coeff[3] = this.y1 / 6;
            this.coeff[4] = 0.0;
            this.coeff[5] = 0.0;
            this.coeff[6] = -7.0
             *
             (27.0 * ll2 * this.a1 - 198.0 * this.deltaq + 108.0
             * this.q1 * this.h + 4.0 * ll3 * this.y1
             + 2.0 * ll3 * this.y2 - 18.0 * ll2 * this.a2
             + 90.0 * h * this.q2) / (3.0 * this.ll6);
            this.coeff[7] = (252.0 * ll2 * this.a1 - 1980.0 * this.deltaq
             + 1050.0 * this.q1 * h + 35.0 * ll3
             * this.y1 + 22.0 * ll3 * this.y2 -
             192.0 * ll2 * this.a2 + 930.0 * this.h * this.q2)
             / this.ll7;
            this.coeff[8] = -(112.0 * ll3 * this.y1 + 3600.0 *
             this.q1 * h - 6930.0 * this.deltaq + 840.0 *
             ll2 * this.a1 + 83.0 * ll3 * this.y2 - 705.0 * ll2 *
             this.a2 + 3330.0 * this.h * this.q2) / (2.0 * this.ll8);
            this.coeff[9] = 5.0 * (56.0 * ll3 * this.y1 + 1890.0 * this.q1 * this.h -
             3696.0 * this.deltaq + 432.0 * ll2 * this.a1 + 47.0 * ll3 * this.y2 -
             390.0 * ll2 * this.a2 + 1806.0 * this.h * this.q2) /
             (6.0 * this.ll9);
            this.coeff[10] = -(40.0 * ll3 * this.y1 + 1400.0 *
             this.q1 * h - 2772.0 * this.deltaq + 315.0 *
             ll2 * this.a1 + 37.0 * ll3 * this.y2 - 301.0 * ll2 *
             this.a2 + 1372.0 * this.h * this.q2) / (2.0 * this.ll10);
            this.coeff[11] = 7.0 * (ll3 * this.y1 + 36.0 *
             this.q1 * h - 72.0 * this.deltaq + 8.0 *
             ll2 * this.a1 + ll3 * this.y2 - 8.0 * ll2 *
             this.a2 + 36.0 * this.h * this.q2) / (2.0 * this.ll11);
          }
        }

        // --- 9th grade polynomial for a quiet start
        else if (this.grade == PolyGrades.Poly9) {
          // powers of trajektory length
          this.ll2 = this.h * this.h;
          this.ll3 = this.ll2 * this.h;
          this.ll4 = this.ll3 * this.h;
          this.ll5 = this.ll4 * this.h;
          this.ll6 = this.ll5 * this.h;
          this.ll7 = this.ll6 * this.h;
          this.ll8 = this.ll7 * this.h;
          this.ll9 = this.ll8 * this.h;
          // Same scheme as the constrained Poly11 fit, one grade lower: the nested unconstrained
          // fit is Poly7, and ten conditions are solved.
          if (this.useExtremas) {
            this.grade = PolyGrades.Poly7;
            this.useExtremas = false;
            bool oldAutoCalc;
            oldAutoCalc = this.autoCalc;
            this.autoCalc = false;
            this.DefineWithConstraints();
            this.EvaluateExtrema();
            this.autoCalc = oldAutoCalc;
            this.grade = PolyGrades.Poly9;
            this.useExtremas = true;
            //
            double ex = this.go;
            //
            if (Math.Abs(this.ddwne) > Math.Abs(this.ddwpe)) {
              ex = this.gu;
            }
            //
            const int MaxGrade = 9;
            double[] x_C = new double[MaxGrade + 2];
            int[] deriv = new int[MaxGrade + 2];
            double[] y_C = new double[MaxGrade + 2];
            // The ten conditions are position 0 and deltaq, and first, second and third
            // derivatives at both ends, plus a zero third and fourth derivative at ex. Unlike the
            // closed-form Poly9 fit, no fourth derivative is set at the ends.
            deriv[1] = 0; deriv[2] = 0;
            deriv[3] = 1; deriv[4] = 1;
            deriv[5] = 2; deriv[6] = 2;
            deriv[7] = 3; deriv[8] = 3;
            deriv[9] = 3; deriv[10] = 4;
            //
            x_C[1] = 0.0; x_C[2] = this.h;
            x_C[3] = 0.0; x_C[4] = this.h;
            x_C[5] = 0.0; x_C[6] = this.h;
            x_C[7] = 0.0; x_C[8] = this.h;
            x_C[9] = ex; x_C[10] = ex;
            //
            y_C[1] = 0.0; y_C[2] = this.deltaq;
            y_C[3] = this.q1; y_C[4] = this.q2;
            y_C[5] = this.a1; y_C[6] = this.a2;
            y_C[7] = this.y1; y_C[8] = this.y2;
            y_C[9] = 0.0; y_C[10] = 0.0;
            //
            ISpline1D SP1D = QuateTra.Spline1DFactory.CreateObject();
            SP1D.CalculatePolyRaw(MaxGrade, ref x_C, ref deriv, ref y_C, ref this.coeff);
          }
          else {
            // The start terms are as in Poly11, with coeff[4] = 0. For h = 1 and deltaq = 1 with
            // all other inputs zero, coeff[5] to coeff[9] are 126, −420, 540, −315 and 70. These
            // sum to 1, and the first through fourth derivatives are all zero at u = 1.
            this.coeff[1] = this.q1;
            this.coeff[2] = this.a1 / 2;
            this.coeff[3] = this.y1 / 6;
            this.coeff[4] = 0.0;
            this.coeff[5] = -(35.0 * ll2 * this.a1 - 252.0 * this.deltaq + 140.0 * this.q1 *
             this.h + 5.0 * ll3 * this.y1 + 2.0 * ll3 * this.y2 - 21.0 * ll2 * this.a2 +
             112.0 * this.h * this.q2) / (2.0 * this.ll5);
            this.coeff[6] = (40.0 * ll3 * this.y1 + 1344.0 *
             this.q1 * h - 2520.0 * this.deltaq + 315.0 *
             ll2 * this.a1 + 23.0 * ll3 * this.y2 - 231.0 * ll2 *
             this.a2 + 1176.0 * this.h * this.q2) / (6.0 * this.ll6);
            this.coeff[7] = -(15.0 * ll3 * this.y1 + 560.0 *
             this.q1 * h - 1080.0 * this.deltaq + 126.0 *
             ll2 * this.a1 + 11.0 * ll3 * this.y2 - 106.0 * ll2 *
             this.a2 + 520.0 * this.h * this.q2) / (2.0 * this.ll7);
            this.coeff[8] = (8.0 * ll3 * this.y1 + 320.0 * this.q1 *
             h - 630.0 * this.deltaq + 70.0 * ll2 * this.a1 + 7.0 *
             ll3 * this.y2 - 65.0 * ll2 * this.a2 + 310.0 * this.h * this.q2)
             / (2.0 * this.ll8);
            this.coeff[9] = -5.0 * (ll3 * this.y1 + 42.0 *
             this.q1 * h - 84.0 * this.deltaq + 9.0 *
             ll2 * this.a1 + ll3 * this.y2 - 9.0 * ll2 *
             this.a2 + 42.0 * this.h * this.q2) / (6.0 * this.ll9);
            this.coeff[10] = 0.0;
            this.coeff[11] = 0.0;
          }
        }

        // --- 7th grade polynomial for a quiet start
        else if (this.grade == PolyGrades.Poly7) {
          // powers of trajektory length
          this.ll2 = this.h * this.h;
          this.ll3 = this.ll2 * this.h;
          this.ll4 = this.ll3 * this.h;
          this.ll5 = this.ll4 * this.h;
          this.ll6 = this.ll5 * this.h;
          this.ll7 = this.ll6 * this.h;
          this.ll8 = this.ll7 * this.h;
          // The nested fit here is an unconstrained Poly5. autoCalc is restored only after the
          // jerk update below, so the CalculateValues calls there evaluate these new coefficients
          // instead of redefining them.
          if (this.useExtremas) {
            this.grade = PolyGrades.Poly5;
            this.useExtremas = false;
            bool oldAutoCalc;
            oldAutoCalc = this.autoCalc;
            this.autoCalc = false;
            this.DefineWithConstraints();
            this.EvaluateExtrema();
            this.grade = PolyGrades.Poly7;
            this.useExtremas = true;
            //
            double ex = this.go;
            //
            if (Math.Abs(this.ddwne) > Math.Abs(this.ddwpe)) {
              ex = this.gu;
            }
            //
            if (this.a1 == 0.0 && this.a2 == 0.0) {
              double ex2 = ex * ex;
              double ex3 = ex2 * ex;
              double ex4 = ex3 * ex;
              double ex5 = ex4 * ex;
              double ex6 = ex5 * ex;
              double T1_14 = -525.0 * this.h * ex5 + 615.0 * this.ll2 * ex4
               - 15.0 * ex * this.ll5 + 105.0 * ex2 * this.ll4 + this.ll6 +
               175.0 * ex6 - 355.0 * ex3 * this.ll3;
              this.coeff[1] = this.q1;
              this.coeff[2] = 0.0;
              this.coeff[3] = -5.0 * ex2 / this.ll3 * (840.0 * ex3 * this.h * this.deltaq
                + 210.0 * ex4 * this.q1 * this.h - 350.0 * ex4 * this.deltaq
                + 30.0 * this.ll5 * this.q1 - 42.0 * this.ll4 * this.deltaq + 12.0 * this.ll5 * this.q2
                - 525.0 * ex3 * this.ll2 * this.q1 - 735.0 * ex2 * this.ll2 * this.deltaq
                + 480.0 * ex2 * this.ll3 * this.q1 - 192.0 * ex * this.ll4 * this.q1
                + 280.0 * ex * this.ll3 * this.deltaq + 255.0 * ex2 * this.ll3 * this.q2
                - 88.0 * ex * this.ll4 * this.q2 - 315.0 * ex3 * this.ll2 * this.q2
                + 140.0 * ex4 * this.h * this.q2) / T1_14;
              this.coeff[4] = 5.0 * ex / this.ll4 * (-420.0 * ex3 * this.ll2 * this.deltaq
                - 525.0 * ex4 * this.ll2 * this.q1 + 945.0 * ex4 * this.h * this.deltaq
                + 280.0 * ex5 * this.q1 * this.h - 525.0 * ex5 * this.deltaq
                + 15.0 * this.ll6 * this.q1 - 21.0 * this.ll5 * this.deltaq + 6.0 * this.ll6 * this.q2
                + 240.0 * ex3 * this.ll3 * this.q1 - 105.0 * ex2 * this.ll3 * this.deltaq
                + 70.0 * ex2 * this.ll4 * this.q1 - 72.0 * ex * this.ll5 * this.q1
                + 105.0 * ex * this.ll4 * this.deltaq + 35.0 * ex2 * this.ll4 * this.q2
                - 33.0 * ex * this.ll5 * this.q2 + 180.0 * ex3 * this.ll3 * this.q2
                - 420.0 * ex4 * this.ll2 * this.q2 + 245.0 * ex5 * this.h * this.q2) / T1_14;
              this.coeff[5] = -3.0 * (175.0 * this.h * ex6 * this.q2 - 350.0 * ex6 * this.deltaq
                + 175.0 * ex6 * this.q1 * this.h + 945.0 * this.ll2 * ex4 * this.deltaq
                - 420.0 * this.ll3 * ex4 * this.q2 - 525.0 * this.ll3 * ex4 * this.q1
                - 840.0 * this.ll3 * ex3 * this.deltaq + 345.0 * this.ll4 * ex3 * this.q2
                + 495.0 * this.ll4 * ex3 * this.q1 - 75.0 * this.ll5 * ex2 * this.q2
                - 135.0 * this.ll5 * ex2 * this.q1 + 210.0 * this.ll4 * ex2 * this.deltaq
                + 5.0 * this.ll7 * this.q1 + 2.0 * this.ll7 * this.q2 - 7.0 * this.ll6 * this.deltaq)
                / this.ll5 / T1_14;
              this.coeff[6] = (525.0 * ex5 * this.h * this.q2 - 1050.0 * ex5 * this.deltaq
                + 525.0 * ex5 * this.q1 * this.h - 840.0 * ex4 * this.ll2 * this.q1
                - 735.0 * ex4 * this.ll2 * this.q2 + 1575.0 * ex4 * this.h * this.deltaq
                - 350.0 * ex3 * this.ll2 * this.deltaq + 140.0 * ex3 * this.ll3 * this.q2
                + 210.0 * ex3 * this.ll3 * this.q1 + 240.0 * ex2 * this.ll4 * this.q1
                - 420.0 * ex2 * this.ll3 * this.deltaq + 180.0 * ex2 * this.ll4 * this.q2
                - 75.0 * ex * this.ll5 * this.q2 - 135.0 * ex * this.ll5 * this.q1
                + 210.0 * ex * this.ll4 * this.deltaq - 35.0 * this.ll5 * this.deltaq
                + 11.0 * this.ll6 * this.q2 + 24.0 * this.ll6 * this.q1) / this.ll5 / T1_14;
              this.coeff[7] = -5.0 * (30.0 * ex4 * this.q1 * this.h - 64.0 * ex3 * this.ll2 * this.q1
                - 60.0 * ex4 * this.deltaq + 30.0 * ex4 * this.h * this.q2
                + 2.0 * this.ll5 * this.q1 + 24.0 * ex * this.ll3 * this.deltaq
                - 56.0 * ex3 * this.ll2 * this.q2 + 120.0 * ex3 * this.h * this.deltaq
                + 48.0 * ex2 * this.ll3 * this.q1 + 36.0 * ex2 * this.ll3 * this.q2
                - 84.0 * ex2 * this.ll2 * this.deltaq - 9.0 * ex * this.ll4 * this.q2
                - 15.0 * ex * this.ll4 * this.q1 - 3.0 * this.ll4 * this.deltaq
                + this.ll5 * this.q2) / this.ll5 / T1_14;
              this.coeff[8] = 0.0;
              this.coeff[9] = 0.0;
              this.coeff[10] = 0.0;
              this.coeff[11] = 0.0;
            }
            else {
              double ex2 = ex * ex;
              double ex3 = ex2 * ex;
              double ex4 = ex3 * ex;
              double ex5 = ex4 * ex;
              double ex6 = ex5 * ex;
              double f = this.ll6 - 15.0 * ex * this.ll5 + 105.0 * ex2 * this.ll4 - 355.0 * this.ll3 * ex3 +
                175.0 * ex6 - 525.0 * this.h * ex5 + 615.0 * ex4 * this.ll2;
              this.coeff[1] = this.q1;
              this.coeff[2] = this.a1 / 2.0;
              this.coeff[3] = 2.5 * ex2 * (-276.0 * ex2 * this.ll4 * this.a1 - 105.0 * ex4 * this.ll2 * this.a1
                - 560.0 * ex * this.ll3 * this.deltaq - 960.0 * ex2 * this.ll3 * this.q1
                - 420.0 * ex4 * this.q1 * this.h + 384.0 * ex * this.ll4 * this.q1
                + 1050.0 * ex3 * this.ll2 * this.q1 + 630.0 * ex3 * this.ll2 * this.q2
                + 35.0 * ex4 * this.ll2 * this.a2 - 510.0 * ex2 * this.ll3 * this.q2
                + 120.0 * ex * this.ll5 * this.a1 + 1470.0 * ex2 * this.ll2 * this.deltaq
                - 70.0 * ex3 * this.ll3 * this.a2 - 16.0 * ex * this.ll5 * this.a2
                + 176.0 * ex * this.ll4 * this.q2 + 280.0 * ex3 * this.ll3 * this.a1
                + 51.0 * ex2 * this.ll4 * this.a2 - 1680.0 * ex3 * this.h * this.deltaq
                - 280.0 * ex4 * this.h * this.q2 + 700.0 * ex4 * this.deltaq
                - 60.0 * this.ll5 * this.q1 - 24.0 * this.ll5 * this.q2 + 2.0 * this.ll6 * this.a2
                - 20.0 * this.ll6 * this.a1 + 84.0 * this.ll4 * this.deltaq) / this.ll3 / f;
              this.coeff[4] = 2.5 * ex * (6.0 * ex * this.ll6 * this.a2 + 105.0 * ex5 * this.ll2 * this.a1
                + 490.0 * ex5 * this.h * this.q2 - 66.0 * ex * this.ll5 * this.q2
                - 40.0 * ex3 * this.ll4 * this.a2 + 140.0 * ex2 * this.ll4 * this.q1
                - 7.0 * ex2 * this.ll5 * this.a2 + 70.0 * ex2 * this.ll4 * this.q2
                + 1890.0 * ex4 * this.h * this.deltaq - 210.0 * ex2 * this.ll3 * this.deltaq
                + 210.0 * ex * this.ll4 * this.deltaq + 105.0 * ex4 * this.ll3 * this.a2
                + 560.0 * ex5 * this.q1 * this.h + 360.0 * ex3 * this.ll3 * this.q2
                - 840.0 * ex3 * this.ll2 * this.deltaq + 480.0 * ex3 * this.ll3 * this.q1
                - 70.0 * ex5 * this.ll2 * this.a2 + 42.0 * ex2 * this.ll5 * this.a1
                + 100.0 * ex3 * this.ll4 * this.a1 - 144.0 * ex * this.ll5 * this.q1
                - 1050.0 * ex4 * this.ll2 * this.q1 - 210.0 * ex4 * this.ll3 * this.a1
                - 840.0 * ex4 * this.ll2 * this.q2 - 45.0 * ex * this.ll6 * this.a1
                + 30.0 * this.ll6 * this.q1 + 10.0 * this.ll7 * this.a1 - 1.0 * this.ll7 * this.a2
                + 12.0 * this.ll6 * this.q2 - 1050.0 * ex5 * this.deltaq
                - 42.0 * this.ll5 * this.deltaq) / this.ll4 / f;
              this.coeff[5] = -0.5 * (1050.0 * this.h * ex6 * this.q2 - 2520.0 * this.ll3 * ex4 * this.q2
                + 2070.0 * this.ll4 * ex3 * this.q2 + 315.0 * ex4 * this.ll4 * this.a2
                - 630.0 * ex4 * this.ll4 * this.a1 + 5670.0 * ex4 * this.ll2 * this.deltaq
                - 3150.0 * ex4 * this.ll3 * this.q1 - 175.0 * ex6 * this.ll2 * this.a2
                + 1050.0 * ex6 * this.q1 * this.h + 175.0 * ex6 * this.ll2 * this.a1
                - 5040.0 * this.ll3 * ex3 * this.deltaq - 230.0 * this.ll5 * ex3 * this.a2
                + 1260.0 * ex2 * this.ll4 * this.deltaq - 450.0 * ex2 * this.ll5 * this.q2
                + 680.0 * this.ll5 * ex3 * this.a1 + 2970.0 * this.ll4 * ex3 * this.q1
                + 45.0 * ex2 * this.ll6 * this.a2 - 810.0 * ex2 * this.ll5 * this.q1
                - 2100.0 * ex6 * this.deltaq - 225.0 * ex2 * this.ll6 * this.a1
                + 30.0 * this.ll7 * this.q1 - 42.0 * this.ll6 * this.deltaq
                - 1.0 * this.ll8 * this.a2 + 10.0 * this.ll8 * this.a1
                + 12.0 * this.ll7 * this.q2) / this.ll5 / f;
              this.coeff[6] = 0.5 * (15.0 * ex * this.ll6 * this.a2 + 175.0 * ex5 * this.ll2 * this.a1
                + 1050.0 * ex5 * this.h * this.q2 - 150.0 * ex * this.ll5 * this.q2
                - 35.0 * ex3 * this.ll4 * this.a2 + 480.0 * ex2 * this.ll4 * this.q1
                - 40.0 * ex2 * this.ll5 * this.a2 + 360.0 * ex2 * this.ll4 * this.q2
                + 3150.0 * ex4 * this.h * this.deltaq - 840.0 * ex2 * this.ll3 * this.deltaq
                + 420.0 * ex * this.ll4 * this.deltaq + 210.0 * ex4 * this.ll3 * this.a2
                + 1050.0 * ex5 * this.q1 * this.h + 280.0 * ex3 * this.ll3 * this.q2
                - 700.0 * ex3 * this.ll2 * this.deltaq + 420.0 * ex3 * this.ll3 * this.q1
                - 175.0 * ex5 * this.ll2 * this.a2 + 100.0 * ex2 * this.ll5 * this.a1
                + 105.0 * ex3 * this.ll4 * this.a1 - 270.0 * ex * this.ll5 * this.q1
                - 1680.0 * ex4 * this.ll2 * this.q1 - 315.0 * ex4 * this.ll3 * this.a1
                - 1470.0 * ex4 * this.ll2 * this.q2 - 75.0 * ex * this.ll6 * this.a1
                + 48.0 * this.ll6 * this.q1 + 15.0 * this.ll7 * this.a1 - 2.0 * this.ll7 * this.a2
                + 22.0 * this.ll6 * this.q2 - 2100.0 * ex5 * this.deltaq
                - 70.0 * this.ll5 * this.deltaq) / this.ll5 / f;
              this.coeff[7] = 0.5 * (-105.0 * ex2 * this.ll4 * this.a1 - 50.0 * ex4 * this.ll2 * this.a1
                - 240.0 * ex * this.ll3 * this.deltaq - 480.0 * ex2 * this.ll3 * this.q1
                - 300.0 * ex4 * this.q1 * this.h + 150.0 * ex * this.ll4 * this.q1
                + 640.0 * ex3 * this.ll2 * this.q1 + 560.0 * ex3 * this.ll2 * this.q2
                + 50.0 * ex4 * this.ll2 * this.a2 - 360.0 * ex2 * this.ll3 * this.q2
                + 40.0 * ex * this.ll5 * this.a1 + 840.0 * ex2 * this.ll2 * this.deltaq
                - 80.0 * ex3 * this.ll3 * this.a2 - 10.0 * ex * this.ll5 * this.a2
                + 90.0 * ex * this.ll4 * this.q2 + 120.0 * ex3 * this.ll3 * this.a1
                + 45.0 * ex2 * this.ll4 * this.a2 - 1200.0 * ex3 * this.h * this.deltaq
                - 300.0 * ex4 * this.h * this.q2 + 600.0 * ex4 * this.deltaq
                - 20.0 * this.ll5 * this.q1 - 10.0 * this.ll5 * this.q2 + this.ll6 * this.a2
                - 6.0 * this.ll6 * this.a1 + 30.0 * this.ll4 * this.deltaq) / this.ll5 / f;
              this.coeff[8] = 0.0;
              this.coeff[9] = 0.0;
              this.coeff[10] = 0.0;
              this.coeff[11] = 0.0;
            }
            // Update the jerk at the start and end of the trajectory
            double oldU = this.u;
            this.u = 0.0; this.CalculateValues();
            this.y1 = this.jerk; this.u = this.h; this.CalculateValues(); this.y2 = this.jerk;
            this.u = oldU;
            this.autoCalc = oldAutoCalc;
          }
          else {
            // coeff[1] to coeff[3] come from the start values, and coeff[4] to coeff[7] from
            // deltaq and the end values. For h = 1 and deltaq = 1 with all other inputs zero, they
            // are 35, −84, 70 and −20, which sum to 1 and give a zero end velocity (140 − 420 +
            // 420 − 140).
            this.coeff[1] = this.q1;
            this.coeff[2] = this.a1 / 2;
            this.coeff[3] = this.y1 / 6;
            this.coeff[4] = -(120.0 * q1 * h + 90.0 * q2 * h +
             30.0 * a1 * ll2 - 15.0 * a2 * ll2 + 4.0 * y1 * ll3 +
             y2 * ll3 - 210.0 * deltaq) / (6.0 * ll4);
            this.coeff[5] = (90.0 * q1 * h + 78.0 * h * q2 +
             20.0 * a1 * ll2 - 14.0 * a2 * ll2 +
             2.0 * y1 * ll3 + y2 * ll3 - 168.0 * deltaq) / (2.0 * ll5);
            this.coeff[6] = -(216.0 * q1 * h + 204.0 * h * q2 +
             45.0 * a1 * ll2 - 39.0 * a2 * ll2 + 4.0 * y1 * ll3 +
             3.0 * y2 * ll3 - 420.0 * deltaq) / (6.0 * ll6);
            this.coeff[7] = (60.0 * q1 * h + 60.0 * q2 * h + 12.0 * a1 * ll2 -
             12.0 * a2 * ll2 + y1 * ll3 + y2 * ll3 - 120.0 * deltaq) / (6.0 * ll7);
            this.coeff[8] = 0.0;
            this.coeff[9] = 0.0;
            this.coeff[10] = 0.0;
            this.coeff[11] = 0.0;
          }
        }



        // --- 5th grade polynomial for quiet (ramping) start and end
        // without acceleration at start and end
        else if (this.grade == PolyGrades.Poly5) {
          // powers of trajektory length
          this.ll2 = this.h * this.h;
          this.ll3 = this.ll2 * this.h;
          this.ll4 = this.ll3 * this.h;
          this.ll5 = this.ll4 * this.h;
          // Coefficients
          this.coeff[1] = this.q1;
          this.coeff[2] = this.a1 / 2;
          this.coeff[3] = -(12.0 * q1 * h + 8.0 * q2 * h + 3.0 * ll2 * a1 - ll2 * a2 - 20.0 * deltaq) /
           (2.0 * ll3);
          this.coeff[4] = (16.0 * q1 * h + 14.0 * q2 * h + 3.0 *
           ll2 * a1 - 2.0 * (ll2 * a2 + 15.0 * deltaq)) / (2.0 * ll4);
          this.coeff[5] = -(6.0 * q1 * h + 6.0 * h * q2 + ll2 * a1 - ll2 * a2 - 12.0 * deltaq) / (2.0 * ll5);
          this.coeff[6] = 0.0;
          this.coeff[7] = 0.0;
          this.coeff[8] = 0.0;
          this.coeff[9] = 0.0;
          this.coeff[10] = 0.0;
          this.coeff[11] = 0.0;
          // Evaluate the start and final jerk
          this.y1 = 6.0 * this.coeff[3]; // t = 0.0
          this.y2 = this.y1 + 24.0 * this.coeff[4] * this.h + 60.0 *
           this.coeff[5] * this.h * this.h; // t = h
        }

        // --- 3rd grade polynomial !! with velocity (danger at the end)
        // for "dynamic" straight line movement, not with calc. start/end
        else if (this.grade == PolyGrades.Poly3) {
          // powers of trajektory length
          this.ll2 = this.h * this.h;
          this.ll3 = this.ll2 * this.h;
          //
          this.coeff[1] = this.q1;
          // Only q1, q2, deltaq and h are read; the second and third derivatives are written back
          // as outputs. With h = 100, deltaq = 100 and q1 = q2 = 0: coeff[2] = 0.03, coeff[3] =
          // −0.0002, a1 = 0.06, a2 = −0.06 and y1 = y2 = −0.0012.
          this.coeff[2] = -(2.0 * q1 * h + q2 * h - 3.0 * deltaq) / ll2;
          this.coeff[3] = (q1 * h + q2 * h - 2.0 * deltaq) / ll3;
          this.coeff[4] = 0.0;
          this.coeff[5] = 0.0;
          this.coeff[6] = 0.0;
          this.coeff[7] = 0.0;
          this.coeff[8] = 0.0;
          this.coeff[9] = 0.0;
          this.coeff[10] = 0.0;
          this.coeff[11] = 0.0;
          this.a1 = 2.0 * this.coeff[2]; // t = 0
          this.a2 = this.a1 + 6.0 * this.coeff[3] * this.h; // t = h
          this.y1 = 6.0 * this.coeff[3];
          this.y2 = this.y1;
        }

        // --- 1. grade polynomial (only velocity value): danger :-)
        else if (this.grade == PolyGrades.Poly1) {
          // Constant velocity deltaq / h, so the q1 and q2 inputs are replaced and the higher
          // derivatives zeroed. For example, deltaq = 100 and h = 100 give q1 = q2 = 1.
          this.coeff[1] = this.deltaq / this.h;
          this.coeff[2] = 0.0;
          this.coeff[3] = 0.0;
          this.coeff[4] = 0.0;
          this.coeff[5] = 0.0;
          this.coeff[6] = 0.0;
          this.coeff[7] = 0.0;
          this.coeff[8] = 0.0;
          this.coeff[9] = 0.0;
          this.coeff[10] = 0.0;
          this.coeff[11] = 0.0;
          this.q1 = this.coeff[1];
          this.q2 = this.q1;
          this.a1 = 0.0;
          this.a2 = this.a1;
          this.y1 = 0.0;
          this.y2 = this.y1;
        }

        // --
        else {
          // A grade with no branch ends here; the exception is caught below, and the method
          // returns false.
          throw new Exception(Messages.MissingCoeffError());
        }
        //
        this.isCalculated = true;
        return true;
      }
      catch (ArithmeticException ae) {
        // Failures are only printed to the console and reported through the false return. Double
        // division by zero does not raise ArithmeticException, so this catch sees only exceptions
        // raised by called code.
        Console.WriteLine(Messages.CalculationError(), ae.ToString()); return false;
      }
      catch (Exception e) {
        Console.WriteLine(Messages.ErrorText(), e.ToString()); return false;
      }
    }


    /// <summary>
    /// Takes coefficients set by the caller, infers the grade, and writes boundary values as if the
    /// current Time u were the segment end; h is not changed. u is whatever Time last set: with
    /// auto_define off, setting Time before any definition stores u and then returns early. For
    /// example, coeff[1] = 2 with the rest zero gives Poly1, deltaq = 2u and q1 = q2 = 2.
    /// </summary>
    public bool DefineWithFactors() { // define the polynomial coefficients with factors
      try {
        // --- Determine grade depending of coefficients
        this.grade = PolyGrades.Poly11;
        // The ladder tests coefficient pairs from the top, and a pair counts as used if either
        // entry is nonzero. So coeff[10] ≠ 0 with coeff[11] = 0 still selects Poly11, and coeff[1]
        // alone, or all zeros, ends at Poly1. coeff[0] is never looked at.
        if (this.coeff[11] == 0.0 && this.coeff[10] == 0.0) {
          this.grade = PolyGrades.Poly9;
          if (this.coeff[9] == 0.0 && this.coeff[8] == 0.0) {
            this.grade = PolyGrades.Poly7;
            if (this.coeff[7] == 0.0 && this.coeff[6] == 0.0) {
              this.grade = PolyGrades.Poly5;
              if (this.coeff[5] == 0.0 && this.coeff[4] == 0.0) {
                this.grade = PolyGrades.Poly3;
                if (this.coeff[3] == 0.0 && this.coeff[2] == 0.0) {
                  this.grade = PolyGrades.Poly1;
                }
              }
            }
          }
        }
        //
        if (this.grade == PolyGrades.Poly11) {
          // calc. position
          this.deltaq = ((((((((((coeff[11] * u + coeff[10]) * u
           + coeff[9]) * u + coeff[8]) * u + coeff[7]) * u
           + coeff[6]) * u + coeff[5]) * u + coeff[4]) * u
           + coeff[3]) * u + coeff[2]) * u
           + coeff[1]) * u;
          // calc. velocity
          this.q1 = coeff[1];
          // The derivatives are evaluated at u by Horner's scheme with falling-factorial weights:
          // k for velocity, k(k−1) for acceleration, and k(k−1)(k−2) for jerk; 990 = 11·10·9, for
          // example. The start values q1, a1 and y1 come from coeff[1], 2·coeff[2] and 6·coeff[3].
          this.q2 = (((((((((11.0 * coeff[11] * u + 10.0 * coeff[10]) * u
           + 9.0 * coeff[9]) * u + 8.0 * coeff[8]) * u + 7.0 * coeff[7]) * u
           + 6.0 * coeff[6]) * u + 5.0 * coeff[5]) * u + 4.0 * coeff[4]) * u
           + 3.0 * coeff[3]) * u + 2.0 * coeff[2]) * u + this.q1;
          // calc. acceleration
          this.a1 = 2.0 * this.coeff[2];
          this.a2 = ((((((((110.0 * coeff[11] * u + 90.0 * coeff[10]) * u
           + 72.0 * coeff[9]) * u + 56.0 * coeff[8]) * u + 42.0 * coeff[7]) * u
           + 30.0 * coeff[6]) * u + 20.0 * coeff[5]) * u + 12.0 * coeff[4]) * u
           +  6.0 * coeff[3]) * u + this.a1;
          // calc. jerk
          this.y1 = 6.0 * this.coeff[3];
          this.y2 = (((((((990.0 * coeff[11] * u + 720.0 * coeff[10]) * u
           + 504.0 * coeff[9]) * u + 336.0 * coeff[8]) * u + 210.0 * coeff[7]) * u
           + 120.0 * coeff[6]) * u + 60.0 * coeff[5]) * u + 24.0 * coeff[4]) * u + this.y1;
        }
        else if (this.grade == PolyGrades.Poly9) {
          this.deltaq = ((((((((coeff[9] * u + coeff[8]) * u
           + coeff[7]) * u + coeff[6]) * u + coeff[5]) * u
           + coeff[4]) * u + coeff[3]) * u + coeff[2]) * u
           + coeff[1]) * u;
          this.q1 = coeff[1];
          this.q2 = (((((((9.0 * coeff[9] * u + 8.0 * coeff[8]) * u
           + 7.0 * coeff[7]) * u + 6.0 * coeff[6]) * u + 5.0 * coeff[5]) * u
           + 4.0 * coeff[4]) * u + 3.0 * coeff[3]) * u + 2.0 * coeff[2]) * u + this.q1;
          this.a1 = 2.0 * this.coeff[2];
          this.a2 = ((((((72.0 * coeff[9] * u + 56.0 * coeff[8]) * u
           + 42.0 * coeff[7]) * u + 30.0 * coeff[6]) * u + 20.0 * coeff[5]) * u
           + 12.0 * coeff[4]) * u + 6.0 * coeff[3]) * u + this.a1;
          this.y1 = 6.0 * this.coeff[3];
          this.y2 = (((((504.0 * coeff[9] * u + 336.0 * coeff[8]) * u
           + 210.0 * coeff[7]) * u + 120.0 * coeff[6]) * u + 60.0 * coeff[5]) * u
           + 24.0 * coeff[4]) * u + this.y1;
        }
        else if (this.grade == PolyGrades.Poly7) {
          // calc. position
          this.deltaq = ((((((coeff[7] * u + coeff[6]) * u
           + coeff[5]) * u + coeff[4]) * u + coeff[3]) * u
           + coeff[2]) * u + coeff[1]) * u;
          // calc. velocity
          this.q1 = coeff[1];
          this.q2 = (((((7.0 * coeff[7] * u + 6.0 * coeff[6]) * u
           + 5.0 * coeff[5]) * u + 4.0 * coeff[4]) * u + 3.0 * coeff[3]) * u
           +  2.0 * coeff[2]) * u + this.q1;
          // calc. acceleration
          this.a1 = 2.0 * this.coeff[2];
          this.a2 = ((((42.0 * coeff[7] * u + 30.0 * coeff[6]) * u
           + 20.0 * coeff[5]) * u + 12.0 * coeff[4]) * u + 6.0 * coeff[3]) * u + this.a1;
          // calc. jerk
          this.y1 = 6.0 * this.coeff[3];
          this.y2 = (((210.0 * coeff[7] * u + 120.0 * coeff[6]) * u
           + 60.0 * coeff[5]) * u + 24.0 * coeff[4]) * u + this.y1;
        }
        else if (this.grade == PolyGrades.Poly5) {
          // calc. position
          this.deltaq = ((((coeff[5] * u + coeff[4]) * u
           + coeff[3]) * u + coeff[2]) * u + coeff[1]) * u;
          // calc. velocity
          this.q1 = coeff[1];
          this.q2 = (((5.0 * coeff[5] * u + 4.0 * coeff[4]) * u
           + 3.0 * coeff[3]) * u + 2.0 * coeff[2]) * u + this.q1;
          // calc. acceleration
          this.a1 = 2.0 * this.coeff[2];
          this.a2 = ((20.0 * coeff[5] * u + 12.0 * coeff[4]) * u
           +  6.0 * coeff[3]) * u + this.a1;
          // calc. jerk
          this.y1 = 6.0 * this.coeff[3];
          this.y2 = (60.0 * coeff[5] * u + 24.0 * coeff[4]) * u + this.y1;
        }
        else if (this.grade == PolyGrades.Poly3) {
          // calc. position
          this.deltaq = ((coeff[3] * u + coeff[2]) * u + coeff[1]) * u;
          // calc. velocity
          this.q1 = coeff[1];
          this.q2 = (3.0 * coeff[3] * u + 2.0 * coeff[2]) * u + this.q1;
          // calc. acceleration
          this.a1 = 2.0 * this.coeff[2];
          this.a2 = this.a1 + 6.0 * coeff[3] * u;
          // calc. jerk
          this.y1 = 6.0 * this.coeff[3];
          this.y2 = this.y1;
        }
        else if (this.grade == PolyGrades.Poly1) {
          // calc. position
          this.deltaq = coeff[1] * u;
          // calc. velocity
          this.q1 = coeff[1];
          this.q2 = this.q1;
          // calc. acceleration
          this.a1 = 0.0;
          this.a2 = this.a1;
          // calc. jerk
          this.y1 = 0.0;
          this.y2 = this.y1;
        }
        else {
          throw new Exception(Messages.MissingGradeError());
        }
        //
        this.isCalculated = true;
        return true;
      }
      catch (ArithmeticException ae) {
        Console.WriteLine(Messages.CalculationError(), ae.ToString()); return false;
      }
      catch (Exception e) {
        Console.WriteLine(Messages.ErrorText(), e.ToString()); return false;
      }
    }

    /// <summary>
    /// Fills the four outputs at the current u for the current grade. It returns false on a thrown
    /// exception, or when auto_define is off and no definition has succeeded yet.
    /// </summary>
    private bool CalculateValues() {
      try {
        // With auto_define on, every evaluation recomputes the coefficients from the current
        // boundary values, so a changed StartValue or similar input takes effect at the next Time
        // assignment. The return value is not checked, so after a failed definition the evaluation
        // continues with whatever coeff then holds.
        if (this.autoCalc) {
          this.DefineWithConstraints();
        }
        else if (!this.isCalculated) {
          return false;
        }
        // --- Linear movements
        if ((this.grade == PolyGrades.Poly9a)
         || (this.grade == PolyGrades.Poly11a)
         || (this.grade == PolyGrades.Linear)
         || (this.grade == PolyGrades.ModSin)
         || (this.grade == PolyGrades.ModTrapez)
         || (this.grade == PolyGrades.a_Optimized)
         || (this.grade == PolyGrades.P_Optimized)
         || (this.grade == PolyGrades.e_Optimized)
         || (this.grade == PolyGrades.S_Curving)
         || (this.grade == PolyGrades.Sinus)
         ) {
          double[] NormFun = new double[4];
          // A rising move (q2 ≥ q1) maps u in [0, h] onto the first half of the norm range, [0,
          // 0.5], and a falling move onto the second half. For example, u = 50 with h = 100
          // becomes 0.25 when rising or 0.75 when falling.
          if (this.q2 >= this.q1) {
            this.spline.EvaluateNormFunction(this.u / this.h * 0.5, ref NormFun);
          }
          else {
            this.spline.EvaluateNormFunction(0.5 + this.u / this.h * 0.5, ref NormFun);
          }
          if (this.q2 >= this.q1) {
            // The norm shape scaled by dq is added on top of a base velocity. That base is q1 for
            // a rising move and q2 for a falling move. Velocity, acceleration and jerk are divided
            // by 2h, (2h)^2 and (2h)^3 to convert from normalized time.
            this.position = NormFun[0] * this.dq + this.q1 * this.u;
            this.velocity = NormFun[1] * this.dq / 2 / this.h + this.q1;
          }
          else {
            this.position = -(0.5 - NormFun[0]) * this.dq + this.q2 * this.u;
            this.velocity = NormFun[1] * this.dq / 2 / this.h + this.q2;
          }
          // ll2 and ll3 are recomputed here because the spline path of DefineWithConstraints does
          // not set them.
          this.ll2 = this.h * this.h;
          this.acceleration = NormFun[2] * this.dq / 4 / this.ll2;
          this.ll3 = this.ll2 * this.h;
          this.jerk = NormFun[3] * this.dq / 8 / this.ll3;
        }
        // --- 11th grade polynomial for a quiet start
        else if (this.grade == PolyGrades.Poly11) {
          // The constant terms of velocity, acceleration and jerk come from q1, a1 and y1. The
          // closed-form fits and DefineWithFactors set these to coeff[1], 2·coeff[2] and
          // 6·coeff[3]. Position here has no coeff[0] term.
          this.position = ((((((((((coeff[11] * u + coeff[10]) * u
           + coeff[9]) * u + coeff[8]) * u + coeff[7]) * u
           + coeff[6]) * u + coeff[5]) * u + coeff[4]) * u
           + coeff[3]) * u + coeff[2]) * u + coeff[1]) * u;
          this.velocity = (((((((((11.0 * coeff[11] * u + 10.0 * coeff[10]) * u
           + 9.0 * coeff[9]) * u + 8.0 * coeff[8]) * u + 7.0 * coeff[7]) * u
           + 6.0 * coeff[6]) * u + 5.0 * coeff[5]) * u + 4.0 * coeff[4]) * u
           + 3.0 * coeff[3]) * u + 2.0 * coeff[2]) * u + this.q1;
          this.acceleration = ((((((((110.0 * coeff[11] * u + 90.0 * coeff[10]) * u
           + 72.0 * coeff[9]) * u + 56.0 * coeff[8]) * u + 42.0 * coeff[7]) * u
           + 30.0 * coeff[6]) * u + 20.0 * coeff[5]) * u + 12.0 * coeff[4]) * u
           +  6.0 * coeff[3]) * u + this.a1;
          this.jerk = (((((((990.0 * coeff[11] * u + 720.0 * coeff[10]) * u
           + 504.0 * coeff[9]) * u + 336.0 * coeff[8]) * u + 210.0 * coeff[7]) * u
           + 120.0 * coeff[6]) * u + 60.0 * coeff[5]) * u + 24.0 * coeff[4]) * u + this.y1;
        }
        // --- 9th grade polynomial for a quiet start
        else if (this.grade == PolyGrades.Poly9) {
          // Same evaluation as Poly11 with the top two terms absent.
          this.position = ((((((((coeff[9] * u + coeff[8]) * u
           + coeff[7]) * u + coeff[6]) * u + coeff[5]) * u
           + coeff[4]) * u + coeff[3]) * u + coeff[2]) * u
           + coeff[1]) * u;
          this.velocity = (((((((9.0 * coeff[9] * u + 8.0 * coeff[8]) * u
           + 7.0 * coeff[7]) * u + 6.0 * coeff[6]) * u + 5.0 * coeff[5]) * u
           + 4.0 * coeff[4]) * u + 3.0 * coeff[3]) * u + 2.0 * coeff[2]) * u + this.q1;
          this.acceleration = ((((((72.0 * coeff[9] * u + 56.0 * coeff[8]) * u
           + 42.0 * coeff[7]) * u + 30.0 * coeff[6]) * u + 20.0 * coeff[5]) * u
           + 12.0 * coeff[4]) * u + 6.0 * coeff[3]) * u + this.a1;
          this.jerk = (((((504.0 * coeff[9] * u + 336.0 * coeff[8]) * u
           + 210.0 * coeff[7]) * u + 120.0 * coeff[6]) * u + 60.0 * coeff[5]) * u
           + 24.0 * coeff[4]) * u + this.y1;
        }
        // --- 7th grade polynomial for a quiet start
        else if (this.grade == PolyGrades.Poly7) {
          // Here the constant terms come straight from coeff, and position adds coeff[0]. For the
          // Poly7 example with h = 1 and deltaq = 1 at u = 0.5: 2.1875 − 2.625 + 1.09375 − 0.15625
          // = 0.5.
          this.position = ((((((coeff[7] * u + coeff[6]) * u
           + coeff[5]) * u + coeff[4]) * u + coeff[3]) * u
           + coeff[2]) * u + coeff[1]) * u + coeff[0];
          this.velocity = (((((7.0 * coeff[7] * u + 6.0 * coeff[6]) * u
           + 5.0 * coeff[5]) * u + 4.0 * coeff[4]) * u + 3.0 * coeff[3]) * u
           +  2.0 * coeff[2]) * u + coeff[1];
          this.acceleration = ((((42.0 * coeff[7] * u + 30.0 * coeff[6]) * u
           + 20.0 * coeff[5]) * u + 12.0 * coeff[4]) * u + 6.0 * coeff[3]) * u + 2.0 * coeff[2];
          this.jerk = (((210.0 * coeff[7] * u + 120.0 * coeff[6]) * u
           + 60.0 * coeff[5]) * u + 24.0 * coeff[4]) * u + 6.0 * coeff[3];
        }
        // --- 5th grade polynomial for quiet (ramping) start and end
        // without acceleration at start and end
        else if (this.grade == PolyGrades.Poly5) {
          // Position
          this.position = ((((coeff[5] * u + coeff[4]) * u
           + coeff[3]) * u + coeff[2]) * u + coeff[1]) * u + coeff[0];
          // Velocity
          this.velocity = (((5.0 * coeff[5] * u + 4.0 * coeff[4]) * u
           + 3.0 * coeff[3]) * u + 2.0 * coeff[2]) * u + coeff[1];
          // Acceleration
          this.acceleration = ((20.0 * coeff[5] * u + 12.0 * coeff[4]) * u
           + 6.0 * coeff[3]) * u + 2.0 * coeff[2];
          // Jerk
          this.jerk = (60.0 * coeff[5] * u + 24.0 * coeff[4]) * u + 6.0 * coeff[3];
        }
        // --- 3rd grade polynomial
        // for "dynamic" unconstrained straight line movement, not with calc. start/end
        else if (this.grade == PolyGrades.Poly3) {
          // Position
          this.position = ((coeff[3] * u + coeff[2]) * u + coeff[1]) * u + coeff[0];
          // Velocity
          this.velocity = (3.0 * coeff[3] * u + 2.0 * coeff[2]) * u + coeff[1];
          // Acceleration
          this.acceleration = 2.0 * coeff[2] + 6.0 * coeff[3] * u;
          // Jerk
          this.jerk = 6.0 * coeff[3];
        }
        // --- 1. grade polynomial
        // (only velocity value) danger :-)
        else if (this.grade == PolyGrades.Poly1) {
          // For example, coeff[1] = 1 and coeff[0] = 0 give position 50 at u = 50.
          this.position = this.coeff[1] * u + this.coeff[0]; // Position
          this.velocity = this.coeff[1]; // Velocity
          this.acceleration = 0.0; // Acceleration
          this.jerk = 0.0; // Jerk
        }
        else {
          throw new Exception(Messages.MissingCoeffInGradeError());
        }
        return true;
      }
      catch (ArithmeticException ae) {
        Console.WriteLine(Messages.CalculationError(), ae.ToString()); return false;
      }
      catch (Exception e) {
        Console.WriteLine(Messages.ErrorText(), e.ToString()); return false;
      }
    }





    // Extremas (max. / min. values of different derivatives)
    public bool EvaluateMinMax() { // evaluate maxima and minima
      // Finds the smallest and largest position between 0 and h, checking both endpoints and every
      // interior point where the velocity is zero.
      try {
        // Check License
        if (!resultCodePolyOk) {
          // Proceeds when at least one of the two license checks succeeds. Each check caches its
          // success in a static flag, so once one has succeeded the lookups are not repeated.
          if ((this.CheckLicenseDrv() == false) && (this.CheckLicense() == false)) {
            return false;
          }
        }
        else if ((!resultCodePolyDrvOk)
         && ((this.CheckLicense() == false) && (this.CheckLicenseDrv() == false))) {
          return false;
        }
        //
        if (this.autoCalc) {
          this.DefineWithConstraints();
        }
        else if (!this.isCalculated) {
          return false;
        }
        //
        int p; int max_p = (int)this.grade;
        // max_p is the grade's numeric value, used as the polynomial degree.
        this.negMinMax = 0.0; this.posMinMax = 0.0;
        double t2 = this.h;
        // p1 copies the position coefficients with the constant term forced to 0, so the search
        // works on position relative to coeff[0], which is added back at the end.
        double[] p1 = new double[max_p+1];
        p1[0] = 0.0;
        for (int i = 1; i < max_p+1; i++) {
          p1[i] = this.coeff[i];
        }
        // p2 holds the velocity coefficients, p2[i] = (i + 1)·coeff[i + 1]; for example, coeff[3]
        // = −0.0002 gives p2[2] = −0.0006.
        double[] p2 = new double[max_p];
        for (int i = 0; i < max_p; i++) {
          p2[i] = (i + 1) * this.coeff[i + 1];
        }
        // Trailing zero coefficients are dropped so that PolyRoots gets a nonzero leading
        // coefficient. p ends at −1 when the velocity is identically zero.
        p = max_p - 1;
        for (; p >= 0; p--) {
          if (p2[p] != 0.0) {
            break;
          }
        }
        // Poly 0th grade
        if (p < 1) {
          // With constant velocity, position is linear and its extremes lie at the ends: 0 at u =
          // 0 and p1[1]·h at u = h. For example, coeff[1] = −2 and h = 100 give sMin = −200 and
          // sMax = 0.
          negMinMax = 0.0; posMinMax = p1[1] * t2 + p1[0];
          if (negMinMax > posMinMax) {
            negMinMax = posMinMax; posMinMax = 0.0;
          }
        }
        // Poly nth grade
        else {
          double[] imag = new double[p + 1];
          double[] real = new double[p + 1];
          // The roots of the velocity are the candidate interior extremes. PolyRoots returns them
          // in real[1..p], sorted by real part.
          if (this.PolyRoots(p2, p, real, imag) != 0) {
            return false;
          }
          // Position at h is evaluated by Horner's scheme up to degree p + 1. Together with the
          // start value 0, this leaves negMinMax and posMinMax holding the two endpoint values in
          // order.
          negMinMax = 0.0; posMinMax = p1[p + 1];
          for (int j = p; j >= 0; j--) {
            posMinMax = (posMinMax * t2) + p1[j];
          }
          if (negMinMax > posMinMax) {
            negMinMax = posMinMax; posMinMax = p1[0];
          }
          for (int j = 1; j <= p; j++) {
            // Only roots strictly inside the interval count, (0, h) or (h, 0) for negative h;
            // roots on an endpoint are already covered by the endpoint values.
            if ((t2 > 0.0 && real[j] < t2 && real[j] > 0.0) || (t2 < 0.0 && real[j] > t2 && real[j] < 0.0)) {
              double test = p1[p + 1];
              for (int i = p; i >= 0; i--) {
                // Position at the root is evaluated by Horner's scheme. Since negMinMax ≤
                // posMinMax, no value can fall below the minimum and above the maximum at once, so
                // the else-if loses nothing.
                test = (test * real[j]) + p1[i];
              }
              if (test < negMinMax) {
                negMinMax = test;
              }
              else if (test > posMinMax) {
                posMinMax = test;
              }
            }
          }
        }
        //
        if (Math.Abs(negMinMax) < 0.001) { negMinMax = 0; }
        // Values within 0.001 of zero are set to zero before coeff[0] is added, so the snap
        // applies to the position relative to the start; −0.0004, for example, becomes 0.
        if (Math.Abs(posMinMax) < 0.001) { posMinMax = 0; }
        negMinMax += this.coeff[0]; posMinMax += this.coeff[0];
        return true;
      }
      catch (ArithmeticException ae) {
        Console.WriteLine(Messages.CalculationError(), ae.ToString()); return false;
      }
      catch (Exception e) {
        Console.WriteLine(Messages.ErrorText(), e.ToString()); return false;
      }
    }

    /// <summary>
    /// Finds the extremes of velocity, acceleration and jerk in a cascade. Each derivative's
    /// interior extremes are at the roots of the next derivative. When a derivative is constant,
    /// the one above it is linear and only its endpoints count, and the deeper levels stay 0.
    /// </summary>
    public bool EvaluateExtrema() {
      // Evaluate extrema of velocity, acceleration and jerk
      try {
        // Check license
        if (!resultCodePolyOk) {
          if ((this.CheckLicenseDrv() == false) && (this.CheckLicense() == false)) {
            return false;
          }
        }
        else if ((!resultCodePolyDrvOk)
         && ((this.CheckLicense() == false) && (this.CheckLicenseDrv() == false))) {
          return false;
        }
        //
        if (this.autoCalc) {
          this.DefineWithConstraints();
        }
        else if (!this.isCalculated) {
          return false;
        }
        //
        int p; int max_p = (int)this.grade;
        // Results are reset only after the license and definition checks pass, so an early false
        // return leaves the previous extremes in place.
        this.dwne = 0.0; this.dwpe = 0.0; this.ddwne = 0.0; this.ddwpe = 0.0;
        this.dddwne = 0.0; this.dddwpe = 0.0;
        double t2 = this.h;
        // velocity poly
        double[] p2 = new double[max_p];
        for (int i = 0; i < max_p; i++) {
          p2[i] = (i + 1) * this.coeff[i + 1];
        }
        p = max_p - 1;
        for (; p >= 0; p--) {
          if (p2[p] != 0.0) {
            break;
          }
        }
        // Poly 0th grade
        if (p < 1) {
          // Constant velocity: both velocity extremes equal it, and the acceleration and jerk
          // extremes stay 0.
          this.dwne = p2[0]; dwpe = p2[0];
        }
        // Poly nth grade
        else {
          // acceleration poly
          double[] p3 = new double[max_p - 1];
          // Acceleration coefficients are p3[i] = (i + 2)(i + 1)·coeff[i + 2]; for example,
          // coeff[4] = 35 gives p3[2] = 12·35 = 420.
          for (int i = 0; i < max_p - 1; i++) {
            p3[i] = (i + 2) * (i + 1) * this.coeff[i + 2];
          }
          p = max_p - 2;
          for (; p >= 0; p--) {
            if (p3[p] != 0.0) {
              break;
            }
          }
          // Poly 0th grade
          if (p < 1) {
            // Constant acceleration: velocity is linear and is decided by its two endpoints. The
            // acceleration extremes equal the constant, and the jerk extremes stay 0.
            dwne = p2[0]; dwpe = p2[1] * t2 + p2[0];
            if (dwne > dwpe) {
              dwne = dwpe; dwpe = p2[0];
            }
            ddwne = p3[0]; ddwpe = p3[0];
          }
          // Poly nth grade
          else {
            double[] imag = new double[p + 1];
            double[] real = new double[p + 1];
            // Interior velocity extremes lie at roots of the acceleration, and they are tested
            // with the same interval rule as in EvaluateMinMax.
            if (this.PolyRoots(p3, p, real, imag) != 0) {
              return false;
            }
            dwne = p2[0]; dwpe = p2[p + 1];
            for (int j = p; j >= 0; j--) {
              dwpe = (dwpe * t2) + p2[j];
            }
            if (dwne > dwpe) {
              dwne = dwpe; dwpe = p2[0];
            }
            for (int j = 1; j <= p; j++) {
              if ((t2 > 0.0 && real[j] < t2 && real[j] > 0.0) || (t2 < 0.0 && real[j] > t2 && real[j] < 0.0)) {
                double test = p2[p + 1];
                for (int i = p; i >= 0; i--) {
                  test = (test * real[j]) + p2[i];
                }
                if (test < dwne) {
                  dwne = test;
                }
                else if (test > dwpe) {
                  dwpe = test;
                }
              }
            }
            // jerk poly
            double[] p4 = new double[max_p - 2];
            for (int i = 0; i < max_p - 2; i++) {
              // Jerk coefficients are p4[i] = (i + 3)(i + 2)(i + 1)·coeff[i + 3].
              p4[i] = (i + 3) * (i + 2) * (i + 1) * this.coeff[i + 3];
            }
            p = max_p - 3;
            for (; p >= 0; p--) {
              if (p4[p] != 0.0) {
                break;
              }
            }
            // Poly 0th grade
            if (p < 1) {
              // Constant jerk: acceleration is linear and is decided by its endpoints. gu and go
              // are not written on this path, so they keep the values from an earlier call.
              ddwne = p3[0]; ddwpe = p3[1] * t2 + p3[0];
              if (ddwne > ddwpe) {
                ddwne = ddwpe; ddwpe = p3[0];
              }
              dddwne = p4[0]; dddwpe = p4[0];
            }
            // Poly nth grade
            else {
              imag = new double[p + 1];
              real = new double[p + 1];
              if (this.PolyRoots(p4, p, real, imag) != 0) {
                return false;
              }
              // gu and go start at the locations of the smaller and larger endpoint acceleration:
              // gu = 0 and go = h, swapped when the value at 0 is the larger. The constrained
              // Poly7, Poly9 and Poly11 fits read them as ex.
              ddwne = p3[0]; gu = 0.0; ddwpe = p3[p + 1];
              for (int j = p; j >= 0; j--) {
                ddwpe = (ddwpe * t2) + p3[j];
              }
              go = t2;
              if (ddwne > ddwpe) {
                ddwne = ddwpe; ddwpe = p3[0];
                gu = t2; go = 0.0;
              }
              for (int j = 1; j <= p; j++) {
                if ((t2 > 0.0 && real[j] < t2 && real[j] > 0.0) || (t2 < 0.0 && real[j] > t2 && real[j] < 0.0)) {
                  double test = p3[p + 1];
                  for (int i = p; i >= 0; i--) {
                    test = (test * real[j]) + p3[i];
                  }
                  if (test < ddwne) {
                    // An interior extreme replaces both the value and its location.
                    ddwne = test; gu = real[j];
                  }
                  else if (test > ddwpe) {
                    ddwpe = test; go = real[j];
                  }
                }
              }
              // snap poly
              double[] p5 = new double[max_p - 3];
              for (int i = 0; i < max_p - 3; i++) {
                // Snap coefficients, the fourth derivative, are p5[i] = (i + 4)(i + 3)(i + 2)(i +
                // 1)·coeff[i + 4].
                p5[i] = (i + 4) * (i + 3) * (i + 2) * (i + 1) * this.coeff[i + 4];
              }
              p = max_p - 4;
              for (; p >= 0; p--) {
                if (p5[p] != 0.0) {
                  break;
                }
              }
              // Poly 0th grade
              if (p < 1) {
                // Constant snap: jerk is linear and is decided by its endpoints.
                dddwne = p4[0]; dddwpe = p4[1] * t2 + p4[0];
                if (dddwne > dddwpe) {
                  dddwne = dddwpe; dddwpe = p4[0];
                }
              }
              else {
                imag = new double[p + 1];
                real = new double[p + 1];
                // Interior jerk extremes lie at roots of the snap.
                if (this.PolyRoots(p5, p, real, imag) != 0) {
                  return false;
                }
                dddwne = p4[0]; dddwpe = p4[p + 1];
                for (int j = p; j >= 0; j--) {
                  dddwpe = (dddwpe * t2) + p4[j];
                }
                if (dddwne > dddwpe) {
                  dddwne = dddwpe; dddwpe = p4[0];
                }
                for (int j = 1; j <= p; j++) {
                  if ((t2 > 0.0 && real[j] < t2 && real[j] > 0.0) || (t2 < 0.0 && real[j] > t2 && real[j] < 0.0)) {
                    double test = p4[p + 1];
                    for (int i = p; i >= 0; i--) {
                      test = (test * real[j]) + p4[i];
                    }
                    if (test < dddwne) {
                      dddwne = test;
                    }
                    else if (test > dddwpe) {
                      dddwpe = test;
                    }
                  }
                }
              }
            }
          }
        }
        //
        if (Math.Abs(dwne) < 0.00001) { dwne = 0.0; }
        // The zero snap threshold shrinks by a factor of 100 per derivative order: 1e−5 for
        // velocity, 1e−7 for acceleration and 1e−9 for jerk.
        if (Math.Abs(dwpe) < 0.00001) { dwpe = 0.0; }
        if (Math.Abs(ddwne) < 0.0000001) { ddwne = 0.0; }
        if (Math.Abs(ddwpe) < 0.0000001) { ddwpe = 0.0; }
        if (Math.Abs(dddwne) < 0.000000001) { dddwne = 0.0; }
        if (Math.Abs(dddwpe) < 0.000000001) { dddwpe = 0.0; }
        return true;
      }
      catch (ArithmeticException ae) {
        Console.WriteLine(Messages.CalculationError(), ae.ToString()); return false;
      }
      catch (Exception e) {
        Console.WriteLine(Messages.ErrorText(), e.ToString()); return false;
      }
    }

    /// <summary>
    /// Replaces the coefficients by their antiderivative with a zero constant, then lets
    /// DefineWithFactors rederive the grade and boundary values at the current u. With auto_define
    /// still on, the next Time assignment rebuilds the coefficients from those boundary values, so
    /// the integrated array is kept only with auto_define off.
    /// </summary>
    public bool Integrate() { // mathematical integration
      try {
        // Check License
        if (!resultCodePolyOk) {
          if ((this.CheckLicenseDrv() == false) && (this.CheckLicense() == false)) {
            return false;
          }
        }
        else if ((!resultCodePolyDrvOk)
         && ((this.CheckLicense() == false) && (this.CheckLicenseDrv() == false))) {
          return false;
        }
        //
        if (this.autoCalc) {
          this.DefineWithConstraints();
        }
        else if (!this.isCalculated) {
          return false;
        }

        // The loop runs downwards so each source coefficient is read before it is overwritten. A
        // nonzero coeff[11] has no higher slot and is discarded. For example, [1, 2, 0, …] becomes
        // [0, 1, 1, …], that is u + u² from 1 + 2u.
        for (int i = 11; i > 0; i--) {
          coeff[i] = coeff[i - 1] / i;
        }
        coeff[0] = 0.0;
        // Its return value is not checked; Integrate reports true even if it fails.
        this.DefineWithFactors();
        return true;
      }
      catch (ArithmeticException ae) {
        Console.WriteLine(Messages.CalculationError(), ae.ToString()); return false;
      }
      catch (Exception e) {
        Console.WriteLine(Messages.ErrorText(), e.ToString()); return false;
      }
    }

    // Polynomial root solver: balancing of the companion matrix
    private ushort BalanceMatrix(double[,] A, int n) {
      // Rescales rows and columns by powers of 2. This is a diagonal similarity, so it keeps the
      // eigenvalues and the upper Hessenberg shape and is exact in binary floating point. Passes
      // repeat until one changes nothing. Indices run from 1 to n.
      int done, i, j;
      double row, column;
      double r = 2.0;
      double sqr = r * r;

      done = 0;
      while (done == 0)
      {
        done = 1;

        for (j = 1; j <= n; j++) {
          column = row = 0.0;
          for (i = 1; i <= n; i++) {
            if (i != j) {
              column += Math.Abs(A[i, j]);
              row += Math.Abs(A[j, i]);
            }
          }

          // A row or column whose off-diagonal sum is zero cannot be balanced by scaling and is
          // skipped.
          if (column != 0.0 && row != 0.0) {
            double radix = 1.0;
            double s = row + column;
            double limit = row / r;

            // The two loops pick a power-of-2 radix that brings column·radix² within a factor of 2
            // of row. For example, row = 8 and column = 0.5 give radix 4. The test (8 + 8) / 4 = 4
            // < 0.95·8.5 then passes, so row j is divided by 4 and column j multiplied by 4,
            // leaving both sums at 2.
            while (column < limit) {
              radix *= r;
              column *= sqr;
            }

            limit = row * r;
            while (column > limit) {
              radix /= r;
              column /= sqr;
            }

            if ((column + row) / radix < 0.95 * s) {
              done = 0;
              double g = 1.0 / radix;
              for (i = 1; i <= n; i++) {
               A[j, i] *= g;
              }
              for (i = 1; i <= n; i++) {
                  A[i, j] *= radix;
              }
            }
          }
        }
      }
      return 0;
    }

    // Eigenvalues of an upper Hessenberg matrix
    private ushort HessenbergEigenvalues(double[,] H, int n, double[] wr, double[] wi) {
      // Francis double-shift QR iteration on an upper Hessenberg matrix, 1-based. It finds the
      // eigenvalues from the bottom up and overwrites H, putting real parts in wr and imaginary
      // parts in wi.
      int i, j, k, l, m, en, its;
      double p = 0.0, q = 0.0, r = 0.0, s, norm, t, w, x, y, z = 0.0;
      // big is a sum of entry magnitudes, used as a fallback scale when two neighbouring diagonal
      // entries are both zero.
      double big = Math.Abs(H[1, 1]);
      for (i = 2; i <= n; i++) {
        for (j = i-1; j <= n; j++)
          big += Math.Abs(H[i, j]);
      }
      en = n;
      t = 0.0;
      while(en >= 1) {
        its = 0;
        do {
          // Scans upward for a subdiagonal entry too small to change the sum of its two diagonal
          // neighbours' magnitudes. l marks the start of the block still being iterated.
          for (l = en; l >= 2; l--) {
            s = Math.Abs(H[l-1, l-1]) + Math.Abs(H[l, l]);
            if (s == 0.0) s = big;
            if ((double)(Math.Abs(H[l, l-1]) + s) == s) break; 
          }
          x = H[en, en];
          // A 1×1 block gives a real eigenvalue. t adds back the shifts subtracted from the
          // diagonal at exceptional steps.
          if (l == en) {
            wr[en] = x + t;
            wi[en--] = 0.0;
          } else {
            y = H[en-1, en-1];
            w = H[en, en-1] * H[en-1, en];
            // A 2×2 block is solved from its quadratic. For q ≥ 0, z takes the sign of p to avoid
            // cancellation, and the two real roots are x + z and x − w/z. For q < 0, the pair is x
            // + p with imaginary parts −z and z.
            if (l == en-1) {
              p = 0.5*(y-x);
              q = p*p + w;
              z = Math.Sqrt(Math.Abs(q));
              x += t;
              if (q >= 0.0) {
                z = p + (p >= 0.0 ? Math.Abs(z) : -Math.Abs(z));
                wr[en-1] = wr[en] = x+z;
                if(z != 0.0) wr[en] = x-w/z;
                wi[en-1] = wi[en] = 0.0;
              } else {
                wr[en-1] = wr[en] = x+p;
                wi[en-1] = -(wi[en] = z); 
              } 
              en -= 2;
            } else { 
              // After 30 iterations on one block, this throws. PolyRoots passes the exception on,
              // and the calling method's catch turns it into a false return.
              if (its == 30) throw new Exception(Messages.TooManyIterationsError());
              // At iterations 10 and 20, an ad hoc shift replaces the usual one to break cycles;
              // the subtracted amount accumulates in t.
              if (its == 10 || its == 20) { 
                t += x;
                for (i=1; i <= en; i++) H[i, i] -= x;
                s = Math.Abs(H[en, en-1]) + Math.Abs(H[en-1, en-2]);
                y = x = 0.75 * s;
                w = -0.4375*s*s;
              }
              ++its;
              // Looks for two consecutive small subdiagonal elements, so the double-shift step can
              // start at row m instead of l.
              for (m=en-2; m >= l; m--) {
                z = H[m, m]; 
                r = x-z; 
                s = y-z; 
                p = (r*s-w)/H[m+1, m] + H[m, m+1];
                q = H[m+1, m+1]-z-r-s;
                r = H[m+2, m+1];
                s = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
                p /= s;
                q /= s;
                r /= s;
                if (m == l) break;
                // This local u hides the field u; the time field is not touched here.
                double u = Math.Abs(H[m,m-1])*(Math.Abs(q)+Math.Abs(r));
                norm = Math.Abs(p)*(Math.Abs(H[m-1, m-1])+Math.Abs(z)+Math.Abs(H[m+1, m+1]));
                if ((double)(u+norm) == norm) break;
              }
              for (i=m+2; i <= en; i++) {
                H[i, i-2] = 0.0;
                if (i != m+2) H[i, i-3] = 0.0;
              }
              // Chases the bulge down with 3×3 Householder reflections from row m to en − 1,
              // applying each to rows k..k+2 and to rows l up to min(en, k + 3) of the affected
              // columns.
              for (k=m; k <= en-1; k++) {
                if (k != m) {
                  p = H[k, k-1];
                  q = H[k+1, k-1];
                  r = 0.0;
                  if (k != en-1) r = H[k+2, k-1];
                  if ((x=Math.Abs(p)+Math.Abs(q)+Math.Abs(r)) != 0.0) {
                    p /= x;
                    q /= x;
                    r /= x;
                  }
                }
                // v takes the sign of p, so p + s below does not cancel.
                double v = (p >= 0.0 ? Math.Abs(Math.Sqrt(p*p + q*q + r*r)) : -Math.Abs(Math.Sqrt(p*p + q*q + r*r)));
                s = v;
                if (v != 0.0) {
                  if (k == m) {
                    if (l != m) H[k, k-1] = -H[k, k-1];
                  } else H[k, k-1] = -s*x;
                  p += s;
                  x = p/s;
                  y = q/s;
                  z = r/s;
                  q /= p;
                  r /= p;
                  for (j=k; j <= en; j++) {
                    p = H[k, j]+q*H[k+1, j];
                    if (k != en-1) {
                      p += r*H[k+2, j];
                      H[k+2, j] -= p*z;
                    }
                    H[k+1, j] -= p*y;
                    H[k, j] -= p*x;
                  }
                  j = (en < k+3 ? en : k+3);
                  for (i=l; i <= j; i++) {
                    p = x*H[i, k]+y*H[i, k+1];
                    if (k != en-1) {
                      p += z*H[i, k+2];
                      H[i, k+2] -= p*r;
                    }
                    H[i, k+1] -= p*q;
                    H[i, k] -= p;
                  }
                }
              }
            }
          }
        } while (l < en-1);
      }
      return 0;
    }

    /// <summary>
    /// poly_coeff[k] multiplies x^k and n is the degree. The roots go to wr[1..n] and wi[1..n],
    /// which is why callers size those arrays p + 1.
    /// </summary>
    private ushort PolyRoots(double[] poly_coeff, int n, double[] wr, double[] wi) {
      int j;
      ushort i;
      // The matrix is fixed at 51×51 and used from index 1, which limits the degree to 50.
      double[,] A = new double[50+1, 50+1];
      //
      if (n > 50 || poly_coeff[n] == 0.0) {
        throw new Exception(Messages.PolyRootError());
      }
      //
      for (j = 1; j <= n; j++) {
        // Builds the companion matrix: first row −a[n−j]/a[n], ones on the subdiagonal. It is
        // already upper Hessenberg, and its eigenvalues are the roots. For x² − 2 (coefficients
        // −2, 0, 1) the first row is [0, 2] and A[2,1] = 1, giving eigenvalues ±√2.
        A[1, j] = -poly_coeff[n - j] / poly_coeff[n];
        for (i = 2; i <= n; i++) {
          A[i, j] = 0.0;
        }
        if (j != n) {
          A[j + 1, j] = 1.0;
        }
      }

      i = this.BalanceMatrix(A, n);
      if (i != 0) {
        return i;
      }
      i = this.HessenbergEigenvalues(A, n, wr, wi);
      if (i != 0) {
        return i;
      }
      // Insertion sort by ascending real part, carrying the imaginary parts along; equal real
      // parts keep their order.
      for (i = 2; i <= n; i++) {
        double temp_wr = wr[i]; double temp_wi = wi[i];
        for (j = i - 1; j >= 1; j--) {
          if (wr[j] <= temp_wr) {
            break;
          }
          wr[j + 1] = wr[j]; wi[j + 1] = wi[j];
        }
        wr[j + 1] = temp_wr; wi[j + 1] = temp_wi;
      }
      return 0;
    }



    // --- Variables ---
    private bool isCalculated;
    /// <summary>
    /// Slots for degrees 0 to 11; the methods index coeff[11] directly.
    /// </summary>
    private const int CoefficientCount = 12;
    private PolyGrades grade = PolyGrades.Poly3;
    private double[] coeff; // polynomial coefficients
    /// <summary>
    /// Default interval length, also the divisor base for the normalized spline time.
    /// </summary>
    private double h = 100.0; // range (trajectory length)
    private double deltaq = 100.0; // displacement

    // --- Boundary conditions ---
    private double q1; private double q2; // start / end value
    /// <summary>
    /// Used as second derivatives: the fits set coeff[2] = a1 / 2.
    /// </summary>
    private double a1; private double a2; // start / end slope
    /// <summary>
    /// Used as third derivatives: the fits set coeff[3] = y1 / 6.
    /// </summary>
    private double y1; private double y2; // start / end curvature
    /// <summary>
    /// The current evaluation point, in the same units as h; also the end point DefineWithFactors
    /// uses.
    /// </summary>
    private double u; // time

    // --- Values at the current time ---
    private double position;
    private double velocity;
    private double acceleration;
    private double jerk;

    // --- Extremas ---
    private double negMinMax; private double posMinMax;
    private double dwne; // min. slope
    private double dwpe; // max. slope
    /// <summary>
    /// gu and go are written only on the EvaluateExtrema path where the jerk polynomial has degree
    /// 1 or more.
    /// </summary>
    private double gu; // location of min. curvature
    private double ddwne; // min. curvature
    private double go; // location of max. curvature
    private double ddwpe; // max. curvature
    /// <summary>
    /// Cleared and restored around the nested lower-grade fit in the constrained branches.
    /// </summary>
    private bool useExtremas;
    private double dddwne; // min. jerk
    private double dddwpe; // max. jerk
    /// <summary>
    /// Also switched off temporarily during the constrained fits.
    /// </summary>
    private bool autoCalc;

    // powers of trajectory length
    private double ll2; private double ll3; private double ll4; private double ll5;
    /// <summary>
    /// Cached powers of h, computed by the fit branch or evaluation that needs them.
    /// </summary>
    private double ll6; private double ll7; private double ll8; private double ll9;
    private double ll10; private double ll11;

    // spline movements
    private double g1; // max. velocity factor
    /// <summary>
    /// Ratio of velocity change to mean extra velocity, feeding the ramp formula.
    /// </summary>
    private double v1;
    /// <summary>
    /// Set by the spline definition and read by CalculateValues to scale the norm values, so the
    /// two must use the same q1, q2 and deltaq.
    /// </summary>
    private double dq;
    /// <summary>
    /// Null until a spline grade has been defined, and replaced by each later spline-grade
    /// definition.
    /// </summary>
    private QuateTra.ISpline1D spline; // newton-spline containing polynomials
    //
    private const int UnConst = 4;
    private const int ModBell = 9;

    // --- Licensing ---
    private LicenseCheck licenseCheck = new LicenseCheck();
    /// <summary>
    /// These flags are shared by all instances in the process. Once true, they are reset only by
    /// assigning the empty code to LicenseKey or to Identifier.
    /// </summary>
    private static bool resultCodePolyOk = false;
    private static bool resultCodePolyDrvOk = false;
    private static string resultCodePoly = Messages.EmptyCode();
    private static string resultCodePolyDrv = Messages.EmptyCode();
    /// <summary>
    /// Passed by ref to DecryptAndValidate from both setters, which may update it, and read by
    /// CheckLicense.
    /// </summary>
    private static string claPoly = Messages.EmptyCode();
    private static string claPolyDrv = Messages.EmptyCode();
  }
}
