using Xunit;

public class LinearProgramTests
{
    [Fact]
    public void Lp002RefusesWithoutLicenceAndLeavesArrays()
    {
        foreach (var lp in new[] { AlroVik.LPFactory.CreateObject(), AlroVik.LPFactory.Create(2)[1] })
        {
            // Arrays are 1-based: row and column 0 are padding, so a 2x2 system takes a 3x3 array
            // and one right-hand side a 3x2 one.
            var a = new double[,] { { 0, 0, 0 }, { 0, 2, 1 }, { 0, 1, 3 } };
            var b = new double[,] { { 0, 0 }, { 0, 3 }, { 0, 5 } };
            var before = (double[,])a.Clone();
            // The refusal gives -1 without touching a.
            Assert.Equal(-1, lp.LinSolveRaw(2, ref a, 1, ref b));
            Assert.Equal(before, a);
            var t = new double[4, 3];
            t[1, 2] = 1;
            var x = new double[3];
            // A refused simplex leaves x all zero.
            Assert.Equal(-1, lp.SimplexRaw(2, ref t, 1, 1, 0, 0, ref x));
            Assert.Equal(new double[3], x);
        }
    }
}

public class LinearSolverTests
{
    [Fact]
    public void InvertMatrixSolvesA3x3System()
    {
        foreach (var solver in new[] { SolverFactory.CreateSolver(), SolverFactory.CreateSolvers(3)[2] })
        {
            // A = [[2,1,0],[1,3,1],[0,1,4]], b = A * (1,2,3) = (4,10,14)
            var a = new double[,] { { 0, 0, 0, 0 }, { 0, 2, 1, 0 }, { 0, 1, 3, 1 }, { 0, 0, 1, 4 } };
            // InvertMatrix overwrites a with the inverse and b with the solution, so the original
            // is kept for the identity check.
            var original = (double[,])a.Clone();
            var b = new double[,] { { 0, 0 }, { 0, 4 }, { 0, 10 }, { 0, 14 } };
            Assert.Equal(0, solver.InvertMatrix(3, ref a, 1, ref b));
            for (int i = 1; i <= 3; i++)
            {
                // b = (4, 10, 14) gives x = (1, 2, 3), so row i must hold i.
                Assert.Equal(i, b[i, 1], 9);
                for (int j = 1; j <= 3; j++)
                {
                    double product = 0;
                    for (int k = 1; k <= 3; k++) product += original[i, k] * a[k, j];
                    Assert.Equal(i == j ? 1.0 : 0.0, product, 9);
                }
            }
        }
    }

    [Fact]
    public void InvertMatrixReportsASingularMatrix()
    {
        var a = new double[,] { { 0, 0, 0 }, { 0, 1, 2 }, { 0, 2, 4 } };
        var b = new double[,] { { 0, 0 }, { 0, 1 }, { 0, 2 } };
        // The second row is twice the first, so the matrix is singular and the call gives -3.
        Assert.Equal(-3, SolverFactory.CreateSolver().InvertMatrix(2, ref a, 1, ref b));
    }

    [Fact]
    public void SolveSimplexFindsTheOptimumWithLessAndGreaterRows()
    {
        // maximise 2x1 - x2 subject to x1 <= 3 and x1 + x2 >= 4: optimum 5 at (3, 1).
        // Rows as the tableau wants them: right-hand side first, coefficients negated.
        var t = new double[6, 4];
        // Row 1 is the objective with its coefficients as they stand, and its column 1 receives
        // the optimum.
        t[1, 2] = 2; t[1, 3] = -1;
        t[2, 1] = 3; t[2, 2] = -1;
        t[3, 1] = 4; t[3, 2] = -1; t[3, 3] = -1;
        var x = new double[3];
        // The counts after the row count are the numbers of <=, >= and = rows, in the order the
        // rows appear.
        Assert.Equal(0, SolverFactory.CreateSolver().SolveSimplex(2, ref t, 2, 1, 1, 0, ref x));
        Assert.Equal(3, x[1], 9);
        Assert.Equal(1, x[2], 9);
        // 2·3 - 1 = 5.
        Assert.Equal(5, t[1, 1], 9);
    }

    [Fact]
    public void SolveSimplexSolvesAsManyEqualityRowsAsVariables()
    {
        // maximise x1 + x2 subject to x1 + x2 = 2 and x1 - x2 = 0: optimum 2 at (1, 1).
        var t = new double[6, 4];
        t[1, 2] = 1; t[1, 3] = 1;
        t[2, 1] = 2; t[2, 2] = -1; t[2, 3] = -1;
        t[3, 2] = -1; t[3, 3] = 1;
        var x = new double[3];
        // Both rows are equalities; x1 + x2 = 2 with x1 = x2 leaves the single point (1, 1).
        Assert.Equal(0, SolverFactory.CreateSolver().SolveSimplex(2, ref t, 2, 0, 0, 2, ref x));
        Assert.Equal(1, x[1], 9);
        Assert.Equal(1, x[2], 9);
        Assert.Equal(2, t[1, 1], 9);
    }

    [Fact]
    public void SolveSimplexRejectsBadCountsNegativeRightHandSidesAndInfeasibleRows()
    {
        var solver = SolverFactory.CreateSolver();
        var x = new double[3];
        var t = new double[6, 4];
        // The three kinds must add up to the row count: 1 + 0 + 0 against 2 gives -4.
        Assert.Equal(-4, solver.SolveSimplex(2, ref t, 2, 1, 0, 0, ref x));
        t[2, 1] = -1;
        // A negative right-hand side gives -5 even with valid counts.
        Assert.Equal(-5, solver.SolveSimplex(2, ref t, 2, 1, 1, 0, ref x));
        // x1 <= 1 and x1 >= 2 cannot both hold.
        t = new double[6, 4];
        t[1, 2] = 1;
        t[2, 1] = 1; t[2, 2] = -1;
        t[3, 1] = 2; t[3, 2] = -1;
        Assert.Equal(-3, solver.SolveSimplex(2, ref t, 2, 1, 1, 0, ref x));
    }
}
