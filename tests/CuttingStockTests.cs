using System.Linq;
using System.Reflection;
using App.Splines;
using LannoVex;
using Xunit;

public class CuttingStockTests
{
    /// <summary>
    /// The sizes add up to 20, so a capacity of 10 needs at least two bars, and a capacity of 3 is
    /// smaller than the items of 4.
    /// </summary>
    static ICuttingStock1D WithItems(ICuttingStock1D solver, double capacity)
    {
        solver.ItemCount = 7;
        solver.BinCapacity = capacity;
        new double[] { 4, 4, 3, 3, 2, 2, 2 }.CopyTo(solver.ItemSizes, 0);
        return solver;
    }

    [Fact]
    public void CuttingStockRefusesWithoutLicenceAndStaysUsable()
    {
        Assert.Null(CuttingStock1DFactory.CreateObject(0));
        var solver = CuttingStock1DFactory.CreateObject(10);
        // Input checks run before the licence check: -2 before items are set or with a zero
        // capacity, -3 when an item exceeds the capacity, and -1 only for a well-formed problem.
        Assert.Equal(-2, solver.Start());
        WithItems(solver, 10);
        Assert.Equal(-1, solver.Start());
        // A refused start can be repeated, and it leaves Optimum at -1 and Status at 0.
        Assert.Equal(-1, solver.Start());
        Assert.Equal(-1, solver.Optimum);
        Assert.Equal(0, solver.Status);
        solver.BinCapacity = 0;
        Assert.Equal(-2, solver.Start());
        Assert.Equal(-3, WithItems(solver, 3).Start());
        var many = CuttingStock1DFactory.Create(2, 10);
        foreach (var s in many) WithItems(s, 10);
        Assert.Equal(-1, CuttingStock1DFactory.Evaluate(many, null).Optimum);
    }

    [Fact]
    public void BinPackingGaPacksTheItemsIntoTwoBars()
    {
        var solver = new CuttingStockSolver(7);
        var sizes = new double[] { 4, 4, 3, 3, 2, 2, 2 };
        var bins = Enumerable.Repeat(-1, 7).ToArray();
        var free = new double[7];
        object[] args = { 7, 10.0, sizes, 0, bins, free, (byte)0, (byte)0 };
        typeof(CuttingStockSolver).GetMethod("RunInstance", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(solver, args);
        // Reflection writes the ref argument back into the array, so the bar count is read from
        // args[3].
        int used = (int)args[3];
        Assert.Equal(2, used);
        for (int b = 0; b < used; b++)
            Assert.True(Enumerable.Range(0, 7).Where(i => bins[i] == b).Sum(i => sizes[i]) <= 10);
        Assert.All(bins, b => Assert.InRange(b, 0, 1));
    }
}
