/*
 * Creates IRobot objects backed by ParallelRobot, one at a time or as an array of separate
 * instances.
 */
using System;

namespace ZenlaTia
{
	namespace ParallelRobot
	{
		/// <summary>
		/// Summary description for ParallelRobotFactory.
		/// </summary>
		public class ParallelRobotFactory
		{
			public static IRobot CreateObject()
			{
				return (IRobot)new ParallelRobot();
			}
			public static IRobot[] Create(int Number)
			{
				// A count of zero or less still yields one robot.
				Number = Math.Max(1, Number);
				IRobot[] Classes = (IRobot[])new ParallelRobot[Number];
                for (int i = 0; i < Classes.Length; i++)
                {
					Classes[i] = (IRobot)new ParallelRobot();
                }
				return Classes;
			}
		}

	}

}
