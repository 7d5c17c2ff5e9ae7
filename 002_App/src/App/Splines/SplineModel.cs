/*
 * Holds a multi-coordinate spline as one ISpline1D per axis, and keeps each axis's point count and
 * spline type in step with the model whenever Dimension, PointCount or SplineType change. Point
 * values must already be in each axis's baseY before Calculate runs. Calculate gives every axis
 * the same chord-length parameter and direction-only boundary velocities, then solves the axes one
 * after another. EvaluateExtrema reads the segment polynomials that Calculate leaves behind and
 * writes the smallest and largest combined magnitude, per segment and overall, into the arrays
 * exposed as ExtremaMinimums and ExtremaMaximums. Changing Dimension or PointCount replaces these
 * arrays, so references taken before the change no longer affect the model.
 */
using System;
using QuateTra;

namespace App.Splines
{
  /// <summary>
  /// A vector spline.
  /// </summary>
  internal class SplineModel : ISpline
  {

    // return codes of the generator
    private const int VELOCITY_CONDITIONS_NOT_MET = -1;
    private const int ACCELERATION_CONDITIONS_NOT_MET = -2;
    private const int JUMP_CONDITIONS_NOT_MET = -3;
    private const int SPEED_CONDITIONS_NOT_MET = -4;
    private const int DIFF_CONSTRAINT_CANT_BE_BALANCED = -5;

    /// <summary>
    /// Number of coordinate splines and the length of both velocity arrays; the Dimension setter
    /// never lets it drop below 2.
    /// </summary>
    private int dimension;
    private int numberOfPoints;
    private SplineTypes splineType;
    /// <summary>
    /// One component per coordinate; a component at or above 1e30 is left out of the norm in
    /// Calculate and passed to its spline unscaled.
    /// </summary>
    private double[] startVelocity;
    private double[] endVelocity;
    /// <summary>
    /// One ISpline1D per coordinate; Calculate gives all of them the same baseX values, so their
    /// segments share one parameter.
    /// </summary>
    private ISpline1D[] coordinate;
    /// <summary>
    /// Entry 0 holds the extreme over the whole spline and entry i the extreme of segment or point
    /// i; EvaluateExtrema fills it, and maxSpeed the same way.
    /// </summary>
    private double[] minSpeed;
    private double[] maxSpeed;
    /// <summary>
    /// One entry longer than the point count, so that the 1-based index numberOfPoints read in
    /// Calculate stays in range; entries 0 and 1 are never read in this class.
    /// </summary>
    private double[] smoothingDistance;


    /// <summary>
    /// Builds a two-coordinate cubic model through two points, with every boundary velocity
    /// component set to 1; the Dimension setter repeats the same steps when it rebuilds.
    /// </summary>
    public SplineModel()
    {
      dimension = 2;
      numberOfPoints = 2;
      splineType = SplineTypes.Cubic;

      coordinate = Spline1DFactory.Create(dimension);

      startVelocity = new double[dimension];
      endVelocity = new double[dimension];

      for (int d = 0; d < dimension; d++)
      {
        startVelocity[d] = 1;
        endVelocity[d] = 1;
        coordinate[d].NumberOfPoints = numberOfPoints;
        coordinate[d].SplineType = splineType;
      }

      minSpeed = new double[numberOfPoints];
      maxSpeed = new double[numberOfPoints];
      smoothingDistance = new double[numberOfPoints + 1];
    }

    // getter/setter for dimension
    public int Dimension
    {
      get { return dimension; }
      // Rebuilds all coordinate splines whenever the value changes, so points, boundary velocities
      // and the license key held by the old splines are not copied over; set it before filling in
      // any data.
      set
      {
        // The equality test sees the raw value before clamping: with dimension 2, setting 1 passes
        // the test, is clamped back to 2, and still rebuilds everything.
        if (dimension == value)
          return;

        dimension = value;

        if (dimension < 2)
          dimension = 2;

        coordinate = Spline1DFactory.Create(dimension);

        // New arrays replace the old ones, so arrays obtained earlier from StartVelocities or
        // EndVelocities no longer affect the model.
        startVelocity = new double[dimension];
        endVelocity = new double[dimension];

        for (int d = 0; d < dimension; d++)
        {
          startVelocity[d] = 1;
          endVelocity[d] = 1;
          coordinate[d].NumberOfPoints = numberOfPoints;
          coordinate[d].SplineType = splineType;
        }
      }
    }

