/*
 * Runs a Nelder–Mead simplex search over the variables whose mask entry is 0, starting from one
 * individual and returning the best vertex and an evaluation count. Each round ranks the vertices,
 * then Reflect tries reflection, expansion or contraction in place of the worst one. A failed
 * contraction shrinks all vertices toward the best. centroidSums must be rebuilt whenever a vertex
 * changes, since Reflect reads it.
 */
using System;
public sealed class SimplexOptimizer: OptimizerBase
{
	private int freeCount;
	private int vertexCount;
	private int secondWorst;
	private int worst;
	private int best;

	/// <summary>
	/// Sized for all variables plus one; Optimize uses only the first vertexCount, one more than
	/// the free variables.
	/// </summary>
	private Individual[] vertices;
	private double[] centroidSums;


	public SimplexOptimizer(ref Problem problem): base(ref problem)
	{
		freeCount = this.ProblemDefinition.VariableCount;
		vertexCount = freeCount+1;
		centroidSums = new double[freeCount];
		vertices=new Individual[vertexCount];

		for(int i=0; i<(vertexCount); i++)
		{
			vertices[i]=new Individual(ref ProblemDefinition);
		}
	}


	private void ComputeCentroidSums()
	{
		int i, j;
		int k = 0;

		for(j=0; j<ProblemDefinition.VariableCount; j++)
		{
			if(FixedMask[j]==0)
			{
				double tmp;						
				tmp=0.0;
				for(i=0; i < vertexCount; i++)
				{
					tmp += vertices[i].ReadGene(j);
				}
				centroidSums[k++]=tmp;
			}
		}

		return;
	}



	/// <summary>
	/// Treats IsPreferred(a, b) as a better than b; needs at least two vertices, so at least one
	/// free variable.
	/// </summary>
	private void RankVertices()
	{
		int i;
		best=0;

		if(vertices[0].IsPreferred(ref ProblemDefinition, vertices[0], vertices[1]))
		{
			worst =1;
			secondWorst = 0;
		}

		else
		{
			worst=0;
			secondWorst=1;
		}

		for(i=1; i< vertexCount; i++)
		{
			if(vertices[0].IsPreferred(ref ProblemDefinition, vertices[i], vertices[best]))
				best=i;

			// Vertices 0 and 1 are already ranked above; ranking 1 against itself would lose 0.
			if(i == 1)
				continue;

			if(!vertices[0].IsPreferred(ref ProblemDefinition, vertices[i], vertices[worst]))
			{
				secondWorst =worst;
				worst = i;
			}

			else if(!vertices[0].IsPreferred(ref ProblemDefinition, vertices[i], vertices[secondWorst]))
				secondWorst=i;
		}
	}


	/// <summary>
	/// X = sum*D - worst*E with D=(1-α)/n and E=D-α. Example: n=2 and α=-1 give D=1 and E=2, so X =
	/// 2*centroid(others) - worst. Returns 2.0 when better than best, 0.5 when not better than second
	/// worst (unless α is 0.5), 0.0 when a contraction fails to beat worst, and otherwise 1.0.
	/// </summary>
	private double Reflect(double p_alpha, Individual p_target)
	{
		int j, k;
		double D, E;
		double confitDiff= 1.0;

		
		D= (1.0 - p_alpha)/(1.0*freeCount);
		E=D - p_alpha;

		k=0;

		for(j=0; j<ProblemDefinition.VariableCount; j++)
		{
			if(FixedMask[j] == 0)
			{
				double X;
				// k advances only on free variables, matching the packing in ComputeCentroidSums,
				// and fixed variables keep the worst vertex's value.
				X=centroidSums[k++]*D - vertices[worst].ReadGene(j)*E;
				
				// Variables with IntegerFlags 0 are rounded by (int)(X+0.5), half up for
				// non-negative X, before clamping to Bounds[j,0]..Bounds[j,1].
				if((int)ProblemDefinition.IntegerFlags[j] == 0)
					X=(int)(X+0.5);
					
				if(X > ProblemDefinition.Bounds[j, 1])
					X=ProblemDefinition.Bounds[j, 1];
				
				else if(X < ProblemDefinition.Bounds[j, 0])
					X=ProblemDefinition.Bounds[j, 0];


				p_target.SetGene(j, X);

			}

			else 
			{
				double X;
				X=vertices[worst].ReadGene(j);
				p_target.SetGene(j, X);

			}
		}

		p_target.Evaluate(ref ProblemDefinition);


		if(p_target.IsPreferred(ref ProblemDefinition, p_target, vertices[best]))
			confitDiff=2.0;

		else if(p_target.IsPreferred(ref ProblemDefinition, vertices[secondWorst], p_target) && p_alpha!=0.5)
			confitDiff=0.5;

		else if(!p_target.IsPreferred(ref ProblemDefinition, p_target, vertices[worst]) && p_alpha==0.5)
			confitDiff=0.0;



		// The trial is copied into the worst vertex, so the next trial written into p_target leaves
		// it alone, and the sums are rebuilt for the new vertex.
		if(p_target.IsPreferred(ref ProblemDefinition, p_target, vertices[worst]))
		{	
			vertices[worst].CopyFrom(ref ProblemDefinition, p_target);
			ComputeCentroidSums();
		}

		return confitDiff;
	}


