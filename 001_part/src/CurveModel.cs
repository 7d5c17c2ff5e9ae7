/*
 * Fits one curve as several one-dimensional elements that share a point count (order), a fit mode
 * and a knot sequence. Prepare turns the elements' Points into cumulative chord-length knots,
 * scales the start and end slope vectors to unit length across elements, and solves each element.
 * ComputeSpeedLimits then reads the solved segment coefficients. For each segment it writes the
 * smallest and largest norm taken across elements, and index 0 holds the range over all segments.
 * The ElementCount and Order setters reallocate the shared arrays, so set them first, then slopes
 * and slack factors, then call Prepare, then ComputeSpeedLimits.
 */
using System;

internal sealed class CurveModel : IModel
{
    /// <summary>
    /// Holds one entry per element, default 1.0. An entry of 1E+30 or more is left out of the
    /// normalization in Prepare and is passed to its element unchanged.
    /// </summary>
    private double[] startSlopes;
    private double[] endSlopes;
    /// <summary>
    /// Created by ElementFactory. Every entry gets Order and Mode again whenever either one
    /// changes, and Prepare gives all of them the same knots.
    /// </summary>
    private IElement[] elements;
    /// <summary>
    /// Has length order. Index 0 holds the range over all segments and index m the range for
    /// segment m; only ComputeSpeedLimits fills it.
    /// </summary>
    private double[] minSpeeds;
    private double[] maxSpeeds;
    /// <summary>
    /// Has length order + 1, so index order is valid. Prepare copies entries 2..order into each
    /// element, and the Slack branch records 0 for any segment whose factor is not positive.
    /// </summary>
    private double[] slackFactors;
    /// <summary>
    /// Both counts start at 2, and their setters never let them fall below 2.
    /// </summary>
    private int elementCount = 2;
    private int order = 2;
    private FitMode fitMode = FitMode.Cubic;

    /// <summary>
    /// Builds the default model: two elements, order 2 and Cubic mode, with every slope 1.0 and the
    /// speed and slack arrays zeroed.
    /// </summary>
    public CurveModel()
    {
        elements = ElementFactory.CreateElements(elementCount);
        startSlopes = new double[elementCount];
        endSlopes = new double[elementCount];
        for (int i = 0; i < elementCount; i++)
        {
            startSlopes[i] = 1.0;
            endSlopes[i] = 1.0;
            elements[i].Order = order;
            elements[i].Mode = fitMode;
        }
        // These lengths follow order, not the element count, so the ElementCount setter leaves
        // them alone.
        minSpeeds = new double[order];
        maxSpeeds = new double[order];
        slackFactors = new double[order + 1];
    }

    public int ElementCount
    {
        get
        {
            return elementCount;
        }
        // The check runs before the clamp, so setting 1 while the count is 2 still rebuilds. Any
        // change throws away the old elements along with their points and resets all slopes to
        // 1.0.
        set
        {
            if (elementCount != value)
            {
                elementCount = value;
                if (elementCount < 2)
                {
                    elementCount = 2;
                }
                // The elements are new objects, so any points or results held by the old elements
                // are gone and Prepare must run again.
                elements = ElementFactory.CreateElements(elementCount);
                startSlopes = new double[elementCount];
                endSlopes = new double[elementCount];
                for (int i = 0; i < elementCount; i++)
                {
                    startSlopes[i] = 1.0;
                    endSlopes[i] = 1.0;
                    elements[i].Order = order;
                    elements[i].Mode = fitMode;
                }
            }
        }
    }

    public int Order
    {
        get
        {
            return order;
        }
        // Values below 2 become 2. The existing elements are kept and only told the new order. The
        // speed and slack arrays are replaced with zeroed ones; order 5 gives lengths 5, 5 and 6.
        // Slack factors set before an Order change are therefore lost.
        set
        {
            if (order != value)
            {
                order = value;
                if (order < 2)
                {
                    order = 2;
                }
                // Mode is pushed again next to Order, so every element carries both values after
                // the change.
                for (int i = 0; i < elementCount; i++)
                {
                    elements[i].Order = order;
                    elements[i].Mode = fitMode;
                }
                minSpeeds = new double[order];
                maxSpeeds = new double[order];
                slackFactors = new double[order + 1];
            }
        }
    }

    public FitMode FitMode
    {
        get
        {
            return fitMode;
        }
        // Sends the mode to every element even when the value has not changed.
        set
        {
            fitMode = value;
            for (int i = 0; i < elementCount; i++)
            {
                elements[i].Mode = fitMode;
            }
        }
    }

    /// <summary>
    /// Returns the live array, so callers set slopes by writing into it. A reference taken before
    /// an ElementCount change still points at the array that was replaced.
    /// </summary>
    public double[] StartSlopes
    {
        get
        {
            return startSlopes;
        }
    }

    public double[] EndSlopes
    {
        get
        {
            return endSlopes;
        }
    }

    /// <summary>
    /// Callers fill each element's Points through this array before calling Prepare.
    /// </summary>
    public IElement[] Elements
    {
        get
        {
            return elements;
        }
    }

