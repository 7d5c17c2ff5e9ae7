/*
 * Hands out ILinearProgram objects backed by SimplexSolver, singly or as a filled array; all of
 * them share SimplexSolver's static license state.
 */
using System;
using AlroVik;

namespace AlroVik
{
    /// <summary>
    /// Summary description for LPFactory.
    /// </summary>
    public class LPFactory
    {
        public static ILinearProgram CreateObject()
        {
            return (ILinearProgram)new App.Splines.SimplexSolver();
        }
        public static ILinearProgram[] Create(int Number)
        {
            // A count of zero or less still yields one solver.
            Number = Math.Max(1, Number);
            ILinearProgram[] Classes = (ILinearProgram[])new App.Splines.SimplexSolver[Number];
            for (int i = 0; i < Classes.Length; i++)
            {
                Classes[i] = (ILinearProgram)new App.Splines.SimplexSolver();
            }
            return Classes;
        }
    }
}
