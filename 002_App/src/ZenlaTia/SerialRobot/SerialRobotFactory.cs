/*
 * Creates SerialRobot instances behind the IRobot interface: either one robot from a robot and
 * motor matrix pair, or an array with one robot per pair.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using ZenlaTia.SerialRobot;

namespace ZenlaTia.SerialRobot
{
    public class SerialRobotFactory
    {
       public static IRobot CreateObject(DenseMatrix initrobot, DenseMatrix initmotor)
        {
            return (new SerialRobot(initrobot, initmotor));
        }


       public static IRobot[] Create(DenseMatrix[] initrobot,DenseMatrix[] initmotor, int Number)
        {
            // A Number below 1 is raised to 1; initrobot and initmotor must hold at least that
            // many entries, or indexing throws.
            Number = Math.Max(1, Number);
            IRobot[] obj = new SerialRobot[Number];
            for (int i = 0; i < Number; i++)
            {
               
                obj[i] = new SerialRobot(initrobot[i],initmotor[i]);
            }

            return obj;
        }

    }

}
