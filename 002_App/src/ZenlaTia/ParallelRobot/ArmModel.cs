/*
 * Plain data holders for the parallel robot's arms. KinematicVectors supplies five zeroed
 * 3-vectors, LinkGeometry adds joint and twist fields, and ArmModel groups four LinkGeometry
 * records for one arm. ParallelRobot builds three ArmModel instances in Setup and reads and writes
 * their pos, Offset and shoulder JointAngle.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace ZenlaTia.ParallelRobot
{
    public class KinematicVectors
    {
        public DenseVector up = new DenseVector(3);
        public DenseVector Normal = new DenseVector(3);
        public DenseVector Axis = new DenseVector(3);
        public DenseVector pos = new DenseVector(3);
        public DenseVector Offset = new DenseVector(3);
    }

    public class LinkGeometry: KinematicVectors
    {
        public double JointAngle;
        public int JointIndex;
        public int ParentIndex;
        public int ChildIndex;
        public int MotorIndex;
        public double TwistAngle;
        public double zero;
       
    }
    public class ArmModel
    {
        public LinkGeometry shoulder = new LinkGeometry();
        public LinkGeometry elbow = new LinkGeometry();
        public LinkGeometry wrist = new LinkGeometry();
        public LinkGeometry Gripper = new LinkGeometry();
    }
}
