/*
 * Builds a maze of walls. On a standalone game or a host, Start reads scene references from a
 * holder component, and GenerateWalls lays a grid of spawn points, has randomly chosen points
 * create walls across five sectors, and merges each sector into one mesh. Each wall's triangles
 * and world-space vertices go to the static sendData hook as it is made. On a client,
 * OnVertexDataReceived, attached to receiveData in Start, rebuilds walls from those messages,
 * files them into the same sectors and merges them once instanceLimit walls have arrived.
 */
using MelonLoader;
using ModThatIsNotMod;
using UnityEngine;
using Il2CppDummyDLL;
using ModThatIsNotMod.MonoBehaviours;
using System.Collections.Generic;
using System.Linq;
using System;

namespace the_backrooms
{
    public class WallGen : MonoBehaviour
    {
        /// <summary>
        /// This is the number of walls to place, split into five sector shares by integer division,
        /// with any remainder going to sector E.
        /// </summary>
        public int instanceLimit = 200;
        public string progress = "";
        private GameObject spawnPointPrefab;
        private GameObject spawnPointsObject;
        private GameObject parentOfWalls;
        private GameObject sectorA;
        private GameObject sectorB;
        private GameObject sectorC;
        private GameObject sectorD;
        private GameObject sectorE;

        private List<SpawnPoint> spawnPoints = new List<SpawnPoint>();
        private List<GameObject> walls = new List<GameObject>();
        private List<GameObject> receivedWalls = new List<GameObject>();

        /// <summary>
        /// These static hooks are shared by every instance; sendData is called with ?. so
        /// generation also runs when nothing is attached.
        /// </summary>
        public static Action<NetworkMessageType, byte[]> sendData;
        public static Action<NetworkMessageType, byte[]> receiveData;
        
        /// <summary>
        /// Start reads these flags to decide whether this instance generates or waits for data, so
        /// they need to be set before it runs.
        /// </summary>
        public static bool isNetworked;
        public static bool isHost;

        private Material wallMaterial;
        /// <summary>
        /// Holds the indices from the latest TRIANGLEDATA message until the next vertex message
        /// uses them.
        /// </summary>
        private int[] receivedTriangles = new int[0];
        public WallGen(IntPtr intPtr) : base(intPtr) { }

        private void Awake()
        {
            CustomMonoBehaviourHandler.SetFieldValues(this);
        }

