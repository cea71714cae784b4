// Stand-in for the Il2Cpp side of the Unity engine (UnityEngine), not the engine itself: no scenes, rendering or
// physics. Objects, components, hierarchy, cloning and mesh merging do their real work on plain objects; only the
// members that the mod and the example host call are here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        internal N.Vector3 Numerics => new N.Vector3(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        internal N.Quaternion Numerics => new N.Quaternion(x, y, z, w);
        internal static Quaternion From(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    }

    /// <summary>A transform matrix; System.Numerics applies it to row vectors.</summary>
    public struct Matrix4x4
    {
        internal N.Matrix4x4 numerics;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>The upper bound is excluded.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public class Object
    {
        /// <summary>
        /// Clones the object with its components and children: public fields are copied, private state starts fresh.
        /// Position and rotation are world values; the clone's behaviours wake.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var clone = Copy(original, parent);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var behaviour in clone.GetComponentsInChildren<MonoBehaviour>())
                Wake(behaviour);
            return clone;
        }

        static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            copy.SetActive(original.activeSelf);
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var added = copy.Attach(component.GetType());
                foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(added, field.GetValue(component));
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform);
            return copy;
        }

        /// <summary>Calls the behaviour's Awake, as the engine does when it is added or cloned.</summary>
        internal static void Wake(MonoBehaviour behaviour)
        {
            try
            {
                // Only Awake is run here; Unity would also run OnEnable and, before the first
                // frame, Start.
                behaviour.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>Removes a component from its object, or takes an object out of its parent.</summary>
        public static void Destroy(Object obj)
        {
            // This takes effect at once, and a GameObject is only detached and stays usable; Unity
            // destroys it with its children at the end of the frame.
            if (obj is Component component)
                component.gameObject.components.Remove(component);
            else if (obj is GameObject gameObject)
                gameObject.transform.parent = null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public string name;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only the flag changes; Unity would also call OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Attach(typeof(T));
            // Awake runs even when the object is inactive; Unity waits until the object is active.
            if (component is MonoBehaviour behaviour)
                Wake(behaviour);
            return component;
        }

        internal Component Attach(Type type)
        {
            var component = (Component)(typeof(MonoBehaviour).IsAssignableFrom(type)
                ? Activator.CreateInstance(type, IntPtr.Zero)
                : Activator.CreateInstance(type));
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object's and its descendants' components; inactive objects are skipped.</summary>
        public T[] GetComponentsInChildren<T>() => Active<T>().ToArray();

        IEnumerable<T> Active<T>() => activeSelf
            ? components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.Active<T>()))
            : Enumerable.Empty<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour(IntPtr intPtr) { }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        internal N.Vector3 localPosition;
        internal N.Quaternion localRotation = N.Quaternion.Identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>Setting it keeps the world position and rotation, as in the engine.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                // Only world position and rotation are kept; Unity also keeps world scale by
                // adjusting localScale.
                var worldPosition = position;
                var worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        N.Matrix4x4 World => N.Matrix4x4.CreateScale(localScale.Numerics) * N.Matrix4x4.CreateFromQuaternion(localRotation)
            * N.Matrix4x4.CreateTranslation(localPosition) * ParentWorld;

        N.Matrix4x4 ParentWorld => parent == null ? N.Matrix4x4.Identity : parent.World;

        N.Quaternion WorldRotation => parent == null ? localRotation : parent.WorldRotation * localRotation;

        public Matrix4x4 localToWorldMatrix => new Matrix4x4 { numerics = World };

        public Vector3 TransformPoint(Vector3 point) => Vector3.From(N.Vector3.Transform(point.Numerics, World));

        public Vector3 position
        {
            get => Vector3.From(World.Translation);
            set
            {
                N.Matrix4x4.Invert(ParentWorld, out var toParent);
                localPosition = N.Vector3.Transform(value.Numerics, toParent);
            }
        }

        public Quaternion rotation
        {
            get => Quaternion.From(WorldRotation);
            set => localRotation = parent == null ? value.Numerics : N.Quaternion.Inverse(parent.WorldRotation) * value.Numerics;
        }
    }

    public class Material : Object { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        /// <summary>
        /// Concatenates the meshes' vertices, each through its matrix when useMatrices, and their triangles, each index
        /// moved past the vertices before it; a null mesh is skipped.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            // mergeSubMeshes and hasLightmapData are ignored, and all triangles go into one list;
            // Unity keeps submeshes apart when mergeSubMeshes is false.
            var meshes = combine.Where(instance => instance.mesh != null).ToList();
            vertices = meshes.SelectMany(instance => instance.mesh.vertices.Select(v => useMatrices
                    ? Vector3.From(N.Vector3.Transform(v.Numerics, instance.transform.numerics))
                    : v))
                .ToArray();
            var offset = 0;
            triangles = meshes.SelectMany(instance =>
            {
                var moved = instance.mesh.triangles.Select(index => index + offset).ToArray();
                offset += instance.mesh.vertices.Length;
                return moved;
            }).ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// This returns the shared mesh itself; Unity's mesh getter gives the filter its own copy.
        /// </summary>
        public Mesh mesh => sharedMesh;
    }

    public class MeshRenderer : Component
    {
        /// <summary>
        /// A plain field, so reading it gives the assigned material; Unity's material getter makes
        /// a copy.
        /// </summary>
        public Material material;
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh;
    }
}
