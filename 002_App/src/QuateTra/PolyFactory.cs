/*
 * Creates PolyMotionProfile instances behind the IPoly interface, singly or as an array; an array
 * request below 1 still yields one element.
 */
using System;
using App.Splines;

namespace QuateTra
{
  /// <summary>
  /// Factory for creating IPoly objects.
  /// </summary>
  public class PolyFactory
  {
    public static IPoly CreateObject()
    {
      return new PolyMotionProfile();
    }

    public static IPoly[] Create(int Number)
    {
      Number = Math.Max(1, Number);

      IPoly[] poly = new IPoly[Number];

      for (int i = 0; i < poly.Length; i++)
        poly[i] = new PolyMotionProfile();

      return poly;
    }
  }
}
