/*
 * Builds a one-dimensional motion curve through points held in times and values, indexed from 1,
 * as a chain of polynomial segments joined with matching derivatives, with an optional blend
 * polynomial at each point. Calculate runs the solver for the current spline mode, turns its
 * slopes, curvatures and jerks into segments, then fits the blends, which must come after the
 * segments they read. Setting CurrentTime then runs Evaluate, which writes position, velocity,
 * acceleration and jerk into fields read by the getters. CalculateSerializedPolys flattens the
 * blended curve into one list of pieces, which the min/max scans and CalculateFromSerializedPolys
 * read. The other methods fit normalized basis polynomials through small linear systems solved by
 * the shared LU routines, and integrate a spring-damper model that follows the curve.
 */
using System;
using QuateTra;

namespace App.Splines;

internal sealed class MotionSpline : ISpline1D
{
	/// <summary>
	/// Set at the end of a successful Calculate and cleared when the point count changes; while it
	/// is false Evaluate returns at once, so setting CurrentTime leaves the outputs as they were.
	/// </summary>
	private bool isComputed;

	/// <summary>
	/// Point times, used from index 1: indices 1..order are the user points, while 0 and order+1
	/// hold the outer ends of the first and last blends, so the array has order+2 entries.
	/// </summary>
	private double[] times;

	/// <summary>
	/// Point values, indexed like times; values[0] and values[order+1] are the outer ends of the
	/// end blends.
	/// </summary>
	private double[] values;

	/// <summary>
	/// Boundary derivatives passed to the solvers; a value of 1E+30 or more marks a condition as
	/// unset, and each solver decides which mix of set and unset values it accepts.
	/// </summary>
	private double startSlope;

	private double endSlope;

	private double startCurvature;

	private double endCurvature;

	private double startJerk;

	private double endJerk;

	/// <summary>
	/// One polynomial per interval: segments[i] spans times[i]..times[i+1] for i in 1..order-1,
	/// with its own clock from 0 to sX and positions relative to values[i]. Element 0 lies outside
	/// that range and holds Name.
	/// </summary>
	private PolyMotionProfile[] segments;

	/// <summary>
	/// Flat list of curve pieces written from index 1 by CalculateSerializedPolys; at most 2*order
	/// entries are used, and outputCount tells how many are valid.
	/// </summary>
	private PolyMotionProfile[] outputSegments;

	private int outputCount;

	private double currentTime;

	/// <summary>
	/// Outputs of the last Evaluate that got past the computed check; the getters return these
	/// fields and do no work of their own.
	/// </summary>
	private double position;

	private double velocity;

	private double acceleration;

	private double jerk;

	/// <summary>
	/// Range per output piece in indices 1..outputCount, with the overall range across all pieces
	/// in index 0; filled by EvaluateMinMax and EvaluateExtrema.
	/// </summary>
	private double[] minPositions;

	private double[] maxPositions;

	private double[] minVelocities;

	private double[] maxVelocities;

	private double[] minAccelerations;

	private double[] maxAccelerations;

	private double[] minJerks;

	private double[] maxJerks;

	/// <summary>
	/// Blend distance per point, indices 1..order; zero means the curve passes the point with no
	/// blend, and a positive value lets the blend take up to half of each neighbouring segment.
	/// </summary>
	private double[] blends;

	/// <summary>
	/// Blend polynomial per point, indexed like blends; indices 1..order get grade Poly5 in Linear
	/// mode and Poly7 in all other modes.
	/// </summary>
	private PolyMotionProfile[] blendSegments;

	/// <summary>
	/// When set, Calculate builds one blend that joins the end of the curve to its start and stores
	/// it in both blendSegments[1] and blendSegments[order].
	/// </summary>
	private bool hasSlack;

	/// <summary>
	/// Spring term of the end-effector model; only the Frequency setter writes it.
	/// </summary>
	private double stiffness;

	private double frequency;

	/// <summary>
	/// Damping term used by the integrator; only the Damping setter writes it, as twice the stored
	/// damping.
	/// </summary>
	private double dampingFactor;

	private double damping;

	private double amplitude;

	private double phase;

	/// <summary>
	/// 1 or 0 as IsEnabled is set; it scales how much of the curve velocity enters the damping
	/// force.
	/// </summary>
	private double enabledFactor = 1.0;

	private bool isEnabled = true;

	/// <summary>
	/// State of the end-effector integrator; it is carried from one IterateEndEffectorMove call to
	/// the next.
	/// </summary>
	private double displacement;

	private double speed;

	private double force;

	/// <summary>
	/// Number of steps in CalculateEndEffectorMove; the setter keeps it at 1 or more.
	/// </summary>
	private int sampleCount = 1000;

	/// <summary>
	/// Degree of the normalized basis polynomial; -1 and -2 select the fixed piecewise shapes in
	/// EvaluatePolyRaw instead of fitted coefficients.
	/// </summary>
	private int basisDegree;

	/// <summary>
	/// Fit conditions for the basis, one row per index from 1: point, derivative order and target
	/// value; CalculatePolyRaw writes the coefficients back into basisCoefficients from index 0.
	/// </summary>
	private double[] basisPoints;

	private int[] basisOrders;

	private double[] basisValues;

	private double[] basisCoefficients;

	/// <summary>
	/// Separate spline object that fits and evaluates the basis polynomial, so the basis code never
	/// touches this object's segments.
	/// </summary>
	private ISpline1D basisElement;

	/// <summary>
	/// Number of user points; every point-sized array is allocated from it, and the NumberOfPoints
	/// setter keeps it at 2 or more.
	/// </summary>
	private int order = 2;

	private SplineTypes mode = SplineTypes.Cubic;

	private MovementTypes basisKind = MovementTypes.ModTrapez;

	/// <summary>
	/// Shares of the unit interval taken by the start and stop ramps in EvaluateNormFunction; they
	/// are clamped there, not here.
	/// </summary>
	private double rampIn = 0.2;

	private double rampOut = 0.2;

	/// <summary>
	/// Converts the factory's polynomials to PolyMotionProfile; the cast throws
	/// InvalidCastException if the factory returns any other type.
	/// </summary>
	private static PolyMotionProfile[] CreateCurves(int count)
	{
		return Array.ConvertAll(PolyFactory.Create(count), poly => (PolyMotionProfile)poly);
	}

	/// <summary>
	/// Sizes every array for the default two points: segments gets order entries because index 0 is
	/// spare, blends run over 1..order, and the output and range arrays hold up to 2*order pieces
	/// plus index 0.
	/// </summary>
	public MotionSpline()
	{
		this.times = new double[this.order + 2];
		this.values = new double[this.order + 2];
		this.blends = new double[this.order + 1];
		this.minPositions = new double[2 * this.order + 1];
		this.maxPositions = new double[2 * this.order + 1];
		this.minVelocities = new double[2 * this.order + 1];
		this.maxVelocities = new double[2 * this.order + 1];
		this.minAccelerations = new double[2 * this.order + 1];
		this.maxAccelerations = new double[2 * this.order + 1];
		this.minJerks = new double[2 * this.order + 1];
		this.maxJerks = new double[2 * this.order + 1];
		this.segments = CreateCurves(this.order);
		this.blendSegments = CreateCurves(this.order + 2);
		// Only blend indices 1..order get the mode's grade; index 0 and order+1 keep the factory
		// default.
		int index = 1;
		while (index <= this.order && index >= 0)
		{
			this.blendSegments[index].Grade = (this.mode == SplineTypes.Linear) ? PolyGrades.Poly5 : PolyGrades.Poly7;
			index++;
		}
		this.outputSegments = CreateCurves(2 * this.order + 1);
		this.hasSlack = false;
	}

	/// <summary>
	/// A new count reallocates every point-sized array and all polynomials, so points, blends and
	/// computed segments are lost and isComputed is cleared until the next Calculate. Setting the
	/// same count returns early and keeps everything, and values below 2 are stored as 2.
	/// </summary>
	public int NumberOfPoints
	{
		get
		{
			return this.order;
		}
		set
		{
			if (this.order == value)
			{
				return;
			}
			this.order = value;
			if (this.order < 2)
			{
				this.order = 2;
			}
			this.times = new double[this.order + 2];
			this.values = new double[this.order + 2];
			this.blends = new double[this.order + 1];
			this.minPositions = new double[2 * this.order + 1];
			this.maxPositions = new double[2 * this.order + 1];
			this.minVelocities = new double[2 * this.order + 1];
			this.maxVelocities = new double[2 * this.order + 1];
			this.minAccelerations = new double[2 * this.order + 1];
			this.maxAccelerations = new double[2 * this.order + 1];
			this.minJerks = new double[2 * this.order + 1];
			this.maxJerks = new double[2 * this.order + 1];
			this.segments = CreateCurves(this.order);
			this.blendSegments = CreateCurves(this.order + 2);
			int index = 1;
			while (index <= this.order && index >= 0)
			{
				this.blendSegments[index].Grade = (this.mode == SplineTypes.Linear) ? PolyGrades.Poly5 : PolyGrades.Poly7;
				index++;
			}
			this.outputSegments = CreateCurves(2 * this.order + 1);
			this.hasSlack = false;
			this.isComputed = false;
		}
	}

	/// <summary>
	/// Changing the mode regrades the blend polynomials but leaves isComputed set, so the curve
	/// keeps its old shape until Calculate runs again.
	/// </summary>
	public SplineTypes SplineType
	{
		get
		{
			return this.mode;
		}
		set
		{
			this.mode = value;
			int index = 1;
			while (index <= this.order && index >= 0)
			{
				this.blendSegments[index].Grade = (this.mode == SplineTypes.Linear) ? PolyGrades.Poly5 : PolyGrades.Poly7;
				index++;
			}
		}
	}

	/// <summary>
	/// Returns the live times array; callers write the points into it directly, and a
	/// NumberOfPoints change replaces the array, so references held from before go stale.
	/// </summary>
	public double[] baseX
	{
		get { return this.times; }
	}

	public double[] baseY
	{
		get { return this.values; }
	}

	public double vStart
	{
		get { return this.startSlope; }
		set { this.startSlope = value; }
	}

	public double vEnd
	{
		get { return this.endSlope; }
		set { this.endSlope = value; }
	}

	public double aStart
	{
		get { return this.startCurvature; }
		set { this.startCurvature = value; }
	}

	public double aEnd
	{
		get { return this.endCurvature; }
		set { this.endCurvature = value; }
	}

	public double StartJerk
	{
		get { return this.startJerk; }
		set { this.startJerk = value; }
	}

	public double EndJerk
	{
		get { return this.endJerk; }
		set { this.endJerk = value; }
	}

	public IPoly[] Poly
	{
		get { return this.segments; }
	}

	public PolyMotionProfile[] OutputSegments
	{
		get { return this.outputSegments; }
	}

	/// <summary>
	/// A count above 2*order grows the point count so outputSegments can hold it. Example with
	/// order 2: 8 gives 8/2 = 4 points and 7 gives 7/2 + 1 = 4 points, both with room for 9 output
	/// entries; the reallocation clears the points and the computed state.
	/// </summary>
	public int OutputCount
	{
		get
		{
			return this.outputCount;
		}
		set
		{
			this.outputCount = value;
			if (this.outputCount > 2 * this.order && this.outputCount % 2 == 0)
			{
				this.NumberOfPoints = this.outputCount / 2;
			}
			else if (this.outputCount > 2 * this.order)
			{
				this.NumberOfPoints = this.outputCount / 2 + 1;
			}
		}
	}

	/// <summary>
	/// Setting the time runs Evaluate at once, so after a set the output getters report the curve
	/// state at that time.
	/// </summary>
	public double CurrentTime
	{
		get
		{
			return this.currentTime;
		}
		set
		{
			this.currentTime = value;
			this.Evaluate();
		}
	}

	public double Position
	{
		get { return this.position; }
	}

	public double Velocity
	{
		get { return this.velocity; }
	}

	public double Acceleration
	{
		get { return this.acceleration; }
	}

	public double Jerk
	{
		get { return this.jerk; }
	}

	public double[] MinPositions
	{
		get { return this.minPositions; }
	}

	public double[] MaxPositions
	{
		get { return this.maxPositions; }
	}

	public double[] MinVelocities
	{
		get { return this.minVelocities; }
	}

	public double[] MaxVelocities
	{
		get { return this.maxVelocities; }
	}

	public double[] MinAccelerations
	{
		get { return this.minAccelerations; }
	}

	public double[] MaxAccelerations
	{
		get { return this.maxAccelerations; }
	}

	public double[] MinJerks
	{
		get { return this.minJerks; }
	}

	public double[] MaxJerks
	{
		get { return this.maxJerks; }
	}

	public double[] SmoothingDistance
	{
		get { return this.blends; }
	}

	public IPoly[] SmoothingPoly
	{
		get { return this.blendSegments; }
	}

	public bool HasSlack
	{
		get { return this.hasSlack; }
		set { this.hasSlack = value; }
	}

	public MovementTypes MovementType
	{
		get { return this.basisKind; }
		set { this.basisKind = value; }
	}

	public double StartRamp
	{
		get { return this.rampIn; }
		set { this.rampIn = value; }
	}

	public double StopRamp
	{
		get { return this.rampOut; }
		set { this.rampOut = value; }
	}

	/// <summary>
	/// Stiffness is stored as (2π·frequency)², so 1 gives about 39.48 and 0 gives no spring force.
	/// </summary>
	public double Frequency
	{
		get
		{
			return this.frequency;
		}
		set
		{
			this.frequency = value;
			this.stiffness = 6.2831853071795862 * this.frequency * (6.2831853071795862 * this.frequency);
		}
	}

	public double Damping
	{
		get
		{
			return this.damping;
		}
		set
		{
			this.damping = value;
			this.dampingFactor = 2.0 * this.damping;
		}
	}

	public double Amplitude
	{
		get { return this.amplitude; }
		set { this.amplitude = value; }
	}

	public double Phase
	{
		get { return this.phase; }
		set { this.phase = value; }
	}

	/// <summary>
	/// Switching off sets the factor to 0, so damping then acts on the model's own speed instead of
	/// on its difference from the curve velocity.
	/// </summary>
	public bool IsEnabled
	{
		get
		{
			return this.isEnabled;
		}
		set
		{
			this.isEnabled = value;
			if (this.isEnabled)
			{
				this.enabledFactor = 1.0;
			}
			else
			{
				this.enabledFactor = 0.0;
			}
		}
	}

	public double Displacement
	{
		get { return this.displacement; }
		set { this.displacement = value; }
	}

	public double Speed
	{
		get { return this.speed; }
		set { this.speed = value; }
	}

	public double Force
	{
		get { return this.force; }
		set { this.force = value; }
	}

	/// <summary>
	/// Zero or negative values are ignored and the old count stays.
	/// </summary>
	public int SampleCount
	{
		get
		{
			return this.sampleCount;
		}
		set
		{
			if (value > 0)
			{
				this.sampleCount = value;
			}
		}
	}

	/// <summary>
	/// Runs the spring-damper model from the first user point to the last in sampleCount equal
	/// steps, starting at rest on the curve, and returns a residual: squared position gap, squared
	/// speed, squared force and squared rate of force change at the end. Each step sets CurrentTime
	/// before the integrator runs, so the model reads the curve state at the end of that step.
	/// </summary>
	public double CalculateEndEffectorMove()
	{
		if (this.Name == string.Empty)
		{
			return -1.0;
		}
		// Span of the user points; with times[1] = 0, times[order] = 2 and 1000 samples each step
		// is 0.002.
		double span = this.times[this.order] - this.times[1];
		double forceChange = 0.0;
		this.CurrentTime = this.times[1];
		this.displacement = this.Position;
		this.speed = 0.0;
		for (int i = 1; i <= this.sampleCount; i++)
		{
			// On the last pass this keeps the force from the step before, so the last step's
			// change in force can be turned into a rate below.
			if (i == this.sampleCount)
			{
				forceChange = this.force;
			}
			this.CurrentTime = (double)i / (double)this.sampleCount * span + this.times[1];
			this.IterateEndEffectorMove();
		}
		// Evaluates at the last point again so Position in the residual is the end of the curve.
		this.CurrentTime = this.times[this.order];
		// Rate of force change over one step. Example: force 2.5 after the step before and 3 after
		// the last step, with a step of 0.002, gives 250.
		forceChange = (this.force - forceChange) / (1.0 / (double)this.sampleCount * span);
		return (this.displacement - this.Position) * (this.displacement - this.Position) + this.speed * this.speed + this.force * this.force + forceChange * forceChange;
	}

