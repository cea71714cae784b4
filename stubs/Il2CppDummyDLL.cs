// Stand-in for the game's RFX4_TransformMotion component (Il2CppDummyDLL); the mod only uses its
// EffectsOnCollision array as a holder of object references.
using System;
using UnityEngine;

namespace Il2CppDummyDLL
{
    public class RFX4_TransformMotion : MonoBehaviour
    {
        public GameObject[] EffectsOnCollision;

        public RFX4_TransformMotion(IntPtr intPtr) : base(intPtr) { }
    }
}
