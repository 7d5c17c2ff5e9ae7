/*
 * Fills selection with indices chosen in proportion to the value pop.sYYYYXXYX gives each member,
 * using running sums and one spin per slot.
 */
using ZenlaTia;
public class RouletteWheelSelection : PopulationSelector
{
    public RouletteWheelSelection(Population pop) : base(pop)
    {
    }
    public override void Sort(ref EvolutionState state, int[] selection)
    {
        int i, k;
        int[] selected = new int[pop.sXXYYXXYY.sYYXYYXXX];
        double spin;
        // Entry i holds the sum of values 0 through i, so values 2, 3, 5 give 2, 5, 10.
        double[] cumulative = new double[pop.sXXYYXXYY.sYYXYYXXX];
        cumulative[0] = pop.sYYYYXXYX(0);
        i = 1;
        for (; i < pop.sXXYYXXYY.sYYXYYXXX; i++)
        {
            cumulative[i] = cumulative[i - 1] + pop.
                sYYYYXXYX(i);
        }
        i = 0;
        for (; i < pop.sXXYYXXYY.sYYXYYXXX; i++)
        {
            // The first index whose running sum reaches the spin is chosen, so a spin of 4 over 2,
            // 5, 10 picks index 1.
            spin = pop.sXXYYXXYY.sXXYYYXXX.sXXYYYXXY(0, cumulative[
                pop.sXXYYXXYY.sYYXYYXXX - 1]);
            for (k = 0; k < pop.sXXYYXXYY.sYYXYYXXX; k++)
            {
                if (cumulative[k] >= spin)
                {
                    selected[i] = k;
                    break;
                }
            }
        }
        i = 0;
        for (; i < pop.sXXYYXXYY.sYYXYYXXX; i++)
        {
            selection[i] = selected[i];
        }
    }
}