	/// <summary>
	/// One integration step: the force comes from the position gap and the speed gap against the
	/// curve state already set by CurrentTime, speed is advanced with that force, and displacement
	/// is advanced with the new speed. Returns 0, or -1 without changing the state.
	/// </summary>
	public int IterateEndEffectorMove()
	{
		if (this.Name == string.Empty)
		{
			return -1;
		}
		// The step length is span / sampleCount, so this method assumes the same step as
		// CalculateEndEffectorMove.
		double span = this.times[this.order] - this.times[1];
		// Since limit is double.MaxValue, the linear law below applies to every finite gap.
		double limit = double.MaxValue;
		if (Math.Abs(this.displacement - this.Position) < limit)
		{
			// Restoring force minus damping. Example: stiffness 39.48, displacement 0.01 above the
			// curve and equal speeds give a force of -0.3948.
			this.force = -this.stiffness * (this.displacement - this.Position) - this.dampingFactor * (this.speed - this.enabledFactor * this.Velocity);
		}
		else if (this.displacement > this.Position)
		{
			this.force = -this.stiffness * limit + this.Acceleration;
		}
		else
		{
			this.force = -this.stiffness * -limit + this.Acceleration;
		}
		// Speed is updated before displacement, and the new speed then moves the displacement.
		this.speed += this.force * (1.0 / (double)this.sampleCount) * span;
		this.displacement += this.speed * (1.0 / (double)this.sampleCount) * span;
		return 0;
	}

	public string Name
	{
		get { return this.segments[0].LicenseKey; }
		set { this.segments[0].LicenseKey = value; }
	}

	/// <summary>
	/// Finds the segment at currentTime and picks one of five cases: inside the start blend, inside
	/// the end blend, inside the blend at the segment's start, inside the blend at its end, or on
	/// the plain segment. Each blend keeps its own clock from its start, so each case maps
	/// currentTime onto that clock, and blend positions are added to the position of the piece
	/// before. Returns false before Calculate, and logs and returns false on an exception.
	/// </summary>
	private bool Evaluate()
	{
		try
		{
			if (!this.isComputed)
			{
				return false;
			}
			int i;
			// Linear search for times[i] <= currentTime < times[i+1]. Times before the first point
			// give i = 1 and times from times[order-1] on give i = order-1, so the end segments
			// extend past the points. Example with times 0, 1, 3: t = 2 ends with i = 2 and t =
			// 0.5 with i = 1.
			for (i = 1; i < this.order - 1; i++)
			{
				if (this.currentTime < this.times[i + 1])
				{
					break;
				}
			}
			// Each blend may take at most half of a neighbouring segment, so two blends on one
			// segment never overlap. Example: with segments[i-1].sX = 4, blends[i] = 3 gives
			// previousSplit = max(2, 1) = 2, while blends[i] = 1 gives max(2, 3) = 3.
			double startBlend = Math.Min(this.segments[i].sX / 2.0, this.blends[i]);
			double previousSplit = Math.Max(this.segments[i - 1].sX / 2.0, this.segments[i - 1].sX - this.blends[i]);
			// endBlend is the share of segment i taken by the next blend, and currentSplit the
			// time in segment i where that blend starts. Example: sX 4 and blends[i+1] 1 give
			// endBlend 1 and currentSplit 3.
			double endBlend = Math.Min(this.segments[i].sX / 2.0, this.blends[i + 1]);
			double currentSplit = Math.Max(this.segments[i].sX / 2.0, this.segments[i].sX - this.blends[i + 1]);
			// Start blend: it runs from times[0] through times[1] and startBlend into segment 1,
			// so its clock is currentTime - times[0] and its position is added to values[0].
			if (i == 1 && this.blends[i] > 0.0 && this.currentTime - this.times[0] < this.times[i] - this.times[i - 1] + startBlend)
			{
				this.blendSegments[i].Time = this.currentTime - this.times[0];
				this.position = this.blendSegments[i].Position + this.values[0];
				this.velocity = this.blendSegments[i].Velocity;
				this.acceleration = this.blendSegments[i].Acceleration;
				this.jerk = this.blendSegments[i].Jerk;
				return true;
			}
			else if (i == this.order - 1 && this.blends[this.order] > 0.0 && this.times[this.order + 1] - this.currentTime < endBlend + this.times[i + 2] - this.times[i + 1])
			{
				this.segments[i].Time = currentSplit;
				this.blendSegments[i + 1].Time = this.currentTime - (this.times[i + 1] - endBlend);
				this.position = this.blendSegments[i + 1].Position + this.segments[i].Position + this.values[i];
				this.velocity = this.blendSegments[i + 1].Velocity;
				this.acceleration = this.blendSegments[i + 1].Acceleration;
				this.jerk = this.blendSegments[i + 1].Jerk;
				return true;
			}
			else if (i > 1 && this.blends[i] > 0.0 && this.currentTime - this.times[i] < startBlend)
			{
				this.segments[i - 1].Time = previousSplit;
				this.blendSegments[i].Time = this.currentTime - this.times[i] + (this.segments[i - 1].sX - this.segments[i - 1].Time);
				this.position = this.blendSegments[i].Position + this.segments[i - 1].Position + this.values[i - 1];
				this.velocity = this.blendSegments[i].Velocity;
				this.acceleration = this.blendSegments[i].Acceleration;
				this.jerk = this.blendSegments[i].Jerk;
			}
			else if (i < this.order - 1 && this.blends[i + 1] > 0.0 && this.times[i + 1] - this.currentTime < endBlend)
			{
				this.segments[i].Time = currentSplit;
				this.blendSegments[i + 1].Time = this.currentTime - (this.times[i + 1] - endBlend);
				this.position = this.blendSegments[i + 1].Position + this.segments[i].Position + this.values[i];
				this.velocity = this.blendSegments[i + 1].Velocity;
				this.acceleration = this.blendSegments[i + 1].Acceleration;
				this.jerk = this.blendSegments[i + 1].Jerk;
			}
			else
			{
				// Plain segment: position is relative to values[i]; velocity and acceleration come
				// from the segment, while jerk depends on the blend edge checks below.
				this.segments[i].Time = this.currentTime - this.times[i];
				this.position = this.segments[i].Position + this.values[i];
				this.velocity = this.segments[i].Velocity;
				this.acceleration = this.segments[i].Acceleration;
				// When currentTime falls exactly on a blend edge, position and jerk are taken from
				// the blend while velocity and acceleration stay from the segment.
				if (i == 1 && this.blends[i] > 0.0 && this.currentTime - this.times[0] == this.blends[i] + startBlend)
				{
					this.blendSegments[i].Time = this.currentTime - this.times[0];
					this.position = this.blendSegments[i].Position + this.values[0];
					this.jerk = this.blendSegments[i].Jerk;
				}
				else if (i == this.order - 1 && this.blends[this.order] > 0.0 && this.times[this.order + 1] - this.currentTime == endBlend + this.blends[this.order])
				{
					this.segments[i].Time = currentSplit;
					this.blendSegments[i + 1].Time = this.currentTime - (this.times[i + 1] - endBlend);
					this.position = this.blendSegments[i + 1].Position + this.segments[i].Position + this.values[i];
					this.jerk = this.blendSegments[i + 1].Jerk;
				}
				else if (i > 1 && this.blends[i] > 0.0 && this.currentTime - this.times[i] == startBlend && i < this.order - 1 && this.blends[i + 1] > 0.0 && this.times[i + 1] - this.currentTime == endBlend)
				{
					this.segments[i - 1].Time = previousSplit;
					this.blendSegments[i].Time = this.currentTime - this.times[i] + (this.segments[i - 1].sX - this.segments[i - 1].Time);
					this.position = this.blendSegments[i].Position + this.segments[i - 1].Position + this.values[i - 1];
					this.segments[i].Time = currentSplit;
					this.blendSegments[i + 1].Time = this.currentTime - (this.times[i + 1] - endBlend);
					this.position = this.blendSegments[i + 1].Position + this.segments[i].Position + this.values[i];
					this.jerk = ((Math.Sign(this.blendSegments[i].Jerk) * this.blendSegments[i].Jerk > Math.Sign(this.blendSegments[i + 1].Jerk) * this.blendSegments[i + 1].Jerk) ? this.blendSegments[i].Jerk : this.blendSegments[i + 1].Jerk);
				}
				else
				{
					this.jerk = this.segments[i].Jerk;
				}
			}
			// The oscillation is added after the case is chosen, so segments and blends hold only
			// the base shape.
			if (this.amplitude != 0.0)
			{
				this.ApplyOscillation(this.currentTime, ref this.position, ref this.velocity, ref this.acceleration, ref this.jerk, 1);
			}
			return true;
		}
		catch (ArithmeticException ex)
		{
			// The message text comes from MessageTable; the exception text goes to the console,
			// and false tells the caller the outputs were not updated.
			Console.WriteLine(MessageTable.Get(-265470277), ex.ToString());
			return false;
		}
		catch (Exception ex2)
		{
			Console.WriteLine(MessageTable.Get(-265480121), ex2.ToString());
			return false;
		}
	}

	/// <summary>
	/// Adds sign times a sine of the set amplitude and frequency, measured from times[1], together
	/// with its first three derivatives, so value, slope, curvature and jerk stay consistent. Phase
	/// shifts time, not angle: phase 0.25 at frequency 1 turns the sine into a cosine. Calculate
	/// calls it with -1 to strip the oscillation from boundary data, and Evaluate with +1 to add it
	/// back.
	/// </summary>
	private int ApplyOscillation(double time, ref double value, ref double slope, ref double curvature, ref double jerkValue, int sign)
	{
		value += (double)sign * this.amplitude * Math.Sin(6.2831853071795862 * this.frequency * (time - this.times[1] + this.phase));
		slope += (double)sign * this.amplitude * 2.0 * 3.1415926535897931 * this.frequency * Math.Cos(6.2831853071795862 * this.frequency * (time - this.times[1] + this.phase));
		curvature += (double)sign * this.amplitude * 2.0 * 3.1415926535897931 * this.frequency * 2.0 * 3.1415926535897931 * this.frequency * -Math.Sin(6.2831853071795862 * this.frequency * (time - this.times[1] + this.phase));
		jerkValue += (double)sign * this.amplitude * 2.0 * 3.1415926535897931 * this.frequency * 2.0 * 3.1415926535897931 * this.frequency * 2.0 * 3.1415926535897931 * this.frequency * -Math.Cos(6.2831853071795862 * this.frequency * (time - this.times[1] + this.phase));
		return 0;
	}

	/// <summary>
	/// Solves the chosen spline for slopes, curvatures and jerks at each point, fits segments
	/// 1..order-1 from them, fits a blend at every point with a positive blend distance, then
	/// builds the joined end blend if hasSlack is set. Returns 0 on success, -2 for an unknown
	/// mode, or a negative code from a solver or the LU routines.
	/// </summary>
	public int Calculate()
	{
		// Per-point solver results, indexed 1..order like the points.
		double[] slopes = new double[this.order + 1];
		double[] curvatures = new double[this.order + 1];
		double[] jerks = new double[this.order + 1];
		double[] saved = new double[8];
		// With an oscillation set, the end values and boundary derivatives lose the oscillation's
		// share at the first and last points, so the spline carries only the base curve. The
		// originals are kept in saved and restored near the end.
		if (this.amplitude != 0.0)
		{
			saved[0] = this.values[1];
			saved[1] = this.values[this.order];
			saved[2] = this.startSlope;
			saved[3] = this.startCurvature;
			saved[4] = this.startJerk;
			saved[5] = this.endSlope;
			saved[6] = this.endCurvature;
			saved[7] = this.endJerk;
			this.ApplyOscillation(this.times[1], ref this.values[1], ref this.startSlope, ref this.startCurvature, ref this.startJerk, -1);
			this.ApplyOscillation(this.times[this.order], ref this.values[this.order], ref this.endSlope, ref this.endCurvature, ref this.endJerk, -1);
			// The first segment's constant term is moved by the same amount as values[1].
			this.segments[1].Factor[0] += this.values[1] - saved[0];
		}
		int result;
		switch (this.mode)
		{
		// PTP solves nothing: slopes stay zero and the switch below does not change the segment
		// grades, so each segment gets zero end slopes.
		case SplineTypes.PTP:
			result = 0;
			break;
		case SplineTypes.Linear:
			result = this.CalculateLinearRaw(this.order, ref this.times, ref this.values, ref slopes);
			break;
		case SplineTypes.Quadratic:
			result = this.ComputeQuadraticSpline(this.order, ref this.times, ref this.values, ref slopes, ref curvatures, this.startSlope, this.endSlope, this.startCurvature, this.endCurvature);
			break;
		case SplineTypes.Cubic:
			// Cubic uses the tridiagonal solver when both end curvatures are zero and the full
			// system otherwise.
			result = ((this.startCurvature == 0.0 && this.endCurvature == 0.0) ? this.CalculateCubicSimple(this.order, ref this.times, ref this.values, ref slopes, ref curvatures, this.startSlope, this.endSlope) : this.CalculateCubicRaw(this.order, ref this.times, ref this.values, ref slopes, ref curvatures, this.startSlope, this.endSlope, this.startCurvature, this.endCurvature));
			break;
		case SplineTypes.Quartic:
			result = this.CalculateQuarticRaw(this.order, ref this.times, ref this.values, ref slopes, ref curvatures, ref jerks, this.startSlope, this.endSlope, this.startCurvature, this.endCurvature);
			break;
		case SplineTypes.Quintic:
			result = this.CalculateQuinticRaw(this.order, ref this.times, ref this.values, ref slopes, ref curvatures, ref jerks, this.startSlope, this.endSlope, this.startCurvature, this.endCurvature);
			break;
		case SplineTypes.Septimic:
			result = this.CalculateSeptimicRaw(this.order, ref this.times, ref this.values, ref slopes, ref curvatures, ref jerks, this.startSlope, this.endSlope, this.startCurvature, this.endCurvature, this.startJerk, this.endJerk);
			break;
		default:
			return -2;
		}
		if (result < 0)
		{
			return result;
		}
		// Each segment stores its length and rise plus the end conditions the mode provides:
		// Linear fits Poly1 with one slope, Quadratic and Cubic Poly3 from slopes, Quartic and
		// Quintic Poly5 with curvatures too, and Septimic Poly7 with jerks as well.
		// DefineWithConstraints then fits the coefficients the blends read below.
		int i = 1;
		while (i < this.order && i >= 0)
		{
			this.segments[i].sX = this.times[i + 1] - this.times[i];
			this.segments[i].Displacement = this.values[i + 1] - this.values[i];
			switch (this.mode)
			{
			case SplineTypes.Linear:
				this.segments[i].StartValue = slopes[i];
				this.segments[i].EndValue = slopes[i];
				this.segments[i].Grade = PolyGrades.Poly1;
				break;
			case SplineTypes.Quadratic:
			case SplineTypes.Cubic:
				this.segments[i].StartValue = slopes[i];
				this.segments[i].EndValue = slopes[i + 1];
				this.segments[i].Grade = PolyGrades.Poly3;
				break;
			case SplineTypes.Quartic:
			case SplineTypes.Quintic:
				this.segments[i].StartValue = slopes[i];
				this.segments[i].EndValue = slopes[i + 1];
				this.segments[i].aStart = curvatures[i];
				this.segments[i].aEnd = curvatures[i + 1];
				this.segments[i].Grade = PolyGrades.Poly5;
				break;
			case SplineTypes.Septimic:
				this.segments[i].StartValue = slopes[i];
				this.segments[i].EndValue = slopes[i + 1];
				this.segments[i].aStart = curvatures[i];
				this.segments[i].aEnd = curvatures[i + 1];
				this.segments[i].StartCurvature = jerks[i];
				this.segments[i].EndCurvature = jerks[i + 1];
				this.segments[i].Grade = PolyGrades.Poly7;
				break;
			}
			this.segments[i].UseConstraints = false;
			this.segments[i].DefineWithConstraints();
			i++;
		}
		// Blends read the segments' state, so this loop must follow the one above. A blend at
		// point i covers the tail of segment i-1 after its split and the head of segment i up to
		// segment i's Time, and takes the segments' velocity, acceleration and jerk at both joins.
		for (i = 1; i <= this.order; i++)
		{
			if (this.blends[i] > 0.0)
			{
				if (this.Name == string.Empty)
				{
					return -1;
				}
				// First blend: only its end conditions are set here, and the start ones keep
				// whatever the blend already holds. It is skipped with hasSlack, since the joined
				// blend built below replaces it.
				if (i == 1)
				{
					if (!this.hasSlack)
					{
						this.segments[i].Time = Math.Min(this.segments[i].sX / 2.0, this.blends[i]);
						// Blend length runs from times[0] into segment 1; example: times[0] = -1,
						// times[1] = 0 and a Time of 0.5 give sX 1.5.
						this.blendSegments[i].sX = this.times[i] - this.times[i - 1] + this.segments[i].Time;
						this.blendSegments[i].Displacement = this.values[i] - this.values[i - 1] + this.segments[i].Position;
						this.blendSegments[i].EndValue = this.segments[i].Velocity;
						this.blendSegments[i].aEnd = this.segments[i].Acceleration;
						this.blendSegments[i].EndCurvature = this.segments[i].Jerk;
						this.blendSegments[i].UseConstraints = false;
						this.blendSegments[i].DefineWithConstraints();
					}
				}
				else if (i == this.order)
				{
					if (!this.hasSlack)
					{
						// Last blend: it starts at the split in segment order-1 and runs to
						// times[order+1], and only its start conditions are set here.
						this.segments[i - 1].Time = Math.Max(this.segments[i - 1].sX / 2.0, this.segments[i - 1].sX - this.blends[i]);
						this.blendSegments[i].sX = this.segments[i - 1].sX - this.segments[i - 1].Time + this.times[i + 1] - this.times[i];
						this.blendSegments[i].Displacement = this.values[i + 1] - this.values[i] + (this.segments[i - 1].Displacement - this.segments[i - 1].Position);
						this.blendSegments[i].StartValue = this.segments[i - 1].Velocity;
						this.blendSegments[i].aStart = this.segments[i - 1].Acceleration;
						this.blendSegments[i].StartCurvature = this.segments[i - 1].Jerk;
						this.blendSegments[i].UseConstraints = false;
						this.blendSegments[i].DefineWithConstraints();
					}
				}
				else
				{
					// Inner blend example: previous sX 4 and blend 1 give a split of 3; this sX 2
					// gives Time min(1, 1) = 1, so the blend spans 4 - 3 + 1 = 2.
					this.segments[i - 1].Time = Math.Max(this.segments[i - 1].sX / 2.0, this.segments[i - 1].sX - this.blends[i]);
					this.segments[i].Time = Math.Min(this.segments[i].sX / 2.0, this.blends[i]);
					this.blendSegments[i].sX = this.segments[i - 1].sX - this.segments[i - 1].Time + this.segments[i].Time;
					this.blendSegments[i].Displacement = this.segments[i].Position + (this.segments[i - 1].Displacement - this.segments[i - 1].Position);
					this.blendSegments[i].StartValue = this.segments[i - 1].Velocity;
					this.blendSegments[i].EndValue = this.segments[i].Velocity;
					this.blendSegments[i].aStart = this.segments[i - 1].Acceleration;
					this.blendSegments[i].aEnd = this.segments[i].Acceleration;
					this.blendSegments[i].StartCurvature = this.segments[i - 1].Jerk;
					this.blendSegments[i].EndCurvature = this.segments[i].Jerk;
					this.blendSegments[i].UseConstraints = false;
					this.blendSegments[i].DefineWithConstraints();
				}
			}
		}
		// Joins the end of the curve to its start with one blend. Its distance is the smaller of
		// the two end blends, each capped at half of its neighbouring segment; example: blends 1
		// and 3 with end segments 4 and 2 give min(1, 2) and min(3, 1), so 1.
		if (this.hasSlack)
		{
			double startBlend = Math.Min(this.blends[1], (this.times[2] - this.times[1]) / 2.0);
			double endBlend = Math.Min(this.blends[this.order], (this.times[this.order] - this.times[this.order - 1]) / 2.0);
			double blend = Math.Min(startBlend, endBlend);
			this.blends[1] = blend;
			this.blends[this.order] = blend;
			if (blend > 0.0)
			{
				double tolerance = 0.0001;
				// The symmetric shape is turned off when the first and last values differ by
				// 0.0001 or more.
				if (!(Math.Abs(this.values[1] - this.values[this.order]) < tolerance))
				{
					this.blendSegments[1].IsSymmetric = false;
					this.blendSegments[this.order].IsSymmetric = false;
				}
				// End blends are zeroed while the curve is sampled below, so Evaluate reads the
				// plain segments, and they are restored afterwards.
				this.blends[1] = 0.0;
				this.blends[this.order] = 0.0;
				// Raised early so the CurrentTime sets below run Evaluate.
				this.isComputed = true;
				// The state one blend distance before the last point becomes the joined blend's
				// start, with times[0] set one blend distance before the first point.
				this.CurrentTime = this.times[this.order] - blend;
				this.times[0] = this.times[1] - blend;
				this.values[0] = this.position;
				this.blendSegments[1].StartValue = this.velocity;
				this.blendSegments[1].aStart = this.acceleration;
				this.blendSegments[1].StartCurvature = this.jerk;
				// The state one blend distance after the first point becomes the joined blend's
				// end, so the blend spans twice the distance and rises from the end state to the
				// start state.
				this.CurrentTime = this.times[1] + blend;
				this.times[this.order + 1] = this.times[this.order] + blend;
				this.values[this.order + 1] = this.position;
				this.blendSegments[1].EndValue = this.velocity;
				this.blendSegments[1].aEnd = this.acceleration;
				this.blendSegments[1].EndCurvature = this.jerk;
				this.blendSegments[1].sX = 2.0 * blend;
				this.blendSegments[1].Displacement = this.values[this.order + 1] - this.values[0];
				this.blendSegments[1].UseConstraints = false;
				this.blendSegments[1].DefineWithConstraints();
				// The end blend becomes a copy of the start blend, so both ends of the curve
				// evaluate the same joining piece.
				this.blendSegments[this.order].sX = this.blendSegments[1].sX;
				this.blendSegments[this.order].Displacement = this.blendSegments[1].Displacement;
				this.blendSegments[this.order].Grade = this.blendSegments[1].Grade;
				this.blendSegments[this.order].IsSymmetric = this.blendSegments[1].IsSymmetric;
				this.blendSegments[this.order].StartValue = this.blendSegments[1].StartValue;
				this.blendSegments[this.order].aStart = this.blendSegments[1].aStart;
				this.blendSegments[this.order].StartCurvature = this.blendSegments[1].StartCurvature;
				this.blendSegments[this.order].EndValue = this.blendSegments[1].EndValue;
				this.blendSegments[this.order].aEnd = this.blendSegments[1].aEnd;
				this.blendSegments[this.order].EndCurvature = this.blendSegments[1].EndCurvature;
				this.blendSegments[this.order].UseConstraints = false;
				this.blendSegments[this.order].DefineWithConstraints();
				this.blends[1] = blend;
				this.blends[this.order] = blend;
			}
		}
		if (this.amplitude != 0.0)
		{
			// Restores the boundary data stripped of the oscillation, so a second Calculate starts
			// from the caller's values again.
			this.values[1] = saved[0];
			this.values[this.order] = saved[1];
			this.startSlope = saved[2];
			this.startCurvature = saved[3];
			this.startJerk = saved[4];
			this.endSlope = saved[5];
			this.endCurvature = saved[6];
			this.endJerk = saved[7];
		}
		this.isComputed = true;
		return 0;
	}

