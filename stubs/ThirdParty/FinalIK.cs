// Stand-in for Final IK (RootMotion.FinalIK): a LimbIK whose solver keeps its position and rotation
// weights. No IK is solved; the bones stay where their transforms put them.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverLimb
    {
        public float IKPositionWeight = 1f;
        public float IKRotationWeight = 1f;
    }

    public class LimbIK : MonoBehaviour
    {
        public IKSolverLimb solver = new IKSolverLimb();
    }
}
