/*
 * Creates MotionSpline instances behind the ISpline1D interface, singly or as a filled array; a
 * requested count below 1 still returns one element.
 */
using System;
using App.Splines;

namespace QuateTra
{
  /// <summary>
  /// Factory for creating ISpline1D objects.
  /// </summary>
  public class Spline1DFactory
  {
    public static ISpline1D CreateObject()
    {
      return new MotionSpline();
    }

    public static ISpline1D[] Create(int Number)
    {
      Number = Math.Max(1, Number);

      ISpline1D[] poly = new ISpline1D[Number];

      for (int i = 0; i < poly.Length; i++)
        poly[i] = new MotionSpline();

      return poly;
    }
  }
}
