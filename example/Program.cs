using System;
using System.Linq;

// Calls each job that is in the build and prints what comes back. No licence exists here, so the
// licensed jobs print their refusal.
public static class Program
{
    /// <summary>
    /// Each Console.WriteLine builds its whole string first. C# evaluates operands left to right,
    /// so the calls on one line run in the order they are written.
    /// </summary>
    public static void Main()
    {
        Console.WriteLine("hardware id: " + Security.HardwareIdentifier.GetIdentifier(1));
        Console.WriteLine("machine key: " + Security.MachineKeyProvider.GetKey(6));
        Console.WriteLine("3D viewer licensed: " + new License.License3DViewer().EnsureLicensed());
        Console.WriteLine("optimize curves licensed: " + new License.LicenseOptimizeCurves().EnsureLicensed());

        // Row and column 0 are unused padding, so the system is 2x + y = 3, x + 3y = 5. Its
        // solution is (0.8, 1.4).
        var a = new double[,] { { 0, 0, 0 }, { 0, 2, 1 }, { 0, 1, 3 } };
        var b = new double[,] { { 0, 0 }, { 0, 3 }, { 0, 5 } };
        Console.WriteLine("LPFactory LinSolveRaw: " + AlroVik.LPFactory.CreateObject().LinSolveRaw(2, ref a, 1, ref b));
        var t = new double[5, 4];
        var x = new double[3];
        AlroVik.ILinearProgram lp = AlroVik.LPFactory.Create(1)[0];
        Console.WriteLine("LPFactory SimplexRaw: " + lp.SimplexRaw(2, ref t, 1, 1, 0, 0, ref x) + ", LicenseKey: '" + lp.LicenseKey + "'");

        ILinearSolver solver = SolverFactory.CreateSolver();
        Console.WriteLine("SolverFactory InvertMatrix: " + solver.InvertMatrix(2, ref a, 1, ref b) + ", x = (" + b[1, 1] + ", " + b[2, 1] + ")");
        // maximise 2x1 - x2 subject to x1 <= 3 and x1 + x2 >= 4
        t = new double[6, 4];
        // Row 1 holds the objective and column 1 the right-hand sides. Coefficients are stored
        // negated, so x1 <= 3 becomes 3 | -1 0. The optimum is 5, at x1 = 3, x2 = 1.
        t[1, 2] = 2; t[1, 3] = -1;
        t[2, 1] = 3; t[2, 2] = -1;
        t[3, 1] = 4; t[3, 2] = -1; t[3, 3] = -1;
        int code = SolverFactory.CreateSolvers(1)[0].SolveSimplex(2, ref t, 2, 1, 1, 0, ref x);
        Console.WriteLine("SolverFactory SolveSimplex: " + code + ", optimum " + t[1, 1] + " at (" + x[1] + ", " + x[2] + ")");

        // maximise -(x-3)^2 - (y+1)^2 on [-10,10]^2 with the GA, set up through IGeneticAlgorithms
        var gas = DordeNor.GA.GeneticAlgorithmsFactory.Create(2, 2);
        foreach (var ga in gas)
        {
            ga.ObjectiveFlag = 1;
            ga.LowerBounds[0] = ga.LowerBounds[1] = -10;
            ga.UpperBounds[0] = ga.UpperBounds[1] = 10;
            ga.Gradients[0] = ga.Gradients[1] = 0.01;
            // The fitness peaks at 0, at (3, -1).
            ga.FitnessFunction = o => -Math.Pow(((DordeNor.GA.IGeneticAlgorithms)o).Parameters[0] - 3, 2) - Math.Pow(((DordeNor.GA.IGeneticAlgorithms)o).Parameters[1] + 1, 2);
        }
        // gas[0] starts on its own before Evaluate runs the set. BestValues is read from gas[1]
        // only after both.
        Console.WriteLine("GeneticAlgorithmsFactory Start: " + gas[0].Start() + ", Evaluate: " + DordeNor.GA.GeneticAlgorithmsFactory.Evaluate(gas, null)
            + ", best (" + gas[1].BestValues[0] + ", " + gas[1].BestValues[1] + ")");
        DordeNor.GA.GeneticAlgorithmsFactory.Dispose(gas);
        var workers = ParallelRunner.CreateWorkers(2, 2);
        // workers[0].Start() runs after RunAll has finished with the same workers.
        Console.WriteLine("ParallelRunner RunAll: " + ParallelRunner.RunAll(workers, null) + ", worker Start: " + workers[0].Start());
        ParallelRunner.DisposeAll(workers);

        // minimise (x-2)^2 + (y+3)^2 on [-10,10]^2 with the hill climber, set up through IHillClimbingAlgorithms
        var hc = DordeNor.HC.HillClimbingAlgorithmsFactory.Create(2, 2);
        foreach (var h in hc)
        {
            h.LowerBound[0] = h.LowerBound[1] = -10;
            h.UpperBound[0] = h.UpperBound[1] = 10;
            h.StepSizes[0] = h.StepSizes[1] = 0.5;
            // The minimum is 0, at (2, -3).
            h.ObjectiveFunction = o => Math.Pow(((DordeNor.HC.IHillClimbingAlgorithms)o).Point[0] - 2, 2) + Math.Pow(((DordeNor.HC.IHillClimbingAlgorithms)o).Point[1] + 3, 2);
        }
        Console.WriteLine("HillClimbingAlgorithmsFactory Start: " + hc[0].Start() + ", Evaluate: " + DordeNor.HC.HillClimbingAlgorithmsFactory.Evaluate(hc, null));
        DordeNor.HC.HillClimbingAlgorithmsFactory.Dispose(hc);
        // minimise (x-2)^2 + (y+3)^2 on [-10,10]^2 with 001's pattern search
        IBatchItem item = BatchRunner.CreateItem(2);
        // These flags go by ref, so Optimize may change them.
        byte minimise = 0, restart = 0, stop = 0, pause = 0;
        int n = 2;
        var point = new double[2];
        var best = new double[2];
        // The objective captures the same array passed as point, so it reads the values Optimize
        // writes there. Unit steps from -10 land exactly on (2, -3).
        code = item.Optimize(ref minimise, ref n, point, new double[] { -10, -10 }, new double[] { 10, 10 }, new double[] { 1, 1 }, new byte[] { 1, 1 },
            new byte[2], best, new byte[2], ref restart, ref stop, ref pause, () => Math.Pow(point[0] - 2, 2) + Math.Pow(point[1] + 3, 2), SearchMode.Standard, 0);
        Console.WriteLine("BatchRunner item Optimize: " + code + ", minimum at (" + best[0] + ", " + best[1] + ")");
        Console.WriteLine("BatchRunner item Run with no objective: " + item.Run());
        // each item minimises (x-i)^2 + (y+i)^2, set up through IBatchItem
        IBatchItem[] items = BatchRunner.CreateItems(2, 2);
        foreach (var it in items)
        {
            // Offset is copied when the item is set up, so a later change to Offset does not move
            // the target. Each item's minimum is cost 0, at (Offset, -Offset).
            int target = it.Offset;
            it.LowerBounds[0] = it.LowerBounds[1] = -10;
            it.UpperBounds[0] = it.UpperBounds[1] = 10;
            it.Increments[0] = it.Increments[1] = 1;
            it.Phase = 0;
            it.Objective = o => Math.Pow(((IBatchItem)o).Values[0] - target, 2) + Math.Pow(((IBatchItem)o).Values[1] + target, 2);
        }
        Console.WriteLine("BatchRunner RunAll: " + BatchRunner.RunAll(items, null) + string.Concat(items.Select(it => ", item " + it.Offset + " best (" + it.BestValues[0] + ", " + it.BestValues[1] + ") cost " + it.BestCost)));
        BatchRunner.DisposeAll(items);

        // a Poly5 move of 3 over 2 with end slopes 1 and 0.5
        QuateTra.IPoly poly = QuateTra.PolyFactory.CreateObject();
        poly.Grade = QuateTra.PolyGrades.Poly5;
        poly.sX = 2;
        poly.Displacement = 3;
        poly.StartValue = 1;
        poly.EndValue = 0.5;
        Console.Write("PolyFactory DefineWithConstraints: " + poly.DefineWithConstraints());
        // The position is read at t = 1, halfway through the 2-long move.
        poly.Time = 1;
        Console.WriteLine(", position at 1: " + poly.Position + ", DefineWithFactors: " + poly.DefineWithFactors()
            + ", EvaluateMinMax: " + poly.EvaluateMinMax() + ", EvaluateExtrema: " + poly.EvaluateExtrema() + ", Integrate: " + QuateTra.PolyFactory.Create(0)[0].Integrate());

        // a cubic spline through (0,0), (1,1), (2,0), (3,1) with end slopes 0.5 and -0.5
        QuateTra.ISpline1D spline = QuateTra.Spline1DFactory.CreateObject();
        double[] sx = { 0, 0, 1, 2, 3 }, sy = { 0, 0, 1, 0, 1 }, sv = new double[5], sa = new double[5], sj = new double[5];
        code = spline.CalculateCubicRaw(4, ref sx, ref sy, ref sv, ref sa, 0.5, -0.5, 1E+30, 1E+30);
        spline.NumberOfPoints = 4;
        for (int i = 1; i <= 4; i++) { spline.baseX[i] = sx[i]; spline.baseY[i] = sy[i]; }
        spline.vStart = 0.5;
        spline.vEnd = -0.5;
        int calculated = spline.Calculate();
        // 1.5 lies midway along the second segment, which runs from x = 1 to x = 2.
        spline.CurrentTime = 1.5;
        Console.WriteLine("Spline1DFactory CalculateCubicRaw: " + code + ", second derivatives " + string.Join(" ", sa) + ", Calculate: " + calculated + ", position at 1.5: " + spline.Position);
        Console.WriteLine("ElementFactory CalculateQuinticRaw: " + ElementFactory.CreateElement().CalculateQuinticRaw(4, ref sx, ref sy, ref sv, ref sa, ref sj, 0, 0, 0, 0)
            + ", EvaluateMinMax: " + spline.EvaluateMinMax());
        var poly9a = QuateTra.PolyFactory.Create(1)[0];
        poly9a.Grade = QuateTra.PolyGrades.Poly9a;
        Console.WriteLine("Poly9a profile through the spline, DefineWithConstraints: " + poly9a.DefineWithConstraints() + ", EvaluateExtrema: " + poly9a.EvaluateExtrema());

        // a cubic path of 2 axes through (0,0), (3,4), (3,10), (6,10)
        double[,] vertices = { { 0, 0 }, { 3, 4 }, { 3, 10 }, { 6, 10 } };
        foreach (var path in new[] { QuateTra.SplineFactory.CreateObject(), ModelFactory.CreateModel() })
        {
            path.PointCount = 4;
            for (int i = 0; i < 4; i++) { path.Splines1D[0].baseY[i + 1] = vertices[i, 0]; path.Splines1D[1].baseY[i + 1] = vertices[i, 1]; }
            code = path.Calculate();
            var last = path.Splines1D[0].Poly[3];
            // Setting Time to sX evaluates the segment at its end.
            last.Time = last.sX;
            Console.WriteLine(path.GetType().Name + " Calculate: " + code + ", knots " + string.Join(" ", path.Splines1D[0].baseX.Skip(1).Take(4)) + ", x rise on the last segment: " + last.Position
                + ", EvaluateExtrema: " + path.EvaluateExtrema());
        }

        // pieces 4, 4, 3, 3, 2, 2, 2 cut from bars 10 long
        var stock = LannoVex.CuttingStock1DFactory.Create(2, 10);
        foreach (var s in stock)
        {
            s.ItemCount = 7;
            s.BinCapacity = 10;
            // ItemSizes needs room for 7 values, or CopyTo throws. The sizes total 20, which fits
            // exactly in two bars: 4+4+2 and 3+3+2+2.
            new double[] { 4, 4, 3, 3, 2, 2, 2 }.CopyTo(s.ItemSizes, 0);
        }
        Console.WriteLine("CuttingStock1DFactory Start: " + stock[0].Start() + ", again: " + stock[0].Start()
            + ", Evaluate best Optimum: " + LannoVex.CuttingStock1DFactory.Evaluate(stock, null).Optimum);

        // a two-link planar arm, one row per link: [joint type, theta, d, a, alpha]
        var arm = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfArray(new double[,] { { 0, 0, 0, 1, 0 }, { 0, 0, 0, 1, 0 } });
        // If both joints are revolute, two unit links at 0 and 90 degrees put the tip at (1, 1).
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
        // The cast throws InvalidCastException if CreateObject returns any other IRobot type.
        Console.WriteLine("ParallelRobot jacobian (ungated): " + string.Join(" ", ((ZenlaTia.ParallelRobot.ParallelRobot)parallel).jacobian().ToRowMajorArray().Select(v => v.ToString("0.###"))));
    }
}
