/*
 * Holds the settings a genetic algorithm run reads: problem sizes, per-variable current values,
 * bounds, steps and active flags, operator kinds with their rates and parameter arrays, and stop
 * rules with matching limits. ApplyBounds maps a vector of normalized values onto CurrentValues
 * within each active variable's bounds. In standard encoding it then calls the target function
 * delegate and stores the result as the first output.
 */
using System;

public class GaConfig
{
    public int DimensionCount;
    public int GenomeLength;

    public int ParameterCount;

    public int ObjectiveCount;
    public int ConstraintCount;
    public double LocalSearchTolerance;
    public int LocalSearchBudget;
    /// <summary>
    /// Written only by ApplyBounds, and only at indices whose ActiveFlags entry is above zero;
    /// other entries keep whatever they held.
    /// </summary>
    public double[] CurrentValues;
    public double[] LowerBounds;
    public double[] UpperBounds;
    public double[] Steps;
    public byte[] ActiveFlags;
    public DordeNor.GA.TargetFunctionCallRaw target_function_call;
    public RandomSource Random = new RandomSource();
    public double BinCapacity;
    public ConstraintSpec[] GeneKinds;
    public double[,] Bounds;
    public ChromosomeState[] ObjectiveSenses;
    public OperatorPhase Encoding;

    public int PopulationSize;

    public int ElitePoolSize;

    public int TerminationLimit;
    public double CrossoverRate;
    public double MutationRate;
    public double LocalSearchKeepRate;

    public double LocalSearchRate;
    public InitKind LocalSearchKind;
    public Category SelectionKind;
    public CrossoverKind CrossoverKind;
    public OperatorKind MutationKind;
    public RepairMode GenerationModel;
    public ComparisonMode ConstraintHandling;
    public ReplacementKind ScalingKind;
    public double[] ScalingParameters;
    public int[] SelectionParameters;
    public double[] CrossoverParameters;

    public double[] GenerationModelParameters;
    public double[] MutationParameters;
    public int StallGenerations;


    public int StopRuleCount;

    public double[] StopLimits;
    public OptionKind[] StopRules;
    public double GenerationGap;

    internal void ApplyBounds(double[] normalizedValues, double[] outputs, double[] reservedValues, double reservedScale, int reservedCount)
	{
		// The first ObjectiveCount outputs are cleared before mapping; outputs needs at least
		// that many entries, and at least one in standard encoding.
		for (int i = 0; i < this.ObjectiveCount; i++)
			outputs[i] = 0.0;

		// normalizedValues, ActiveFlags, Steps and both bound arrays are indexed up to
		// DimensionCount, so each needs at least that many entries.
		for (int i = 0; i < this.DimensionCount; i++)
		{
			if (this.ActiveFlags[i] > 0)
			{
				// A whole-number step such as 2.0 takes the snapped branch; a fractional step such
				// as 0.5 falls through to plain linear scaling.
				if (this.Steps[i] == (int)this.Steps[i])
				{
                    // Splits the range into (range / step + 1) slots and truncates. With bounds
                    // 0..10 and step 2 there are 6 slots, so 0.5 gives slot 3 and value 6, and 1.0
                    // gives slot 6 and value 12.
                    this.CurrentValues[i] = (int)
                            (((this.UpperBounds[i] - this.LowerBounds[i]) / this.Steps[i]
                            + 1.0) * normalizedValues[i]) * this.Steps[i]
                            + this.LowerBounds[i];
				}
				else
				{
					this.CurrentValues[i] = (this.UpperBounds[i] - this.LowerBounds[i]) * normalizedValues[i] + this.LowerBounds[i];
				}
				// The clamps catch cases such as the 12 above, pulling the value back to 10, and
				// keep the linear branch inside its bounds as well.
				if (this.CurrentValues[i] > this.UpperBounds[i])
				{
					this.CurrentValues[i] = this.UpperBounds[i];
				}
				if (this.CurrentValues[i] < this.LowerBounds[i])
				{
					this.CurrentValues[i] = this.LowerBounds[i];
				}
			}
		}
		// The delegate takes no arguments and is called once, after every active value has been
		// mapped.
		if (this.Encoding == OperatorPhase.Standard)
		{
            outputs[0] = this.target_function_call();
		}
	}
}