	/// <summary>
	/// Slope of each interval is rise over run, and slopes[count] repeats the last interval so each
	/// point has a slope. Example: times 0, 1, 3 and values 0, 2, 3 give slopes 2, 0.5, 0.5.
	/// Returns -3 on any interval that does not increase.
	/// </summary>
	public int CalculateLinearRaw(int count, ref double[] x, ref double[] y, ref double[] slopes)
	{
		double[] dx = new double[count];
		double[] dy = new double[count];
		int i = 1;
		while (i < count && i >= 0)
		{
			dx[i] = x[i + 1] - x[i];
			if (dx[i] <= 0.0)
			{
				return -3;
			}
			dy[i] = y[i + 1] - y[i];
			i++;
		}
		i = 1;
		while (i < count && i >= 0)
		{
			slopes[i] = dy[i] / dx[i];
			i++;
		}
		slopes[count] = slopes[count - 1];
		return 0;
	}

	/// <summary>
	/// Cubic spline from a tridiagonal sweep for the second derivatives, using curvatures as
	/// scratch for the sweep factors before they hold the result, then slopes from each interval's
	/// end curvatures. A boundary slope of 1E+30 or more gives a free end with zero curvature;
	/// otherwise the end is held to that slope. Returns -3 if times do not increase.
	/// </summary>
	public int CalculateCubicSimple(int count, ref double[] x, ref double[] y, ref double[] slopes, ref double[] curvatures, double startSlope, double endSlope)
	{
		int i = 1;
		while (i < count)
		{
			if (x[i + 1] <= x[i])
			{
				return -3;
			}
			i++;
		}
		double[] u = new double[count + 1];
		double h;
		double p;
		if (startSlope >= 1E+30)
		{
			curvatures[1] = 0.0;
			u[1] = 0.0;
		}
		else
		{
			curvatures[1] = -0.5;
			u[1] = 3.0 / (x[2] - x[1]) * ((y[2] - y[1]) / (x[2] - x[1]) - startSlope);
		}
		// Forward sweep: sig is the left interval's share of the two-interval span, curvatures[i]
		// holds the sweep factor and u the updated right side.
		for (i = 2; i < count; i++)
		{
			double sig = (x[i] - x[i - 1]) / (x[i + 1] - x[i - 1]);
			p = sig * curvatures[i - 1] + 2.0;
			curvatures[i] = (sig - 1.0) / p;
			u[i] = (y[i + 1] - y[i]) / (x[i + 1] - x[i]) - (y[i] - y[i - 1]) / (x[i] - x[i - 1]);
			u[i] = (6.0 * u[i] / (x[i + 1] - x[i - 1]) - sig * u[i - 1]) / p;
		}
		double qn;
		double un;
		if (endSlope >= 1E+30)
		{
			qn = 0.0;
			un = 0.0;
		}
		else
		{
			qn = 0.5;
			un = 3.0 / (x[count] - x[count - 1]) * (endSlope - (y[count] - y[count - 1]) / (x[count] - x[count - 1]));
		}
		// Back substitution turns the stored factors into second derivatives at each point.
		curvatures[count] = (un - qn * u[count - 1]) / (qn * curvatures[count - 1] + 1.0);
		for (int k = count - 1; k > 0; k--)
		{
			curvatures[k] = curvatures[k] * curvatures[k + 1] + u[k];
		}
		for (i = 1; i < count; i++)
		{
			h = x[i + 1] - x[i];
			// Slope at the start of an interval from the cubic on it: rise/h - h(2M_i +
			// M_(i+1))/6. Straight data gives all M zero and the slope rise/h.
			slopes[i] = (y[i + 1] - y[i]) / h - 1.0 / 3.0 * h * curvatures[i] - 1.0 / 6.0 * h * curvatures[i + 1];
		}
		h = x[count] - x[count - 1];
		// Slope at the last point: rise/h + h(M_(n-1) + 2M_n)/6.
		slopes[count] = (y[count] - y[count - 1]) / h + 1.0 / 6.0 * h * curvatures[count - 1] + 1.0 / 3.0 * h * curvatures[count];
		// Given boundary slopes are written back as they were passed, and free ends get exactly
		// zero curvature.
		if (startSlope < 1E+30)
		{
			slopes[1] = startSlope;
		}
		else
		{
			curvatures[1] = 0.0;
		}
		if (endSlope < 1E+30)
		{
			slopes[count] = endSlope;
		}
		else
		{
			curvatures[count] = 0.0;
		}
		return 0;
	}