    // getter/setter for numberOfPoints
    public int PointCount
    {
      get { return numberOfPoints; }
      // Keeps the existing coordinate spline objects and only passes the new count to them, but
      // replaces the extrema and smoothing arrays.
      set
      {
        if (numberOfPoints == value)
          return;

        numberOfPoints = value;

        // Values below 2 are clamped to 2, the smallest count that still forms one segment; as
        // with Dimension, the equality test runs before the clamp.
        if (numberOfPoints < 2)
          numberOfPoints = 2;

        for (int d = 0; d < dimension; d++)
        {
          coordinate[d].NumberOfPoints = numberOfPoints;
          coordinate[d].SplineType = splineType;
        }

        // Fresh double arrays start at zero, so smoothing distances set before this call are lost
        // and must be written again through SmoothingDistances.
        minSpeed = new double[numberOfPoints];
        maxSpeed = new double[numberOfPoints];

        smoothingDistance = new double[numberOfPoints + 1];
      }
    }

    // getter/setter for splineType
    public SplineTypes SplineType
    {
      get { return splineType; }
      // There is no equality check here, so every assignment is pushed to all coordinate splines
      // even when the type is unchanged.
      set
      {
        splineType = value;
        for (int d = 0; d < dimension; d++)
        {
          coordinate[d].SplineType = splineType;
        }
      }
    }

    // getter for startVelocity
    public double[] StartVelocities
    {
      // Returns the internal array itself; callers set boundary velocities by writing into it, and
      // a component of 1e30 or more is one that Calculate does not scale.
      get { return startVelocity; }
    }

    // getter for endVelocity
    public double[] EndVelocities
    {
      // Same live-array rule as StartVelocities, applied to the end of the spline.
      get { return endVelocity; }
    }

    // getter for coordinate
    public ISpline1D[] Splines1D
    {
      // The same array that Calculate and EvaluateExtrema work on; the Dimension setter replaces
      // it.
      get { return coordinate; }
    }

    // s_Min
    public double[] ExtremaMinimums
    {
      get { return minSpeed; }
    }

    // s_Max
    public double[] ExtremaMaximums
    {
      get { return maxSpeed; }
    }

    // s_Smooth
    public double[] SmoothingDistances
    {
      // Written by callers before Calculate, which copies entries 2 through the point count into
      // each coordinate spline.
      get { return smoothingDistance; }
    }

    /// <summary>
    /// Stored on the first polynomial of the first coordinate spline; set it after any Dimension
    /// change, since that change rebuilds the spline without copying the key.
    /// </summary>
    public string LicenseKey
    {
      get { return coordinate[0].Poly[0].LicenseKey; }
      set { coordinate[0].Poly[0].LicenseKey = value; }
    }
    /// <summary>
    /// Calculate the polynoms for all coordinates so that they hit a given collection of points
    /// with given constraints in first and second derivative.
    /// </summary>
    /// <returns>0 or negative error code if generator cannot calculate a spline to meet the conditions.</returns>
    public int Calculate()
    {
      // Works in three passes: the norms of the boundary velocities, a shared chord-length
      // parameter for every point, then per-coordinate boundary values and solving. Points are
      // 1-based, from 1 to numberOfPoints.
      int d, i, result;

      double startBoundary = 0;
      double endBoundary = 0;

      for (d = 0; d < dimension; d++)
      {
        // The parameter starts at 0 at the first point; entry 0 of baseX is not used.
        coordinate[d].baseX[1] = 0;

        // Components of 1e30 or more are left out, so the norm covers only real values; for
        // example, start velocity (3, 1e30) gives a norm of 3.
        if (startVelocity[d] < 1e30)
          startBoundary += startVelocity[d] * startVelocity[d];

        if (endVelocity[d] < 1e30)
          endBoundary += endVelocity[d] * endVelocity[d];
      }
      // Both norms can stay 0, for example when every component is 0 or at least 1e30; the scaling
      // below then passes the components on as they are.
      startBoundary = Math.Sqrt(startBoundary);
      endBoundary = Math.Sqrt(endBoundary);
      // Chord-length parameter: each point's baseX is the previous one plus the straight distance
      // between the two points across all coordinates. Points (0,0), (3,4), (3,10) give baseX
      // values 0, 5 and 11 in both coordinates.
      for (i = 2; i <= numberOfPoints; i++)
      {
        double l;
        double length = 0;
        for (d = 0; d < dimension; d++)
        {
          l = coordinate[d].baseY[i] - coordinate[d].baseY[i - 1];
          length += l * l;
        }
        length = Math.Sqrt(length);
        for (d = 0; d < dimension; d++)
        {
          coordinate[d].baseX[i] = coordinate[d].baseX[i - 1] + length;
          // Smoothing distances are copied for points 2 to numberOfPoints only, using the same
          // index in both arrays.
          coordinate[d].SmoothingDistance[i] = smoothingDistance[i];
        }
      }

      for (d = 0; d < dimension; d++)
      {
        // Dividing by the norm keeps only the direction: start velocity (3, 4) has norm 5 and
        // yields vStart values of 0.6 and 0.8. Components of 1e30 or more, or any component when
        // the norm is zero, are passed on unscaled.
        if (startVelocity[d] < 1e30 && startBoundary > 0)
          coordinate[d].vStart = startVelocity[d] / startBoundary;
        else
          coordinate[d].vStart = startVelocity[d];
        // Start acceleration is always 0; the end acceleration depends on the type.
        coordinate[d].aStart = 0;

        if (endVelocity[d] < 1e30 && endBoundary > 0)
          coordinate[d].vEnd = endVelocity[d] / endBoundary;
        else
          coordinate[d].vEnd = endVelocity[d];
        // Quartic gives the end acceleration 1e30, the same magnitude the velocity code leaves out
        // of the norm; every other type gets 0.
        if (this.splineType == SplineTypes.Quartic)
          coordinate[d].aEnd = 1e30;
        else
          coordinate[d].aEnd = 0;

        // Coordinates are solved one after another; the first negative result is returned at once,
        // and any later coordinates get no boundary values and are not solved.
        result = coordinate[d].Calculate();
        if (result < 0) return result;
      }

      return 0;
    }