	public override int Optimize(Individual p_indiv, Individual p_target, int[] mask)
	{
		int j,k;
		int cnt = 0;
		double confitDiff;
		
		FixedMask = mask;

		Individual tmpIndiv=new Individual(ref ProblemDefinition);

		freeCount = ProblemDefinition.VariableCount;

		for(j=0; j<ProblemDefinition.VariableCount; j++)
		{
			if(FixedMask[j] > 0)
				freeCount--;
		}

		vertexCount=freeCount+1;


		k=1;
		// p_indiv is copied into each vertex made by the constructor, so moving one neither moves the
		// others nor the caller's.
		vertices[0].CopyFrom(ref ProblemDefinition, p_indiv);
		for(j=0; j<ProblemDefinition.VariableCount; j++)
		{
			vertices[k].CopyFrom(ref ProblemDefinition, p_indiv);
			if(FixedMask[j] == 0)
			{
				vertices[k].MutateGene(ref ProblemDefinition, j);
				vertices[k++].Evaluate(ref ProblemDefinition);
				
			}
		}
		cnt += freeCount;


		ComputeCentroidSums();

		while(true)
		{


			RankVertices();

			// Stops when the relative spread 2|fw-fb|/(|fw|+|fb|+1e-10) drops below
			// SelectionPressure or the count passes MaxIterations; fw 1.1 and fb 1.0 give about
			// 0.095.
			if
			(
				(
				2.0 * Math.Abs( vertices[worst].GetFitness() - vertices[best].GetFitness() ) / (Math.Abs(vertices[worst].GetFitness()) + Math.Abs(vertices[best].GetFitness())+ 0.0000000001)
				) 
				< ProblemDefinition.SelectionPressure
				|| 
				cnt> MaxIterations
			)
			{
				p_target.CopyFrom(ref ProblemDefinition, vertices[best]);
				break;
			}

			cnt+=2;


			// Each pass counts two evaluations, or one when only the reflection runs, through the
			// cnt-- below.
			confitDiff=Reflect(-1.0, tmpIndiv);

			if(confitDiff == 2.0)
			{
				// Ranks are not redone and the reflected point r, having beaten best, replaced
				// worst, so α = 2 gives 2r - c = 3c - 2w with c the centroid of the others; it
				// replaces r only if it beats r.
				confitDiff=Reflect(2.0, tmpIndiv);
			}

			else if(confitDiff == 0.5)
			{
				// α = 0.5 gives the midpoint of the centroid and the worst slot, which holds the
				// reflected point if it beat worst and the old vertex otherwise.
				confitDiff = Reflect(0.5, tmpIndiv);
				if(confitDiff==0.0)
				{
					// Every vertex but the best moves halfway toward it, with the same rounding
					// and clamping, costing freeCount evaluations.
					for(j=0; j<vertexCount; j++)
					{
						if(j!=best)
						{
							for(k=0; k<ProblemDefinition.VariableCount; k++)
							{
								double X = 0.5 * (vertices[j].ReadGene(k) + vertices[best].ReadGene(k));

								if((int)ProblemDefinition.IntegerFlags[k] == 0)
									X = (int)(X+0.5);

								if(X > ProblemDefinition.Bounds[k, 1])
									X=ProblemDefinition.Bounds[k, 1];
								else if(X < ProblemDefinition.Bounds[k, 0])
									X=ProblemDefinition.Bounds[k, 0];

								vertices[j].SetGene(k, X);

							}

							vertices[j].Evaluate(ref ProblemDefinition);
						}
					}

					cnt +=freeCount;
					ComputeCentroidSums();
				}
			}
			
			else 
				cnt--;
		}
		
		return cnt;
	}
}
