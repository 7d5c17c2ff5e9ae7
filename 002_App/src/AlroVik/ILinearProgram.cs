/*
 * Declares a linear-programming contract with two raw solver methods that take caller arrays by
 * ref and return an int, plus a settable license key.
 */
namespace AlroVik;

public interface ILinearProgram
{
    int LinSolveRaw(int n, ref double[,] a, int m, ref double[,] b);
    int SimplexRaw(int n, ref double[,] a, int m, int m1, int m2, int m3, ref double[] x);
    string LicenseKey { get; set; }
}