    /// <summary>
    /// Live arrays filled by ComputeSpeedLimits. They are replaced, not cleared, when Order
    /// changes.
    /// </summary>
    public double[] MinSpeeds
    {
        get
        {
            return minSpeeds;
        }
    }

    public double[] MaxSpeeds
    {
        get
        {
            return maxSpeeds;
        }
    }

    /// <summary>
    /// Live array that Prepare reads. It is replaced on every Order change.
    /// </summary>
    public double[] SlackFactors
    {
        get
        {
            return slackFactors;
        }
    }

    /// <summary>
    /// Stored only on the first segment of the first element. ComputeSpeedLimits does nothing while
    /// it is empty.
    /// </summary>
    public string ElementName
    {
        get
        {
            return elements[0].Segments[0].Name;
        }
        set
        {
            elements[0].Segments[0].Name = value;
        }
    }

    /// <summary>
    /// Returns 0 on success. Otherwise it returns the first negative value from an element's Solve,
    /// and the elements after that one are not solved.
    /// </summary>
    public int Prepare()
    {
        double startNorm = 0.0;
        double endNorm = 0.0;
        for (int i = 0; i < elementCount; i++)
        {
            // Knots start at index 1, matching the Points[1..order] read below.
            elements[i].Knots[1] = 0.0;
            // Slopes of 1E+30 or more are left out of the vector length. For slopes (3, 1E+30) the
            // norm is 3, so element 0 gets 1.0 and element 1 gets 1E+30 unchanged.
            if (startSlopes[i] < 1E+30)
            {
                startNorm += startSlopes[i] * startSlopes[i];
            }
            if (endSlopes[i] < 1E+30)
            {
                endNorm += endSlopes[i] * endSlopes[i];
            }
        }
        // Both norms are lengths across elements, so normalization below scales every element by
        // the same factor.
        startNorm = Math.Sqrt(startNorm);
        endNorm = Math.Sqrt(endNorm);
        // Each knot step is the Euclidean distance between consecutive points, measured across all
        // elements. With two elements and points (0, 0) then (3, 4), the knots are 0 and 5.
        for (int j = 2; j <= order; j++)
        {
            double distance = 0.0;
            for (int i = 0; i < elementCount; i++)
            {
                double delta = elements[i].Points[j] - elements[i].Points[j - 1];
                distance += delta * delta;
            }
            // Identical points in all elements give a zero step, so two knots in a row can be
            // equal.
            distance = Math.Sqrt(distance);
            for (int i = 0; i < elementCount; i++)
            {
                // Every element gets the same knot value, which lets later code use element 0's
                // spans for all elements.
                elements[i].Knots[j] = elements[i].Knots[j - 1] + distance;
                // Copies the model's slack factor for this knot; index 1 is never copied.
                elements[i].SlackFactors[j] = slackFactors[j];
            }
        }
        for (int i = 0; i < elementCount; i++)
        {
            // Dividing by the norm makes the start slopes a unit vector, so (3, 4) becomes (0.6,
            // 0.8). If the norm is zero, the raw values are passed on.
            if (startSlopes[i] < 1E+30 && startNorm > 0.0)
            {
                elements[i].StartSlope = startSlopes[i] / startNorm;
            }
            else
            {
                elements[i].StartSlope = startSlopes[i];
            }
            // Start curvature is always 0. End curvature is 0 too, except in Quartic mode, where
            // it is 1E+30.
            elements[i].StartCurvature = 0.0;
            if (endSlopes[i] < 1E+30 && endNorm > 0.0)
            {
                elements[i].EndSlope = endSlopes[i] / endNorm;
            }
            else
            {
                elements[i].EndSlope = endSlopes[i];
            }
            if (fitMode == FitMode.Quartic)
            {
                elements[i].EndCurvature = 1E+30;
            }
            else
            {
                elements[i].EndCurvature = 0.0;
            }
            // Solve runs after this element's knots, slopes and curvatures are all set. An earlier
            // element's success is not undone if a later one fails.
            int result = elements[i].Solve();
            if (result < 0)
            {
                return result;
            }
        }
        return 0;
    }

