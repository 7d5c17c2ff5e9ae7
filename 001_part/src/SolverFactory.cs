using System;

public sealed class SolverFactory
{
    public SolverFactory()
    {
    }

    public static ILinearSolver CreateSolver()
    {
        return new SimplexSolver();
    }

    public static ILinearSolver[] CreateSolvers(int count)
    {
        count = Math.Max(1, count);
        // The array is typed as SimplexSolver[], so storing any other ILinearSolver in it throws
        // ArrayTypeMismatchException.
        ILinearSolver[] solvers = new SimplexSolver[count];
        for (int index = 0; index < solvers.Length; index++)
        {
            solvers[index] = new SimplexSolver();
        }

        return solvers;
    }
}
