// Stand-in for the host: it does MelonLoader's part (loads each mod assembly in its folder) and the game's part
// (builds the level in code, as no scene files are written, then runs Start and a few frames). Art is a blank
// placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BoneroomsSync;
using Il2CppDummyDLL;
using MelonLoader;
using the_backrooms;
using UnityEngine;

namespace Example
{
    public static class Host
    {
        /// <summary>MelonLoader's part: every assembly in the folder that names a mod in MelonInfo is started.</summary>
        public static List<MelonMod> LoadMods(string folder)
        {
            var mods = new List<MelonMod>();
            foreach (var file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                var info = Assembly.Load(AssemblyName.GetAssemblyName(file)).GetCustomAttribute<MelonInfoAttribute>();
                if (info == null)
                    continue;
                Console.WriteLine($"Loaded mod {info.Name} {info.Version} by {info.Author}");
                var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
                mod.OnApplicationStart();
                mods.Add(mod);
            }
            return mods;
        }
    }

    /// <summary>
    /// The game's part: the level, built in code. WallGen's holder lists, in slot order, the spawn-point prefab, the
    /// spawn-point parent, the wall parent and sectors A to E; the prefab's holder lists 75 wall prefabs, the first 40
    /// horizontal panels and the rest vertical ones.
    /// </summary>
    public class Level
    {
        public static readonly Mesh Panel = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 3, 0), new Vector3(0, 3, 0) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        public readonly Material WallMaterial = new Material();
        public readonly GameObject Root = new GameObject("Level");
        public readonly GameObject SpawnPointPrefab = new GameObject("SpawnPoint");
        public readonly GameObject SpawnPoints, WallParent;
        public readonly GameObject[] Sectors;
        public readonly WallGen WallGen;

        public Level()
        {
            var walls = new GameObject[75];
            for (var i = 0; i < walls.Length; i++)
            {
                walls[i] = new GameObject((i % 10 == 0 ? "Graffiti " : "Wall ") + i);
                walls[i].AddComponent<MeshFilter>().sharedMesh = Panel;
                walls[i].AddComponent<MeshRenderer>().material = WallMaterial;
                if (i >= 40)
                    walls[i].transform.rotation = new Quaternion(0, 0.70710677f, 0, 0.70710677f);
            }
            SpawnPointPrefab.AddComponent<RFX4_TransformMotion>().EffectsOnCollision = walls;
            SpawnPointPrefab.AddComponent<SpawnPoint>();
            SpawnPoints = Child("Spawn points");
            WallParent = Child("Walls");
            Sectors = "ABCDE".Select(letter =>
            {
                var sector = Child("Sector " + letter);
                sector.AddComponent<MeshFilter>();
                sector.AddComponent<MeshCollider>();
                sector.AddComponent<MeshCombinerScript>();
                return sector;
            }).ToArray();
            var wallGen = Child("WallGen");
            wallGen.AddComponent<RFX4_TransformMotion>().EffectsOnCollision = new[] { SpawnPointPrefab, SpawnPoints, WallParent }.Concat(Sectors).ToArray();
            WallGen = wallGen.AddComponent<WallGen>();
        }

        GameObject Child(string name)
        {
            var child = new GameObject(name);
            child.transform.parent = Root.transform;
            return child;
        }

        /// <summary>Runs WallGen's Start, as the engine does before the first frame.</summary>
        public void Start() => typeof(WallGen).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(WallGen, null);
    }

    public static class Program
    {
        public static void Main()
        {
            var mods = Host.LoadMods(AppContext.BaseDirectory);
            var level = new Level();
            level.Start();
            for (var frame = 0; frame < 3; frame++)
                mods.ForEach(mod => mod.OnUpdate());

            Console.WriteLine("Role: " + (!WallGen.isNetworked ? "single player" : WallGen.isHost ? "host" : "client"));
            Console.WriteLine("Progress: " + level.WallGen.progress);
            foreach (var sector in level.Sectors)
            {
                var mesh = sector.GetComponent<MeshFilter>().sharedMesh ?? new Mesh();
                var vertices = mesh.vertices;
                var extent = vertices.Length == 0 ? "" : $", x {vertices.Min(v => v.x)} to {vertices.Max(v => v.x)}, z {vertices.Min(v => v.z)} to {vertices.Max(v => v.z)}";
                Console.WriteLine($"{sector.name}: {sector.transform.childCount} walls, merged mesh of {vertices.Length} vertices and {mesh.triangles.Length / 3} triangles{extent}");
            }
            Console.WriteLine($"Walls under the wall parent: {level.WallParent.transform.childCount}");
            Console.WriteLine($"Spawn points left in the level: {level.Root.GetComponentsInChildren<SpawnPoint>().Length}");
            if (WallGen.isNetworked && WallGen.isHost)
                Console.WriteLine($"Host: {ModEntry.Sent} messages sent, {ModEntry.SentBytes} bytes");
            if (WallGen.isNetworked && !WallGen.isHost)
                Console.WriteLine($"Client: {level.Sectors.Sum(s => s.transform.childCount)} walls received");
        }
    }
}