    /// <summary>
    /// Returns false without writing anything when ElementName is empty or the mode is none of the
    /// five handled ones; otherwise it fills minSpeeds and maxSpeeds and returns true. Values are
    /// computed only for element counts 2 and 3; any other count zeroes both arrays. It reads the
    /// segments as they stand, so it belongs after Prepare.
    /// </summary>
    public bool ComputeSpeedLimits()
    {
        if (ElementName == string.Empty)
        {
            return false;
        }

        CurveBase term;

        // Each branch sums the terms of the same segment index across elements. The span comes
        // from element 0 alone, which works because Prepare gives every element the same knots.
        switch (fitMode)
        {
            case FitMode.Slack:
                // One term object is reused for every segment, and all eight of its coefficients
                // are rewritten on each pass.
                term = EnergyTermFactory.Create();
                if (elementCount == 2)
                {
                    // Indices 0 and 1 start at 0. With order 2 the loop below does not run, so
                    // they stay 0.
                    maxSpeeds[0] = 0.0;
                    maxSpeeds[1] = 0.0;
                    minSpeeds[0] = 0.0;
                    minSpeeds[1] = 0.0;

                    // Slack segments start at index 2, and index 1 of both arrays is kept at 0.
                    for (int j = 2; j < order; j++)
                    {
                        if (slackFactors[j] > 0.0)
                        {
                            term.Span = elements[0].SlackSegments[j].Span;
                            // Read Coefficients[k] of a slack segment as its t^k coefficient.
                            // These seven values are then the coefficients of the square of 2c2 +
                            // 6c3 t + 12c4 t^2 + 20c5 t^3, summed over both elements: 4c2^2,
                            // 24c2c3, 48c2c4 + 36c3^2, 80c2c5 + 144c3c4, 240c3c5 + 144c4^2,
                            // 480c4c5 and 400c5^2.
                            term.Coefficients[0] = 4.0 * Math.Pow(elements[0].SlackSegments[j].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].SlackSegments[j].Coefficients[2], 2.0);
                            term.Coefficients[1] = 24.0 * elements[0].SlackSegments[j].Coefficients[2] * elements[0].SlackSegments[j].Coefficients[3] + 24.0 * elements[1].SlackSegments[j].Coefficients[2] * elements[1].SlackSegments[j].Coefficients[3];
                            term.Coefficients[2] = 48.0 * elements[0].SlackSegments[j].Coefficients[2] * elements[0].SlackSegments[j].Coefficients[4] + 36.0 * Math.Pow(elements[0].SlackSegments[j].Coefficients[3], 2.0) + 48.0 * elements[1].SlackSegments[j].Coefficients[2] * elements[1].SlackSegments[j].Coefficients[4] + 36.0 * Math.Pow(elements[1].SlackSegments[j].Coefficients[3], 2.0);
                            term.Coefficients[3] = 80.0 * elements[0].SlackSegments[j].Coefficients[2] * elements[0].SlackSegments[j].Coefficients[5] + 144.0 * elements[0].SlackSegments[j].Coefficients[3] * elements[0].SlackSegments[j].Coefficients[4] + 80.0 * elements[1].SlackSegments[j].Coefficients[2] * elements[1].SlackSegments[j].Coefficients[5] + 144.0 * elements[1].SlackSegments[j].Coefficients[3] * elements[1].SlackSegments[j].Coefficients[4];
                            term.Coefficients[4] = 240.0 * elements[0].SlackSegments[j].Coefficients[3] * elements[0].SlackSegments[j].Coefficients[5] + 144.0 * Math.Pow(elements[0].SlackSegments[j].Coefficients[4], 2.0) + 240.0 * elements[1].SlackSegments[j].Coefficients[3] * elements[1].SlackSegments[j].Coefficients[5] + 144.0 * Math.Pow(elements[1].SlackSegments[j].Coefficients[4], 2.0);
                            term.Coefficients[5] = 480.0 * elements[0].SlackSegments[j].Coefficients[4] * elements[0].SlackSegments[j].Coefficients[5] + 480.0 * elements[1].SlackSegments[j].Coefficients[4] * elements[1].SlackSegments[j].Coefficients[5];
                            term.Coefficients[6] = 400.0 * Math.Pow(elements[1].SlackSegments[j].Coefficients[5], 2.0) + 400.0 * Math.Pow(elements[0].SlackSegments[j].Coefficients[5], 2.0);
                            // A degree-six sum has no seventh-power term, so this slot is set to
                            // zero.
                            term.Coefficients[7] = 0.0;
                            term.Normalize();
                            term.Verbose = false;
                            // The extrema over the span are squared norms, so each is clamped at 0
                            // before the square root. A slightly negative result from rounding
                            // gives 0 instead of NaN.
                            term.FindExtrema();
                            minSpeeds[j] = Math.Sqrt(Math.Max(0.0, term.Minimum));
                            maxSpeeds[j] = Math.Sqrt(Math.Max(0.0, term.Maximum));
                        }
                        else
                        {
                            // A segment with no positive slack factor records 0, and that 0 still
                            // counts toward the overall range below.
                            minSpeeds[j] = 0.0;
                            maxSpeeds[j] = 0.0;
                        }
                        // Segment 2 sets the first overall range at index 0, and later segments
                        // only widen it. Segment ranges [2, 5] and [1, 4] give [1, 5].
                        if (j == 2)
                        {
                            minSpeeds[0] = minSpeeds[2];
                            minSpeeds[1] = 0.0;
                            maxSpeeds[0] = maxSpeeds[2];
                            maxSpeeds[1] = 0.0;
                        }
                        else
                        {
                            double value = minSpeeds[j];
                            if (value < minSpeeds[0])
                            {
                                minSpeeds[0] = value;
                            }
                            value = maxSpeeds[j];
                            if (value > maxSpeeds[0])
                            {
                                maxSpeeds[0] = value;
                            }
                        }
                    }
                }
                else if (elementCount == 3)
                {
                    // Same steps as the two-element case, with a third element's terms added to
                    // every coefficient.
                    maxSpeeds[0] = 0.0;
                    maxSpeeds[1] = 0.0;
                    minSpeeds[0] = 0.0;
                    minSpeeds[1] = 0.0;
                    for (int k = 2; k < order; k++)
                    {
                        if (slackFactors[k] > 0.0)
                        {
                            // As above, element 0's span stands for all three elements.
                            term.Span = elements[0].SlackSegments[k].Span;
                            term.Coefficients[0] = 4.0 * Math.Pow(elements[0].SlackSegments[k].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].SlackSegments[k].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[2].SlackSegments[k].Coefficients[2], 2.0);
                            term.Coefficients[1] = 24.0 * elements[0].SlackSegments[k].Coefficients[2] * elements[0].SlackSegments[k].Coefficients[3] + 24.0 * elements[1].SlackSegments[k].Coefficients[2] * elements[1].SlackSegments[k].Coefficients[3] + 24.0 * elements[2].SlackSegments[k].Coefficients[2] * elements[2].SlackSegments[k].Coefficients[3];
                            term.Coefficients[2] = 48.0 * elements[0].SlackSegments[k].Coefficients[2] * elements[0].SlackSegments[k].Coefficients[4] + 36.0 * Math.Pow(elements[0].SlackSegments[k].Coefficients[3], 2.0) + 48.0 * elements[1].SlackSegments[k].Coefficients[2] * elements[1].SlackSegments[k].Coefficients[4] + 36.0 * Math.Pow(elements[1].SlackSegments[k].Coefficients[3], 2.0) + 48.0 * elements[2].SlackSegments[k].Coefficients[2] * elements[2].SlackSegments[k].Coefficients[4] + 36.0 * Math.Pow(elements[2].SlackSegments[k].Coefficients[3], 2.0);
                            term.Coefficients[3] = 80.0 * elements[0].SlackSegments[k].Coefficients[2] * elements[0].SlackSegments[k].Coefficients[5] + 144.0 * elements[0].SlackSegments[k].Coefficients[3] * elements[0].SlackSegments[k].Coefficients[4] + 80.0 * elements[1].SlackSegments[k].Coefficients[2] * elements[1].SlackSegments[k].Coefficients[5] + 144.0 * elements[1].SlackSegments[k].Coefficients[3] * elements[1].SlackSegments[k].Coefficients[4] + 80.0 * elements[2].SlackSegments[k].Coefficients[2] * elements[2].SlackSegments[k].Coefficients[5] + 144.0 * elements[2].SlackSegments[k].Coefficients[3] * elements[2].SlackSegments[k].Coefficients[4];
                            term.Coefficients[4] = 240.0 * elements[0].SlackSegments[k].Coefficients[3] * elements[0].SlackSegments[k].Coefficients[5] + 144.0 * Math.Pow(elements[0].SlackSegments[k].Coefficients[4], 2.0) + 240.0 * elements[1].SlackSegments[k].Coefficients[3] * elements[1].SlackSegments[k].Coefficients[5] + 144.0 * Math.Pow(elements[1].SlackSegments[k].Coefficients[4], 2.0) + 240.0 * elements[2].SlackSegments[k].Coefficients[3] * elements[2].SlackSegments[k].Coefficients[5] + 144.0 * Math.Pow(elements[2].SlackSegments[k].Coefficients[4], 2.0);
                            term.Coefficients[5] = 480.0 * elements[0].SlackSegments[k].Coefficients[4] * elements[0].SlackSegments[k].Coefficients[5] + 480.0 * elements[1].SlackSegments[k].Coefficients[4] * elements[1].SlackSegments[k].Coefficients[5] + 480.0 * elements[2].SlackSegments[k].Coefficients[4] * elements[2].SlackSegments[k].Coefficients[5];
                            term.Coefficients[6] = 400.0 * Math.Pow(elements[1].SlackSegments[k].Coefficients[5], 2.0) + 400.0 * Math.Pow(elements[0].SlackSegments[k].Coefficients[5], 2.0) + 400.0 * Math.Pow(elements[2].SlackSegments[k].Coefficients[5], 2.0);
                            term.Coefficients[7] = 0.0;
                            term.Normalize();
                            term.Verbose = false;
                            term.FindExtrema();
                            // Clamped the same way as in the two-element case.
                            minSpeeds[k] = Math.Sqrt(Math.Max(0.0, term.Minimum));
                            maxSpeeds[k] = Math.Sqrt(Math.Max(0.0, term.Maximum));
                        }
                        else
                        {
                            minSpeeds[k] = 0.0;
                            maxSpeeds[k] = 0.0;
                        }
                        // Index 1 stays 0 here too, so it never holds a slack segment's range.
                        if (k == 2)
                        {
                            minSpeeds[0] = minSpeeds[2];
                            minSpeeds[1] = 0.0;
                            maxSpeeds[0] = maxSpeeds[2];
                            maxSpeeds[1] = 0.0;
                        }
                        else
                        {
                            double value = minSpeeds[k];
                            if (value < minSpeeds[0])
                            {
                                minSpeeds[0] = value;
                            }
                            value = maxSpeeds[k];
                            if (value > maxSpeeds[0])
                            {
                                maxSpeeds[0] = value;
                            }
                        }
                    }
                }
                else
                {
                    // Element counts other than 2 and 3 get all-zero ranges for every index.
                    for (int l = 0; l < order; l++)
                    {
                        minSpeeds[l] = 0.0;
                        maxSpeeds[l] = 0.0;
                    }
                }
                break;
            case FitMode.Cubic:
                // Cubic mode uses each segment's StartVelocity and EndVelocity plus the inner
                // vertex of a quadratic, and does not use the term object.
                if (elementCount == 2)
                {
                    for (int m = 1; m < order; m++)
                    {
                        // The segment range starts as the norm of the start velocities across
                        // elements, so (3, 4) gives 5. Segment 1 also sets the first overall
                        // range.
                        minSpeeds[m] = Math.Sqrt(Math.Pow(elements[0].Segments[m].StartVelocity, 2.0) + Math.Pow(elements[1].Segments[m].StartVelocity, 2.0));
                        maxSpeeds[m] = minSpeeds[m];
                        if (m == 1)
                        {
                            minSpeeds[0] = minSpeeds[1];
                            maxSpeeds[0] = maxSpeeds[1];
                        }
                        // With the same t^k reading, the square of 2c2 + 6c3 t summed over
                        // elements is 4Σc2^2 + linear t + quadratic t^2, where linear = 24Σc2c3
                        // and quadratic = 36Σc3^2.
                        double linear = 24.0 * elements[0].Segments[m].Coefficients[2] * elements[0].Segments[m].Coefficients[3] + 24.0 * elements[1].Segments[m].Coefficients[2] * elements[1].Segments[m].Coefficients[3];
                        double quadratic = 36.0 * Math.Pow(elements[0].Segments[m].Coefficients[3], 2.0) + 36.0 * Math.Pow(elements[1].Segments[m].Coefficients[3], 2.0);
                        // The vertex t = -linear / (2 quadratic) counts only when it lies strictly
                        // inside (0, Span) of element 0's segment. If quadratic is zero, the
                        // vertex is infinite or NaN, both checks fail, and the step is skipped.
                        if (-0.5 * linear / quadratic > 0 && -0.5 * linear / quadratic < elements[0].Segments[m].Span)
                        {
                            // This is the value at the vertex: the constant minus linear^2 / (4
                            // quadratic). For linear -24, quadratic 36 and constant 8, t is 1/3
                            // and the value is 8 - 4 = 4, whose root is 2. A negative result is
                            // ignored.
                            double extremum = -1.0 / quadratic * Math.Pow(linear, 2.0) / 4.0 + 4.0 * Math.Pow(elements[0].Segments[m].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].Segments[m].Coefficients[2], 2.0);
                            if (extremum >= 0.0)
                            {
                                extremum = Math.Sqrt(extremum);
                                if (extremum < minSpeeds[m])
                                {
                                    minSpeeds[m] = extremum;
                                }
                                if (extremum > maxSpeeds[m])
                                {
                                    maxSpeeds[m] = extremum;
                                }
                                if (extremum < minSpeeds[0])
                                {
                                    minSpeeds[0] = extremum;
                                }
                                if (extremum > maxSpeeds[0])
                                {
                                    maxSpeeds[0] = extremum;
                                }
                            }
                        }
                        // The norm of the end velocities widens both the segment range and the
                        // overall range at index 0.
                        double endSpeed = Math.Sqrt(Math.Pow(elements[0].Segments[m].EndVelocity, 2.0) + Math.Pow(elements[1].Segments[m].EndVelocity, 2.0));
                        if (endSpeed < minSpeeds[m])
                        {
                            minSpeeds[m] = endSpeed;
                        }
                        if (endSpeed > maxSpeeds[m])
                        {
                            maxSpeeds[m] = endSpeed;
                        }
                        if (endSpeed < minSpeeds[0])
                        {
                            minSpeeds[0] = endSpeed;
                        }
                        if (endSpeed > maxSpeeds[0])
                        {
                            maxSpeeds[0] = endSpeed;
                        }
                    }
                }
                else if (elementCount == 3)
                {
                    // Three-element version of the Cubic pass; every sum gains the third element's
                    // term.
                    for (int n = 1; n < order; n++)
                    {
                        minSpeeds[n] = Math.Sqrt(Math.Pow(elements[0].Segments[n].StartVelocity, 2.0) + Math.Pow(elements[1].Segments[n].StartVelocity, 2.0) + Math.Pow(elements[2].Segments[n].StartVelocity, 2.0));
                        maxSpeeds[n] = minSpeeds[n];
                        if (n == 1)
                        {
                            minSpeeds[0] = minSpeeds[1];
                            maxSpeeds[0] = maxSpeeds[1];
                        }
                        double linear = 24.0 * elements[0].Segments[n].Coefficients[2] * elements[0].Segments[n].Coefficients[3] + 24.0 * elements[1].Segments[n].Coefficients[2] * elements[1].Segments[n].Coefficients[3] + 24.0 * elements[2].Segments[n].Coefficients[2] * elements[2].Segments[n].Coefficients[3];
                        double quadratic = 36.0 * Math.Pow(elements[0].Segments[n].Coefficients[3], 2.0) + 36.0 * Math.Pow(elements[1].Segments[n].Coefficients[3], 2.0) + 36.0 * Math.Pow(elements[2].Segments[n].Coefficients[3], 2.0);
                        // The same vertex test, against element 0's span.
                        if (-0.5 * linear / quadratic > 0 && -0.5 * linear / quadratic < elements[0].Segments[n].Span)
                        {
                            double extremum = -1.0 / quadratic * Math.Pow(linear, 2.0) / 4.0 + 4.0 * Math.Pow(elements[0].Segments[n].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].Segments[n].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[2].Segments[n].Coefficients[2], 2.0);
                            if (extremum >= 0.0)
                            {
                                extremum = Math.Sqrt(extremum);
                                if (extremum < minSpeeds[n])
                                {
                                    minSpeeds[n] = extremum;
                                }
                                if (extremum > maxSpeeds[n])
                                {
                                    maxSpeeds[n] = extremum;
                                }
                                if (extremum < minSpeeds[0])
                                {
                                    minSpeeds[0] = extremum;
                                }
                                if (extremum > maxSpeeds[0])
                                {
                                    maxSpeeds[0] = extremum;
                                }
                            }
                        }
                        // The end velocity norm now covers all three elements.
                        double endSpeed = Math.Sqrt(Math.Pow(elements[0].Segments[n].EndVelocity, 2.0) + Math.Pow(elements[1].Segments[n].EndVelocity, 2.0) + Math.Pow(elements[2].Segments[n].EndVelocity, 2.0));
                        if (endSpeed < minSpeeds[n])
                        {
                            minSpeeds[n] = endSpeed;
                        }
                        if (endSpeed > maxSpeeds[n])
                        {
                            maxSpeeds[n] = endSpeed;
                        }
                        if (endSpeed < minSpeeds[0])
                        {
                            minSpeeds[0] = endSpeed;
                        }
                        if (endSpeed > maxSpeeds[0])
                        {
                            maxSpeeds[0] = endSpeed;
                        }
                    }
                }
                else
                {
                    // Element counts other than 2 and 3 get all-zero ranges.
                    for (int i = 0; i < order; i++)
                    {
                        minSpeeds[i] = 0.0;
                        maxSpeeds[i] = 0.0;
                    }
                }
                break;
            case FitMode.Quartic:
                // Quartic mode builds the same squared second-derivative term from the main
                // segments, but only up to t^4.
                term = EnergyTermFactory.Create();
                if (elementCount == 2)
                {
                    for (int i = 1; i < order; i++)
                    {
                        // Clears Coefficients[5] on the elements' own segments, so the change
                        // stays after this call. The c5 terms then drop out, leaving 4Σc2^2,
                        // 24Σc2c3, Σ(48c2c4 + 36c3^2), 144Σc3c4 and 144Σc4^2.
                        elements[0].Segments[i].Coefficients[5] = 0.0;
                        elements[1].Segments[i].Coefficients[5] = 0.0;

                        term.Span = elements[0].Segments[i].Span;
                        term.Coefficients[0] = 4.0 * Math.Pow(elements[0].Segments[i].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].Segments[i].Coefficients[2], 2.0);
                        term.Coefficients[1] = 24.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[3] + 24.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[3];
                        term.Coefficients[2] = 48.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[0].Segments[i].Coefficients[3], 2.0) + 48.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[1].Segments[i].Coefficients[3], 2.0);
                        term.Coefficients[3] = 144.0 * elements[0].Segments[i].Coefficients[3] * elements[0].Segments[i].Coefficients[4] + 144.0 * elements[1].Segments[i].Coefficients[3] * elements[1].Segments[i].Coefficients[4];
                        term.Coefficients[4] = 144.0 * Math.Pow(elements[0].Segments[i].Coefficients[4], 2.0) + 144.0 * Math.Pow(elements[1].Segments[i].Coefficients[4], 2.0);
                        // The higher slots are zeroed on every pass because the shared term still
                        // holds values from the previous segment.
                        term.Coefficients[5] = 0.0;
                        term.Coefficients[6] = 0.0;
                        term.Coefficients[7] = 0.0;
                        term.Normalize();
                        term.Verbose = false;
                        term.FindExtrema();
                        minSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Minimum));
                        maxSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Maximum));
                        // Segment 1 sets the first overall range, and later segments widen it with
                        // the same clamped square roots.
                        if (i == 1)
                        {
                            minSpeeds[0] = minSpeeds[1];
                            maxSpeeds[0] = maxSpeeds[1];
                        }
                        else
                        {
                            // Computes the same values just stored at index i.
                            double value = Math.Sqrt(Math.Max(0.0, term.Minimum));
                            if (value < minSpeeds[0])
                            {
                                minSpeeds[0] = value;
                            }
                            value = Math.Sqrt(Math.Max(0.0, term.Maximum));
                            if (value > maxSpeeds[0])
                            {
                                maxSpeeds[0] = value;
                            }
                        }
                    }
                }
                else if (elementCount == 3)
                {
                    // Three-element Quartic pass; Coefficients[5] is cleared on all three elements
                    // before the sums.
                    for (int i = 1; i < order; i++)
                    {
                        elements[0].Segments[i].Coefficients[5] = 0.0;
                        elements[1].Segments[i].Coefficients[5] = 0.0;
                        elements[2].Segments[i].Coefficients[5] = 0.0;
                        term.Span = elements[0].Segments[i].Span;
                        term.Coefficients[0] = 4.0 * Math.Pow(elements[0].Segments[i].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].Segments[i].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[2].Segments[i].Coefficients[2], 2.0);
                        term.Coefficients[1] = 24.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[3] + 24.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[3] + 24.0 * elements[2].Segments[i].Coefficients[2] * elements[2].Segments[i].Coefficients[3];
                        term.Coefficients[2] = 48.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[0].Segments[i].Coefficients[3], 2.0) + 48.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[1].Segments[i].Coefficients[3], 2.0) + 48.0 * elements[2].Segments[i].Coefficients[2] * elements[2].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[2].Segments[i].Coefficients[3], 2.0);
                        term.Coefficients[3] = 144.0 * elements[0].Segments[i].Coefficients[3] * elements[0].Segments[i].Coefficients[4] + 144.0 * elements[1].Segments[i].Coefficients[3] * elements[1].Segments[i].Coefficients[4] + 144.0 * elements[2].Segments[i].Coefficients[3] * elements[2].Segments[i].Coefficients[4];
                        term.Coefficients[4] = 144.0 * Math.Pow(elements[0].Segments[i].Coefficients[4], 2.0) + 144.0 * Math.Pow(elements[1].Segments[i].Coefficients[4], 2.0) + 144.0 * Math.Pow(elements[2].Segments[i].Coefficients[4], 2.0);
                        term.Coefficients[5] = 0.0;
                        term.Coefficients[6] = 0.0;
                        term.Coefficients[7] = 0.0;
                        term.Normalize();
                        term.Verbose = false;
                        term.FindExtrema();
                        // Clamped at 0 as in the other term-based branches.
                        minSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Minimum));
                        maxSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Maximum));
                        if (i == 1)
                        {
                            minSpeeds[0] = minSpeeds[1];
                            maxSpeeds[0] = maxSpeeds[1];
                        }
                        else
                        {
                            double value = Math.Sqrt(Math.Max(0.0, term.Minimum));
                            if (value < minSpeeds[0])
                            {
                                minSpeeds[0] = value;
                            }
                            value = Math.Sqrt(Math.Max(0.0, term.Maximum));
                            if (value > maxSpeeds[0])
                            {
                                maxSpeeds[0] = value;
                            }
                        }
                    }
                }
                else
                {
                    // Element counts other than 2 and 3 get all-zero ranges.
                    for (int i = 0; i < order; i++)
                    {
                        minSpeeds[i] = 0.0;
                        maxSpeeds[i] = 0.0;
                    }
                }
                break;
            case FitMode.Quintic:
                // Quintic mode uses the full degree-six square on the main segments. No
                // coefficient is cleared, no slack factor is checked, and segments start at 1.
                term = EnergyTermFactory.Create();
                if (elementCount == 2)
                {
                    for (int i = 1; i < order; i++)
                    {
                        term.Span = elements[0].Segments[i].Span;
                        term.Coefficients[0] = 4.0 * Math.Pow(elements[0].Segments[i].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].Segments[i].Coefficients[2], 2.0);
                        term.Coefficients[1] = 24.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[3] + 24.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[3];
                        term.Coefficients[2] = 48.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[0].Segments[i].Coefficients[3], 2.0) + 48.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[1].Segments[i].Coefficients[3], 2.0);
                        term.Coefficients[3] = 80.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[5] + 144.0 * elements[0].Segments[i].Coefficients[3] * elements[0].Segments[i].Coefficients[4] + 80.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[5] + 144.0 * elements[1].Segments[i].Coefficients[3] * elements[1].Segments[i].Coefficients[4];
                        term.Coefficients[4] = 240.0 * elements[0].Segments[i].Coefficients[3] * elements[0].Segments[i].Coefficients[5] + 144.0 * Math.Pow(elements[0].Segments[i].Coefficients[4], 2.0) + 240.0 * elements[1].Segments[i].Coefficients[3] * elements[1].Segments[i].Coefficients[5] + 144.0 * Math.Pow(elements[1].Segments[i].Coefficients[4], 2.0);
                        term.Coefficients[5] = 480.0 * elements[0].Segments[i].Coefficients[4] * elements[0].Segments[i].Coefficients[5] + 480.0 * elements[1].Segments[i].Coefficients[4] * elements[1].Segments[i].Coefficients[5];
                        term.Coefficients[6] = 400.0 * Math.Pow(elements[1].Segments[i].Coefficients[5], 2.0) + 400.0 * Math.Pow(elements[0].Segments[i].Coefficients[5], 2.0);
                        term.Coefficients[7] = 0.0;
                        term.Normalize();
                        term.Verbose = false;
                        term.FindExtrema();
                        // Negative extrema from rounding become 0 before the root.
                        minSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Minimum));
                        maxSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Maximum));
                        if (i == 1)
                        {
                            minSpeeds[0] = minSpeeds[1];
                            maxSpeeds[0] = maxSpeeds[1];
                        }
                        else
                        {
                            double value = Math.Sqrt(Math.Max(0.0, term.Minimum));
                            if (value < minSpeeds[0])
                            {
                                minSpeeds[0] = value;
                            }
                            value = Math.Sqrt(Math.Max(0.0, term.Maximum));
                            if (value > maxSpeeds[0])
                            {
                                maxSpeeds[0] = value;
                            }
                        }
                    }
                }
                else if (elementCount == 3)
                {
                    // Three-element Quintic pass; every coefficient gains the third element's
                    // term.
                    for (int i = 1; i < order; i++)
                    {
                        term.Span = elements[0].Segments[i].Span;
                        term.Coefficients[0] = 4.0 * Math.Pow(elements[0].Segments[i].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[1].Segments[i].Coefficients[2], 2.0) + 4.0 * Math.Pow(elements[2].Segments[i].Coefficients[2], 2.0);
                        term.Coefficients[1] = 24.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[3] + 24.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[3] + 24.0 * elements[2].Segments[i].Coefficients[2] * elements[2].Segments[i].Coefficients[3];
                        term.Coefficients[2] = 48.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[0].Segments[i].Coefficients[3], 2.0) + 48.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[1].Segments[i].Coefficients[3], 2.0) + 48.0 * elements[2].Segments[i].Coefficients[2] * elements[2].Segments[i].Coefficients[4] + 36.0 * Math.Pow(elements[2].Segments[i].Coefficients[3], 2.0);
                        term.Coefficients[3] = 80.0 * elements[0].Segments[i].Coefficients[2] * elements[0].Segments[i].Coefficients[5] + 144.0 * elements[0].Segments[i].Coefficients[3] * elements[0].Segments[i].Coefficients[4] + 80.0 * elements[1].Segments[i].Coefficients[2] * elements[1].Segments[i].Coefficients[5] + 144.0 * elements[1].Segments[i].Coefficients[3] * elements[1].Segments[i].Coefficients[4] + 80.0 * elements[2].Segments[i].Coefficients[2] * elements[2].Segments[i].Coefficients[5] + 144.0 * elements[2].Segments[i].Coefficients[3] * elements[2].Segments[i].Coefficients[4];
                        term.Coefficients[4] = 240.0 * elements[0].Segments[i].Coefficients[3] * elements[0].Segments[i].Coefficients[5] + 144.0 * Math.Pow(elements[0].Segments[i].Coefficients[4], 2.0) + 240.0 * elements[1].Segments[i].Coefficients[3] * elements[1].Segments[i].Coefficients[5] + 144.0 * Math.Pow(elements[1].Segments[i].Coefficients[4], 2.0) + 240.0 * elements[2].Segments[i].Coefficients[3] * elements[2].Segments[i].Coefficients[5] + 144.0 * Math.Pow(elements[2].Segments[i].Coefficients[4], 2.0);
                        term.Coefficients[5] = 480.0 * elements[0].Segments[i].Coefficients[4] * elements[0].Segments[i].Coefficients[5] + 480.0 * elements[1].Segments[i].Coefficients[4] * elements[1].Segments[i].Coefficients[5] + 480.0 * elements[2].Segments[i].Coefficients[4] * elements[2].Segments[i].Coefficients[5];
                        term.Coefficients[6] = 400.0 * Math.Pow(elements[1].Segments[i].Coefficients[5], 2.0) + 400.0 * Math.Pow(elements[0].Segments[i].Coefficients[5], 2.0) + 400.0 * Math.Pow(elements[2].Segments[i].Coefficients[5], 2.0);
                        term.Coefficients[7] = 0.0;
                        term.Normalize();
                        term.Verbose = false;
                        term.FindExtrema();
                        // Same clamping, and segment 1 again sets the first overall range.
                        minSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Minimum));
                        maxSpeeds[i] = Math.Sqrt(Math.Max(0.0, term.Maximum));
                        if (i == 1)
                        {
                            minSpeeds[0] = minSpeeds[1];
                            maxSpeeds[0] = maxSpeeds[1];
                        }
                        else
                        {
                            double value = Math.Sqrt(Math.Max(0.0, term.Minimum));
                            if (value < minSpeeds[0])
                            {
                                minSpeeds[0] = value;
                            }
                            value = Math.Sqrt(Math.Max(0.0, term.Maximum));
                            if (value > maxSpeeds[0])
                            {
                                maxSpeeds[0] = value;
                            }
                        }
                    }
                }
                else
                {
                    // Element counts other than 2 and 3 get all-zero ranges.
                    for (int i = 0; i < order; i++)
                    {
                        minSpeeds[i] = 0.0;
                        maxSpeeds[i] = 0.0;
                    }
                }
                break;
            case FitMode.Linear:
                // Linear mode records zero ranges for every index.
                for (int i = 0; i < order; i++)
                {
                    minSpeeds[i] = 0.0;
                    maxSpeeds[i] = 0.0;
                }
                break;
            default:
                // An unhandled mode returns false and leaves both arrays as they were.
                return false;
        }
        // Reached for all five handled modes, including the ones that only write zeros.
        return true;
    }
}
