using System;
using System.Linq;

// Calls each job that is in the build and prints what comes back. No licence exists here, so the
// licensed jobs print their refusal.
public static class Program
{
    public static void Main()
    {
        Console.WriteLine("hardware id: " + Security.HardwareIdentifier.GetIdentifier(1));
        Console.WriteLine("machine key: " + Security.MachineKeyProvider.GetKey(6));
        Console.WriteLine("3D viewer licensed: " + new License.License3DViewer().EnsureLicensed());
        Console.WriteLine("optimize curves licensed: " + new License.LicenseOptimizeCurves().EnsureLicensed());

        var a = new double[,] { { 0, 0, 0 }, { 0, 2, 1 }, { 0, 1, 3 } };
        var b = new double[,] { { 0, 0 }, { 0, 3 }, { 0, 5 } };
        Console.WriteLine("LPFactory LinSolveRaw: " + AlroVik.LPFactory.CreateObject().LinSolveRaw(2, ref a, 1, ref b));
        var t = new double[5, 4];
        var x = new double[3];
        Console.WriteLine("LPFactory SimplexRaw: " + AlroVik.LPFactory.Create(1)[0].SimplexRaw(2, ref t, 1, 1, 0, 0, ref x));

        ILinearSolver solver = SolverFactory.CreateSolver();
        Console.WriteLine("SolverFactory InvertMatrix: " + solver.InvertMatrix(2, ref a, 1, ref b) + ", x = (" + b[1, 1] + ", " + b[2, 1] + ")");
        // maximise 2x1 - x2 subject to x1 <= 3 and x1 + x2 >= 4
        t = new double[6, 4];
        t[1, 2] = 2; t[1, 3] = -1;
        t[2, 1] = 3; t[2, 2] = -1;
        t[3, 1] = 4; t[3, 2] = -1; t[3, 3] = -1;
        int code = SolverFactory.CreateSolvers(1)[0].SolveSimplex(2, ref t, 2, 1, 1, 0, ref x);
        Console.WriteLine("SolverFactory SolveSimplex: " + code + ", optimum " + t[1, 1] + " at (" + x[1] + ", " + x[2] + ")");

        var ga = DordeNor.GA.GeneticAlgorithmsFactory.CreateObject(2);
        Console.WriteLine("GeneticAlgorithmsFactory Start: " + ga.Start());
        var gas = DordeNor.GA.GeneticAlgorithmsFactory.Create(2, 2);
        Console.WriteLine("GeneticAlgorithmsFactory Evaluate: " + DordeNor.GA.GeneticAlgorithmsFactory.Evaluate(gas, null));
        DordeNor.GA.GeneticAlgorithmsFactory.Dispose(gas);
        var workers = ParallelRunner.CreateWorkers(2, 2);
        Console.WriteLine("ParallelRunner RunAll: " + ParallelRunner.RunAll(workers, null) + ", worker Start: " + workers[0].Start());
        ParallelRunner.DisposeAll(workers);

        var hc = DordeNor.HC.HillClimbingAlgorithmsFactory.Create(2, 2);
        Console.WriteLine("HillClimbingAlgorithmsFactory Start: " + hc[0].Start() + ", Evaluate: " + DordeNor.HC.HillClimbingAlgorithmsFactory.Evaluate(hc, null));
        DordeNor.HC.HillClimbingAlgorithmsFactory.Dispose(hc);
        // minimise (x-2)^2 + (y+3)^2 on [-10,10]^2 with 001's pattern search
        IBatchItem item = BatchRunner.CreateItem(2);
        byte minimise = 0, restart = 0, stop = 0, pause = 0;
        int n = 2;
        var point = new double[2];
        var best = new double[2];
        code = item.Optimize(ref minimise, ref n, point, new double[] { -10, -10 }, new double[] { 10, 10 }, new double[] { 1, 1 }, new byte[] { 1, 1 },
            new byte[2], best, new byte[2], ref restart, ref stop, ref pause, () => Math.Pow(point[0] - 2, 2) + Math.Pow(point[1] + 3, 2), SearchMode.Standard, 0);
        Console.WriteLine("BatchRunner item Optimize: " + code + ", minimum at (" + best[0] + ", " + best[1] + ")");
        Console.WriteLine("BatchRunner RunAll: " + BatchRunner.RunAll(BatchRunner.CreateItems(2, 2), null) + ", item Run with no objective: " + item.Run());

        QuateTra.IPoly poly = QuateTra.PolyFactory.CreateObject();
        Console.WriteLine("PolyFactory DefineWithConstraints: " + poly.DefineWithConstraints() + ", DefineWithFactors: " + poly.DefineWithFactors()
            + ", EvaluateMinMax: " + poly.EvaluateMinMax() + ", EvaluateExtrema: " + poly.EvaluateExtrema() + ", Integrate: " + QuateTra.PolyFactory.Create(0)[0].Integrate());

        // a cubic spline through (0,0), (1,1), (2,0), (3,1) with end slopes 0.5 and -0.5
        QuateTra.ISpline1D spline = QuateTra.Spline1DFactory.CreateObject();
        double[] sx = { 0, 0, 1, 2, 3 }, sy = { 0, 0, 1, 0, 1 }, sv = new double[5], sa = new double[5], sj = new double[5];
        code = spline.CalculateCubicRaw(4, ref sx, ref sy, ref sv, ref sa, 0.5, -0.5, 1E+30, 1E+30);
        Console.WriteLine("Spline1DFactory CalculateCubicRaw: " + code + ", second derivatives " + string.Join(" ", sa));
        Console.WriteLine("ElementFactory CalculateQuinticRaw: " + ElementFactory.CreateElement().CalculateQuinticRaw(4, ref sx, ref sy, ref sv, ref sa, ref sj, 0, 0, 0, 0)
            + ", EvaluateMinMax: " + spline.EvaluateMinMax());
        // IPoly has no grade: the profile's own Grade property is set by reflection.
        var poly9a = QuateTra.PolyFactory.Create(1)[0];
        poly9a.GetType().GetProperty("Grade").SetValue(poly9a, QuateTra.PolyGrades.Poly9a);
        Console.WriteLine("Poly9a profile through the spline, DefineWithConstraints: " + poly9a.DefineWithConstraints() + ", EvaluateExtrema: " + poly9a.EvaluateExtrema());

        QuateTra.ISpline path = QuateTra.SplineFactory.CreateObject();
        Console.WriteLine("SplineFactory Calculate: " + path.Calculate() + ", EvaluateExtrema: " + path.EvaluateExtrema());
        Console.WriteLine("ModelFactory Calculate: " + ModelFactory.CreateModels(1)[0].Calculate() + ", EvaluateExtrema: " + ModelFactory.CreateModel().EvaluateExtrema());

        // ICuttingStock1D takes no input, so a new object has no stock length.
        var stock = LannoVex.CuttingStock1DFactory.Create(2, 10);
        Console.WriteLine("CuttingStock1DFactory Start: " + stock[0].Start() + ", again: " + stock[0].Start()
            + ", Evaluate best Optimum: " + LannoVex.CuttingStock1DFactory.Evaluate(stock, null).Optimum);

        // a two-link planar arm, one row per link: [joint type, theta, d, a, alpha]
        var arm = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfArray(new double[,] { { 0, 0, 0, 1, 0 }, { 0, 0, 0, 1, 0 } });
        var joints = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(new[] { 0, Math.PI / 2 });
        ZenlaTia.IRobot serial = ZenlaTia.SerialRobot.SerialRobotFactory.CreateObject(arm, null);
        Console.WriteLine("SerialRobotFactory degrees_of_freedom: " + serial.degrees_of_freedom + ", ForwardKinematics: " + string.Join(" ", serial.ForwardKinematics(joints))
            + ", torque: " + string.Join(" ", serial.torque(joints, joints, joints)) + ", LicenseKey: '" + serial.LicenseKey + "'");
        var robot = new ZenlaTia.Robot(arm, null);
        Console.WriteLine("Robot ComputeTaskPose: " + string.Join(" ", robot.ComputeTaskPose(joints)) + ", power: " + string.Join(" ", robot.power(joints, joints, joints)));

        ZenlaTia.IRobot parallel = ZenlaTia.ParallelRobot.ParallelRobotFactory.CreateObject();
        var pose = new MathNet.Numerics.LinearAlgebra.Double.DenseVector(6);
        Console.WriteLine("ParallelRobotFactory ForwardKinematics: " + string.Join(" ", parallel.ForwardKinematics(pose)) + ", inv_kine: " + string.Join(" ", parallel.inv_kine(pose))
            + ", robots made by Create(0): " + ZenlaTia.ParallelRobot.ParallelRobotFactory.Create(0).Length);
        Console.WriteLine("ParallelRobot jacobian (ungated): " + string.Join(" ", ((ZenlaTia.ParallelRobot.ParallelRobot)parallel).jacobian().ToRowMajorArray().Select(v => v.ToString("0.###"))));
    }
}
