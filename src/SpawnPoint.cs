using MelonLoader;
using ModThatIsNotMod;
using UnityEngine;
using Il2CppDummyDLL;
using ModThatIsNotMod.MonoBehaviours;
using System.Collections.Generic;
using System;

namespace the_backrooms
{
    /// <summary>
    /// Holds a list of wall prefabs on an RFX4_TransformMotion component and, when Create is
    /// called, instantiates one at its own position under a given parent. Initialize splits that
    /// list: the first 40 entries become horizontal choices and the rest vertical, and then the
    /// holder component is destroyed. A coin flip chooses the list, and the shared generator
    /// chooses the entry.
    /// </summary>
    public class SpawnPoint : MonoBehaviour
    {
        public string deez = "nuts";

        List<GameObject> horizontalPrefabs = new List<GameObject>();
        List<GameObject> verticalPrefabs = new List<GameObject>();
        // One generator for all points, so points created within the same tick still pick
        // different prefab indices.
        static System.Random rdmPrefab = new System.Random();
        
        bool isHorizontal() {
            // Range with int bounds excludes the maximum, so roll is 0 or 1 with equal odds.
            var roll = UnityEngine.Random.Range(0, 2);
            if (roll == 1)
            {
                return true;
            }
            else {
                return false;
            }   
        }

        public SpawnPoint(IntPtr intPtr) : base(intPtr) { }

        private void Awake()
        {
            CustomMonoBehaviourHandler.SetFieldValues(this);
        }

        public void Initialize() {
            RFX4_TransformMotion prefabHolder = gameObject.GetComponent<RFX4_TransformMotion>();
            for (var i = 0; i < prefabHolder.EffectsOnCollision.Length; i++) {
                if (i < 40) {
                    horizontalPrefabs.Add(prefabHolder.EffectsOnCollision[i]);
                }
                else {
                    verticalPrefabs.Add(prefabHolder.EffectsOnCollision[i]);
                }
            }
            Destroy(prefabHolder);
        }

        public GameObject Create(Transform parent)
        {
            Initialize();


            // Both indices are drawn before the coin flip, so each Create takes two values from
            // the shared generator; Next(n) yields 0 to n - 1.
            var horizontalIndex = rdmPrefab.Next(horizontalPrefabs.Count);

            var verticalIndex = rdmPrefab.Next(verticalPrefabs.Count);

            if (isHorizontal()) {
                // The prefab keeps its own rotation; only the position comes from this point.
                return Instantiate(horizontalPrefabs[horizontalIndex], gameObject.transform.position, horizontalPrefabs[horizontalIndex].transform.rotation, parent);
            }
            
            else 
            {
                return Instantiate(verticalPrefabs[verticalIndex], gameObject.transform.position, verticalPrefabs[verticalIndex].transform.rotation, parent);
            }
        }
    }
}
