/*
 * Tests the_backrooms mod on the stubbed engine, mostly through the example Level and the
 * BoneroomsSync module. The constructor runs before every test because xUnit builds a new instance
 * per test. It replays the mod's start and clears WallGen's static network flags and delegates and
 * the role variable, which earlier tests leave set. It also points the link file at the temp
 * folder, so a host run and a client run in one test share it. The helpers gather walls and their
 * world-space panel corners, then sort them, so host and client vertex sets compare regardless of
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BoneroomsSync;
using Example;
using Il2CppDummyDLL;
using ModThatIsNotMod.MonoBehaviours;
using the_backrooms;
using UnityEngine;
using Xunit;

// WallGen's network settings and the role setting are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A behaviour that is never registered: its Awake asks the handler to set it up, so adding it
    /// must throw.
    /// </summary>
    public class Unregistered : MonoBehaviour
    {
        public Unregistered(IntPtr intPtr) : base(intPtr) { }

        void Awake() => CustomMonoBehaviourHandler.SetFieldValues(this);
    }

    public class JobTests
    {
        public JobTests()
        {
            new the_backrooms.the_backrooms().OnApplicationStart();
            WallGen.isNetworked = WallGen.isHost = false;
            WallGen.sendData = WallGen.receiveData = null;
            Environment.SetEnvironmentVariable("BONEROOMS_ROLE", null);
            // A fixed temp path: the host run writes the file here and the client run reads it
            // back.
            Environment.SetEnvironmentVariable("BONEROOMS_LINK", Path.Combine(Path.GetTempPath(), "tests.bonerooms.link"));
        }

        static int[] ChildCounts(IEnumerable<GameObject> objects) => objects.Select(o => o.transform.childCount).ToArray();

        /// <summary>
        /// Walls are taken from sectors A to E first and then from the wall parent, so a wall
        /// counts wherever it ended up.
        /// </summary>
        static List<Transform> Walls(Level level) => level.Sectors.Append(level.WallParent)
            .SelectMany(h => Enumerable.Range(0, h.transform.childCount).Select(h.transform.GetChild)).ToList();

        /// <summary>
        /// Sorting by x, then y, then z lets two vertex sets match even when walls or messages come
        /// in another order.
        /// </summary>
        static IEnumerable<Vector3> Sorted(IEnumerable<Vector3> vertices) => vertices.OrderBy(v => v.x).ThenBy(v => v.y).ThenBy(v => v.z);

        /// <summary>
        /// Each panel corner goes through the wall's world transform; for example, an unrotated
        /// wall at (3, 0, -0.005) gives (3, 0, -0.005), (6, 0, -0.005), (6, 3, -0.005) and (3, 3,
        /// -0.005).
        /// </summary>
        static IEnumerable<Vector3> WorldVertices(Level level) => Walls(level).SelectMany(wall => Level.Panel.vertices.Select(wall.TransformPoint));

        [Fact]
        public void ModLoadRegistersTheBehaviours()
        {
            // LoadMods scans the test output folder, so the mod's assembly has to be copied there.
            Assert.Contains(Host.LoadMods(AppContext.BaseDirectory), mod => mod is the_backrooms.the_backrooms);
            var carrier = new GameObject("carrier");
            carrier.AddComponent<WallGen>();
            carrier.AddComponent<SpawnPoint>();
            carrier.AddComponent<MeshCombinerScript>();
            // The stub's Wake rethrows the inner exception, so the test sees
            // InvalidOperationException and not TargetInvocationException.
            Assert.Throws<InvalidOperationException>(() => carrier.AddComponent<Unregistered>());
        }

        [Fact]
        public void SinglePlayerLevelGeneratesAndMergesWalls()
        {
            var level = new Level();
            level.Start();

            Assert.Equal("All processes complete", level.WallGen.progress);
            Assert.Null(level.WallGen.GetComponent<RFX4_TransformMotion>());
            var points = level.SpawnPoints.transform;
            Assert.Equal(18087, points.childCount);
            Assert.Equal(new Vector3(3, 0, -0.005f), points.GetChild(0).position);
            Assert.Equal(new Vector3(-0.005f, 0, 3), points.GetChild(131).position);
            // Empty holds only if every SpawnPoint was destroyed or sits under an inactive object,
            // because GetComponentsInChildren skips inactive objects.
            Assert.Empty(level.Root.GetComponentsInChildren<SpawnPoint>());
            var walls = Walls(level);
            Assert.Equal(200, walls.Select(wall => wall.position).Distinct().Count());
            Assert.Equal(5, level.WallParent.transform.childCount);
            Assert.All(walls.Where(wall => wall.parent == level.WallParent.transform), wall => Assert.Contains("Graffiti", wall.gameObject.name));
            // Each panel mesh has four vertices, so a merged sector has four times as many
            // vertices as it has child walls.
            Assert.All(level.Sectors, sector => Assert.Equal(4 * sector.transform.childCount, sector.GetComponent<MeshFilter>().sharedMesh.vertices.Length));
        }

        [Fact]
        public void SpawnPointCreatesAWallFromItsHolder()
        {
            var level = new Level();
            // Instantiate copies public fields, so the clone's holder keeps the prefab's list of
            // 75 walls.
            var point = UnityEngine.Object.Instantiate(level.SpawnPointPrefab, new Vector3(6, 0, 9), Quaternion.identity, level.SpawnPoints.transform);
            var wall = point.GetComponent<SpawnPoint>().Create(level.Sectors[0].transform);

            // The wall's name is the chosen prefab's name plus "(Clone)", and the index in each
            // name keeps it unique, so Single finds exactly one prefab.
            var prefab = level.SpawnPointPrefab.GetComponent<RFX4_TransformMotion>().EffectsOnCollision.Single(p => p.name + "(Clone)" == wall.name);
            Assert.Equal(new Vector3(6, 0, 9), wall.transform.position);
            Assert.Equal(prefab.transform.rotation, wall.transform.rotation);
            Assert.Same(level.Sectors[0].transform, wall.transform.parent);
            Assert.Null(point.GetComponent<RFX4_TransformMotion>());
        }

        [Fact]
        public void MeshMergeBakesChildrenIntoTheParent()
        {
            var parent = new GameObject("sector");
            // The parent sits at x = 10 before the merge, so the children's world positions differ
            // from their local ones.
            parent.transform.position = new Vector3(10, 0, 0);
            var filter = parent.AddComponent<MeshFilter>();
            var collider = parent.AddComponent<MeshCollider>();
            var children = new[] { new Vector3(11, 0, 0), new Vector3(10, 0, 2) }.Select(position =>
            {
                var child = new GameObject("wall");
                child.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(1, 2, 3) } };
                child.transform.parent = parent.transform;
                child.transform.position = position;
                return child;
            }).ToList();

            parent.AddComponent<MeshCombinerScript>().CombineMeshes();

            // Each child's local vertex (1, 2, 3) goes to world space: (11, 0, 0) gives (12, 2, 3)
            // and (10, 0, 2) gives (11, 2, 5).
            Assert.Equal(new[] { new Vector3(12, 2, 3), new Vector3(11, 2, 5) }, filter.sharedMesh.vertices);
            Assert.Same(filter.sharedMesh, collider.sharedMesh);
            Assert.All(children, child => Assert.False(child.activeSelf));
            Assert.True(parent.activeSelf);
            // With the parent at the origin, the world-space vertices in its mesh are drawn where
            // the walls stood.
            Assert.Equal(Vector3.zero, parent.transform.position);
        }

        [Fact]
        public void OptionalModuleStartsOnlyWithARole()
        {
            var wallGen = new Level().WallGen;
            Assert.Equal("BoneroomsSync", typeof(ModEntry).Assembly.GetName().Name);
            // With no role set, the module returns early and the game stays single player.
            wallGen.StartOptionalModule();
            Assert.False(WallGen.isNetworked);

            Environment.SetEnvironmentVariable("BONEROOMS_ROLE", "host");
            wallGen.StartOptionalModule();
            Assert.True(WallGen.isNetworked && WallGen.isHost);
        }

        [Fact]
        public void HostSendsEachWallsTrianglesThenWorldVertices()
        {
            var sent = new List<(WallGen.NetworkMessageType type, byte[] data)>();
            WallGen.isNetworked = WallGen.isHost = true;
            // Captures messages in memory instead of the link file.
            WallGen.sendData = (type, data) => sent.Add((type, data));
            var level = new Level();
            level.Start();

            // 400 messages: a TRIANGLEDATA and a VERTEXDATA message for each of 200 walls.
            Assert.Equal(400, sent.Count);
            Assert.All(sent.Where((message, i) => i % 2 == 0), message =>
            {
                Assert.Equal(WallGen.NetworkMessageType.TRIANGLEDATA, message.type);
                // The six panel indices as 4-byte ints, 24 bytes.
                Assert.Equal(Level.Panel.triangles.SelectMany(BitConverter.GetBytes), message.data);
            });
            var vertices = sent.Where(message => message.type == WallGen.NetworkMessageType.VERTEXDATA).SelectMany(message => ExtensionStuff.DeserializeMesh(message.data));
            Assert.Equal(Sorted(WorldVertices(level)), Sorted(vertices));
        }

        [Fact]
        public void ClientRebuildsTheHostsWallsThroughTheModule()
        {
            Environment.SetEnvironmentVariable("BONEROOMS_ROLE", "host");
            var host = new Level();
            host.Start();
            WallGen.receiveData = null;
            Environment.SetEnvironmentVariable("BONEROOMS_ROLE", "client");
            var client = new Level();
            // The role switch makes the module start as a client, with its read position at the
            // start of the file.
            client.Start();
            Assert.Equal(0, client.SpawnPoints.transform.childCount);

            // One update reads every complete message in the file; a partial message at the end
            // would wait for a later frame.
            new ModEntry().OnUpdate();

            Assert.Equal(new[] { 40, 40, 40, 40, 40 }, ChildCounts(client.Sectors));
            Assert.All(client.Sectors, sector =>
            {
                var wall = sector.transform.GetChild(39).gameObject;
                Assert.Equal("Wall", wall.name);
                Assert.Same(client.WallMaterial, wall.GetComponent<MeshRenderer>().material);
                // 40 panels of 4 vertices give 160 vertices, and 40 panels of 6 indices give 240
                // triangle indices.
                Assert.Equal(160, sector.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
                Assert.Equal(240, sector.GetComponent<MeshFilter>().sharedMesh.triangles.Length);
            });
            Assert.Equal(Sorted(WorldVertices(host)), Sorted(client.Sectors.SelectMany(s => s.GetComponent<MeshFilter>().sharedMesh.vertices)));
        }

        [Fact]
        public void ClientOverflowGoesToSectorEAndMergesAtTheLimit()
        {
            // Networked but not host, so this level acts as a client without the module; messages
            // are fed to receiveData by hand.
            WallGen.isNetworked = true;
            var level = new Level();
            level.WallGen.instanceLimit = 7;
            level.Start();
            var message = ExtensionStuff.SerializeMesh(Level.Panel.vertices);

            // Six messages leave sector E with no merged mesh; the seventh reaches the limit of 7
            // and triggers the merge.
            for (var i = 0; i < 6; i++)
                WallGen.receiveData(WallGen.NetworkMessageType.VERTEXDATA, message);
            Assert.Null(level.Sectors[4].GetComponent<MeshFilter>().sharedMesh);
            WallGen.receiveData(WallGen.NetworkMessageType.VERTEXDATA, message);

            // A to D take one wall each, and the other three go to E, which gives E 12 merged
            // vertices.
            Assert.Equal(new[] { 1, 1, 1, 1, 3 }, ChildCounts(level.Sectors));
            Assert.Equal(12, level.Sectors[4].GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        }

        [Fact]
        public void VerticesSurviveSerialization()
        {
            var vertices = new[] { new Vector3(1.5f, -2, 3), new Vector3(4, 5, -6.25f) };
            var bytes = ExtensionStuff.SerializeMesh(vertices);

            // Two vertices of three 4-byte floats make 24 bytes, laid out x, y, z per vertex, so
            // bytes 4 to 7 hold the first y and bytes 12 to 15 hold the second x.
            Assert.Equal(24, bytes.Length);
            Assert.Equal(BitConverter.GetBytes(-2f), bytes.Skip(4).Take(4));
            Assert.Equal(BitConverter.GetBytes(4f), bytes.Skip(12).Take(4));
            Assert.Equal(vertices, ExtensionStuff.DeserializeMesh(bytes));
            // Five trailing bytes are fewer than one 12-byte vertex and are ignored.
            Assert.Equal(vertices, ExtensionStuff.DeserializeMesh(bytes.Concat(new byte[5]).ToArray()));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { new[] { 1, 2 }, new[] { 3 } }.Flatten());
            Assert.Empty(new int[0][].Flatten());
        }
    }
}
