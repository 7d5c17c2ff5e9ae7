/// <summary>
/// Keeps a reference to the passed configuration and reads its local-search budget and tolerance
/// into fields; the virtual Optimize does nothing here and returns 0.
/// </summary>
public class VariationOperator
{
    public GaConfig Definition;
    protected int[] SelectedIndices;
    protected int Budget;
    protected double Tolerance;
    public VariationOperator(ref GaConfig config)
    {
        if (Definition == null) { Definition = new GaConfig(); Definition = config; }
        Budget = Definition.LocalSearchBudget;
        Tolerance = Definition.LocalSearchTolerance;
    }
    public virtual int Optimize(Individual left, Individual right, int[] indices)
    {
        return 0;
    }
}