        /// <summary>
        /// Looks among loaded assemblies for one with this name and calls its public static
        /// StartModule by reflection. A missing assembly is skipped silently, but a found one
        /// lacking the type or method throws.
        /// </summary>
        public void StartOptionalModule() 
        {
            var mod = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(asm => asm.GetName().Name == "BoneroomsSync");
                
            if (mod == null)
                return;

            // Find our mod.
            var modentry = mod.GetType("BoneroomsSync.ModEntry");
            if (modentry == null)
                throw new NullReferenceException("Mod assembly found, but the MelonMod was missing");

            // Get the StartModule function.
            var startModule = modentry.GetMethod("StartModule", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (startModule == null)
                throw new MissingMethodException("Couldn't find StartModule");

            // Run it.
            startModule.Invoke( null, new object[] { });
        }

        private void Start()
        {
            StartOptionalModule();
            receiveData += OnVertexDataReceived;
            progress = "Started";
            // Its EffectsOnCollision array carries references by fixed index: 0 is the spawn point
            // prefab, 1 the spawn point container, 2 the parent for moved graffiti walls, and 3 to
            // 7 the five sectors.
            RFX4_TransformMotion referenceHolder = GetComponent<RFX4_TransformMotion>();

            spawnPointPrefab = referenceHolder.EffectsOnCollision[0];
            spawnPointsObject = referenceHolder.EffectsOnCollision[1];
            parentOfWalls = referenceHolder.EffectsOnCollision[2];

            sectorA = referenceHolder.EffectsOnCollision[3];
            sectorB = referenceHolder.EffectsOnCollision[4];
            sectorC = referenceHolder.EffectsOnCollision[5];
            sectorD = referenceHolder.EffectsOnCollision[6];
            sectorE = referenceHolder.EffectsOnCollision[7];

            // Clients render with this material, taken from the first prefab in the spawn point
            // prefab's own list, which SpawnPoint treats as a horizontal wall.
            wallMaterial = spawnPointPrefab.GetComponent<RFX4_TransformMotion>().EffectsOnCollision[0].GetComponent<MeshRenderer>().material;

            UnityEngine.Object.Destroy(referenceHolder);

            progress = "Called GenerateWalls()";


            // A standalone game or a host generates here; a client builds nothing and waits for
            // OnVertexDataReceived.
            if (!isNetworked)
            {
                GenerateWalls();
            }
            else if (isNetworked && isHost)
            {
                GenerateWalls();
            }
            else if (isNetworked && !isHost) {
            }
        }

        private void OnDestroy()
        {
            receiveData -= OnVertexDataReceived;
        }

        public void GenerateWalls()
        {
            // i only counts points, and rowEnd grows by 134 at each row end while x resets to 0
            // and z steps by 3, until z reaches 402 and the loop ends. The z 0 row starts at x 3
            // and gives 131 points (x 3 to 393), and the 134 rows from z 3 to 402 give 134 points
            // each (x 0 to 399), 18087 in all.
            var x = 3; var z = 0; var rowEnd = 134;
            progress = "Started creating spawn points";
            for (var i = 3; i < rowEnd; i++) {
                // Points on the x 0 edge, and those on the z 0 edge below, are shifted 0.005
                // toward negative on that axis.
                if (x == 0) {
                    Instantiate(spawnPointPrefab, new Vector3(x - 0.005f, 0, z), Quaternion.identity, spawnPointsObject.transform);
                    x += 3;
                    if (i == (rowEnd - 1))
                    {
                        if (z != 402) {
                            rowEnd += 134;
                            z += 3;
                            x = 0;
                        }
                    }

                }
                else if (z == 0) {
                    Instantiate(spawnPointPrefab, new Vector3(x, 0, z - 0.005f), Quaternion.identity, spawnPointsObject.transform);
                    x += 3;
                    if (i == (rowEnd - 1))
                    {
                        if (z != 402) {
                            rowEnd += 134;
                            z += 3;
                            x = 0;
                        }
                    }

                }
                else {
                    Instantiate(spawnPointPrefab, new Vector3(x, 0, z), Quaternion.identity, spawnPointsObject.transform);
                    x += 3;
                    if (i == (rowEnd - 1))
                    {
                        if (z != 402) {
                            rowEnd += 134;
                            z += 3;
                            x = 0;
                        }
                    }

                }
            }
            progress = "Successfully created spawn points";

            for (var i = 0; i < spawnPointsObject.transform.childCount; i++)
            {
                spawnPoints.Add(spawnPointsObject.transform.GetChild(i).GetComponent<SpawnPoint>());
            }
            progress = "Started creating chunks";
            var movedGraffitiWalls = 0;
            for (var i = 0; i < instanceLimit; i++)
            {
                // Once the points run out, the remaining iterations do nothing.
                if (spawnPoints.Count > 0) {
                    var randomIndex = UnityEngine.Random.Range(0, spawnPoints.Count);
                    var spawnPoint = spawnPoints[randomIndex];
                    GameObject createdWall;

                    // With 200 walls each sector gets 40: i from 0 to 39 goes to A, 40 to 79 to B,
                    // and so on, while from 160 on everything falls to E.
                    var wallsPerSector = instanceLimit / 5;
                    if (i < wallsPerSector)
                    {
                        createdWall = spawnPoint.Create(sectorA.transform);

                        // Up to five Graffiti walls in total are moved under parentOfWalls, which
                        // keeps them out of the sector meshes combined below.
                        if (createdWall.name.Contains("Graffiti") && movedGraffitiWalls < 5)
                        {
                            createdWall.transform.parent = parentOfWalls.transform;
                            movedGraffitiWalls++;
                        }
                    }

                    else if (i < wallsPerSector + wallsPerSector)
                    {
                        createdWall = spawnPoint.Create(sectorB.transform);

                        if (createdWall.name.Contains("Graffiti") && movedGraffitiWalls < 5)
                        {
                            createdWall.transform.parent = parentOfWalls.transform;
                            movedGraffitiWalls++;
                        }
                    }

                    else if (i < wallsPerSector + wallsPerSector + wallsPerSector)
                    {
                        createdWall = spawnPoint.Create(sectorC.transform);

                        if (createdWall.name.Contains("Graffiti") && movedGraffitiWalls < 5)
                        {   
                            createdWall.transform.parent = parentOfWalls.transform;
                            movedGraffitiWalls++;
                        }
                    }

                    else if (i < wallsPerSector + wallsPerSector + wallsPerSector + wallsPerSector)
                    {
                        createdWall = spawnPoint.Create(sectorD.transform);

                        if (createdWall.name.Contains("Graffiti") && movedGraffitiWalls < 5)
                        {   
                            createdWall.transform.parent = parentOfWalls.transform;
                            movedGraffitiWalls++;
                        }
                    }

                    else
                    {
                        createdWall = spawnPoint.Create(sectorE.transform);

                        if (createdWall.name.Contains("Graffiti") && movedGraffitiWalls < 5)
                        {
                            createdWall.transform.parent = parentOfWalls.transform;
                            movedGraffitiWalls++;
                        }
                    }

                    // Every wall's triangles are sent, then its vertices in world space, so a
                    // client can rebuild the same walls in the same places.
                    sendData?.Invoke(NetworkMessageType.TRIANGLEDATA, createdWall.GetComponent<MeshFilter>().sharedMesh.triangles.SelectMany(BitConverter.GetBytes).ToArray());
                    // Triangle indices go out as 4 bytes each and vertices as 12 bytes each,
                    // matching how OnVertexDataReceived and DeserializeMesh read them.
                    sendData?.Invoke(NetworkMessageType.VERTEXDATA, ExtensionStuff.SerializeMesh(createdWall.GetComponent<MeshFilter>().sharedMesh.vertices.Select(createdWall.transform.TransformPoint).ToArray()));

                    walls.Add(createdWall);
                    // Removing the used point stops two walls sharing a position, and the next
                    // random index is drawn from the shrunken list.
                    spawnPoints.Remove(spawnPoint);
                }
            }
            progress = "Successfully created chunks";

            Destroy(spawnPointsObject);
            progress = "Started combining meshes";
            // Each sector merges the children it holds at this moment, so combining waits until
            // every wall is placed.
            sectorA.GetComponent<MeshCombinerScript>().CombineMeshes();
            sectorB.GetComponent<MeshCombinerScript>().CombineMeshes();
            sectorC.GetComponent<MeshCombinerScript>().CombineMeshes();
            sectorD.GetComponent<MeshCombinerScript>().CombineMeshes();
            sectorE.GetComponent<MeshCombinerScript>().CombineMeshes();
            progress = "All processes complete";
        }

        /// <summary>
        /// Backed by a byte, so VERTEXDATA is 0 and TRIANGLEDATA is 1.
        /// </summary>
        public enum NetworkMessageType : byte {
            VERTEXDATA,
            TRIANGLEDATA
        }

        /// <summary>
        /// Clients rebuild each wall from its world-space vertices and the triangles sent just before them.
        /// </summary>
        public void OnVertexDataReceived(NetworkMessageType _netType, byte[] _data) {
            // Only a networked client acts, and a host or standalone game ignores every message.
            if (isNetworked && !isHost) {
                if (_netType == NetworkMessageType.TRIANGLEDATA) {
                    // Each index takes four bytes, so a 144-byte message gives 36 indices, and any
                    // bytes past a multiple of 4 are dropped.
                    receivedTriangles = Enumerable.Range(0, _data.Length / 4).Select(i => BitConverter.ToInt32(_data, i * 4)).ToArray();
                    return;
                }

                // Any type other than TRIANGLEDATA counts as vertex data; if no triangle message
                // came first, the mesh gets the initial empty array and has no faces.
                var wallMesh = new Mesh();
                wallMesh.vertices = ExtensionStuff.DeserializeMesh(_data);
                wallMesh.triangles = receivedTriangles;
                // The new object sits at the origin with identity rotation, so its world-space
                // vertices land where they were on the host.
                var receivedWall = new GameObject("Wall");
                
                var meshFilter = receivedWall.AddComponent<MeshFilter>();
                var meshRenderer = receivedWall.AddComponent<MeshRenderer>();
                var meshCollider = receivedWall.AddComponent<MeshCollider>();

                meshFilter.sharedMesh = wallMesh;
                meshRenderer.material = wallMaterial;
                meshCollider.sharedMesh = wallMesh;

                receivedWalls.Add(receivedWall);

                // Setting parent keeps the world pose, and walls fill the sectors in order, each
                // until it holds instanceLimit / 5 children (40 by default), with E taking the
                // rest.
                if (sectorA.transform.childCount < (instanceLimit / 5))
                {
                    receivedWall.transform.parent = sectorA.transform;
                }
                else if (sectorB.transform.childCount < (instanceLimit / 5))
                {
                    receivedWall.transform.parent = sectorB.transform;
                }
                else if (sectorC.transform.childCount < (instanceLimit / 5))
                {
                    receivedWall.transform.parent = sectorC.transform;
                }
                else if (sectorD.transform.childCount < (instanceLimit / 5))
                {
                    receivedWall.transform.parent = sectorD.transform;
                }
                else {
                    receivedWall.transform.parent = sectorE.transform;
                }
                // The merge runs once, when the count reaches exactly instanceLimit, and with
                // fewer messages the walls stay separate objects.
                if (receivedWalls.Count == instanceLimit) {
                    sectorA.GetComponent<MeshCombinerScript>().CombineMeshes();
                    sectorB.GetComponent<MeshCombinerScript>().CombineMeshes();
                    sectorC.GetComponent<MeshCombinerScript>().CombineMeshes();
                    sectorD.GetComponent<MeshCombinerScript>().CombineMeshes();
                    sectorE.GetComponent<MeshCombinerScript>().CombineMeshes();
                }
            }
        }
    }
}