    /// <summary>
    /// Builds a polynomial for each segment from the factors of all coordinates and reads its
    /// extremes. If Factor[k] is taken as the coefficient of x^k, that polynomial is the sum over
    /// coordinates of the squared second derivative. Returns false for the key test or an unhandled
    /// type, and true otherwise. Only dimensions 2 and 3 are evaluated; Septimic and other
    /// dimensions get zeros.
    /// </summary>
    public bool EvaluateExtrema()
    {
      // Returns before computing anything when the key equals the value it is compared with here;
      // the arrays then keep their earlier contents.
      if (this.LicenseKey == bb.Messages.z())
        return false;
      // One helper polynomial is reused for every segment; each branch that uses it rewrites sX
      // and all eight factors before each use.
      IPoly polycombined;
      switch (splineType)
      {
        // Linear segments are handled through the smoothing polynomials at interior points 2 to
        // numberOfPoints-1; entry 1 is set to 0 and never changed afterwards.
        case SplineTypes.Linear:
          polycombined = PolyFactory.CreateObject();
          if (dimension == 2)
          {
            minSpeed[0] = 0;
            minSpeed[1] = 0;
            maxSpeed[0] = 0;
            maxSpeed[1] = 0;
            // With only two points the loop body never runs, and both entries of each array stay
            // 0.
            for (int i = 2; i < numberOfPoints; i++)
            {
              // A point without smoothing (distance 0 or less) contributes 0 to both arrays.
              if (smoothingDistance[i] > 0)
              {
                polycombined.sX = coordinate[0].SmoothingPoly[i].sX;
                // These are the coefficients of (2a2 + 6a3 x + 12a4 x^2 + 20a5 x^3)^2 summed over
                // the coordinates, where a_k is Factor[k]; for example, the x term is
                // 2*(2a2)*(6a3) = 24 a2 a3. The result has degree six, so Factor[7] is 0.
                polycombined.Factor[0] = 4 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[2], 2);
                polycombined.Factor[1] = 24 * coordinate[0].SmoothingPoly[i].Factor[2] * coordinate[0].SmoothingPoly[i].Factor[3] + 24 * coordinate[1].SmoothingPoly[i].Factor[2] * coordinate[1].SmoothingPoly[i].Factor[3];
                polycombined.Factor[2] = 48 * coordinate[0].SmoothingPoly[i].Factor[2] * coordinate[0].SmoothingPoly[i].Factor[4] + 36 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[3], 2) + 48 * coordinate[1].SmoothingPoly[i].Factor[2] * coordinate[1].SmoothingPoly[i].Factor[4] + 36 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[3], 2);
                polycombined.Factor[3] = 80 * coordinate[0].SmoothingPoly[i].Factor[2] * coordinate[0].SmoothingPoly[i].Factor[5] + 144 * coordinate[0].SmoothingPoly[i].Factor[3] * coordinate[0].SmoothingPoly[i].Factor[4] + 80 * coordinate[1].SmoothingPoly[i].Factor[2] * coordinate[1].SmoothingPoly[i].Factor[5] + 144 * coordinate[1].SmoothingPoly[i].Factor[3] * coordinate[1].SmoothingPoly[i].Factor[4];
                polycombined.Factor[4] = 240 * coordinate[0].SmoothingPoly[i].Factor[3] * coordinate[0].SmoothingPoly[i].Factor[5] + 144 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[4], 2) + 240 * coordinate[1].SmoothingPoly[i].Factor[3] * coordinate[1].SmoothingPoly[i].Factor[5] + 144 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[4], 2);
                polycombined.Factor[5] = 480 * coordinate[0].SmoothingPoly[i].Factor[4] * coordinate[0].SmoothingPoly[i].Factor[5] + 480 * coordinate[1].SmoothingPoly[i].Factor[4] * coordinate[1].SmoothingPoly[i].Factor[5];
                polycombined.Factor[6] = 400 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[5], 2) + 400 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[5], 2);
                polycombined.Factor[7] = 0;
                polycombined.DefineWithFactors();
                polycombined.auto_define = false;
                polycombined.EvaluateMinMax();
                // Math.Max stops rounding that leaves a slightly negative extreme from turning the
                // square root into NaN.
                minSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMin));
                maxSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMax));
              }
              else
              {
                minSpeed[i] = 0;
                maxSpeed[i] = 0;
              }
              // The first interior point seeds the overall extremes in entry 0; entry 1 is cleared
              // again here.
              if (i == 2)
              {
                minSpeed[0] = minSpeed[2];
                minSpeed[1] = 0;
                maxSpeed[0] = maxSpeed[2];
                maxSpeed[1] = 0;
              }
              else
              {
                // Later points widen the overall range. A point with no smoothing brings
                // minSpeed[i] = 0, which pulls minSpeed[0] down to 0.
                double vMin = minSpeed[i];
                if (vMin < minSpeed[0])
                  minSpeed[0] = vMin;
                vMin = maxSpeed[i];
                if (vMin > maxSpeed[0])
                  maxSpeed[0] = vMin;
              }
            }
          }
          else if (dimension == 3)
          {
            // Same steps as the two-coordinate case, with the third coordinate's terms added to
            // each factor.
            minSpeed[0] = 0;
            minSpeed[1] = 0;
            maxSpeed[0] = 0;
            maxSpeed[1] = 0;
            for (int i = 2; i < numberOfPoints; i++)
            {
              if (smoothingDistance[i] > 0)
              {
                polycombined.sX = coordinate[0].SmoothingPoly[i].sX;
                polycombined.Factor[0] = 4 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[2].SmoothingPoly[i].Factor[2], 2);
                polycombined.Factor[1] = 24 * coordinate[0].SmoothingPoly[i].Factor[2] * coordinate[0].SmoothingPoly[i].Factor[3] + 24 * coordinate[1].SmoothingPoly[i].Factor[2] * coordinate[1].SmoothingPoly[i].Factor[3] + 24 * coordinate[2].SmoothingPoly[i].Factor[2] * coordinate[2].SmoothingPoly[i].Factor[3];
                polycombined.Factor[2] = 48 * coordinate[0].SmoothingPoly[i].Factor[2] * coordinate[0].SmoothingPoly[i].Factor[4] + 36 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[3], 2) + 48 * coordinate[1].SmoothingPoly[i].Factor[2] * coordinate[1].SmoothingPoly[i].Factor[4] + 36 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[3], 2) + 48 * coordinate[2].SmoothingPoly[i].Factor[2] * coordinate[2].SmoothingPoly[i].Factor[4] + 36 * Math.Pow(coordinate[2].SmoothingPoly[i].Factor[3], 2);
                polycombined.Factor[3] = 80 * coordinate[0].SmoothingPoly[i].Factor[2] * coordinate[0].SmoothingPoly[i].Factor[5] + 144 * coordinate[0].SmoothingPoly[i].Factor[3] * coordinate[0].SmoothingPoly[i].Factor[4] + 80 * coordinate[1].SmoothingPoly[i].Factor[2] * coordinate[1].SmoothingPoly[i].Factor[5] + 144 * coordinate[1].SmoothingPoly[i].Factor[3] * coordinate[1].SmoothingPoly[i].Factor[4] + 80 * coordinate[2].SmoothingPoly[i].Factor[2] * coordinate[2].SmoothingPoly[i].Factor[5] + 144 * coordinate[2].SmoothingPoly[i].Factor[3] * coordinate[2].SmoothingPoly[i].Factor[4];
                polycombined.Factor[4] = 240 * coordinate[0].SmoothingPoly[i].Factor[3] * coordinate[0].SmoothingPoly[i].Factor[5] + 144 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[4], 2) + 240 * coordinate[1].SmoothingPoly[i].Factor[3] * coordinate[1].SmoothingPoly[i].Factor[5] + 144 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[4], 2) + 240 * coordinate[2].SmoothingPoly[i].Factor[3] * coordinate[2].SmoothingPoly[i].Factor[5] + 144 * Math.Pow(coordinate[2].SmoothingPoly[i].Factor[4], 2);
                polycombined.Factor[5] = 480 * coordinate[0].SmoothingPoly[i].Factor[4] * coordinate[0].SmoothingPoly[i].Factor[5] + 480 * coordinate[1].SmoothingPoly[i].Factor[4] * coordinate[1].SmoothingPoly[i].Factor[5] + 480 * coordinate[2].SmoothingPoly[i].Factor[4] * coordinate[2].SmoothingPoly[i].Factor[5];
                polycombined.Factor[6] = 400 * Math.Pow(coordinate[1].SmoothingPoly[i].Factor[5], 2) + 400 * Math.Pow(coordinate[0].SmoothingPoly[i].Factor[5], 2) + 400 * Math.Pow(coordinate[2].SmoothingPoly[i].Factor[5], 2);
                polycombined.Factor[7] = 0;
                polycombined.DefineWithFactors();
                polycombined.auto_define = false;
                polycombined.EvaluateMinMax();
                minSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMin));
                maxSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMax));
              }
              else
              {
                minSpeed[i] = 0;
                maxSpeed[i] = 0;
              }
              if (i == 2)
              {
                minSpeed[0] = minSpeed[2];
                minSpeed[1] = 0;
                maxSpeed[0] = maxSpeed[2];
                maxSpeed[1] = 0;
              }
              else
              {
                double vMin = minSpeed[i];
                if (vMin < minSpeed[0])
                  minSpeed[0] = vMin;
                vMin = maxSpeed[i];
                if (vMin > maxSpeed[0])
                  maxSpeed[0] = vMin;
              }
            }
          }
          else
          {
            // Dimensions other than 2 or 3 get zeros in every entry.
            for (int i = 0; i < numberOfPoints; i++)
            {
              minSpeed[i] = 0;
              maxSpeed[i] = 0;
            }
          }
          break;
        // For a cubic the squared magnitude is a quadratic in x, so its extremes on a segment lie
        // at the two ends or at the vertex. The end values come from each segment's aStart and
        // aEnd, and each candidate widens both the segment range and the overall range.
        case SplineTypes.Cubic:
          {
            if (dimension == 2)
            {
              for (int i = 1; i < numberOfPoints; i++)
              {
                // Segments run from 1 to numberOfPoints-1; the range starts from the norm of the
                // aStart values across coordinates, with min and max equal.
                minSpeed[i] = Math.Sqrt(Math.Pow(coordinate[0].Poly[i].aStart, 2) + Math.Pow(coordinate[1].Poly[i].aStart, 2));
                maxSpeed[i] = minSpeed[i];
                // The first segment seeds entry 0 before any comparison.
                if (i == 1)
                {
                  minSpeed[0] = minSpeed[1];
                  maxSpeed[0] = maxSpeed[1];
                }
                // polk2 and polk3 are the x and x^2 coefficients of 4Σa2^2 + 24Σa2a3 x + 36Σa3^2
                // x^2.
                double polk2 = 24 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[3]+ 24 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[3];
                double polk3 = 36 * Math.Pow(coordinate[0].Poly[i].Factor[3], 2) + 36 * Math.Pow(coordinate[1].Poly[i].Factor[3], 2);

                // The vertex -polk2/(2 polk3) counts only if it lies strictly inside (0, sX),
                // using the first coordinate's sX. When polk3 is 0 the quotient is NaN or
                // infinite, both comparisons fail, and the vertex is skipped.
                if (-0.5 * polk2 / polk3 > 0 && -0.5 * polk2 / polk3 < coordinate[0].Poly[i].sX)
                {
                  // Value at the vertex, c - b^2/(4a) with a = polk3, b = polk2 and c = 4Σa2^2.
                  // For example, a2 = 1 and a3 = -1 in one coordinate give polk2 = -24, polk3 =
                  // 36, a vertex at 1/3 and a value of 4 - 576/144 = 0.
                  double valInSqrt = -1 / polk3 * Math.Pow(polk2, 2) / 4 + 4 * Math.Pow(coordinate[0].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].Poly[i].Factor[2], 2);
                  // Rounding can leave this slightly negative; such a vertex is skipped rather
                  // than passed to Math.Sqrt.
                  if(valInSqrt>= 0)
                  {
                    valInSqrt = Math.Sqrt(valInSqrt);
                    if (valInSqrt < minSpeed[i])
                      minSpeed[i] = valInSqrt;
                    if (valInSqrt > maxSpeed[i])
                      maxSpeed[i] = valInSqrt;
                    if (valInSqrt < minSpeed[0])
                      minSpeed[0] = valInSqrt;
                    if (valInSqrt > maxSpeed[0])
                      maxSpeed[0] = valInSqrt;
                  }
                }

                // The end of the segment is checked the same way, from the aEnd values.
                double aStarttest = Math.Sqrt(Math.Pow(coordinate[0].Poly[i].aEnd, 2) + Math.Pow(coordinate[1].Poly[i].aEnd, 2));
                if (aStarttest < minSpeed[i])
                  minSpeed[i] = aStarttest;
                if (aStarttest > maxSpeed[i])
                  maxSpeed[i] = aStarttest;
                if (aStarttest < minSpeed[0])
                  minSpeed[0] = aStarttest;
                if (aStarttest > maxSpeed[0])
                  maxSpeed[0] = aStarttest;
              }
            }
            else if (dimension == 3)
            {
              // Three-coordinate version of the same steps.
              for (int i = 1; i < numberOfPoints; i++)
              {
                minSpeed[i] = Math.Sqrt(Math.Pow(coordinate[0].Poly[i].aStart, 2) + Math.Pow(coordinate[1].Poly[i].aStart, 2) + Math.Pow(coordinate[2].Poly[i].aStart, 2));
                maxSpeed[i] = minSpeed[i];
                if (i == 1)
                {
                  minSpeed[0] = minSpeed[1];
                  maxSpeed[0] = maxSpeed[1];
                }
                double polk2 = 24 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[3] + 24 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[3] + 24 * coordinate[2].Poly[i].Factor[2] * coordinate[2].Poly[i].Factor[3];
                double polk3 = 36 * Math.Pow(coordinate[0].Poly[i].Factor[3], 2) + 36 * Math.Pow(coordinate[1].Poly[i].Factor[3], 2) + 36 * Math.Pow(coordinate[2].Poly[i].Factor[3], 2);

                if (-0.5 * polk2 / polk3 > 0 && -0.5 * polk2 / polk3 < coordinate[0].Poly[i].sX)
                {
                  double valInSqrt = -1 / polk3 * Math.Pow(polk2, 2) / 4 + 4 * Math.Pow(coordinate[0].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[2].Poly[i].Factor[2], 2);
                  if (valInSqrt >= 0)
                  {
                    valInSqrt = Math.Sqrt(valInSqrt);
                    if (valInSqrt < minSpeed[i])
                      minSpeed[i] = valInSqrt;
                    if (valInSqrt > maxSpeed[i])
                      maxSpeed[i] = valInSqrt;
                    if (valInSqrt < minSpeed[0])
                      minSpeed[0] = valInSqrt;
                    if (valInSqrt > maxSpeed[0])
                      maxSpeed[0] = valInSqrt;
                  }
                }
                double aStarttest = Math.Sqrt(Math.Pow(coordinate[0].Poly[i].aEnd, 2) + Math.Pow(coordinate[1].Poly[i].aEnd, 2) + Math.Pow(coordinate[2].Poly[i].aEnd, 2));
                if (aStarttest < minSpeed[i])
                  minSpeed[i] = aStarttest;
                if (aStarttest > maxSpeed[i])
                  maxSpeed[i] = aStarttest;
                if (aStarttest < minSpeed[0])
                  minSpeed[0] = aStarttest;
                if (aStarttest > maxSpeed[0])
                  maxSpeed[0] = aStarttest;
              }
              
            }
            else
            {
              // Dimensions other than 2 or 3 get zeros in every entry.
              for (int i = 0; i < numberOfPoints; i++)
              {
                minSpeed[i] = 0;
                maxSpeed[i] = 0;
              }
            }
            break;
          }
        // Quartic segments are evaluated as degree-four polynomials.
        case SplineTypes.Quartic:
          polycombined = PolyFactory.CreateObject();
          if (dimension == 2)
          {
            for (int i = 1; i < numberOfPoints; i++)
            {
              // Factor[5] of each coordinate's segment polynomial is set to 0 in place, so the
              // change stays in the coordinate splines after this method returns.
              coordinate[0].Poly[i].Factor[5] = 0;
              coordinate[1].Poly[i].Factor[5] = 0;

              polycombined.sX = coordinate[0].Poly[i].sX;

              // The quintic expansion with every a5 term dropped, which leaves degree four: 4a2^2,
              // 24a2a3, 48a2a4 + 36a3^2, 144a3a4 and 144a4^2.
              polycombined.Factor[0] = 4 * Math.Pow(coordinate[0].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].Poly[i].Factor[2], 2);
              polycombined.Factor[1] = 24 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[3] + 24 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[3];
              polycombined.Factor[2] = 48 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[0].Poly[i].Factor[3], 2) + 48 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[1].Poly[i].Factor[3], 2);
              polycombined.Factor[3] = 144 * coordinate[0].Poly[i].Factor[3] * coordinate[0].Poly[i].Factor[4] + 144 * coordinate[1].Poly[i].Factor[3] * coordinate[1].Poly[i].Factor[4];
              polycombined.Factor[4] = 144 * Math.Pow(coordinate[0].Poly[i].Factor[4], 2) + 144 * Math.Pow(coordinate[1].Poly[i].Factor[4], 2);
              polycombined.Factor[5] = 0;
              polycombined.Factor[6] = 0;
              polycombined.Factor[7] = 0;

              polycombined.DefineWithFactors();
              polycombined.auto_define = false;
              polycombined.EvaluateMinMax();
              minSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMin));
              maxSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMax));
              // Segment 1 seeds the overall entry 0; later segments can only widen it.
              if (i == 1)
              {
                minSpeed[0] = minSpeed[1];
                maxSpeed[0] = maxSpeed[1];
              }
              else
              {
                // The roots are taken again from the same sMin and sMax, so they equal minSpeed[i]
                // and maxSpeed[i].
                double minTemp = Math.Sqrt(Math.Max(0, polycombined.sMin));
                if (minTemp < minSpeed[0])
                  minSpeed[0] = minTemp;
                minTemp = Math.Sqrt(Math.Max(0, polycombined.sMax));
                if (minTemp > maxSpeed[0])
                  maxSpeed[0] = minTemp;
              }
            }
          }
          else if (dimension == 3)
          {
            // Three-coordinate version, zeroing Factor[5] in all three coordinate polynomials.
            for (int i = 1; i < numberOfPoints; i++)
            {
              coordinate[0].Poly[i].Factor[5] = 0;
              coordinate[1].Poly[i].Factor[5] = 0;
              coordinate[2].Poly[i].Factor[5] = 0;

              polycombined.sX = coordinate[0].Poly[i].sX;

              polycombined.Factor[0] = 4 * Math.Pow(coordinate[0].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[2].Poly[i].Factor[2], 2);
              polycombined.Factor[1] = 24 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[3] + 24 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[3] + 24 * coordinate[2].Poly[i].Factor[2] * coordinate[2].Poly[i].Factor[3];
              polycombined.Factor[2] = 48 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[0].Poly[i].Factor[3], 2) + 48 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[1].Poly[i].Factor[3], 2) + 48 * coordinate[2].Poly[i].Factor[2] * coordinate[2].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[2].Poly[i].Factor[3], 2);
              polycombined.Factor[3] = 144 * coordinate[0].Poly[i].Factor[3] * coordinate[0].Poly[i].Factor[4] + 144 * coordinate[1].Poly[i].Factor[3] * coordinate[1].Poly[i].Factor[4] + 144 * coordinate[2].Poly[i].Factor[3] * coordinate[2].Poly[i].Factor[4];
              polycombined.Factor[4] = 144 * Math.Pow(coordinate[0].Poly[i].Factor[4], 2) + 144 * Math.Pow(coordinate[1].Poly[i].Factor[4], 2) + 144 * Math.Pow(coordinate[2].Poly[i].Factor[4], 2);
              polycombined.Factor[5] = 0;
              polycombined.Factor[6] = 0;
              polycombined.Factor[7] = 0;
              polycombined.DefineWithFactors();
              polycombined.auto_define = false;
              polycombined.EvaluateMinMax();
              minSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMin));
              maxSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMax));
              if (i == 1)
              {
                minSpeed[0] = minSpeed[1];
                maxSpeed[0] = maxSpeed[1];
              }
              else
              {
                double minTemp = Math.Sqrt(Math.Max(0, polycombined.sMin));
                if (minTemp < minSpeed[0])
                  minSpeed[0] = minTemp;
                minTemp = Math.Sqrt(Math.Max(0, polycombined.sMax));
                if (minTemp > maxSpeed[0])
                  maxSpeed[0] = minTemp;
              }
            }
          }
          else
          {
            for (int i = 0; i < numberOfPoints; i++)
            {
              minSpeed[i] = 0;
              maxSpeed[i] = 0;
            }
          }
          break;

        // Quintic segments use the full degree-six expansion over Factor[2] to Factor[5], and
        // nothing in the coordinate polynomials is zeroed.
        case SplineTypes.Quintic:
          polycombined = PolyFactory.CreateObject();
          if (dimension == 2)
          {
            for (int i = 1; i < numberOfPoints; i++)
            {
              polycombined.sX = coordinate[0].Poly[i].sX;

              polycombined.Factor[0] = 4 * Math.Pow(coordinate[0].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].Poly[i].Factor[2], 2);
              polycombined.Factor[1] = 24 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[3] + 24 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[3];
              polycombined.Factor[2] = 48 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[0].Poly[i].Factor[3], 2) + 48 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[1].Poly[i].Factor[3], 2);
              polycombined.Factor[3] = 80 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[5] + 144 * coordinate[0].Poly[i].Factor[3] * coordinate[0].Poly[i].Factor[4] + 80 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[5] + 144 * coordinate[1].Poly[i].Factor[3] * coordinate[1].Poly[i].Factor[4];
              polycombined.Factor[4] = 240 * coordinate[0].Poly[i].Factor[3] * coordinate[0].Poly[i].Factor[5] + 144 * Math.Pow(coordinate[0].Poly[i].Factor[4], 2) + 240 * coordinate[1].Poly[i].Factor[3] * coordinate[1].Poly[i].Factor[5] + 144 * Math.Pow(coordinate[1].Poly[i].Factor[4], 2);
              polycombined.Factor[5] = 480 * coordinate[0].Poly[i].Factor[4] * coordinate[0].Poly[i].Factor[5] + 480 * coordinate[1].Poly[i].Factor[4] * coordinate[1].Poly[i].Factor[5];
              polycombined.Factor[6] = 400 * Math.Pow(coordinate[1].Poly[i].Factor[5], 2) + 400 * Math.Pow(coordinate[0].Poly[i].Factor[5], 2);
              polycombined.Factor[7] = 0;

              polycombined.DefineWithFactors();
              polycombined.auto_define = false;
              polycombined.EvaluateMinMax();
              minSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMin));
              maxSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMax));
              // Segment 1 seeds the overall entry 0; later segments can only widen it.
              if (i == 1)
              {
                minSpeed[0] = minSpeed[1];
                maxSpeed[0] = maxSpeed[1];
              }
              else
              {
                double minTemp = Math.Sqrt(Math.Max(0, polycombined.sMin));
                if (minTemp < minSpeed[0])
                  minSpeed[0] = minTemp;
                minTemp = Math.Sqrt(Math.Max(0, polycombined.sMax));
                if (minTemp > maxSpeed[0])
                  maxSpeed[0] = minTemp;
              }
            }
          }
          else if (dimension == 3)
          {
            // Three-coordinate version of the same expansion.
            for (int i = 1; i < numberOfPoints; i++)
            {
              polycombined.sX = coordinate[0].Poly[i].sX;

              polycombined.Factor[0] = 4 * Math.Pow(coordinate[0].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[1].Poly[i].Factor[2], 2) + 4 * Math.Pow(coordinate[2].Poly[i].Factor[2], 2);
              polycombined.Factor[1] = 24 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[3] + 24 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[3] + 24 * coordinate[2].Poly[i].Factor[2] * coordinate[2].Poly[i].Factor[3];
              polycombined.Factor[2] = 48 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[0].Poly[i].Factor[3], 2) + 48 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[1].Poly[i].Factor[3], 2) + 48 * coordinate[2].Poly[i].Factor[2] * coordinate[2].Poly[i].Factor[4] + 36 * Math.Pow(coordinate[2].Poly[i].Factor[3], 2);
              polycombined.Factor[3] = 80 * coordinate[0].Poly[i].Factor[2] * coordinate[0].Poly[i].Factor[5] + 144 * coordinate[0].Poly[i].Factor[3] * coordinate[0].Poly[i].Factor[4] + 80 * coordinate[1].Poly[i].Factor[2] * coordinate[1].Poly[i].Factor[5] + 144 * coordinate[1].Poly[i].Factor[3] * coordinate[1].Poly[i].Factor[4] + 80 * coordinate[2].Poly[i].Factor[2] * coordinate[2].Poly[i].Factor[5] + 144 * coordinate[2].Poly[i].Factor[3] * coordinate[2].Poly[i].Factor[4];
              polycombined.Factor[4] = 240 * coordinate[0].Poly[i].Factor[3] * coordinate[0].Poly[i].Factor[5] + 144 * Math.Pow(coordinate[0].Poly[i].Factor[4], 2) + 240 * coordinate[1].Poly[i].Factor[3] * coordinate[1].Poly[i].Factor[5] + 144 * Math.Pow(coordinate[1].Poly[i].Factor[4], 2) + 240 * coordinate[2].Poly[i].Factor[3] * coordinate[2].Poly[i].Factor[5] + 144 * Math.Pow(coordinate[2].Poly[i].Factor[4], 2);
              polycombined.Factor[5] = 480 * coordinate[0].Poly[i].Factor[4] * coordinate[0].Poly[i].Factor[5] + 480 * coordinate[1].Poly[i].Factor[4] * coordinate[1].Poly[i].Factor[5] + 480 * coordinate[2].Poly[i].Factor[4] * coordinate[2].Poly[i].Factor[5];
              polycombined.Factor[6] = 400 * Math.Pow(coordinate[1].Poly[i].Factor[5], 2) + 400 * Math.Pow(coordinate[0].Poly[i].Factor[5], 2) + 400 * Math.Pow(coordinate[2].Poly[i].Factor[5], 2);
              polycombined.Factor[7] = 0;

              polycombined.DefineWithFactors();
              polycombined.auto_define = false;
              polycombined.EvaluateMinMax();
              minSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMin));
              maxSpeed[i] = Math.Sqrt(Math.Max(0, polycombined.sMax));
              if (i == 1)
              {
                minSpeed[0] = minSpeed[1];
                maxSpeed[0] = maxSpeed[1];
              }
              else
              {
                double minTemp = Math.Sqrt(Math.Max(0, polycombined.sMin));
                if (minTemp < minSpeed[0])
                  minSpeed[0] = minTemp;
                minTemp = Math.Sqrt(Math.Max(0, polycombined.sMax));
                if (minTemp > maxSpeed[0])
                  maxSpeed[0] = minTemp;
              }
            }
          }
          else
          {
            for (int i = 0; i < numberOfPoints; i++)
            {
              minSpeed[i] = 0;
              maxSpeed[i] = 0;
            }
          }
          break;
        // This type is not evaluated: every entry is set to 0, and the call still returns true.
        case SplineTypes.Septimic:
          {
            for (int i = 0; i < numberOfPoints; i++)
            {
              minSpeed[i] = 0;
              maxSpeed[i] = 0;
            }
            break;
          }
        // Any other type value returns false and leaves the arrays untouched.
        default:
          return false;
      }
      return true;
    }
  }
}
