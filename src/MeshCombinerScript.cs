/*
 * Merges the meshes of every MeshFilter under this object, its own included, into one new mesh on
 * its MeshFilter and MeshCollider. Each part is baked with its world matrix and its object
 * deactivated; this object is then reactivated and reset to the origin with identity rotation and
 * unit scale, so the world-space result lands where the parts stood.
 */
using MelonLoader;
using ModThatIsNotMod;
using UnityEngine;
using Il2CppDummyDLL;
using ModThatIsNotMod.MonoBehaviours;
using System;


namespace the_backrooms
{
    public class MeshCombinerScript : MonoBehaviour
    {
        public MeshCombinerScript(IntPtr intPtr) : base(intPtr) {}

        private void Awake()
        {
            CustomMonoBehaviourHandler.SetFieldValues(this);
        }

        public void CombineMeshes()
        {
            MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
            CombineInstance[] combine = new CombineInstance[meshFilters.Length];

            for (int i = 0; i < meshFilters.Length; i++) {
                combine[i].mesh = meshFilters[i].sharedMesh;
                combine[i].transform = meshFilters[i].transform.localToWorldMatrix;

                meshFilters[i].gameObject.SetActive(false);
            }
            
            MeshFilter mf = transform.GetComponent<MeshFilter>();
            mf.sharedMesh = new Mesh();
            // Merges into one submesh, applies the matrices gathered above, and adds no lightmap
            // data.
            mf.sharedMesh.CombineMeshes(combine, true, true, false);

            transform.GetComponent<MeshCollider>().sharedMesh = mf.mesh;

            transform.gameObject.SetActive(true);
            transform.localScale = Vector3.one;
            transform.rotation = Quaternion.identity;
            transform.position = Vector3.zero;
        }
    }
}
