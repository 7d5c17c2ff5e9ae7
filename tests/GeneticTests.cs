using System;
using System.Collections.Generic;
using System.Reflection;
using DordeNor.GA;
using Xunit;

public class GeneticTests
{
    sealed class Criteria : IStoppingCriteria
    {
        public int Generations { get; set; } = 5;
        public byte CheckBestFitnessChange { get; set; }
        public double MinBestFitnessChange { get; set; }
        public byte CheckAvgFitnessChange { get; set; }
        public double MinAvgFitnessChange { get; set; }
    }

    /// <summary>
    /// Runs one of the two raw entry points on a small two-dimensional problem; without a licence
    /// both must give -1.
    /// </summary>
    internal static int StartRawUnlicensed(IGeneticAlgorithms ga, bool variant101)
    {
        byte max = 1, infeasible = 0, stop = 0, halt = 0;
        int n = 2;
        var x = new double[] { 1, 1 };
        TargetFunctionCallRaw f = () => 0;
        return variant101
            ? ga.StartRaw101(ref max, ref n, x, new double[2], new double[] { 5, 5 }, new double[] { 0.5, 0.5 }, new byte[] { 1, 1 }, new byte[2], new double[2], new byte[2], ref infeasible, ref stop, ref halt, f, 10, 10, 0.9, 0.1, new Criteria())
            : ga.StartRaw(ref max, ref n, x, new double[2], new double[] { 5, 5 }, new double[] { 0.5, 0.5 }, new byte[] { 1, 1 }, new byte[2], new double[2], new byte[2], ref infeasible, ref stop, ref halt, f, 10, 10, 0.9, 0.1, new Criteria());
    }

    // Maximises -(x-3)^2-(y+1)^2 on [-10,10]^2, set up through the interface alone.
    static IGeneticAlgorithms WithProblem(IGeneticAlgorithms ga, Action called)
    {
        // The fitness reads the candidate from the object it is given, and the counter shows
        // whether it ever ran.
        ga.ActiveDimension = 2;
        ga.ObjectiveFlag = 1;
        for (int i = 0; i < 2; i++)
        {
            ga.LowerBounds[i] = -10;
            ga.UpperBounds[i] = 10;
            ga.Gradients[i] = 0.01;
            ga.ActiveFlags[i] = 1;
        }
        ga.PopulationSize = 40;
        ga.Generations = 50;
        ga.FitnessFunction = o =>
        {
            called();
            var p = ((IGeneticAlgorithms)o).Parameters;
            return -Math.Pow(p[0] - 3, 2) - Math.Pow(p[1] + 1, 2);
        };
        return ga;
    }

    [Fact]
    public void FactoryRunsRefuseWithoutLicence()
    {
        Assert.Null(GeneticAlgorithmsFactory.CreateObject(0));
        int calls = 0;
        var one = WithProblem(GeneticAlgorithmsFactory.CreateObject(2), () => calls++);
        Assert.Equal(-1, one.Start());
        Assert.Equal(-1, StartRawUnlicensed(one, false));
        Assert.Equal(-1, StartRawUnlicensed(one, true));
        var many = GeneticAlgorithmsFactory.Create(3, 2);
        foreach (var ga in many) WithProblem(ga, () => calls++);
        var ticks = new List<int>();
        // The batch call still gives 0 although every run refuses; the first progress report is 0
        // and the fitness never runs.
        Assert.Equal(0, GeneticAlgorithmsFactory.Evaluate(many, ticks.Add));
        Assert.Equal(0, ticks[0]);
        Assert.Equal(0, calls);
        Assert.Equal(0, many[2].RunState);
        GeneticAlgorithmsFactory.Dispose(many);
    }

    [Fact]
    public void ParallelRunnerRunsWorkersThatRefuse()
    {
        Assert.Null(ParallelRunner.CreateWorker(0));
        var workers = ParallelRunner.CreateWorkers(2, 2);
        Assert.Equal(-1, workers[1].Start());
        Assert.Equal(0, ParallelRunner.RunAll(workers, null));
        ParallelRunner.DisposeAll(workers);
    }

    // Runs the GA core as GeneticOptimizer sets it up, behind the licence gate: maximises
    // -(x-3)^2-(y+1)^2 on [-10,10]^2 and returns the point found and the number of evaluations.
    static (double[] point, int calls) RunCore(double step, int generations, byte checkBest)
    {
        // The target reads values, the same array passed as the point, so the core has to write
        // each candidate there before calling it.
        var optimizer = GeneticAlgorithmsFactory.CreateObject(2);
        var values = new double[2];
        int calls = 0;
        TargetFunctionCallRaw target = () => { calls++; return -Math.Pow(values[0] - 3, 2) - Math.Pow(values[1] + 1, 2); };
        var criteria = new App.Splines.DataRecord { Generations = 5, CheckBestFitnessChange = checkBest, MinBestFitnessChange = 1E-6 };
        // The order follows StartRaw: maximise flag 1, dimension 2, point, lower and upper bounds,
        // steps, active flags, then population 40 and the generation count.
        object[] args = { (byte)1, 2, values, new double[] { -10, -10 }, new double[] { 10, 10 }, new double[] { step, step },
            new byte[] { 1, 1 }, new byte[2], new double[] { 0, 0 }, new byte[2], (byte)0, (byte)0, (byte)0, target, 40, generations, 0.9, 0.1, criteria };
        var runCore = optimizer.GetType().GetMethod("RunCore", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(0, runCore.Invoke(optimizer, args));
        return (values, calls);
    }

    [Fact]
    public void GaCoreFindsTheMaximumOnContinuousAndGridSteps()
    {
        // Steps of 0.001 are checked to one decimal. With steps of 1 from -10, the optimum (3, -1)
        // lies on the grid and must be hit exactly.
        var (point, _) = RunCore(0.001, 150, 0);
        Assert.Equal(3, point[0], 1);
        Assert.Equal(-1, point[1], 1);
        (point, _) = RunCore(1, 150, 0);
        Assert.Equal(new double[] { 3, -1 }, point);
    }

    [Fact]
    public void ShuffleMovesTheLastEntryAsOftenAsAnyOther()
    {
        // A fixed seed keeps the count repeatable.
        var random = new RandomSource(1);
        int moved = 0;
        for (int k = 0; k < 400; k++)
        {
            var order = new[] { 0, 1 };
            random.Shuffle(order, 2);
            if (order[1] == 0) moved++;
        }
        // A fair shuffle of two entries swaps about half the time, near 200 of 400; a shuffle that
        // never moved the last entry would count 0.
        Assert.InRange(moved, 150, 250);
    }

    [Fact]
    public void BestFitnessStopRuleEndsTheRunEarly()
    {
        // With the best-fitness rule, the run must need under a quarter of the evaluations of the
        // full 400 generations.
        int full = RunCore(1, 400, 0).calls;
        int stopped = RunCore(1, 400, 1).calls;
        Assert.True(stopped < full / 4, $"{stopped} evaluations with the stop rule, {full} without");
    }
}
