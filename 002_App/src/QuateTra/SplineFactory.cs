/*
 * Hands out fresh SplineModel instances as ISpline, singly or as a filled array.
 */
using System;
using App.Splines;

namespace QuateTra
{
	public class SplineFactory
	{
		public static ISpline CreateObject()
		{
			return new SplineModel();
		}

		public static ISpline[] Create(int Number)
		{
			// Zero or negative counts still yield one spline.
			Number = Math.Max(1, Number);
			ISpline[] Object = new ISpline[Number];
			for (int i = 0; i < Object.Length; i++)
			{
				Object[i] = new SplineModel();
			}
			return Object;
		}
	}
}
