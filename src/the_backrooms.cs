/*
 * Named in the MelonInfo attribute, this class registers WallGen, MeshCombinerScript and
 * SpawnPoint as Il2Cpp MonoBehaviours through the helper library when the application starts.
 */
using MelonLoader;
using ModThatIsNotMod;
using UnityEngine;
using ModThatIsNotMod.MonoBehaviours;
using Il2CppDummyDLL;

namespace the_backrooms
{
    public class the_backrooms : MelonMod
    {
        public override void OnApplicationStart()
        {
            // Register custom monobehaviours.
            CustomMonoBehaviourHandler.RegisterMonoBehaviourInIl2Cpp<WallGen>();
            CustomMonoBehaviourHandler.RegisterMonoBehaviourInIl2Cpp<MeshCombinerScript>();
            CustomMonoBehaviourHandler.RegisterMonoBehaviourInIl2Cpp<SpawnPoint>();
        }
    }
}
