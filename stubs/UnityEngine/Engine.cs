// Stand-in for the Unity player loop: frames, coroutines, scenes and prefabs that the host registers,
// and blank placeholders for the fields a scene would have wired.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>();
        static readonly Dictionary<string, Type[]> prefabs = new Dictionary<string, Type[]>();
        static readonly Dictionary<string, Action<GameObject>> prefabValues = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<Type, Type[]> parts = new Dictionary<Type, Type[]>();
        static readonly Dictionary<(Type, string), Type[]> fieldParts = new Dictionary<(Type, string), Type[]>();
        static readonly HashSet<(Type, string)> inactive = new HashSet<(Type, string)>();
        static readonly Dictionary<(Type, string), (int, Type[])> fieldChildren = new Dictionary<(Type, string), (int, Type[])>();
        static readonly Dictionary<Type, Action<Component>> links = new Dictionary<Type, Action<Component>>();
        static readonly List<(string name, bool additive, AsyncOperation op)> loads = new List<(string, bool, AsyncOperation)>();
        static int building;
        static List<Component> sceneRoots;

        /// <summary>Game time that one frame advances.</summary>
        public const float Step = 0.05f;

        /// <summary>Every live object, in the order it was made.</summary>
        public static IReadOnlyList<GameObject> AllObjects
        {
            get { return Objects.ToList(); }
        }

        /// <summary>Exceptions thrown by the game code, as the engine would log them.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Web requests and scene loads still under way, or not yet taken up by their coroutines.</summary>
        public static int Pending
        {
            get { return loads.Count + WWW.InFlight + coroutines.Count(c => !c.done && (c.waitingFor is WWW || c.waitingFor is AsyncOperation)); }
        }

        public static bool HasQuit { get; internal set; }

        /// <summary>Registers a scene name with the root component types its objects carry.</summary>
        public static void RegisterScene(string name, params Type[] roots)
        {
            scenes[name] = roots;
        }

        /// <summary>Registers a prefab path with the component types of its root object.</summary>
        public static void RegisterPrefab(string path, params Type[] types)
        {
            prefabs[path] = types;
        }

        /// <summary>Registers a prefab path whose root carries a component with the given serialized values.</summary>
        public static void RegisterPrefab<T>(string path, Action<T> values) where T : Component
        {
            prefabs[path] = new[] { typeof(T) };
            prefabValues[path] = go => values(go.GetComponent<T>());
        }

        /// <summary>Registers the components that a scene puts beside a component of the type.</summary>
        public static void RegisterParts(Type component, params Type[] companions)
        {
            parts[component] = companions;
        }

        /// <summary>Registers the components that a scene puts on the object of a component's field.</summary>
        public static void RegisterParts(Type owner, string field, params Type[] companions)
        {
            fieldParts[(owner, field)] = companions;
        }

        /// <summary>Registers the children that a scene puts under the object of a component's field, each with the given components.</summary>
        public static void RegisterChildren(Type owner, string field, int count, params Type[] types)
        {
            fieldChildren[(owner, field)] = (count, types);
        }

        /// <summary>Registers fields whose objects a scene keeps inactive until the code shows them.</summary>
        public static void RegisterInactive(Type owner, params string[] fields)
        {
            foreach (var f in fields)
                inactive.Add((owner, f));
        }

        /// <summary>Registers what a scene links on a new component of the type, such as a toggle's change handler.</summary>
        public static void RegisterLink<T>(Action<T> link) where T : Component
        {
            links[typeof(T)] = c => link((T)c);
        }

        /// <summary>Drops every object, coroutine, pending load and read setting, and resets time, as a new process would.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToList())
                go.DestroyNow();
            coroutines.Clear();
            loads.Clear();
            Errors.Clear();
            Input.Clear();
            PlayerPrefs.Forget();
            HasQuit = false;
            Time.time = 0;
            Application.loadedLevelName = null;
        }

        internal static Object LoadPrefab(string path)
        {
            if (!prefabs.TryGetValue(path, out var types))
                types = new Type[0];
            var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { isTemplate = true };
            Objects.Remove(go);
            foreach (var t in types)
                go.AddComponent(t);
            if (prefabValues.TryGetValue(path, out var values))
                values(go);
            return go;
        }

        internal static GameObject Clone(GameObject original)
        {
            building++;
            try { return original.Clone(null); }
            finally { building--; }
        }

        /// <summary>Runs one frame: scene loads, Start, Update, then coroutines.</summary>
        public static void Frame()
        {
            Time.deltaTime = Step;
            foreach (var load in loads.ToList())
            {
                loads.Remove(load);
                BuildScene(load.name, load.additive);
                load.op.isDone = true;
            }
            var behaviours = Objects.ToList().Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in behaviours)
                if (!mb.started && mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed)
                {
                    mb.started = true;
                    mb.Call("Start");
                }
            foreach (var mb in behaviours)
                if (mb.started && mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed)
                    mb.Call("Update");
            foreach (var co in coroutines.ToList())
                if (!co.done)
                    Advance(co);
            coroutines.RemoveAll(c => c.done);
            Input.Clear();
            Time.time += Step;
        }

        internal static AsyncOperation LoadScene(string name, bool additive)
        {
            var op = new AsyncOperation();
            loads.Add((name, additive, op));
            return op;
        }

        /// <summary>Builds a registered scene now: every object's fields are linked before any Awake, as in the engine.</summary>
        public static void BuildScene(string name, bool additive)
        {
            if (!scenes.TryGetValue(name, out var roots))
            {
                Report(null, "LoadLevel", new InvalidOperationException("No scene registered as " + name));
                return;
            }
            if (!additive)
            {
                foreach (var go in Objects.ToList())
                    if (!go.destroyed && go.transform.parent == null && !go.keep)
                        go.DestroyNow();
                Application.loadedLevelName = name;
            }
            var made = new List<GameObject>();
            foreach (var t in roots)
            {
                var go = new GameObject(t.Name);
                go.SetActive(false);
                go.AddComponent(t);
                made.Add(go);
            }
            building++;
            sceneRoots = made.Select(go => go.components[1]).ToList();
            try
            {
                foreach (var c in sceneRoots)
                    Wire(c);
            }
            finally
            {
                sceneRoots = null;
                building--;
            }
            foreach (var go in made)
                go.SetActive(true);
        }

        /// <summary>Gives each empty serialized field of a new scene or prefab component a blank object.</summary>
        internal static void Wire(Component c)
        {
            if (building == 0)
                return;
            foreach (var pair in parts)
                if (pair.Key.IsInstanceOfType(c))
                    foreach (var t in pair.Value)
                        if (c.gameObject.GetComponent(t) == null)
                            c.gameObject.AddComponent(t);
            int depth = 0;
            for (var t = c.transform; t != null && t.placeholder; t = t.parent)
                depth++;
            if (depth > 6)
                return;
            for (var type = c.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null)
                        continue;
                    var ft = f.FieldType;
                    if (!typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract)
                        continue;
                    if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft))
                    {
                        f.SetValue(c, Activator.CreateInstance(ft, true));
                        continue;
                    }
                    var root = sceneRoots?.FirstOrDefault(r => r != c && ft.IsInstanceOfType(r));
                    if (root != null)
                    {
                        f.SetValue(c, root);
                        continue;
                    }
                    var go = new GameObject(f.Name);
                    go.transform.placeholder = true;
                    go.transform.parent = c.transform;
                    if (inactive.Contains((type, f.Name)))
                        go.SetActive(false);
                    if (fieldParts.TryGetValue((type, f.Name), out var companions))
                        foreach (var t in companions)
                            go.AddComponent(t);
                    if (fieldChildren.TryGetValue((type, f.Name), out var children))
                        for (int i = 0; i < children.Item1; i++)
                            new GameObject(i.ToString(), children.Item2).transform.parent = go.transform;
                    f.SetValue(c, ft == typeof(GameObject) ? go : ft == typeof(Transform) ? go.transform : (object)go.AddComponent(ft));
                }
            foreach (var pair in links)
                if (pair.Key.IsInstanceOfType(c))
                    pair.Value(c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, methodName = methodName };
            if (!owner.gameObject.activeInHierarchy || routine == null)
            {
                co.done = true;
                return co;
            }
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case Coroutine inner when !inner.done:
                case AsyncOperation op when !op.isDone:
                case WWW www when !www.isDone:
                    return;
                case WaitForSeconds _ when Time.time < co.resumeAt:
                    return;
            }
            co.waitingFor = null;
            while (co.stack.Count > 0)
            {
                var routine = co.stack.Peek();
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Report(co.owner, "coroutine", e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                var current = routine.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingFor = current;
                if (current is WaitForSeconds wait)
                    co.resumeAt = Time.time + wait.seconds;
                return;
            }
            co.done = true;
        }

        internal static void StopCoroutines(Component owner, string methodName = null)
        {
            foreach (var co in coroutines)
                if (co.owner == (object)owner && (methodName == null || co.methodName == methodName))
                    co.done = true;
        }

        internal static void Quit()
        {
            foreach (var mb in Objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
                mb.Call("OnApplicationQuit");
            HasQuit = true;
        }

        internal static void Report(Object source, string where, Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine("{0}.{1}: {2}", source == (object)null ? "Engine" : source.GetType().Name, where, e);
        }
    }
}