	/// <summary>
	/// In-place LU decomposition with scaled partial pivoting on a square matrix used from index 1:
	/// L below the diagonal with an implied unit diagonal, U on and above it. pivots[j] records the
	/// row swapped into row j, and parity flips on each swap. Returns -4 if any row is all zero.
	/// </summary>
	private int DecomposeLu(int size, ref double[,] matrix, ref int[] pivots, ref double parity)
	{
		int i = 1;
		int pivotRow = 1;
		double[] scale = new double[size + 1];
		parity = 1.0;
		for (i = 1; i <= size; i++)
		{
			double largest = 0.0;
			for (int j = 1; j <= size; j++)
			{
				double magnitude;
				if ((magnitude = Math.Abs(matrix[i, j])) > largest)
				{
					largest = magnitude;
				}
			}
			// An all-zero row means the system has no unique solution.
			if (largest == 0.0)
			{
				return -4;
			}
			scale[i] = 1.0 / largest;
		}
		for (int j = 1; j <= size; j++)
		{
			for (i = 1; i < j; i++)
			{
				double sum = matrix[i, j];
				for (int k = 1; k < i; k++)
				{
					sum -= matrix[i, k] * matrix[k, j];
				}
				matrix[i, j] = sum;
			}
			double largest = 0.0;
			for (i = j; i <= size; i++)
			{
				double sum = matrix[i, j];
				for (int k = 1; k < j; k++)
				{
					sum -= matrix[i, k] * matrix[k, j];
				}
				matrix[i, j] = sum;
				double magnitude;
				// The pivot is picked by size relative to its row's largest entry, so scaling a
				// row does not change the choice; with >= the last row wins a tie.
				if ((magnitude = scale[i] * Math.Abs(sum)) >= largest)
				{
					largest = magnitude;
					pivotRow = i;
				}
			}
			if (j != pivotRow)
			{
				for (int k = 1; k <= size; k++)
				{
					double swap = matrix[pivotRow, k];
					matrix[pivotRow, k] = matrix[j, k];
					matrix[j, k] = swap;
				}
				parity = -parity;
				// Only the scale of the row moved down needs keeping, since row j's scale is not
				// read again.
				scale[pivotRow] = scale[j];
			}
			pivots[j] = pivotRow;
			// A zero pivot becomes 1E-20 so the divisions stay finite; the solve then gives very
			// large values instead of failing.
			if (matrix[j, j] == 0.0)
			{
				matrix[j, j] = 1E-20;
			}
			if (j != size)
			{
				double factor = 1.0 / matrix[j, j];
				for (i = j + 1; i <= size; i++)
				{
					matrix[i, j] *= factor;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Solves one right-hand column in place, decomposing first when asked. Later columns reuse the
	/// factors by passing false with the same matrix and pivots. Forward substitution applies the
	/// recorded row swaps in order; back substitution divides by the U diagonal.
	/// </summary>
	private int SolveLu(int size, ref double[,] matrix, ref double[,] rightSide, int column, ref int[] pivots, bool decompose)
	{
		double parity = 0.0;
		if (decompose)
		{
			int result = this.DecomposeLu(size, ref matrix, ref pivots, ref parity);
			if (result < 0)
			{
				return result;
			}
		}
		int i = 1;
		int firstNonZero = 0;
		for (i = 1; i <= size; i++)
		{
			int pivot = pivots[i];
			double sum = rightSide[pivot, column];
			rightSide[pivot, column] = rightSide[i, column];
			// firstNonZero marks the first nonzero entry of the permuted right side; rows before
			// it add nothing, so their terms are skipped.
			if (firstNonZero != 0)
			{
				for (int j = firstNonZero; j <= i - 1; j++)
				{
					sum -= matrix[i, j] * rightSide[j, column];
				}
			}
			else if (sum != 0.0)
			{
				firstNonZero = i;
			}
			rightSide[i, column] = sum;
		}
		for (i = size; i >= 1; i--)
		{
			double sum = rightSide[i, column];
			for (int j = i + 1; j <= size; j++)
			{
				sum -= matrix[i, j] * rightSide[j, column];
			}
			rightSide[i, column] = sum / matrix[i, i];
		}
		return 0;
	}

	/// <summary>
	/// Fits a·t + b·t² on each interval from its start, with unknowns ordered a1, b1, a2, b2, ...;
	/// each inner row pair makes the slope continuous and the rise equal to dy. Exactly one
	/// boundary condition is used, so three of the four boundary values must be 1E+30 or more, else
	/// -3. A set start slope wins, then start curvature, end curvature and end slope.
	/// </summary>
	public int ComputeQuadraticSpline(int count, ref double[] x, ref double[] y, ref double[] slopes, ref double[] curvatures, double startSlope, double endSlope, double startCurvature, double endCurvature)
	{
		double[] dx = new double[count];
		double[] dy = new double[count];
		double[,] matrix = new double[2 * count + 1, 2 * count + 1];
		double[,] rightSide = new double[2 * count + 1, 2];
		int unset = 0;
		if (startSlope >= 1E+30)
		{
			unset++;
		}
		if (startCurvature >= 1E+30)
		{
			unset++;
		}
		if (endSlope >= 1E+30)
		{
			unset++;
		}
		if (endCurvature >= 1E+30)
		{
			unset++;
		}
		if (unset != 3)
		{
			return -3;
		}
		int i;
		for (i = 1; i < count; i++)
		{
			dx[i] = x[i + 1] - x[i];
			if (dx[i] <= 0.0)
			{
				return -3;
			}
			dy[i] = y[i + 1] - y[i];
		}
		// Example with three points: four unknowns, rows 1 and 2 for the inner point, row 3 for
		// the last rise and row 4 for the boundary condition.
		for (i = 1; i < count - 1; i++)
		{
			int row = 2 * (i - 1);
			matrix[row + 1, row + 1] = 1.0;
			matrix[row + 1, row + 2] = 2.0 * dx[i];
			matrix[row + 1, row + 3] = -1.0;
			matrix[row + 2, row + 1] = dx[i];
			matrix[row + 2, row + 2] = Math.Pow(dx[i], 2.0);
			rightSide[row + 2, 1] = dy[i];
		}
		int last = 2 * (count - 1);
		matrix[last - 1, last - 1] = dx[count - 1];
		matrix[last - 1, last] = Math.Pow(dx[count - 1], 2.0);
		rightSide[last - 1, 1] = dy[count - 1];
		if (startSlope < 1E+30)
		{
			matrix[last, 1] = 1.0;
			rightSide[last, 1] = startSlope;
		}
		else if (startCurvature < 1E+30)
		{
			matrix[last, 2] = 2.0;
			rightSide[last, 1] = startCurvature;
		}
		else if (endCurvature < 1E+30)
		{
			matrix[last, 2 * (count - 1)] = 2.0;
			rightSide[last, 1] = endCurvature;
		}
		else if (endSlope < 1E+30)
		{
			matrix[last, 2 * (count - 1) - 1] = 1.0;
			matrix[last, 2 * (count - 1)] = 2.0 * dx[count - 1];
			rightSide[last, 1] = endSlope;
		}
		int[] pivots = new int[(count - 1) * 2 + 1];
		int result = this.SolveLu((count - 1) * 2, ref matrix, ref rightSide, 1, ref pivots, true);
		if (result < 0)
		{
			return result;
		}
		if (startSlope < 1E+30)
		{
			slopes[1] = startSlope;
		}
		else if (startCurvature < 1E+30)
		{
			curvatures[1] = startCurvature;
		}
		for (i = 1; i < count; i++)
		{
			if (i > 1 || startSlope >= 1E+30)
			{
				slopes[i] = rightSide[2 * (i - 1) + 1, 1];
			}
			if (i > 1 || startCurvature >= 1E+30)
			{
				curvatures[i] = 2.0 * rightSide[2 * (i - 1) + 2, 1];
			}
		}
		if (endSlope < 1E+30)
		{
			slopes[count] = endSlope;
		}
		else
		{
			// An unset end slope comes from the last quadratic's derivative a + 2b·dx.
			slopes[count] = 2.0 * rightSide[2 * (count - 1), 1] * (x[count] - x[count - 1]) + rightSide[2 * (count - 1) - 1, 1];
		}
		if (endCurvature < 1E+30)
		{
			curvatures[count] = endCurvature;
		}
		else
		{
			// Curvature on a quadratic is 2b on the whole interval.
			curvatures[count] = 2.0 * rightSide[2 * (count - 1), 1];
		}
		return 0;
	}

	/// <summary>
	/// Fits a·t + b·t² + c·t³ on each interval, three unknowns each: slope, curvature and rise rows
	/// per inner point, plus one start and one end condition. Each end may fix its slope or its
	/// curvature but not both, else -3.
	/// </summary>
	public int CalculateCubicRaw(int count, ref double[] x, ref double[] y, ref double[] slopes, ref double[] curvatures, double startSlope, double endSlope, double startCurvature, double endCurvature)
	{
		double[] dx = new double[count];
		double[] dy = new double[count];
		double[,] matrix = new double[3 * count + 1, 3 * count + 1];
		double[,] rightSide = new double[3 * count + 1, 2];
		if (startSlope < 1E+30 && startCurvature < 1E+30)
		{
			return -3;
		}
		if (endSlope < 1E+30 && endCurvature < 1E+30)
		{
			return -3;
		}
		for (int i = 1; i < count; i++)
		{
			dx[i] = x[i + 1] - x[i];
			if (dx[i] <= 0.0)
			{
				return -3;
			}
			dy[i] = y[i + 1] - y[i];
		}
		// A set start slope takes the first row; otherwise the start curvature takes it.
		if (startSlope < 1E+30)
		{
			matrix[1, 1] = 1.0;
			rightSide[1, 1] = startSlope;
		}
		else
		{
			matrix[1, 2] = 2.0;
			rightSide[1, 1] = startCurvature;
		}
		for (int i = 1; i < count - 1; i++)
		{
			int row = 3 * (i - 1);
			matrix[row + 2, row + 1] = 1.0;
			matrix[row + 2, row + 2] = 2.0 * dx[i];
			matrix[row + 2, row + 3] = 3.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 2, row + 4] = -1.0;
			matrix[row + 3, row + 2] = 2.0;
			matrix[row + 3, row + 3] = 6.0 * dx[i];
			matrix[row + 3, row + 5] = -2.0;
			matrix[row + 4, row + 1] = dx[i];
			matrix[row + 4, row + 2] = Math.Pow(dx[i], 2.0);
			matrix[row + 4, row + 3] = Math.Pow(dx[i], 3.0);
			rightSide[row + 4, 1] = dy[i];
		}
		int last = 3 * (count - 1);
		matrix[last - 1, last - 2] = dx[count - 1];
		matrix[last - 1, last - 1] = Math.Pow(dx[count - 1], 2.0);
		matrix[last - 1, last] = Math.Pow(dx[count - 1], 3.0);
		rightSide[last - 1, 1] = dy[count - 1];
		// A set end curvature takes the last row; otherwise the end slope takes it.
		if (endCurvature < 1E+30)
		{
			matrix[last, 3 * (count - 1) - 1] = 2.0;
			matrix[last, 3 * (count - 1)] = 6.0 * dx[count - 1];
			rightSide[last, 1] = endCurvature;
		}
		else
		{
			matrix[last, 3 * (count - 1) - 2] = 1.0;
			matrix[last, 3 * (count - 1) - 1] = 2.0 * dx[count - 1];
			matrix[last, 3 * (count - 1)] = 3.0 * Math.Pow(dx[count - 1], 2.0);
			rightSide[last, 1] = endSlope;
		}
		int[] pivots = new int[(count - 1) * 3 + 1];
		int result = this.SolveLu((count - 1) * 3, ref matrix, ref rightSide, 1, ref pivots, true);
		if (result < 0)
		{
			return result;
		}
		if (startSlope < 1E+30)
		{
			slopes[1] = startSlope;
		}
		else
		{
			curvatures[1] = startCurvature;
		}
		for (int i = 1; i < count; i++)
		{
			if (i > 1 || startSlope >= 1E+30)
			{
				slopes[i] = rightSide[3 * (i - 1) + 1, 1];
			}
			if (i > 1 || startCurvature >= 1E+30)
			{
				curvatures[i] = 2.0 * rightSide[3 * (i - 1) + 2, 1];
			}
		}
		if (endSlope < 1E+30)
		{
			slopes[count] = endSlope;
			// With the end slope fixed, the end curvature comes from the last cubic as 2b + 6c·dx.
			curvatures[count] = 6.0 * rightSide[last, 1] * (x[count] - x[count - 1]) + 2.0 * rightSide[last - 1, 1];
		}
		else
		{
			// With the end curvature fixed, the end slope comes from the last cubic as a + 2b·dx +
			// 3c·dx².
			slopes[count] = 3.0 * rightSide[last, 1] * Math.Pow(x[count] - x[count - 1], 2.0) + 2.0 * rightSide[last - 1, 1] * (x[count] - x[count - 1]) + rightSide[last - 2, 1];
			curvatures[count] = endCurvature;
		}
		return 0;
	}

	/// <summary>
	/// Fits a quartic on each interval, four unknowns each; inner points match the first three
	/// derivatives and the rise. Exactly one of the four boundary values must be unset, else -3:
	/// start takes its slope or curvature, end takes its curvature or slope, and the extra row uses
	/// the remaining condition at the end where both are set.
	/// </summary>
	public int CalculateQuarticRaw(int count, ref double[] x, ref double[] y, ref double[] slopes, ref double[] curvatures, ref double[] jerks, double startSlope, double endSlope, double startCurvature, double endCurvature)
	{
		double[] dx = new double[count];
		double[] dy = new double[count];
		double[,] matrix = new double[4 * count + 1, 4 * count + 1];
		double[,] rightSide = new double[4 * count + 1, 2];
		int unset = 0;
		if (startSlope >= 1E+30)
		{
			unset++;
		}
		if (startCurvature >= 1E+30)
		{
			unset++;
		}
		if (endSlope >= 1E+30)
		{
			unset++;
		}
		if (endCurvature >= 1E+30)
		{
			unset++;
		}
		if (unset != 1)
		{
			return -3;
		}
		int i;
		for (i = 1; i < count; i++)
		{
			dx[i] = x[i + 1] - x[i];
			if (dx[i] <= 0.0)
			{
				return -3;
			}
			dy[i] = y[i + 1] - y[i];
		}
		// Example with three points: eight unknowns, rows 1 to 4 for the inner point, row 5 for
		// the last rise and rows 6 to 8 for the boundary conditions.
		for (i = 1; i < count - 1; i++)
		{
			int row = 4 * (i - 1);
			matrix[row + 1, row + 1] = 1.0;
			matrix[row + 1, row + 2] = 2.0 * dx[i];
			matrix[row + 1, row + 3] = 3.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 1, row + 4] = 4.0 * Math.Pow(dx[i], 3.0);
			matrix[row + 1, row + 5] = -1.0;
			matrix[row + 2, row + 2] = 2.0;
			matrix[row + 2, row + 3] = 6.0 * dx[i];
			matrix[row + 2, row + 4] = 12.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 2, row + 6] = -2.0;
			matrix[row + 3, row + 3] = 6.0;
			matrix[row + 3, row + 4] = 24.0 * dx[i];
			matrix[row + 3, row + 7] = -6.0;
			matrix[row + 4, row + 1] = dx[i];
			matrix[row + 4, row + 2] = Math.Pow(dx[i], 2.0);
			matrix[row + 4, row + 3] = Math.Pow(dx[i], 3.0);
			matrix[row + 4, row + 4] = Math.Pow(dx[i], 4.0);
			rightSide[row + 4, 1] = dy[i];
		}
		int last = 4 * (count - 1);
		matrix[last - 3, last - 3] = dx[count - 1];
		matrix[last - 3, last - 2] = Math.Pow(dx[count - 1], 2.0);
		matrix[last - 3, last - 1] = Math.Pow(dx[count - 1], 3.0);
		matrix[last - 3, last] = Math.Pow(dx[count - 1], 4.0);
		rightSide[last - 3, 1] = dy[count - 1];
		if (startSlope < 1E+30)
		{
			matrix[last - 2, 1] = 1.0;
			rightSide[last - 2, 1] = startSlope;
		}
		else
		{
			matrix[last - 2, 2] = 2.0;
			rightSide[last - 2, 1] = startCurvature;
		}
		if (endCurvature < 1E+30)
		{
			matrix[last - 1, 4 * (count - 1) - 2] = 2.0;
			matrix[last - 1, 4 * (count - 1) - 1] = 6.0 * dx[count - 1];
			matrix[last - 1, 4 * (count - 1)] = 12.0 * Math.Pow(dx[count - 1], 2.0);
			rightSide[last - 1, 1] = endCurvature;
		}
		else
		{
			matrix[last - 1, 4 * (count - 1) - 3] = 1.0;
			matrix[last - 1, 4 * (count - 1) - 2] = 2.0 * dx[count - 1];
			matrix[last - 1, 4 * (count - 1) - 1] = 3.0 * Math.Pow(dx[count - 1], 2.0);
			matrix[last - 1, 4 * (count - 1)] = 4.0 * Math.Pow(dx[count - 1], 3.0);
			rightSide[last - 1, 1] = endSlope;
		}
		if (startSlope < 1E+30 && startCurvature < 1E+30)
		{
			matrix[last, 2] = 2.0;
			rightSide[last, 1] = startCurvature;
		}
		else if (endCurvature < 1E+30 && endSlope < 1E+30)
		{
			matrix[last, 4 * (count - 1) - 3] = 1.0;
			matrix[last, 4 * (count - 1) - 2] = 2.0 * dx[count - 1];
			matrix[last, 4 * (count - 1) - 1] = 3.0 * Math.Pow(dx[count - 1], 2.0);
			matrix[last, 4 * (count - 1)] = 4.0 * Math.Pow(dx[count - 1], 3.0);
			rightSide[last, 1] = endSlope;
		}
		int[] pivots = new int[(count - 1) * 4 + 1];
		int result = this.SolveLu((count - 1) * 4, ref matrix, ref rightSide, 1, ref pivots, true);
		if (result < 0)
		{
			return result;
		}
		if (startSlope < 1E+30)
		{
			slopes[1] = startSlope;
		}
		if (startCurvature < 1E+30)
		{
			curvatures[1] = startCurvature;
		}
		for (i = 1; i < count; i++)
		{
			if (i > 1 || startSlope >= 1E+30)
			{
				slopes[i] = rightSide[4 * (i - 1) + 1, 1];
			}
			if (i > 1 || startCurvature >= 1E+30)
			{
				curvatures[i] = 2.0 * rightSide[4 * (i - 1) + 2, 1];
			}
			// Jerk at an interval start is 6c from the cubic coefficient.
			jerks[i] = 6.0 * rightSide[4 * (i - 1) + 3, 1];
		}
		if (endSlope < 1E+30)
		{
			slopes[count] = endSlope;
		}
		else
		{
			slopes[count] = 4.0 * rightSide[4 * (count - 1), 1] * Math.Pow(x[count] - x[count - 1], 3.0) + 3.0 * rightSide[4 * (count - 1) - 1, 1] * Math.Pow(x[count] - x[count - 1], 2.0) + 2.0 * rightSide[4 * (count - 1) - 2, 1] * (x[count] - x[count - 1]) + rightSide[4 * (count - 1) - 3, 1];
		}
		if (endCurvature < 1E+30)
		{
			curvatures[count] = endCurvature;
		}
		else
		{
			curvatures[count] = 12.0 * rightSide[4 * (count - 1), 1] * Math.Pow(x[count] - x[count - 1], 2.0) + 6.0 * rightSide[4 * (count - 1) - 1, 1] * (x[count] - x[count - 1]) + 2.0 * rightSide[4 * (count - 1) - 2, 1];
		}
		// End jerk from the last quartic: 6c + 24d·dx.
		jerks[count] = 24.0 * rightSide[4 * (count - 1), 1] * (x[count] - x[count - 1]) + 6.0 * rightSide[4 * (count - 1) - 1, 1];
		return 0;
	}

	/// <summary>
	/// Fits a quintic on each interval, five unknowns each, with slope and curvature fixed at both
	/// ends; inner points match the first four derivatives and the rise. Boundary values of 1E+30
	/// or more are used as numbers here, not as unset markers.
	/// </summary>
	public int CalculateQuinticRaw(int count, ref double[] x, ref double[] y, ref double[] slopes, ref double[] curvatures, ref double[] jerks, double startSlope, double endSlope, double startCurvature, double endCurvature)
	{
		if (this.Name == string.Empty)
		{
			return -1;
		}
		double[] dx = new double[count];
		double[] dy = new double[count];
		double[,] matrix = new double[5 * count + 1, 5 * count + 1];
		double[,] rightSide = new double[5 * count + 1, 2];
		for (int i = 1; i < count; i++)
		{
			dx[i] = x[i + 1] - x[i];
			if (dx[i] <= 0.0)
			{
				return -3;
			}
			dy[i] = y[i + 1] - y[i];
		}
		// First two rows fix the start slope (a) and start curvature (2b) of the first interval.
		matrix[1, 1] = 1.0;
		rightSide[1, 1] = startSlope;
		matrix[2, 2] = 2.0;
		rightSide[2, 1] = startCurvature;
		for (int i = 1; i < count - 1; i++)
		{
			int row = 5 * (i - 1);
			matrix[row + 3, row + 1] = 1.0;
			matrix[row + 3, row + 2] = 2.0 * dx[i];
			matrix[row + 3, row + 3] = 3.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 3, row + 4] = 4.0 * Math.Pow(dx[i], 3.0);
			matrix[row + 3, row + 5] = 5.0 * Math.Pow(dx[i], 4.0);
			matrix[row + 3, row + 6] = -1.0;
			matrix[row + 4, row + 2] = 2.0;
			matrix[row + 4, row + 3] = 6.0 * dx[i];
			matrix[row + 4, row + 4] = 12.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 4, row + 5] = 20.0 * Math.Pow(dx[i], 3.0);
			matrix[row + 4, row + 7] = -2.0;
			matrix[row + 5, row + 3] = 6.0;
			matrix[row + 5, row + 4] = 24.0 * dx[i];
			matrix[row + 5, row + 5] = 60.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 5, row + 8] = -6.0;
			matrix[row + 6, row + 4] = 24.0;
			matrix[row + 6, row + 5] = 120.0 * dx[i];
			matrix[row + 6, row + 9] = -24.0;
			matrix[row + 7, row + 1] = dx[i];
			matrix[row + 7, row + 2] = Math.Pow(dx[i], 2.0);
			matrix[row + 7, row + 3] = Math.Pow(dx[i], 3.0);
			matrix[row + 7, row + 4] = Math.Pow(dx[i], 4.0);
			matrix[row + 7, row + 5] = Math.Pow(dx[i], 5.0);
			rightSide[row + 7, 1] = dy[i];
		}
		int last = 5 * (count - 1);
		matrix[last - 2, last - 4] = dx[count - 1];
		matrix[last - 2, last - 3] = Math.Pow(dx[count - 1], 2.0);
		matrix[last - 2, last - 2] = Math.Pow(dx[count - 1], 3.0);
		matrix[last - 2, last - 1] = Math.Pow(dx[count - 1], 4.0);
		matrix[last - 2, last] = Math.Pow(dx[count - 1], 5.0);
		rightSide[last - 2, 1] = dy[count - 1];
		matrix[last - 1, last - 4] = 1.0;
		matrix[last - 1, last - 3] = 2.0 * dx[count - 1];
		matrix[last - 1, last - 2] = 3.0 * Math.Pow(dx[count - 1], 2.0);
		matrix[last - 1, last - 1] = 4.0 * Math.Pow(dx[count - 1], 3.0);
		matrix[last - 1, last] = 5.0 * Math.Pow(dx[count - 1], 4.0);
		rightSide[last - 1, 1] = endSlope;
		matrix[last, last - 3] = 2.0;
		matrix[last, last - 2] = 6.0 * dx[count - 1];
		matrix[last, last - 1] = 12.0 * Math.Pow(dx[count - 1], 2.0);
		matrix[last, last] = 20.0 * Math.Pow(dx[count - 1], 3.0);
		rightSide[last, 1] = endCurvature;
		int[] pivots = new int[(count - 1) * 5 + 1];
		int result = this.SolveLu((count - 1) * 5, ref matrix, ref rightSide, 1, ref pivots, true);
		if (result < 0)
		{
			return result;
		}
		slopes[1] = startSlope;
		curvatures[1] = startCurvature;
		for (int i = 1; i < count; i++)
		{
			if (i > 1)
			{
				slopes[i] = rightSide[5 * (i - 1) + 1, 1];
				curvatures[i] = 2.0 * rightSide[5 * (i - 1) + 2, 1];
			}
			jerks[i] = 6.0 * rightSide[5 * (i - 1) + 3, 1];
		}
		slopes[count] = endSlope;
		curvatures[count] = endCurvature;
		// End jerk from the last quintic: 6c + 24d·dx + 60e·dx².
		jerks[count] = 60.0 * rightSide[last, 1] * Math.Pow(x[count] - x[count - 1], 2.0) + 24.0 * rightSide[last - 1, 1] * (x[count] - x[count - 1]) + 6.0 * rightSide[last - 2, 1];
		return 0;
	}

	/// <summary>
	/// Fits a degree-7 polynomial on each interval, seven unknowns each, with slope, curvature and
	/// jerk fixed at both ends; inner points match the first six derivatives and the rise. Every
	/// boundary value is used as given.
	/// </summary>
	public int CalculateSeptimicRaw(int count, ref double[] x, ref double[] y, ref double[] slopes, ref double[] curvatures, ref double[] jerks, double startSlope, double endSlope, double startCurvature, double endCurvature, double startJerk, double endJerk)
	{
		if (this.Name == string.Empty)
		{
			return -1;
		}
		double[] dx = new double[count];
		double[] dy = new double[count];
		double[,] matrix = new double[7 * count + 1, 7 * count + 1];
		double[,] rightSide = new double[7 * count + 1, 2];
		for (int i = 1; i < count; i++)
		{
			dx[i] = x[i + 1] - x[i];
			if (dx[i] <= 0.0)
			{
				return -3;
			}
			dy[i] = y[i + 1] - y[i];
		}
		// First three rows fix a, 2b and 6c of the first interval: start slope, curvature and
		// jerk.
		matrix[1, 1] = 1.0;
		rightSide[1, 1] = startSlope;
		matrix[2, 2] = 2.0;
		rightSide[2, 1] = startCurvature;
		matrix[3, 3] = 6.0;
		rightSide[3, 1] = startJerk;
		for (int i = 1; i < count - 1; i++)
		{
			int row = 7 * (i - 1);
			matrix[row + 4, row + 1] = 1.0;
			matrix[row + 4, row + 2] = 2.0 * dx[i];
			matrix[row + 4, row + 3] = 3.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 4, row + 4] = 4.0 * Math.Pow(dx[i], 3.0);
			matrix[row + 4, row + 5] = 5.0 * Math.Pow(dx[i], 4.0);
			matrix[row + 4, row + 6] = 6.0 * Math.Pow(dx[i], 5.0);
			matrix[row + 4, row + 7] = 7.0 * Math.Pow(dx[i], 6.0);
			matrix[row + 4, row + 8] = -1.0;
			matrix[row + 5, row + 2] = 2.0;
			matrix[row + 5, row + 3] = 6.0 * dx[i];
			matrix[row + 5, row + 4] = 12.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 5, row + 5] = 20.0 * Math.Pow(dx[i], 3.0);
			matrix[row + 5, row + 6] = 30.0 * Math.Pow(dx[i], 4.0);
			matrix[row + 5, row + 7] = 42.0 * Math.Pow(dx[i], 5.0);
			matrix[row + 5, row + 9] = -2.0;
			matrix[row + 6, row + 3] = 6.0;
			matrix[row + 6, row + 4] = 24.0 * dx[i];
			matrix[row + 6, row + 5] = 60.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 6, row + 6] = 120.0 * Math.Pow(dx[i], 3.0);
			matrix[row + 6, row + 7] = 210.0 * Math.Pow(dx[i], 4.0);
			matrix[row + 6, row + 10] = -6.0;
			matrix[row + 7, row + 4] = 24.0;
			matrix[row + 7, row + 5] = 120.0 * dx[i];
			matrix[row + 7, row + 6] = 360.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 7, row + 7] = 840.0 * Math.Pow(dx[i], 3.0);
			matrix[row + 7, row + 11] = -24.0;
			matrix[row + 8, row + 5] = 120.0;
			matrix[row + 8, row + 6] = 720.0 * dx[i];
			matrix[row + 8, row + 7] = 2520.0 * Math.Pow(dx[i], 2.0);
			matrix[row + 8, row + 12] = -120.0;
			matrix[row + 9, row + 6] = 720.0;
			matrix[row + 9, row + 7] = 5040.0 * dx[i];
			matrix[row + 9, row + 13] = -720.0;
			matrix[row + 10, row + 1] = dx[i];
			matrix[row + 10, row + 2] = Math.Pow(dx[i], 2.0);
			matrix[row + 10, row + 3] = Math.Pow(dx[i], 3.0);
			matrix[row + 10, row + 4] = Math.Pow(dx[i], 4.0);
			matrix[row + 10, row + 5] = Math.Pow(dx[i], 5.0);
			matrix[row + 10, row + 6] = Math.Pow(dx[i], 6.0);
			matrix[row + 10, row + 7] = Math.Pow(dx[i], 7.0);
			rightSide[row + 10, 1] = dy[i];
		}
		int last = 7 * (count - 1);
		matrix[last - 3, last - 6] = dx[count - 1];
		matrix[last - 3, last - 5] = Math.Pow(dx[count - 1], 2.0);
		matrix[last - 3, last - 4] = Math.Pow(dx[count - 1], 3.0);
		matrix[last - 3, last - 3] = Math.Pow(dx[count - 1], 4.0);
		matrix[last - 3, last - 2] = Math.Pow(dx[count - 1], 5.0);
		matrix[last - 3, last - 1] = Math.Pow(dx[count - 1], 6.0);
		matrix[last - 3, last] = Math.Pow(dx[count - 1], 7.0);
		rightSide[last - 3, 1] = dy[count - 1];
		matrix[last - 2, last - 6] = 1.0;
		matrix[last - 2, last - 5] = 2.0 * dx[count - 1];
		matrix[last - 2, last - 4] = 3.0 * Math.Pow(dx[count - 1], 2.0);
		matrix[last - 2, last - 3] = 4.0 * Math.Pow(dx[count - 1], 3.0);
		matrix[last - 2, last - 2] = 5.0 * Math.Pow(dx[count - 1], 4.0);
		matrix[last - 2, last - 1] = 6.0 * Math.Pow(dx[count - 1], 5.0);
		matrix[last - 2, last] = 7.0 * Math.Pow(dx[count - 1], 6.0);
		rightSide[last - 2, 1] = endSlope;
		matrix[last - 1, last - 5] = 2.0;
		matrix[last - 1, last - 4] = 6.0 * dx[count - 1];
		matrix[last - 1, last - 3] = 12.0 * Math.Pow(dx[count - 1], 2.0);
		matrix[last - 1, last - 2] = 20.0 * Math.Pow(dx[count - 1], 3.0);
		matrix[last - 1, last - 1] = 30.0 * Math.Pow(dx[count - 1], 4.0);
		matrix[last - 1, last] = 42.0 * Math.Pow(dx[count - 1], 5.0);
		rightSide[last - 1, 1] = endCurvature;
		matrix[last, last - 4] = 6.0;
		matrix[last, last - 3] = 24.0 * dx[count - 1];
		matrix[last, last - 2] = 60.0 * Math.Pow(dx[count - 1], 2.0);
		matrix[last, last - 1] = 120.0 * Math.Pow(dx[count - 1], 3.0);
		matrix[last, last] = 210.0 * Math.Pow(dx[count - 1], 4.0);
		rightSide[last, 1] = endJerk;
		int[] pivots = new int[(count - 1) * 7 + 1];
		int result = this.SolveLu((count - 1) * 7, ref matrix, ref rightSide, 1, ref pivots, true);
		if (result < 0)
		{
			return result;
		}
		slopes[1] = startSlope;
		curvatures[1] = startCurvature;
		jerks[1] = startJerk;
		for (int i = 2; i < count; i++)
		{
			slopes[i] = rightSide[7 * (i - 1) + 1, 1];
			curvatures[i] = 2.0 * rightSide[7 * (i - 1) + 2, 1];
			jerks[i] = 6.0 * rightSide[7 * (i - 1) + 3, 1];
		}
		slopes[count] = endSlope;
		curvatures[count] = endCurvature;
		jerks[count] = endJerk;
		return 0;
	}

	/// <summary>
	/// Flattens the blended curve into outputSegments in time order: blend pieces, plus the part of
	/// each segment not covered by blends. A segment part starts where the blend before it ends and
	/// is cut to end where the next blend starts when that blend is added. Each piece is refitted
	/// on its own, and the first piece's constant term becomes the curve position at times[1].
	/// Needs a prior Calculate.
	/// </summary>
	public int CalculateSerializedPolys()
	{
		this.outputCount = 0;
		if (this.Name == string.Empty)
		{
			return -1;
		}
		for (int i = 1; i <= this.order; i++)
		{
			if (this.blends[i] > 0.0)
			{
				if (i == 1)
				{
					// First blend: only its part after times[1] is kept, so the output starts at
					// the first user point.
					this.segments[i].Time = Math.Min(this.segments[i].sX / 2.0, this.blends[i]);
					this.outputCount++;
					this.outputSegments[this.outputCount].Grade = this.blendSegments[i].Grade;
					this.outputSegments[this.outputCount].sX = this.blendSegments[i].sX;
					this.outputSegments[this.outputCount].Displacement = this.blendSegments[i].Displacement;
					this.outputSegments[this.outputCount].EndValue = this.blendSegments[i].EndValue;
					this.outputSegments[this.outputCount].aEnd = this.blendSegments[i].aEnd;
					this.outputSegments[this.outputCount].EndCurvature = this.blendSegments[i].EndCurvature;
					// Evaluating the blend at times[1] gives the length and rise to cut and the
					// state the kept part starts from.
					this.blendSegments[i].Time = this.times[i] - this.times[i - 1];
					this.outputSegments[this.outputCount].sX = this.outputSegments[this.outputCount].sX - this.blendSegments[i].Time;
					this.outputSegments[this.outputCount].Displacement = this.outputSegments[this.outputCount].Displacement - this.blendSegments[i].Position;
					this.outputSegments[this.outputCount].StartValue = this.blendSegments[i].Velocity;
					this.outputSegments[this.outputCount].aStart = this.blendSegments[i].Acceleration;
					this.outputSegments[this.outputCount].StartCurvature = this.blendSegments[i].Jerk;
					this.outputSegments[this.outputCount].IsSymmetric = this.blendSegments[i].IsSymmetric;
					// Segment 1 keeps a middle piece only if it is longer than both blends' shares
					// of it; otherwise the two blends meet and no segment piece is added.
					if (this.segments[i].sX > Math.Min(this.blends[i], this.segments[i].sX / 2.0) + Math.Min(this.blends[i + 1], this.segments[i].sX / 2.0))
					{
						this.outputCount++;
						this.outputSegments[this.outputCount].Grade = this.segments[i].Grade;
						this.outputSegments[this.outputCount].sX = this.segments[i].sX;
						this.outputSegments[this.outputCount].Displacement = this.segments[i].Displacement;
						this.outputSegments[this.outputCount].StartValue = this.segments[i].StartValue;
						this.outputSegments[this.outputCount].aStart = this.segments[i].aStart;
						this.outputSegments[this.outputCount].StartCurvature = this.segments[i].StartCurvature;
						// The piece starts where the blend ends: length and rise shrink by the
						// part the blend covers, and its start state is the blend's end state, so
						// the two pieces join.
						this.outputSegments[this.outputCount].sX = this.outputSegments[this.outputCount].sX - this.segments[i].Time;
						this.outputSegments[this.outputCount].Displacement = this.outputSegments[this.outputCount].Displacement - this.segments[i].Position;
						this.outputSegments[this.outputCount].StartValue = this.blendSegments[i].EndValue;
						this.outputSegments[this.outputCount].aStart = this.blendSegments[i].aEnd;
						this.outputSegments[this.outputCount].StartCurvature = this.blendSegments[i].EndCurvature;
						this.outputSegments[this.outputCount].IsSymmetric = false;
					}
				}
				else if (i == this.order)
				{
					// Last blend: only its part up to times[order] is kept, so the output ends at
					// the last user point.
					this.segments[i - 1].Time = Math.Max(this.segments[i - 1].sX / 2.0, this.segments[i - 1].sX - this.blends[i]);
					this.outputCount++;
					this.outputSegments[this.outputCount].Grade = this.blendSegments[i].Grade;
					this.outputSegments[this.outputCount].StartValue = this.blendSegments[i].StartValue;
					this.outputSegments[this.outputCount].aStart = this.blendSegments[i].aStart;
					this.outputSegments[this.outputCount].StartCurvature = this.blendSegments[i].StartCurvature;
					this.blendSegments[i].Time = this.segments[i - 1].sX - this.segments[i - 1].Time;
					this.outputSegments[this.outputCount].sX = this.blendSegments[i].Time;
					this.outputSegments[this.outputCount].Displacement = this.blendSegments[i].Position;
					this.outputSegments[this.outputCount].EndValue = this.blendSegments[i].Velocity;
					this.outputSegments[this.outputCount].aEnd = this.blendSegments[i].Acceleration;
					this.outputSegments[this.outputCount].EndCurvature = this.blendSegments[i].Jerk;
					this.outputSegments[this.outputCount].IsSymmetric = this.blendSegments[i].IsSymmetric;
					if (this.segments[i - 1].sX > Math.Min(this.blends[i - 1], this.segments[i - 1].sX / 2.0) + Math.Min(this.blends[i], this.segments[i - 1].sX / 2.0))
					{
						// Cuts the segment piece added before so it stops where this blend starts
						// and ends with the blend's start state.
						this.outputSegments[this.outputCount - 1].sX = this.outputSegments[this.outputCount - 1].sX - (this.segments[i - 1].sX - this.segments[i - 1].Time);
						this.outputSegments[this.outputCount - 1].Displacement = this.outputSegments[this.outputCount - 1].Displacement - (this.segments[i - 1].Displacement - this.segments[i - 1].Position);
						this.outputSegments[this.outputCount - 1].EndValue = this.blendSegments[i].StartValue;
						this.outputSegments[this.outputCount - 1].aEnd = this.blendSegments[i].aStart;
						this.outputSegments[this.outputCount - 1].EndCurvature = this.blendSegments[i].StartCurvature;
						this.outputSegments[this.outputCount - 1].IsSymmetric = false;
					}
				}
				else
				{
					// Inner blend: the blend goes in whole, then the piece before is cut to end at
					// it and the rest of segment i follows.
					this.segments[i - 1].Time = Math.Max(this.segments[i - 1].sX / 2.0, this.segments[i - 1].sX - this.blends[i]);
					this.segments[i].Time = Math.Min(this.segments[i].sX / 2.0, this.blends[i]);
					this.outputCount++;
					this.outputSegments[this.outputCount].Grade = this.blendSegments[i].Grade;
					this.outputSegments[this.outputCount].sX = this.blendSegments[i].sX;
					this.outputSegments[this.outputCount].Displacement = this.blendSegments[i].Displacement;
					this.outputSegments[this.outputCount].StartValue = this.blendSegments[i].StartValue;
					this.outputSegments[this.outputCount].aStart = this.blendSegments[i].aStart;
					this.outputSegments[this.outputCount].StartCurvature = this.blendSegments[i].StartCurvature;
					this.outputSegments[this.outputCount].EndValue = this.blendSegments[i].EndValue;
					this.outputSegments[this.outputCount].aEnd = this.blendSegments[i].aEnd;
					this.outputSegments[this.outputCount].EndCurvature = this.blendSegments[i].EndCurvature;
					this.outputSegments[this.outputCount].IsSymmetric = this.blendSegments[i].IsSymmetric;
					if (this.segments[i - 1].sX > Math.Min(this.blends[i - 1], this.segments[i - 1].sX / 2.0) + Math.Min(this.blends[i], this.segments[i - 1].sX / 2.0))
					{
						this.outputSegments[this.outputCount - 1].sX = this.outputSegments[this.outputCount - 1].sX - (this.segments[i - 1].sX - this.segments[i - 1].Time);
						this.outputSegments[this.outputCount - 1].Displacement = this.outputSegments[this.outputCount - 1].Displacement - (this.segments[i - 1].Displacement - this.segments[i - 1].Position);
						this.outputSegments[this.outputCount - 1].EndValue = this.blendSegments[i].StartValue;
						this.outputSegments[this.outputCount - 1].aEnd = this.blendSegments[i].aStart;
						this.outputSegments[this.outputCount - 1].EndCurvature = this.blendSegments[i].StartCurvature;
						this.outputSegments[this.outputCount - 1].IsSymmetric = false;
					}
					if (this.segments[i].sX > Math.Min(this.blends[i], this.segments[i].sX / 2.0) + Math.Min(this.blends[i + 1], this.segments[i].sX / 2.0))
					{
						this.outputCount++;
						this.outputSegments[this.outputCount].Grade = this.segments[i].Grade;
						this.outputSegments[this.outputCount].sX = this.segments[i].sX;
						this.outputSegments[this.outputCount].Displacement = this.segments[i].Displacement;
						this.outputSegments[this.outputCount].sX = this.outputSegments[this.outputCount].sX - this.segments[i].Time;
						this.outputSegments[this.outputCount].Displacement = this.outputSegments[this.outputCount].Displacement - this.segments[i].Position;
						this.outputSegments[this.outputCount].StartValue = this.blendSegments[i].EndValue;
						this.outputSegments[this.outputCount].aStart = this.blendSegments[i].aEnd;
						this.outputSegments[this.outputCount].StartCurvature = this.blendSegments[i].EndCurvature;
						this.outputSegments[this.outputCount].EndValue = this.segments[i].EndValue;
						this.outputSegments[this.outputCount].aEnd = this.segments[i].aEnd;
						this.outputSegments[this.outputCount].EndCurvature = this.segments[i].EndCurvature;
						this.outputSegments[this.outputCount].IsSymmetric = false;
					}
				}
			}
			else if (i < this.order)
			{
				// A point with no blend before the last one copies its segment whole.
				this.outputCount++;
				this.outputSegments[this.outputCount].Grade = this.segments[i].Grade;
				this.outputSegments[this.outputCount].sX = this.segments[i].sX;
				this.outputSegments[this.outputCount].Displacement = this.segments[i].Displacement;
				this.outputSegments[this.outputCount].StartValue = this.segments[i].StartValue;
				this.outputSegments[this.outputCount].aStart = this.segments[i].aStart;
				this.outputSegments[this.outputCount].StartCurvature = this.segments[i].StartCurvature;
				this.outputSegments[this.outputCount].EndValue = this.segments[i].EndValue;
				this.outputSegments[this.outputCount].aEnd = this.segments[i].aEnd;
				this.outputSegments[this.outputCount].EndCurvature = this.segments[i].EndCurvature;
				this.outputSegments[this.outputCount].IsSymmetric = false;
			}
		}
		// Each piece is refitted from its own end conditions, so the pieces no longer read the
		// segments or blends.
		for (int j = 1; j <= this.outputCount; j++)
		{
			this.outputSegments[j].UseConstraints = false;
			this.outputSegments[j].DefineWithConstraints();
		}
		// Only the first piece gets an absolute start position from Evaluate at times[1].
		this.CurrentTime = this.times[1];
		this.outputSegments[1].Factor[0] = this.position;
		return 0;
	}

	/// <summary>
	/// Rebuilds another MotionSpline from this object's output pieces: straight Poly1 pieces become
	/// lines, corner points are where lines cross, and curved pieces between them become blends at
	/// those corners. The target is switched to Linear and calculated without and then with the
	/// joined end blend, keeping the joined version only if it leaves both end states unchanged;
	/// otherwise it is recalculated without it and serialized again. source must be a MotionSpline,
	/// else the cast throws.
	/// </summary>
	public int CalculateFromSerializedPolys(ref ISpline1D source)
	{
		MotionSpline target = (MotionSpline)source;
		if (this.Name == string.Empty)
		{
			return -1;
		}
		// Counts points: a piece opens a new one when it is curved or follows a line, and a curved
		// last piece adds none. Example: line, blend, line gives 3 points, the start, one corner
		// and the end.
		int count = 1;
		// Piece 0 is marked as a line so piece 1 has something to compare with.
		this.outputSegments[0].Grade = PolyGrades.Poly1;
		for (int i = 1; i <= this.outputCount; i++)
		{
			if (this.outputSegments[i].Grade != PolyGrades.Poly1 || this.outputSegments[i - 1].Grade == PolyGrades.Poly1)
			{
				if (i == this.outputCount && this.outputSegments[i].Grade != PolyGrades.Poly1)
				{
					break;
				}
				count++;
			}
		}
		target.NumberOfPoints = count;
		target.SplineType = SplineTypes.Linear;
		target.HasSlack = false;
		count = 1;
		double totalLength = 0.0;
		double totalHeight = 0.0;
		PolyMotionProfile[] lines = CreateCurves(target.NumberOfPoints);
		bool[] isBlend = new bool[target.NumberOfPoints + 1];
		double[] blendEnds = new double[target.NumberOfPoints + 1];
		double[] blendLengths = new double[target.NumberOfPoints + 1];
		target.baseX[0] = 0.0;
		target.baseY[0] = this.outputSegments[1].Factor[0];
		// totalLength and totalHeight track the end of each piece. Each counted piece stores a
		// line through its end with its end slope, as intercept totalHeight - slope·totalLength;
		// for a curved piece that is the line that follows it.
		for (int j = 1; j <= this.outputCount; j++)
		{
			totalLength += this.outputSegments[j].sX;
			totalHeight += this.outputSegments[j].Displacement + this.outputSegments[j].Factor[0];
			if (this.outputSegments[j].Grade != PolyGrades.Poly1 || this.outputSegments[j - 1].Grade == PolyGrades.Poly1)
			{
				if (this.outputSegments[j].Grade == PolyGrades.Poly1)
				{
					target.SmoothingDistance[count] = 0.0;
					isBlend[count] = false;
				}
				else
				{
					isBlend[count] = true;
					blendEnds[count] = totalLength;
					blendLengths[count] = this.outputSegments[j].sX;
					target.blendSegments[count].Grade = this.outputSegments[j].Grade;
					target.blendSegments[count].IsSymmetric = this.outputSegments[j].IsSymmetric;
				}
				if (j == this.outputCount && this.outputSegments[j].Grade != PolyGrades.Poly1)
				{
					break;
				}
				lines[count].Factor[1] = this.outputSegments[j].EndValue;
				lines[count].Factor[0] = (0.0 - this.outputSegments[j].EndValue) * totalLength + totalHeight;
				lines[count].UseConstraints = false;
				lines[count].DefineWithFactors();
				count++;
			}
		}
		// The first point sits at time 0 on the first line.
		target.baseX[1] = 0.0;
		lines[1].Time = target.baseX[1];
		target.baseY[1] = lines[1].Position;
		for (int j = 1; j < target.NumberOfPoints - 1; j++)
		{
			if (lines[j].Factor[1] - lines[j + 1].Factor[1] == 0.0)
			{
				return -3;
			}
			// Corner j+1 is where lines j and j+1 cross: (b2 - b1)/(m1 - m2). Example: y = 2t and
			// y = 0.5t + 3 meet at t = 2, y = 4.
			target.baseX[j + 1] = (lines[j + 1].Factor[0] - lines[j].Factor[0]) / (lines[j].Factor[1] - lines[j + 1].Factor[1]);
			lines[j].Time = target.baseX[j + 1];
			target.baseY[j + 1] = lines[j].Position;
			if (isBlend[j + 1])
			{
				// Blend distance is the larger of the blend's reach after and before the corner.
				// Example: a blend from 1.5 to 2.7 around a corner at 2 gives max(0.7, 0.5) = 0.7.
				target.SmoothingDistance[j + 1] = Math.Max(blendEnds[j + 1] - target.baseX[j + 1], target.baseX[j + 1] - (blendEnds[j + 1] - blendLengths[j + 1]));
			}
			else
			{
				target.SmoothingDistance[j + 1] = 0.0;
			}
		}
		// The last point lies at the total length on the last line.
		target.baseX[target.NumberOfPoints] = totalLength;
		lines[target.NumberOfPoints - 1].Time = target.baseX[target.NumberOfPoints];
		target.baseY[target.NumberOfPoints] = lines[target.NumberOfPoints - 1].Position;
		// A curved first piece becomes the start blend, with its end conditions copied in full.
		if (isBlend[1])
		{
			target.SmoothingDistance[1] = Math.Min(this.outputSegments[1].sX, target.baseX[2] - target.baseX[1]);
			target.blendSegments[1].sX = this.outputSegments[1].sX;
			target.blendSegments[1].Displacement = this.outputSegments[1].Displacement;
			target.blendSegments[1].StartValue = this.outputSegments[1].StartValue;
			target.blendSegments[1].aStart = this.outputSegments[1].aStart;
			target.blendSegments[1].StartCurvature = this.outputSegments[1].StartCurvature;
			target.blendSegments[1].EndValue = this.outputSegments[1].EndValue;
			target.blendSegments[1].aEnd = this.outputSegments[1].aEnd;
			target.blendSegments[1].EndCurvature = this.outputSegments[1].EndCurvature;
		}
		if (isBlend[target.NumberOfPoints])
		{
			target.SmoothingDistance[target.NumberOfPoints] = Math.Min(this.outputSegments[this.outputCount].sX, target.baseX[target.NumberOfPoints] - target.baseX[target.NumberOfPoints - 1]);
			target.blendSegments[target.NumberOfPoints].sX = this.outputSegments[this.outputCount].sX;
			target.blendSegments[target.NumberOfPoints].Displacement = this.outputSegments[this.outputCount].Displacement;
			target.blendSegments[target.NumberOfPoints].StartValue = this.outputSegments[this.outputCount].StartValue;
			target.blendSegments[target.NumberOfPoints].aStart = this.outputSegments[this.outputCount].aStart;
			target.blendSegments[target.NumberOfPoints].StartCurvature = this.outputSegments[this.outputCount].StartCurvature;
			target.blendSegments[target.NumberOfPoints].EndValue = this.outputSegments[this.outputCount].EndValue;
			target.blendSegments[target.NumberOfPoints].aEnd = this.outputSegments[this.outputCount].aEnd;
			target.blendSegments[target.NumberOfPoints].EndCurvature = this.outputSegments[this.outputCount].EndCurvature;
		}
		// The point past the end repeats the last time with the summed height; the joined blend
		// run overwrites it.
		target.baseX[target.NumberOfPoints + 1] = target.baseX[target.NumberOfPoints];
		target.baseY[target.NumberOfPoints + 1] = totalHeight;
		// The first calculation records the start and end states that the joined version must
		// keep.
		int result = target.Calculate();
		if (result == 0)
		{
			target.CurrentTime = 0.0;
			double startPosition = target.Position;
			double startVelocity = target.Velocity;
			double startAcceleration = target.Acceleration;
			double startJerkValue = target.Jerk;
			target.CurrentTime = totalLength;
			double endPosition = target.Position;
			double endVelocity = target.Velocity;
			double endAcceleration = target.Acceleration;
			double endJerkValue = target.Jerk;
			bool firstSymmetric = target.blendSegments[1].IsSymmetric;
			bool lastSymmetric = target.blendSegments[target.NumberOfPoints].IsSymmetric;
			target.HasSlack = true;
			result = target.Calculate();
			if (result != 0)
			{
				return result;
			}
			double tolerance = 0.0001;
			target.CurrentTime = 0.0;
			// The joined blend is kept only when the curve closes within 0.0001 and both end
			// states match the first calculation within the same tolerance.
			if (Math.Abs(endPosition - startPosition) < tolerance && Math.Abs(startPosition - target.Position) < tolerance && Math.Abs(startVelocity - target.Velocity) < tolerance && Math.Abs(startAcceleration - target.Acceleration) < tolerance && Math.Abs(startJerkValue - target.Jerk) < tolerance)
			{
				target.CurrentTime = totalLength;
				if (Math.Abs(endPosition - target.Position) < tolerance && Math.Abs(endVelocity - target.Velocity) < tolerance && Math.Abs(endAcceleration - target.Acceleration) < tolerance && Math.Abs(endJerkValue - target.Jerk) < tolerance)
				{
					return result;
				}
				// Undoes the joined blend: the end blends get back their symmetry and boundary
				// conditions, and the target is calculated and serialized again.
				target.HasSlack = false;
				target.blendSegments[1].IsSymmetric = firstSymmetric;
				target.blendSegments[target.NumberOfPoints].IsSymmetric = lastSymmetric;
				target.baseX[0] = 0.0;
				target.baseY[0] = this.outputSegments[1].Factor[0];
				if (isBlend[1])
				{
					target.SmoothingDistance[1] = Math.Min(this.outputSegments[1].sX, target.baseX[2] - target.baseX[1]);
					target.blendSegments[1].StartValue = this.outputSegments[1].StartValue;
					target.blendSegments[1].aStart = this.outputSegments[1].aStart;
					target.blendSegments[1].StartCurvature = this.outputSegments[1].StartCurvature;
				}
				if (isBlend[target.NumberOfPoints])
				{
					target.SmoothingDistance[target.NumberOfPoints] = Math.Min(this.outputSegments[this.outputCount].sX, target.baseX[target.NumberOfPoints] - target.baseX[target.NumberOfPoints - 1]);
					target.blendSegments[target.NumberOfPoints].EndValue = this.outputSegments[this.outputCount].EndValue;
					target.blendSegments[target.NumberOfPoints].aEnd = this.outputSegments[this.outputCount].aEnd;
					target.blendSegments[target.NumberOfPoints].EndCurvature = this.outputSegments[this.outputCount].EndCurvature;
				}
				target.baseX[target.NumberOfPoints + 1] = target.baseX[target.NumberOfPoints];
				target.baseY[target.NumberOfPoints + 1] = totalHeight;
				result = target.Calculate();
				if (result != 0)
				{
					return result;
				}
				target.CalculateSerializedPolys();
			}
			else
			{
				// Same restore when the curve does not close or the start state changed.
				target.HasSlack = false;
				target.blendSegments[1].IsSymmetric = firstSymmetric;
				target.blendSegments[target.NumberOfPoints].IsSymmetric = lastSymmetric;
				target.baseX[0] = 0.0;
				target.baseY[0] = this.outputSegments[1].Factor[0];
				if (isBlend[1])
				{
					target.SmoothingDistance[1] = Math.Min(this.outputSegments[1].sX, target.baseX[2] - target.baseX[1]);
					target.blendSegments[1].StartValue = this.outputSegments[1].StartValue;
					target.blendSegments[1].aStart = this.outputSegments[1].aStart;
					target.blendSegments[1].StartCurvature = this.outputSegments[1].StartCurvature;
				}
				if (isBlend[target.NumberOfPoints])
				{
					target.SmoothingDistance[target.NumberOfPoints] = Math.Min(this.outputSegments[this.outputCount].sX, target.baseX[target.NumberOfPoints] - target.baseX[target.NumberOfPoints - 1]);
					target.blendSegments[target.NumberOfPoints].EndValue = this.outputSegments[this.outputCount].EndValue;
					target.blendSegments[target.NumberOfPoints].aEnd = this.outputSegments[this.outputCount].aEnd;
					target.blendSegments[target.NumberOfPoints].EndCurvature = this.outputSegments[this.outputCount].EndCurvature;
				}
				target.baseX[target.NumberOfPoints + 1] = target.baseX[target.NumberOfPoints];
				target.baseY[target.NumberOfPoints + 1] = totalHeight;
				result = target.Calculate();
				if (result != 0)
				{
					return result;
				}
				target.CalculateSerializedPolys();
			}
		}
		return result;
	}

	/// <summary>
	/// Serializes the curve, then walks the output pieces in time order, evaluating the curve at
	/// each piece's start to turn the piece's relative position range into absolute values. Index 0
	/// collects the overall range. Returns false in Quadratic mode or when serializing fails.
	/// </summary>
	public bool EvaluateMinMax()
	{
		SplineTypes currentMode = this.mode;
		if (currentMode == SplineTypes.PTP || currentMode == SplineTypes.Linear || currentMode == SplineTypes.Cubic || currentMode == SplineTypes.Quartic || currentMode == SplineTypes.Quintic || currentMode == SplineTypes.Septimic)
		{
			double time = this.times[1];
			if (this.CalculateSerializedPolys() < 0)
			{
				return false;
			}
			for (int i = 1; i <= this.outputCount; i++)
			{
				this.CurrentTime = time;
				this.outputSegments[i].EvaluateMinMax();
				if (i == 1)
				{
					if (this.blends[0] != 0.0)
					{
						this.minPositions[i] = this.outputSegments[i].sMin + this.Position;
						this.maxPositions[i] = this.outputSegments[i].sMax + this.Position;
					}
					else
					{
						this.minPositions[i] = this.outputSegments[i].sMin;
						this.maxPositions[i] = this.outputSegments[i].sMax;
					}
					this.minPositions[0] = this.minPositions[1];
					this.maxPositions[0] = this.maxPositions[1];
				}
				else
				{
					this.minPositions[i] = this.outputSegments[i].sMin + this.Position;
					this.maxPositions[i] = this.outputSegments[i].sMax + this.Position;
					if (this.minPositions[i] < this.minPositions[0])
					{
						this.minPositions[0] = this.minPositions[i];
					}
					if (this.maxPositions[i] > this.maxPositions[0])
					{
						this.maxPositions[0] = this.maxPositions[i];
					}
				}
				// The start of the next piece is the end of this one, so the pieces must be in
				// time order.
				time += this.outputSegments[i].sX;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Serializes the curve and gathers each piece's velocity, acceleration and jerk ranges; these
	/// need no position offset. Index 0 takes the first piece's values and then widens to the
	/// overall range.
	/// </summary>
	public bool EvaluateExtrema()
	{
		SplineTypes currentMode = this.mode;
		if (currentMode == SplineTypes.PTP || currentMode == SplineTypes.Linear || currentMode == SplineTypes.Cubic || currentMode == SplineTypes.Quartic || currentMode == SplineTypes.Quintic || currentMode == SplineTypes.Septimic)
		{
			if (this.CalculateSerializedPolys() < 0)
			{
				return false;
			}
			for (int i = 1; i <= this.outputCount; i++)
			{
				this.outputSegments[i].EvaluateExtrema();
				this.minVelocities[i] = this.outputSegments[i].MinSlope;
				this.maxVelocities[i] = this.outputSegments[i].MaxSlope;
				this.minAccelerations[i] = this.outputSegments[i].MinCurvature;
				this.maxAccelerations[i] = this.outputSegments[i].MaxCurvature;
				this.minJerks[i] = this.outputSegments[i].MinJerk;
				this.maxJerks[i] = this.outputSegments[i].MaxJerk;
				if (i == 1)
				{
					this.minVelocities[0] = this.minVelocities[1];
					this.maxVelocities[0] = this.maxVelocities[1];
					this.minAccelerations[0] = this.minAccelerations[1];
					this.maxAccelerations[0] = this.maxAccelerations[1];
					this.minJerks[0] = this.minJerks[1];
					this.maxJerks[0] = this.maxJerks[1];
				}
				else
				{
					if (this.minVelocities[i] < this.minVelocities[0])
					{
						this.minVelocities[0] = this.minVelocities[i];
					}
					if (this.maxVelocities[i] > this.maxVelocities[0])
					{
						this.maxVelocities[0] = this.maxVelocities[i];
					}
					if (this.minAccelerations[i] < this.minAccelerations[0])
					{
						this.minAccelerations[0] = this.minAccelerations[i];
					}
					if (this.maxAccelerations[i] > this.maxAccelerations[0])
					{
						this.maxAccelerations[0] = this.maxAccelerations[i];
					}
					if (this.minJerks[i] < this.minJerks[0])
					{
						this.minJerks[0] = this.minJerks[i];
					}
					if (this.maxJerks[i] > this.maxJerks[0])
					{
						this.maxJerks[0] = this.maxJerks[i];
					}
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sets each segment's constant term to its point value and refits it from its factors, then
	/// rebuilds the point values as a running sum of segment displacements starting at 0. The mode
	/// is reset to Linear and raised to match the highest segment grade seen. Returns false if a
	/// refit fails.
	/// </summary>
	public bool Integrate()
	{
		if (this.Name == string.Empty)
		{
			return false;
		}
		this.mode = SplineTypes.Linear;
		int i = 1;
		while (i < this.order && i >= 0)
		{
			// The point value is read before the same index is overwritten below, so these two
			// steps must stay in this order.
			this.segments[i].Factor[0] = this.values[i];
			this.segments[i].Time = this.segments[i].sX;
			if (!this.segments[i].DefineWithFactors())
			{
				return false;
			}
			if (i == 1)
			{
				this.values[i] = 0.0;
			}
			else
			{
				this.values[i] = this.values[i - 1] + this.segments[i - 1].Displacement;
			}
			// The mode only rises: Poly3 lifts Linear to Cubic, Poly5 lifts anything below
			// Quintic, and Poly7 anything below Septimic.
			if ((this.segments[i].Grade == PolyGrades.Poly3 && this.mode == SplineTypes.Linear) || this.mode == SplineTypes.Quadratic)
			{
				this.mode = SplineTypes.Cubic;
			}
			else if (this.segments[i].Grade == PolyGrades.Poly5 && (this.mode == SplineTypes.Linear || this.mode == SplineTypes.Quadratic || this.mode == SplineTypes.Cubic || this.mode == SplineTypes.Quartic))
			{
				this.mode = SplineTypes.Quintic;
			}
			else if (this.segments[i].Grade == PolyGrades.Poly7 && (this.mode == SplineTypes.Linear || this.mode == SplineTypes.Quadratic || this.mode == SplineTypes.Cubic || this.mode == SplineTypes.Quartic || this.mode == SplineTypes.Quintic))
			{
				this.mode = SplineTypes.Septimic;
			}
			i++;
		}
		// The last point follows from the last segment's displacement.
		this.values[this.order] = this.values[this.order - 1] + this.segments[this.order - 1].Displacement;
		return true;
	}

	/// <summary>
	/// Makes the normalized basis of odd degree n, as CalculateNormFunction does for the odd
	/// grades: p(0) = 0 and p(1) = 1 with derivatives 1..(n-1)/2 zero at both ends, fitted on a
	/// new element. EvaluateNormFunction then uses it. Returns the fit's code.
	/// </summary>
	public int CreateNormPoly(int n)
	{
		this.basisDegree = n;
		this.basisPoints = new double[n + 2];
		this.basisOrders = new int[n + 2];
		// At least four entries, since EvaluatePolyRaw later writes four derivatives into this
		// array.
		this.basisValues = new double[Math.Max(n + 2, 4)];
		this.basisCoefficients = new double[n + 2];
		for (int i = 1; i <= n + 1; i++)
		{
			// Rows pair up as value at 0 and 1, then first derivative at 0 and 1, and so on; with
			// n = 5 the orders are 0, 0, 1, 1, 2, 2.
			this.basisOrders[i] = (i - 1) / 2;
			this.basisPoints[i] = (i % 2 == 0) ? 1.0 : 0.0;
		}
		this.basisValues[2] = 1.0;
		this.basisElement = Spline1DFactory.CreateObject();
		return this.basisElement.CalculatePolyRaw(this.basisDegree, ref this.basisPoints, ref this.basisOrders, ref this.basisValues, ref this.basisCoefficients);
	}

	/// <summary>
	/// Builds a square system of degree+1 rows, where row i states that derivative
	/// derivativeOrders[i] of the sum of c_k·t^k equals targets[i] at points[i], solves it with the
	/// LU routines, and writes c_0..c_degree to coefficients. Degrees -1 and -2 are fixed shapes
	/// and return 0 without solving.
	/// </summary>
	public int CalculatePolyRaw(int degree, ref double[] points, ref int[] derivativeOrders, ref double[] targets, ref double[] coefficients)
	{
		if (this.Name == string.Empty && degree != 1)
		{
			return -1;
		}
		if (degree == -2 || degree == -1)
		{
			return 0;
		}
		double[,] matrix = new double[degree + 2, degree + 2];
		double[,] rightSide = new double[degree + 2, 2];
		for (int i = 1; i <= degree + 1; i++)
		{
			for (int j = 1; j <= degree + 1; j++)
			{
				int power = j - 1 - derivativeOrders[i];
				if (power >= 0)
				{
					double factor = 1.0;
					// The entry is k!/(k-d)!·t^(k-d) for power k = j-1 and order d; example: k =
					// 3, d = 2 and t = 1 give 6. Math.Pow(0, 0) is 1, so the constant term counts
					// at t = 0.
					for (int k = 0; k < derivativeOrders[i]; k++)
					{
						factor *= (double)(j - 1 - k);
					}
					matrix[i, j] = factor * Math.Pow(points[i], (double)power);
				}
				else
				{
					matrix[i, j] = 0.0;
				}
			}
			rightSide[i, 1] = targets[i];
		}
		int[] pivots = new int[degree + 2];
		int result = this.SolveLu(degree + 1, ref matrix, ref rightSide, 1, ref pivots, true);
		if (result < 0)
		{
			return result;
		}
		for (int i = 1; i <= degree + 1; i++)
		{
			coefficients[i - 1] = rightSide[i, 1];
		}
		return 0;
	}

	/// <summary>
	/// Least-squares polynomial through the user points: forms XᵀX, inverts it column by column
	/// from one LU decomposition, multiplies by Xᵀy, and reports quality as explained variation
	/// over total variation around the mean. Degree must be below order, else -1. When all values
	/// are equal the total is 0, so quality is not a finite number.
	/// </summary>
	public int CalculateRegPoly(int degree, ref double[] coefficients, ref double quality)
	{
		if (this.Name == string.Empty && degree != 1)
		{
			return -1;
		}
		if (degree >= this.order)
		{
			return -1;
		}
		double[,] design = new double[this.order + 1, degree + 2];
		double[,] transposed = new double[degree + 2, this.order + 1];
		double[,] normal = new double[degree + 2, degree + 2];
		double[,] inverse = new double[degree + 2, degree + 2];
		double[] projected = new double[degree + 2];
		int i = 1;
		while (i <= this.order && i >= 0)
		{
			design[i, 1] = 1.0;
			transposed[1, i] = 1.0;
			i++;
		}
		i = 1;
		while (i <= this.order && i >= 0)
		{
			int j = 2;
			while (j <= degree + 1 && j >= 0)
			{
				// Row i of the design matrix is 1, t, t², ... built by repeated multiplication;
				// transposed mirrors it.
				design[i, j] = this.times[i] * design[i, j - 1];
				transposed[j, i] = design[i, j];
				j++;
			}
			i++;
		}
		i = 1;
		while (i <= degree + 1 && i >= 0)
		{
			int j = 1;
			while (j <= degree + 1 && j >= 0)
			{
				normal[i, j] = 0.0;
				int k = 1;
				while (k <= this.order && k >= 0)
				{
					normal[i, j] += transposed[i, k] * design[k, j];
					k++;
				}
				if (i == j)
				{
					inverse[i, j] = 1.0;
				}
				else
				{
					inverse[i, j] = 0.0;
				}
				j++;
			}
			i++;
		}
		int[] pivots = new int[degree + 1 + 2];
		// The first call decomposes normal in place; the later ones reuse its factors and pivots,
		// so this order must hold. Solving for each identity column leaves the inverse in inverse.
		int result = this.SolveLu(degree + 1, ref normal, ref inverse, 1, ref pivots, true);
		i = 2;
		while (i <= degree + 1 && i >= 0)
		{
			result = this.SolveLu(degree + 1, ref normal, ref inverse, i, ref pivots, false);
			i++;
		}
		if (result < 0)
		{
			return result;
		}
		i = 1;
		while (i <= degree + 1 && i >= 0)
		{
			projected[i] = 0.0;
			int k = 1;
			while (k <= this.order && k >= 0)
			{
				// projected is Xᵀy over the user points 1..order.
				projected[i] += transposed[i, k] * this.values[k];
				k++;
			}
			i++;
		}
		i = 1;
		while (i <= degree + 1 && i >= 0)
		{
			coefficients[i - 1] = 0.0;
			int k = 1;
			while (k <= degree + 1 && k >= 0)
			{
				coefficients[i - 1] += inverse[i, k] * projected[k];
				k++;
			}
			i++;
		}
		double explained = 0.0;
		double total = 0.0;
		double fitted = 0.0;
		double mean = 0.0;
		i = 1;
		while (i <= this.order && i >= 0)
		{
			mean += this.values[i];
			i++;
		}
		mean /= (double)this.order;
		i = 1;
		while (i <= this.order && i >= 0)
		{
			// Fitted value at each point, with coefficients used from index 0 as the constant
			// term.
			fitted = 0.0;
			double power = 1.0;
			int j = 0;
			while (j <= degree && j >= 0)
			{
				fitted += coefficients[j] * power;
				power *= this.times[i];
				j++;
			}
			explained += (fitted - mean) * (fitted - mean);
			total += (this.values[i] - mean) * (this.values[i] - mean);
			i++;
		}
		quality = explained / total;
		return 0;
	}

	/// <summary>
	/// For positive degree, Horner's scheme gives the polynomial and its first three derivatives at
	/// t, with coefficients from index 0. Degrees -2 and -1 pick fixed piecewise shapes on 0..1
	/// that rise from 0 to 1, with fixed values outside. Degree 0 and other negative degrees leave
	/// derivatives unchanged.
	/// </summary>
	public int EvaluatePolyRaw(int degree, ref double[] coefficients, double t, ref double[] derivatives)
	{
		if (degree > 0)
		{
			derivatives[0] = 0.0;
			int k = degree;
			while (k >= 0 && k <= degree)
			{
				// Example: coefficients 1, 2, 3 at t = 2 give ((3·2) + 2)·2 + 1 = 17.
				derivatives[0] = derivatives[0] * t + coefficients[k];
				k--;
			}
			derivatives[1] = 0.0;
			k = degree;
			while (k >= 1 && k <= degree)
			{
				derivatives[1] = derivatives[1] * t + (double)k * coefficients[k];
				k--;
			}
			derivatives[2] = 0.0;
			k = degree;
			while (k >= 2 && k <= degree)
			{
				derivatives[2] = derivatives[2] * t + (double)k * ((double)k - 1.0) * coefficients[k];
				k--;
			}
			derivatives[3] = 0.0;
			k = degree;
			while (k >= 3 && k <= degree)
			{
				derivatives[3] = derivatives[3] * t + (double)k * ((double)k - 1.0) * ((double)k - 2.0) * coefficients[k];
				k--;
			}
		}
		else if (degree == -2)
		{
			// Two parabolas meeting at t = 0.5, with second derivative +4 then -4; at the middle
			// the value is 0.5 and the slope 2.
			if (t < 0.0)
			{
				derivatives[0] = 0.0;
				derivatives[1] = 0.0;
				derivatives[2] = 4.0;
				derivatives[3] = 0.0;
			}
			else if (t <= 0.5)
			{
				derivatives[0] = 2.0 * t * t;
				derivatives[1] = 4.0 * t;
				derivatives[2] = 4.0;
				derivatives[3] = 0.0;
			}
			else if (t <= 1.0)
			{
				derivatives[0] = 1.0 - 2.0 * (1.0 - t) * (1.0 - t);
				derivatives[1] = 4.0 - 4.0 * t;
				derivatives[2] = -4.0;
				derivatives[3] = 0.0;
			}
			else
			{
				derivatives[0] = 1.0;
				derivatives[1] = 0.0;
				derivatives[2] = -4.0;
				derivatives[3] = 0.0;
			}
		}
		else if (degree == -1)
		{
			// Seven-piece shape on 0..1 with breaks at 0.125, 0.375, 0.5, 0.625 and 0.875; the
			// parts from 0.125 to 0.375 and from 0.625 to 0.875 have a constant second derivative,
			// and the others use sine and cosine terms.
			if (t < 0.0)
			{
				derivatives[0] = 0.0;
				derivatives[1] = 0.0;
				derivatives[2] = 0.0;
				derivatives[3] = 61.425974823507765;
			}
			else if (t <= 0.125)
			{
				derivatives[0] = 0.19449226480865436 * (2.0 * t - 0.31830988614222805 * Math.Sin(12.566370616 * t) / 2.0);
				derivatives[1] = 0.19449226480865436 * (2.0 - 2.0 * Math.Cos(12.566370616 * t));
				derivatives[2] = 1.555938118469235 * Math.Sin(12.566370616 * t) * 3.141592654;
				derivatives[3] = 6.22375247387694 * Math.Cos(12.566370616 * t) * 3.141592654 * 3.141592654;
			}
			else if (t <= 0.375)
			{
				derivatives[0] = 0.19449226480865436 * (-0.15915494307111402 + 2.0 * t + 12.566370616 * Math.Pow(-0.125 + t, 2.0));
				derivatives[1] = 0.19449226480865436 * (2.0 + 25.132741232 * (-0.125 + t));
				derivatives[2] = 4.888123763061531;
				derivatives[3] = 0.0;
			}
			else if (t <= 0.5)
			{
				derivatives[0] = 0.19449226480865436 * (-1.570796327 + 8.283185308 * t + 0.31830988614222805 * Math.Sin(12.566370616 * t) / 2.0);
				derivatives[1] = 0.19449226480865436 * (8.283185308 + 2.0 * Math.Cos(12.566370616 * t));
				derivatives[2] = -1.555938118469235 * Math.Sin(12.566370616 * t) * 3.141592654;
				derivatives[3] = -6.22375247387694 * Math.Cos(12.566370616 * t) * 3.141592654 * 3.141592654;
			}
			else if (t <= 0.625)
			{
				derivatives[0] = 1.0 - 0.19449226480865436 * (-1.570796327 + 8.283185308 * (1.0 - t) + 0.31830988614222805 * Math.Sin(12.566370616 * (1.0 - t)) / 2.0);
				derivatives[1] = -0.19449226480865436 * (-8.283185308 - 2.0 * Math.Cos(12.566370616 * (1.0 - t)));
				derivatives[2] = 1.555938118469235 * Math.Sin(12.566370616 * (1.0 - t)) * 3.141592654;
				derivatives[3] = -6.22375247387694 * Math.Cos(12.566370616 * t) * 3.141592654 * 3.141592654;
			}
			else if (t <= 0.875)
			{
				derivatives[0] = 1.0 - 0.19449226480865436 * (-0.15915494307111402 + 2.0 * (1.0 - t) + 12.566370616 * Math.Pow(-0.125 + (1.0 - t), 2.0));
				derivatives[1] = -0.19449226480865436 * (-2.0 - 25.132741232 * (0.875 - t));
				derivatives[2] = -4.888123763061531;
				derivatives[3] = 0.0;
			}
			else if (t <= 1.0)
			{
				derivatives[0] = 1.0 - 0.19449226480865436 * (2.0 * (1.0 - t) - 0.31830988614222805 * Math.Sin(12.566370616 * (1.0 - t)) / 2.0);
				derivatives[1] = -0.19449226480865436 * (-2.0 + 2.0 * Math.Cos(12.566370616 * (1.0 - t)));
				derivatives[2] = -1.555938118469235 * Math.Sin(12.566370616 * (1.0 - t)) * 3.141592654;
				derivatives[3] = 6.22375247387694 * Math.Cos(12.566370616 * (1.0 - t)) * 3.141592654 * 3.141592654;
			}
			else
			{
				derivatives[0] = 1.0;
				derivatives[1] = 0.0;
				derivatives[2] = 0.0;
				derivatives[3] = 61.425974823507765;
			}
		}
		return 0;
	}

	/// <summary>
	/// Fills the fit conditions for the basis shape picked by MovementType and fits it on a new
	/// element. The PolyN kinds zero derivatives up to (N-1)/2 at both ends; the 'a' variants and
	/// the optimized kinds move some conditions to inner points or set them to given values. Linear
	/// and ModTrapez only set a negative degree, so the fit returns without solving. Returns 0
	/// after the fit whatever the fit's code.
	/// </summary>
	public int CalculateNormFunction()
	{
		if (this.Name == string.Empty && this.basisKind != MovementTypes.Poly1)
		{
			return -1;
		}
		// Default arrays sized for degree 1, so the kinds that set no conditions still pass arrays
		// to the fit.
		this.basisDegree = 1;
		this.basisPoints = new double[this.basisDegree + 2];
		this.basisOrders = new int[this.basisDegree + 2];
		this.basisValues = new double[this.basisDegree + 3];
		this.basisCoefficients = new double[this.basisDegree + 2];
		switch (this.basisKind)
		{
		case MovementTypes.Poly1:
			this.basisDegree = 1;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 3];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			// The third target is outside the two-row system and is not used by the fit.
			this.basisValues[3] = 1.0;
			break;
		case MovementTypes.Poly3:
			this.basisDegree = 3;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			break;
		case MovementTypes.Poly5:
			this.basisDegree = 5;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			break;
		case MovementTypes.Poly7:
			this.basisDegree = 7;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = 0.0;
			this.basisPoints[8] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 0.0;
			this.basisValues[8] = 0.0;
			break;
		case MovementTypes.Poly9:
			this.basisDegree = 9;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisOrders[9] = 4;
			this.basisOrders[10] = 4;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = 0.0;
			this.basisPoints[8] = 1.0;
			this.basisPoints[9] = 0.0;
			this.basisPoints[10] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 0.0;
			this.basisValues[8] = 0.0;
			this.basisValues[9] = 0.0;
			this.basisValues[10] = 0.0;
			break;
		case MovementTypes.Poly9a:
		{
			// Rows 7 to 10 move the third and fourth derivative conditions to two inner points
			// placed symmetrically at lower and upper.
			double upper = 0.195324865405187;
			double lower = 1.0 - upper;
			this.basisDegree = 9;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisOrders[9] = 4;
			this.basisOrders[10] = 4;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = lower;
			this.basisPoints[8] = upper;
			this.basisPoints[9] = lower;
			this.basisPoints[10] = upper;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 0.0;
			this.basisValues[8] = 0.0;
			this.basisValues[9] = 0.0;
			this.basisValues[10] = 0.0;
			break;
		}
		case MovementTypes.Poly11:
			this.basisDegree = 11;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisOrders[9] = 4;
			this.basisOrders[10] = 4;
			this.basisOrders[11] = 5;
			this.basisOrders[12] = 5;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = 0.0;
			this.basisPoints[8] = 1.0;
			this.basisPoints[9] = 0.0;
			this.basisPoints[10] = 1.0;
			this.basisPoints[11] = 0.0;
			this.basisPoints[12] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 0.0;
			this.basisValues[8] = 0.0;
			this.basisValues[9] = 0.0;
			this.basisValues[10] = 0.0;
			this.basisValues[11] = 0.0;
			this.basisValues[12] = 0.0;
			break;
		case MovementTypes.Poly11a:
		{
			// Third derivatives are zero at both ends, and third and fourth derivatives are zero
			// at two inner points placed symmetrically at lower and upper.
			double upper = 0.240393202250022;
			double lower = 1.0 - upper;
			this.basisDegree = 11;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisOrders[9] = 3;
			this.basisOrders[10] = 3;
			this.basisOrders[11] = 4;
			this.basisOrders[12] = 4;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = 0.0;
			this.basisPoints[8] = 1.0;
			this.basisPoints[9] = lower;
			this.basisPoints[10] = upper;
			this.basisPoints[11] = lower;
			this.basisPoints[12] = upper;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 0.0;
			this.basisValues[8] = 0.0;
			this.basisValues[9] = 0.0;
			this.basisValues[10] = 0.0;
			this.basisValues[11] = 0.0;
			this.basisValues[12] = 0.0;
			break;
		}
		case MovementTypes.Linear:
			this.basisDegree = -2;
			break;
		case MovementTypes.ModSin:
			// Degree 20 through 13 tabulated values at twelfths of the interval, mirrored so
			// p(1-t) = 1 - p(t), plus zero first, second, fourth and fifth derivatives at both
			// ends: 21 rows.
			this.basisDegree = 20;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 0;
			this.basisOrders[4] = 0;
			this.basisOrders[5] = 0;
			this.basisOrders[6] = 0;
			this.basisOrders[7] = 0;
			this.basisOrders[8] = 0;
			this.basisOrders[9] = 0;
			this.basisOrders[10] = 0;
			this.basisOrders[11] = 0;
			this.basisOrders[12] = 0;
			this.basisOrders[13] = 0;
			this.basisOrders[14] = 1;
			this.basisOrders[15] = 1;
			this.basisOrders[16] = 2;
			this.basisOrders[17] = 2;
			this.basisOrders[18] = 4;
			this.basisOrders[19] = 4;
			this.basisOrders[20] = 5;
			this.basisOrders[21] = 5;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 0.0833333333333333;
			this.basisPoints[3] = 0.166666666666667;
			this.basisPoints[4] = 0.25;
			this.basisPoints[5] = 0.333333333333333;
			this.basisPoints[6] = 0.416666666666667;
			this.basisPoints[7] = 0.5;
			this.basisPoints[8] = 1.0 - this.basisPoints[6];
			this.basisPoints[9] = 1.0 - this.basisPoints[5];
			this.basisPoints[10] = 1.0 - this.basisPoints[4];
			this.basisPoints[11] = 1.0 - this.basisPoints[3];
			this.basisPoints[12] = 1.0 - this.basisPoints[2];
			this.basisPoints[13] = 1.0;
			this.basisPoints[14] = 0.0;
			this.basisPoints[15] = 1.0;
			this.basisPoints[16] = 0.0;
			this.basisPoints[17] = 1.0;
			this.basisPoints[18] = 0.0;
			this.basisPoints[19] = 1.0;
			this.basisPoints[20] = 0.0;
			this.basisPoints[21] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 0.00634214790033883;
			this.basisValues[3] = 0.0430970157848643;
			this.basisValues[4] = 0.117178484614607;
			this.basisValues[5] = 0.22416924446078;
			this.basisValues[6] = 0.355586175198121;
			this.basisValues[7] = 0.5;
			this.basisValues[8] = 1.0 - this.basisValues[6];
			this.basisValues[9] = 1.0 - this.basisValues[5];
			this.basisValues[10] = 1.0 - this.basisValues[4];
			this.basisValues[11] = 1.0 - this.basisValues[3];
			this.basisValues[12] = 1.0 - this.basisValues[2];
			this.basisValues[13] = 1.0;
			this.basisValues[14] = 0.0;
			this.basisValues[15] = 0.0;
			this.basisValues[16] = 0.0;
			this.basisValues[17] = 0.0;
			this.basisValues[18] = 0.0;
			this.basisValues[19] = 0.0;
			this.basisValues[20] = 0.0;
			this.basisValues[21] = 0.0;
			break;
		case MovementTypes.ModTrapez:
			this.basisDegree = -1;
			break;
		case MovementTypes.a_Optimized:
			// Degree 14 with 15 rows: value, first and second derivative at both ends, a given
			// third derivative at both ends, third and fourth derivative zero at 0.14 and 0.86,
			// and second to fourth derivative zero at 0.5.
			this.basisDegree = 14;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisOrders[9] = 3;
			this.basisOrders[10] = 3;
			this.basisOrders[11] = 4;
			this.basisOrders[12] = 4;
			this.basisOrders[13] = 2;
			this.basisOrders[14] = 3;
			this.basisOrders[15] = 4;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = 0.0;
			this.basisPoints[8] = 1.0;
			this.basisPoints[9] = 0.14;
			this.basisPoints[10] = 0.86;
			this.basisPoints[11] = 0.14;
			this.basisPoints[12] = 0.86;
			this.basisPoints[13] = 0.5;
			this.basisPoints[14] = 0.5;
			this.basisPoints[15] = 0.5;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 144.0;
			this.basisValues[8] = 144.0;
			this.basisValues[9] = 0.0;
			this.basisValues[10] = 0.0;
			this.basisValues[11] = 0.0;
			this.basisValues[12] = 0.0;
			this.basisValues[13] = 0.0;
			this.basisValues[14] = 0.0;
			this.basisValues[15] = 0.0;
			break;
		case MovementTypes.P_Optimized:
			// Degree 11 with 12 rows: value, first and second derivative at both ends, a given
			// third derivative at both ends and at 0.19 and 0.81, and fourth derivative zero at
			// those inner points.
			this.basisDegree = 11;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisOrders[9] = 3;
			this.basisOrders[10] = 3;
			this.basisOrders[11] = 4;
			this.basisOrders[12] = 4;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = 0.0;
			this.basisPoints[8] = 1.0;
			this.basisPoints[9] = 0.19;
			this.basisPoints[10] = 0.81;
			this.basisPoints[11] = 0.19;
			this.basisPoints[12] = 0.81;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 92.6;
			this.basisValues[8] = 92.6;
			this.basisValues[9] = -18.5212;
			this.basisValues[10] = -18.5212;
			this.basisValues[11] = 0.0;
			this.basisValues[12] = 0.0;
			break;
		case MovementTypes.e_Optimized:
			// Degree 13 with 14 rows: value, first and second derivative at both ends, a given
			// third derivative at both ends, third derivative zero at two symmetric inner points,
			// second and third zero at 0.5, and fourth zero at both ends.
			this.basisDegree = 13;
			this.basisPoints = new double[this.basisDegree + 2];
			this.basisOrders = new int[this.basisDegree + 2];
			this.basisValues = new double[this.basisDegree + 2];
			this.basisCoefficients = new double[this.basisDegree + 2];
			this.basisOrders[1] = 0;
			this.basisOrders[2] = 0;
			this.basisOrders[3] = 1;
			this.basisOrders[4] = 1;
			this.basisOrders[5] = 2;
			this.basisOrders[6] = 2;
			this.basisOrders[7] = 3;
			this.basisOrders[8] = 3;
			this.basisOrders[9] = 3;
			this.basisOrders[10] = 3;
			this.basisOrders[11] = 2;
			this.basisOrders[12] = 3;
			this.basisOrders[13] = 4;
			this.basisOrders[14] = 4;
			this.basisPoints[1] = 0.0;
			this.basisPoints[2] = 1.0;
			this.basisPoints[3] = 0.0;
			this.basisPoints[4] = 1.0;
			this.basisPoints[5] = 0.0;
			this.basisPoints[6] = 1.0;
			this.basisPoints[7] = 0.0;
			this.basisPoints[8] = 1.0;
			this.basisPoints[9] = 0.15621215;
			this.basisPoints[10] = 1.0 - this.basisPoints[9];
			this.basisPoints[11] = 0.5;
			this.basisPoints[12] = 0.5;
			this.basisPoints[13] = 0.0;
			this.basisPoints[14] = 1.0;
			this.basisValues[1] = 0.0;
			this.basisValues[2] = 1.0;
			this.basisValues[3] = 0.0;
			this.basisValues[4] = 0.0;
			this.basisValues[5] = 0.0;
			this.basisValues[6] = 0.0;
			this.basisValues[7] = 69.0;
			this.basisValues[8] = 69.0;
			this.basisValues[9] = 0.0;
			this.basisValues[10] = 0.0;
			this.basisValues[11] = 0.0;
			this.basisValues[12] = 0.0;
			this.basisValues[13] = 0.0;
			this.basisValues[14] = 0.0;
			break;
		}
		this.basisElement = Spline1DFactory.CreateObject();
		// The fit's return code is dropped here.
		this.basisElement.CalculatePolyRaw(this.basisDegree, ref this.basisPoints, ref this.basisOrders, ref this.basisValues, ref this.basisCoefficients);
		return 0;
	}

	/// <summary>
	/// Stretches the basis into a ramp, cruise, ramp profile on 0..1: the start ramp uses the
	/// basis's first half squeezed into rampIn, the middle runs at constant slope, and the stop
	/// ramp uses the second half squeezed into rampOut. The scales make the pieces join in slope,
	/// and for a basis with p(0.5) = 0.5 the whole profile rises to 1. Returns -1 before any basis
	/// is fitted.
	/// </summary>
	public int EvaluateNormFunction(double t, ref double[] derivatives)
	{
		if (this.basisElement == null)
		{
			return -1;
		}
		double rampInShare = this.rampIn;
		double rampOutShare = this.rampOut;
		// basisValues serves as the output buffer, so the fit targets left there are overwritten
		// and a later fit must fill them again.
		this.basisElement.EvaluatePolyRaw(this.basisDegree, ref this.basisCoefficients, 0.5, ref this.basisValues);
		double midValue = this.basisValues[0];
		double midSlope = this.basisValues[1];
		rampInShare = Math.Min(rampInShare, 1.0);
		rampInShare = Math.Max(rampInShare, 0.0);
		// rampIn is clamped to 0..1 and rampOut is capped so the two ramps never exceed the
		// interval; with rampIn 0, t = 0 still takes the first branch, where 0/0 gives NaN.
		rampOutShare = Math.Min(rampOutShare, 1.0 - rampInShare);
		// Common factor that makes the slopes join. Example: basis mid slope 1.875 and both ramps
		// 0.2 give 1.525, a cruise slope of about 1.2295 and an inScale of about 0.1311.
		double cruiseSlope = midSlope / (midSlope - midSlope * (rampInShare + rampOutShare) + rampInShare + rampOutShare);
		double inScale = rampInShare / (midSlope - midSlope * (rampInShare + rampOutShare) + rampInShare + rampOutShare);
		double outScale = rampOutShare / (midSlope - midSlope * (rampInShare + rampOutShare) + rampInShare + rampOutShare);
		if (t <= rampInShare)
		{
			// Ramp time t maps to basis time t/(2·rampIn), covering 0..0.5; by the chain rule each
			// higher derivative divides once more by 2·rampIn.
			this.basisElement.EvaluatePolyRaw(this.basisDegree, ref this.basisCoefficients, t / 2.0 / rampInShare, ref this.basisValues);
			derivatives[0] = 2.0 * inScale * this.basisValues[0];
			derivatives[1] = inScale / rampInShare * this.basisValues[1];
			derivatives[2] = inScale / (rampInShare * rampInShare) / 2.0 * this.basisValues[2];
			derivatives[3] = inScale / (rampInShare * rampInShare * rampInShare) / 4.0 * this.basisValues[3];
		}
		else if (t <= 1.0 - rampOutShare)
		{
			// Cruise starts at the height reached at the end of the start ramp, 2·inScale·p(0.5).
			derivatives[0] = 2.0 * inScale * midValue + cruiseSlope * (t - rampInShare);
			derivatives[1] = cruiseSlope;
			derivatives[2] = 0.0;
			derivatives[3] = 0.0;
		}
		else
		{
			// The stop ramp starts at the cruise's end height minus the share its own first basis
			// half would add, so adding 2·outScale·p(τ) at τ = 0.5 continues without a step.
			derivatives[0] = 2.0 * inScale * midValue + cruiseSlope * (1.0 - rampOutShare - rampInShare) - 2.0 * outScale * midValue;
			// Maps t from 1-rampOut..1 onto basis time 0.5..1; example: at t = 1 the argument is
			// 2·rampOut/(2·rampOut) = 1.
			this.basisElement.EvaluatePolyRaw(this.basisDegree, ref this.basisCoefficients, (t - (1.0 - rampOutShare) + rampOutShare) / 2.0 / rampOutShare, ref this.basisValues);
			derivatives[0] += 2.0 * outScale * this.basisValues[0];
			derivatives[1] = outScale / rampOutShare * this.basisValues[1];
			derivatives[2] = outScale / (rampOutShare * rampOutShare) / 2.0 * this.basisValues[2];
			derivatives[3] = outScale / (rampOutShare * rampOutShare * rampOutShare) / 4.0 * this.basisValues[3];
		}
		return 0;
	}
}
