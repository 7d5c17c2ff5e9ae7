using System;
using DordeNor.HC;
using Xunit;

public class HillClimbingTests
{
    // Minimises (x-2)^2 + (y+3)^2 on [-10,10]^2, set up through the interface alone.
    static IHillClimbingAlgorithms WithProblem(IHillClimbingAlgorithms hc, Action called)
    {
        // Direction 0 minimises. The start point (1, 1) lets the refusal checks see that nothing
        // moved.
        hc.Dimension = 2;
        hc.Direction = 0;
        for (int i = 0; i < 2; i++)
        {
            hc.Point[i] = 1;
            hc.LowerBound[i] = -10;
            hc.UpperBound[i] = 10;
            hc.StepSizes[i] = 0.5;
            hc.ActiveParams[i] = 1;
        }
        hc.ObjectiveFunction = o =>
        {
            called();
            var p = ((IHillClimbingAlgorithms)o).Point;
            return Math.Pow(p[0] - 2, 2) + Math.Pow(p[1] + 3, 2);
        };
        return hc;
    }

    [Fact]
    public void FactoryRunsRefuseWithoutLicence()
    {
        Assert.Null(HillClimbingAlgorithmsFactory.CreateObject(0));
        int calls = 0;
        var one = WithProblem(HillClimbingAlgorithmsFactory.CreateObject(2), () => calls++);
        Assert.Equal(-1, one.Start());
        byte max = 0, infeasible = 0, stop = 0, halt = 0;
        int n = 2;
        var x = new double[] { 1, 1 };
        // A refused raw start leaves the caller's point at (1, 1).
        Assert.Equal(-1, one.StartRaw(ref max, ref n, x, new double[2], new double[] { 5, 5 }, new double[] { 0.5, 0.5 }, new byte[] { 1, 1 }, new byte[2], new double[2], new byte[2], ref infeasible, ref stop, ref halt, () => 0, SearchTypes.SimpleCoordinateSearch, 0));
        Assert.Equal(new double[] { 1, 1 }, x);
        var many = HillClimbingAlgorithmsFactory.Create(2, 2);
        foreach (var hc in many) WithProblem(hc, () => calls++);
        // The batch call gives 0 even though each item refuses; the objective never runs and each
        // Point keeps its start.
        Assert.Equal(0, HillClimbingAlgorithmsFactory.Evaluate(many, null));
        Assert.Equal(0, calls);
        Assert.Equal(new double[] { 1, 1 }, many[1].Point);
        HillClimbingAlgorithmsFactory.Dispose(many);
    }

    static double[] Optimize(IBatchItem item, byte maximise, SearchMode mode, Func<double[], double> f)
    {
        int n = 2;
        byte restart = 0, stop = 0, pause = 0;
        // The objective closes over point, so the search must write each candidate into the array
        // it was given; the result comes back in best.
        var point = new double[] { 0, 0 };
        var best = new double[2];
        // Newton mode stops within a tenth of the increment, so 0.25 keeps it inside the 0.05 below.
        Assert.Equal(0, item.Optimize(ref maximise, ref n, point, new double[] { -10, -10 }, new double[] { 10, 10 }, new double[] { 0.25, 0.25 },
            new byte[] { 1, 1 }, new byte[2], best, new byte[2], ref restart, ref stop, ref pause, () => f(point), mode, 0));
        return best;
    }

    [Fact]
    public void PatternSearchFindsMinimumAndMaximumInEachMode()
    {
        // One item is reused for the minimum and then the maximum in every mode, so a run must not
        // depend on the one before it.
        foreach (SearchMode mode in Enum.GetValues(typeof(SearchMode)))
        {
            var item = BatchRunner.CreateItem(2);
            var min = Optimize(item, 0, mode, p => Math.Pow(p[0] - 2, 2) + Math.Pow(p[1] + 3, 2));
            Assert.Equal(2, min[0], 0.05);
            Assert.Equal(-3, min[1], 0.05);
            var max = Optimize(item, 1, mode, p => -Math.Pow(p[0] + 4, 2) - Math.Pow(p[1] - 2, 2));
            Assert.Equal(-4, max[0], 0.05);
            Assert.Equal(2, max[1], 0.05);
        }
    }

    [Fact]
    public void CappedLogarithmicStepsRefineDownToTheGivenIncrement()
    {
        var item = BatchRunner.CreateItem(1);
        item.StepLimits[0] = -2;
        item.StepLevels[0] = 4;
        int n = 1;
        byte minimise = 0, restart = 0, stop = 0, pause = 0;
        var point = new double[] { 0 };
        var increments = new double[] { 0.25 };
        var best = new double[1];
        Assert.Equal(0, item.Optimize(ref minimise, ref n, point, new double[] { -10 }, new double[] { 10 }, increments,
            new byte[] { 1 }, new byte[1], best, new byte[1], ref restart, ref stop, ref pause, () => Math.Pow(point[0] - 0.75, 2), SearchMode.Standard, 0));
        // 0.75 is three increments of 0.25 from the start, so it is reachable exactly, and the
        // caller's increments array must come back unchanged.
        Assert.Equal(0.75, best[0], 9);
        Assert.Equal(0.25, increments[0]);
    }

    [Fact]
    public void RunnerRunsEachItemOnItsOwnProblem()
    {
        var items = BatchRunner.CreateItems(3, 2);
        // Run gives -2 before any set-up.
        Assert.Equal(-2, items[0].Run());
        foreach (var item in items)
        {
            // Each item's Offset must equal its index, since item i is checked against i and -i.
            int target = item.Offset;
            item.LowerBounds[0] = item.LowerBounds[1] = -10;
            item.UpperBounds[0] = item.UpperBounds[1] = 10;
            item.Increments[0] = item.Increments[1] = 1;
            item.Phase = 0;
            // The objective reads Values from the object it is given, so each item must pass
            // itself rather than a shared point.
            item.Objective = o => Math.Pow(((IBatchItem)o).Values[0] - target, 2) + Math.Pow(((IBatchItem)o).Values[1] + target, 2);
        }
        Assert.Equal(0, BatchRunner.RunAll(items, null));
        for (int i = 0; i < items.Length; i++)
        {
            Assert.Equal(i, items[i].BestValues[0], 0.05);
            Assert.Equal(-i, items[i].BestValues[1], 0.05);
            // With increments of 1 the integer minimum is reachable, so the cost is zero.
            Assert.Equal(0, items[i].BestCost, 0.01);
        }
        BatchRunner.DisposeAll(items);
    }
}
