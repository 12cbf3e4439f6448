// Stand-in for the Unity engine: the members the plug-ins call, with real vector and rotation
// maths, game objects and components, sphere colliders for Physics queries, and the frame step
// (Frame.Step) that the host calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnhollowerBaseLib;
using UnhollowerRuntimeLib;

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

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 right => new(1f, 0f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);

        public float magnitude => MathF.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 1E-05f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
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

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis = axis.normalized;
            float half = angle * Mathf.Deg2Rad * 0.5f, sin = MathF.Sin(half);
            return new(axis.x * sin, axis.y * sin, axis.z * sin, MathF.Cos(half));
        }

        /// <summary>Turns about z, then x, then y, as Unity does.</summary>
        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        /// <summary>Forward along the given direction, with the world up above it.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            forward = forward.normalized;
            return Euler(-MathF.Asin(Math.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg, MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0f);
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    }

    public static class LayerMask
    {
        private static readonly string[] s_Names = { "Default", "Default_NoGraph", "Default_BlockGraph", "ProjectileBlocker", "Dynamic", "PlayerMover", "PlayerSynced", "EnemyDamagable" };

        public static string LayerToName(int layer) => layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, layer) => mask | 1 << layer);
    }

    public static class Random
    {
        /// <summary>
        /// A fixed seed of 1 gives the same sequence on every run, unlike Unity, whose generator is
        /// seeded differently at each startup.
        /// </summary>
        private static readonly System.Random s_Random = new(1);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Random.NextDouble() * 2 * Math.PI, radius = Math.Sqrt(s_Random.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
    }

    public class Object : Il2CppObjectBase
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }

        public virtual string name { get; set; }

        /// <summary>
        /// An object stays true after Destroy in this stub, unlike Unity, where a destroyed object
        /// compares as false.
        /// </summary>
        public static implicit operator bool(Object obj) => obj is not null;

        /// <summary>
        /// Destruction here happens at once, with OnDestroy sent during the call, unlike Unity,
        /// which destroys the object only after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj) => obj?.DestroyObject();

        /// <summary>A copy of the game object and its hierarchy, under the given parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject may be passed in this stub, and a component throws
            // InvalidCastException, whereas Unity copies the component's game object and returns
            // the copy's matching component.
            var copy = ((GameObject)(Object)original).Copy();
            copy.transform.Reparent(parent);
            return (T)(Object)copy;
        }

        /// <summary>The components of that type on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.s_All.Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<T>()).ToArray();

        internal virtual void DestroyObject() { }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new();
        internal readonly List<Component> m_Components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            s_All.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool active { get; set; } = true;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>A plug-in type must be registered with the class injector before it is added.</summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(T).Assembly != typeof(GameObject).Assembly && !ClassInjector.IsTypeRegisteredInIl2Cpp(typeof(T)))
                throw new InvalidOperationException($"Type {typeof(T)} is not registered in Il2Cpp");
            var ctor = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
            var component = (T)(ctor != null ? ctor.Invoke(new object[] { NewPointer() }) : Activator.CreateInstance(typeof(T)));
            Attach(component);
            // Awake is sent here even when the object is inactive, unlike Unity, which waits until
            // the object is active in the hierarchy.
            component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() where T : class => m_Components.OfType<T>().FirstOrDefault();

        /// <summary>A primitive has a collider and a renderer, and all primitives share one default material.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            primitive.AddComponent<Renderer>().sharedMaterial = Material.s_Default;
            primitive.AddComponent<SphereCollider>();
            return primitive;
        }

        public T[] GetComponentsInChildren<T>() where T : class =>
            m_Components.OfType<T>().Concat(transform.m_Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        private void Attach(Component component)
        {
            component.gameObject = this;
            m_Components.Add(component);
        }

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { layer = layer, active = active };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var component in m_Components.Where(c => c is not Transform).ToList())
                copy.Attach((Component)component.CloneObject());
            foreach (var child in transform.m_Children.ToList())
                child.gameObject.Copy().transform.Reparent(copy.transform);
            foreach (var component in copy.m_Components.ToList()) component.SendMessage("Awake");
            return copy;
        }

        internal override void DestroyObject()
        {
            foreach (var child in transform.m_Children.ToList()) child.gameObject.DestroyObject();
            foreach (var component in m_Components.ToList()) component.SendMessage("OnDestroy");
            transform.Reparent(null);
            s_All.Remove(this);
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        /// <summary>Calls the engine message of that name, where this component has one.</summary>
        internal void SendMessage(string method, params object[] args) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, args.Select(a => a.GetType()).ToArray())?.Invoke(this, args);

        internal override void DestroyObject()
        {
            SendMessage("OnDestroy");
            gameObject.m_Components.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_Children = new();

        private Transform m_Parent;

        /// <summary>Setting it keeps the world position and rotation.</summary>
        public Transform parent
        {
            get => m_Parent;
            set
            {
                var (worldPosition, worldRotation) = (position, rotation);
                Reparent(value);
                (position, rotation) = (worldPosition, worldRotation);
            }
        }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            // Parent scale is ignored here, unlike Unity, where a parent's scale also scales the
            // child's local position.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        /// <summary>Moves along the transform's own axes.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        /// <summary>The local position and rotation are kept, relative to the new parent.</summary>
        internal void Reparent(Transform newParent)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = newParent;
            newParent?.m_Children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool m_Started;

        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }

        /// <summary>Runs the routine's first step now, then one step each frame until it ends.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // In this stub, each yield waits exactly one Frame.Step whatever it yields, and the
            // routine keeps running after its behaviour is destroyed or deactivated. Unity honours
            // yield instructions such as WaitForSeconds and stops those coroutines.
            if (routine.MoveNext()) Frame.s_Coroutines.Add(routine);
        }
    }

    /// <summary>The engine's frame loop; the host calls Step once a frame.</summary>
    public static class Frame
    {
        internal static readonly List<IEnumerator> s_Coroutines = new();

        /// <summary>Start, FixedUpdate, Update and the coroutines of every active behaviour, in the engine's order.</summary>
        public static void Step(float deltaTime = 0.05f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var behaviour in behaviours.Where(b => !b.m_Started))
            {
                behaviour.m_Started = true;
                behaviour.SendMessage("Start");
            }
            // FixedUpdate runs once per step with the step's deltaTime here, unlike Unity, which
            // runs it zero or more times on a fixed timestep.
            foreach (var behaviour in behaviours) behaviour.SendMessage("FixedUpdate");
            Physics.Simulate(deltaTime);
            foreach (var behaviour in behaviours) behaviour.SendMessage("Update");
            foreach (var routine in s_Coroutines.ToList())
                if (!routine.MoveNext()) s_Coroutines.Remove(routine);
        }
    }

    public enum PrimitiveType { Sphere, Cylinder }

    public class Shader
    {
        public string name;

        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, which returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material
    {
        internal static readonly Material s_Default = new();
        private readonly Dictionary<string, object> m_Properties = new();

        public Color color;
        public Shader shader;

        private Material() { }
        public Material(Material source)
        {
            color = source.color;
            shader = source.shader;
            m_Properties = new(source.m_Properties);
        }

        public void SetColor(string name, Color value) => m_Properties[name] = value;
        public void SetFloat(string name, float value) => m_Properties[name] = value;
        public float GetFloat(string name) => (float)m_Properties[name];
    }

    public class Renderer : Component
    {
        private bool m_OwnMaterial;

        public Material sharedMaterial;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!m_OwnMaterial) sharedMaterial = new Material(sharedMaterial);
                m_OwnMaterial = true;
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class Animator : Component
    {
        /// <summary>
        /// The body is empty, so no animation state changes in this stub.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) { }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.position + center;
    }

    public class Rigidbody : Component
    {
        internal readonly HashSet<Collider> m_Touching = new();

        public Vector3 velocity;
        public bool useGravity = true;
    }

    /// <summary>Queries on the sphere colliders of active objects whose layer is in the mask.</summary>
    public static class Physics
    {
        public static Vector3 gravity = new(0f, -9.81f, 0f);

        /// <summary>The nearest hit within the distance; a ray that starts inside a collider passes through it.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (var collider in Colliders(layerMask))
            {
                var toCenter = collider.WorldCenter - ray.origin;
                float along = Vector3.Dot(toCenter, ray.direction), offAxis = Vector3.Dot(toCenter, toCenter) - along * along, squared = collider.radius * collider.radius;
                if (toCenter.magnitude <= collider.radius || along < 0f || offAxis > squared) continue;
                float distance = along - MathF.Sqrt(squared - offAxis);
                if (distance > maxDistance || hitInfo.collider != null && distance >= hitInfo.distance) continue;
                var point = ray.origin + ray.direction * distance;
                hitInfo = new RaycastHit { point = point, normal = (point - collider.WorldCenter).normalized, distance = distance, collider = collider };
            }
            return hitInfo.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Raycast(new Ray(start, end - start), out _, Vector3.Distance(start, end), layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapCapsule(position, position, radius, layerMask);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => DistanceToSegment(c.WorldCenter, point0, point1) <= radius + c.radius).ToArray();

        private static IEnumerable<SphereCollider> Colliders(int layerMask) =>
            GameObject.s_All.Where(g => g.activeInHierarchy && (layerMask & 1 << g.layer) != 0).SelectMany(g => g.m_Components.OfType<SphereCollider>()).ToList();

        private static float DistanceToSegment(Vector3 point, Vector3 start, Vector3 end)
        {
            var segment = end - start;
            float length = Vector3.Dot(segment, segment);
            float t = length > 0f ? Mathf.Clamp(Vector3.Dot(point - start, segment) / length, 0f, 1f) : 0f;
            return Vector3.Distance(point, start + segment * t);
        }

        /// <summary>Moves each rigidbody; OnCollisionEnter is sent on its first contact with another collider.</summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.useGravity) body.velocity += gravity * deltaTime;
                var own = body.GetComponent<SphereCollider>();
                var from = own?.WorldCenter ?? default;
                // Bodies are moved straight through whatever they touch here, and contacts only
                // raise OnCollisionEnter, unlike Unity, which pushes colliding rigidbodies apart.
                body.transform.position += body.velocity * deltaTime;
                if (own == null) continue;

                foreach (var other in Colliders(~0).Where(c => c.gameObject != body.gameObject))
                {
                    if (DistanceToSegment(other.WorldCenter, from, own.WorldCenter) > own.radius + other.radius) body.m_Touching.Remove(other);
                    else if (body.m_Touching.Add(other))
                    {
                        var normal = (own.WorldCenter - other.WorldCenter).normalized;
                        var collision = new Collision { collider = other, contacts = new[] { new ContactPoint { point = other.WorldCenter + normal * other.radius, normal = normal } } };
                        // Only the moving body's behaviours get OnCollisionEnter here, unlike
                        // Unity, which also sends it to the other collider's object.
                        foreach (var behaviour in body.gameObject.m_Components.OfType<MonoBehaviour>().ToList()) behaviour.SendMessage("OnCollisionEnter", collision);
                    }
                }
            }
        }
    }
}
