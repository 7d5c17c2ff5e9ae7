/// <summary>
/// Base for local optimizers: the constructor keeps the given Problem and reads its Iteration and
/// SelectionPressure into MaxIterations and Tolerance, and Optimize returns 0 unless overridden.
/// </summary>
public class OptimizerBase
{
	public Problem ProblemDefinition;
	protected int[] FixedMask;
	protected int MaxIterations;
	protected double Tolerance;



	public OptimizerBase(ref Problem problem)
	{
		if(this.ProblemDefinition==null)
		{
			this.ProblemDefinition = new Problem();
			this.ProblemDefinition=problem;
		}
		
		MaxIterations= this.ProblemDefinition.Iteration;
		Tolerance = this.ProblemDefinition.SelectionPressure;

		return;
	}

	public virtual int Optimize(Individual p_indiv, Individual p_target, int[] mask)
	{
		return 0;
	}
}
