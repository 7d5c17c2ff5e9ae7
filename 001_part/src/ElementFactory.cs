using System;
using IElement = QuateTra.ISpline1D;

public sealed class ElementFactory
{
    public static IElement CreateElement()
    {
        return new App.Splines.MotionSpline();
    }

    /// <summary>
    /// A count below 1 is raised to 1, and every slot gets its own MotionSpline.
    /// </summary>
    public static IElement[] CreateElements(int count)
    {
        count = Math.Max(1, count);
        IElement[] array = new IElement[count];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = new App.Splines.MotionSpline();
        }
        return array;
    }
}
