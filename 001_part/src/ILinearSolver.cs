/// <summary>
/// Linear solves on 1-based arrays; the twin of AlroVik.ILinearProgram.
/// </summary>
public interface ILinearSolver
{
    int InvertMatrix(int size, ref double[,] matrix, int columns, ref double[,] rhs);
    int SolveSimplex(int variables, ref double[,] tableau, int constraints, int lessCount, int greaterCount, int equalCount, ref double[] solution);
}
