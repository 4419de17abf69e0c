// The start's engine part: the first scene, frames until the screen settles, and typed lines.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Veltafen.Client.HandTalk.Managers;

namespace HandTalk.Host
{
    public class Player
    {
        /// <summary>Registers the scenes and creates the first scene's objects, then runs until it settles.</summary>
        public void Boot()
        {
            // Reset runs before the registrations and the scene build, and Registry.Register must
            // come before BuildScene because "Main" is one of the scene names it registers.
            Engine.Reset();
            Registry.Register();
            Engine.BuildScene("Main", false);
            Settle();
        }

        /// <summary>Runs frames until the queued jobs, loads and the loading overlay are done; an overlay
        /// that stays up with nothing under way (left up by an error) is waited for 20 game seconds.</summary>
        public void Settle()
        {
            // The stopwatch caps the loop at 60 real seconds even if work never ends; the
            // 20-second overlay limit below is counted in game steps instead.
            var clock = Stopwatch.StartNew();
            int idle = 0, overlayOnly = 0;
            while (!Engine.HasQuit && clock.Elapsed < TimeSpan.FromSeconds(60))
            {
                Engine.Frame();
                bool working = Engine.Pending > 0 || !JobMng.IsDone();
                bool overlay = SceneMng.Instance != null && SceneMng.Instance.IsLoading;
                // overlayOnly counts the frames in a row where the overlay is up and nothing is
                // working; any frame with work, or with no overlay, sets it back to 0.
                overlayOnly = working || !overlay ? 0 : overlayOnly + 1;
                // As an example, with a step of 0.05 a lone overlay keeps the loop going for 400
                // frames. After that, or once all is quiet, ten quiet frames in a row end the
                // loop, so work queued a frame after other work finished still counts.
                if (working || (overlay && overlayOnly * Engine.Step < 20))
                {
                    idle = 0;
                    System.Threading.Thread.Sleep(1);
                }
                else if (++idle >= 10)
                    break;
            }
        }

        /// <summary>Runs frames for the given game time.</summary>
        public void Wait(float seconds)
        {
            // Game time is summed one Engine.Step per frame, so a wait of 1 with a step of 0.25
            // runs four frames.
            for (float t = 0; t < seconds && !Engine.HasQuit; t += Engine.Step)
                Engine.Frame();
            // Work started during the wait is run to an end before returning.
            Settle();
        }

        /// <summary>One typed line: `show`, `wait N`, `key Escape`, `tap PATH x,y`, `path = value`, or a method path with optional (args).</summary>
        public string Do(string line)
        {
            // Lines that succeed without output (key, tap, assignment, call) return this empty
            // string.
            string result = string.Empty;
            try
            {
                // `show` returns at once, without the Settle at the end.
                if (line == "show")
                    return Show();
                // The pattern accepts digits and dots only, so `wait 1.2.3` matches but
                // float.Parse throws, and the catch turns that into a "! " line. The invariant
                // culture makes "." the decimal point.
                var wait = Regex.Match(line, @"^wait\s+([\d.]+)$");
                if (wait.Success)
                {
                    Wait(float.Parse(wait.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture));
                    return result;
                }
                // The point must be one token with no spaces. `tap Lobby 1,2` matches, but `tap
                // Lobby 1, 2` fails here and again at the call pattern, so it comes back as "? "
                // plus the line.
                var tap = Regex.Match(line, @"^tap\s+([\w.]+)\s+(\S+)$");
                // The `key ` prefix is tested before tap. Enum.Parse is case-sensitive, so an
                // unknown key name throws and is reported as "! ".
                if (line.StartsWith("key "))
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), line.Substring(4).Trim()));
                else if (tap.Success)
                    Tap(tap.Groups[1].Value, (Vector3)Convert(tap.Groups[2].Value, typeof(Vector3)));
                else
                {
                    // Assignment is tried before the call pattern because `a.b = 3` would not
                    // match that pattern. The value is the rest of the line.
                    var set = Regex.Match(line, @"^([\w.]+)\s*=\s*(.*)$");
                    if (set.Success)
                        Assign(set.Groups[1].Value, set.Groups[2].Value);
                    else
                    {
                        // Group 2 matches only when parentheses are present, so `f` passes null
                        // and `f()` passes an empty string. Invoke turns both into zero arguments.
                        var call = Regex.Match(line, @"^([\w.]+)\s*(?:\((.*)\))?$");
                        if (!call.Success)
                            return "? " + line;
                        Invoke(call.Groups[1].Value, call.Groups[2].Success ? call.Groups[2].Value : null);
                    }
                }
            }
            catch (Exception e)
            {
                // Reflection wraps what an invoked method or property throws in
                // TargetInvocationException, so the inner message is the one shown.
                result = "! " + (e is TargetInvocationException t ? t.InnerException : e).Message;
            }
            // Settle also runs after a failed command, so the next line sees the screen after any
            // loads or coroutines the command started.
            Settle();
            return result;
        }

        /// <summary>The texts of the active labels, each behind the path of its object.</summary>
        public string Show()
        {
            var text = new StringBuilder();
            // Objects are listed in AllObjects order, one line per non-empty label, so an object
            // with two labels gives two lines.
            foreach (var go in Engine.AllObjects.Where(o => o.activeInHierarchy))
                foreach (var label in go.GetComponents<UILabel>())
                    if (!string.IsNullOrEmpty(label.text))
                        text.AppendLine(PathOf(go.transform) + ": " + label.text.Replace("\n", " / "));
            // TrimEnd drops the final line break. With no labels the result is an empty string.
            return text.ToString().TrimEnd();
        }

        /// <summary>Object names from the root; a child whose name repeats among its siblings is shown by its index.</summary>
        static string PathOf(Transform t)
        {
            if (t.parent == null)
                return t.gameObject.name;
            // Two children named "Item" at positions 0 and 2 under "Grid" come out as "Grid/0" and
            // "Grid/2", while a unique "Title" keeps its name. These are the child indexes that
            // Member reads for numeric parts.
            var siblings = t.parent.Cast<Transform>().ToList();
            bool repeats = siblings.Count(s => s.gameObject.name == t.gameObject.name) > 1;
            return PathOf(t.parent) + "/" + (repeats ? siblings.IndexOf(t).ToString() : t.gameObject.name);
        }

        /// <summary>The live object that a dotted path names: a component type or object name, then members.</summary>
        public object Resolve(string[] parts, int count)
        {
            // Only the first count parts are walked, so Assign and Invoke pass one less and keep
            // the last part as the member name. For `A.B.C`, if B yields null the message is
            // "nothing at A.B".
            object current = Find(parts[0]);
            for (int i = 1; i < count; i++)
            {
                if (current == null)
                    throw new InvalidOperationException("nothing at " + string.Join(".", parts.Take(i)));
                current = Member(current, parts[i]);
            }
            if (current == null)
                throw new InvalidOperationException("nothing at " + string.Join(".", parts.Take(count)));
            return current;
        }

        static object Find(string name)
        {
            var live = Engine.AllObjects.Where(o => o.activeInHierarchy).ToList();
            // Component type names across all active objects are tried before any object name, and
            // the first match in AllObjects order wins. Only the short type name is compared, so
            // several classes named Controller all answer to "Controller".
            return (object)live.SelectMany(o => o.GetComponents<Component>()).FirstOrDefault(c => c.GetType().Name == name)
                ?? live.FirstOrDefault(o => o.name == name);
        }

        static object Member(object target, string name)
        {
            var type = target.GetType();
            // The lookup order is: a number as a child index, then a public instance field, then a
            // property, then, on a GameObject only, a component by type name or a child by name.
            if (int.TryParse(name, out int index))
                return (target as GameObject ?? ((Component)target).gameObject).transform.GetChild(index).gameObject;
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (field != null)
                return field.GetValue(target);
            var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (property != null)
                return property.GetValue(target);
            if (target is GameObject go)
                return go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == name)
                    ?? (object)go.transform.Find(name)?.gameObject;
            throw new MissingMemberException(type.Name, name);
        }

        /// <summary>A tap at a point in an object's local space, over its collider: an object on the UI layer is what
        /// the UI camera hovers, any other is hit by the main camera's ray. The button goes down on one frame, up on the next.</summary>
        void Tap(string path, Vector3 local)
        {
            // The path must end at a GameObject or Component, or the cast throws.
            var parts = path.Split('.');
            var target = Resolve(parts, parts.Length);
            var go = target as GameObject ?? ((Component)target).gameObject;
            UICamera.hoveredObject = go.layer == Registry.UILayer ? go : null;
            // The offset is added to the world position without rotation or scale. An object at
            // (10,0,0) tapped at 1,2 is hit at (11,2,0).
            Input.Tap(go.GetComponent<Collider>(), go.transform.position + local);
            Engine.Frame();
            Engine.Frame();
            // The hover is cleared so later frames do not see the tapped object as hovered.
            UICamera.hoveredObject = null;
        }

        /// <summary>
        /// The value is converted to the member's own type, so `X.enabled = true` goes through
        /// ChangeType to bool. A public field is preferred over a property of the same name.
        /// </summary>
        void Assign(string path, string value)
        {
            var parts = path.Split('.');
            var target = Resolve(parts, parts.Length - 1);
            var name = parts[parts.Length - 1];
            var field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (field != null)
                field.SetValue(target, Convert(value, field.FieldType));
            else
            {
                var property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public)
                    ?? throw new MissingMemberException(target.GetType().Name, name);
                property.SetValue(target, Convert(value, property.PropertyType));
            }
        }

        void Invoke(string path, string args)
        {
            var parts = path.Split('.');
            var target = Resolve(parts, parts.Length - 1);
            // Empty pieces are dropped, so `f()` and `f(,)` both give no arguments, and a string
            // argument cannot hold a comma.
            var given = args == null ? new string[0] : args.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray();
            // The overload chosen is the one whose parameter count is nearest the number of given
            // arguments. For `F(1)` with F() and F(a,b), both are one away and the first that
            // GetMethods returns wins.
            var method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => m.Name == parts[parts.Length - 1])
                .OrderBy(m => Math.Abs(m.GetParameters().Length - given.Length)).FirstOrDefault()
                ?? throw new MissingMethodException(target.GetType().Name, parts[parts.Length - 1]);
            var ps = method.GetParameters();
            var values = new object[ps.Length];
            // Given arguments beyond the parameter count are ignored. Each missing parameter gets
            // the target itself if its type accepts it, otherwise its default value, a zeroed
            // struct, or null.
            for (int i = 0; i < ps.Length; i++)
                values[i] = i < given.Length ? Convert(given[i], ps[i].ParameterType)
                    : ps[i].ParameterType.IsInstanceOfType(target) ? target
                    : ps[i].HasDefaultValue ? ps[i].DefaultValue
                    : ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
            var returned = method.Invoke(target, values);
            // A coroutine is started on the target if it is a MonoBehaviour, otherwise on the
            // first MonoBehaviour found in AllObjects. The Settle in Do then runs it.
            if (returned is IEnumerator routine)
                ((target as MonoBehaviour) ?? Engine.AllObjects.SelectMany(o => o.GetComponents<MonoBehaviour>()).First()).StartCoroutine(routine);
        }

        /// <summary>
        /// The tests run in order: string, enum, Vector3, nullable, then ChangeType. Thus "(1,2)"
        /// becomes (1,2,0), a single number makes the index throw, and "null" counts only for
        /// Nullable types.
        /// </summary>
        static object Convert(string value, Type type)
        {
            if (type == typeof(string))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(Vector3))
            {
                var xyz = value.Trim('(', ')', ' ').Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                return new Vector3(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0);
            }
            var inner = Nullable.GetUnderlyingType(type);
            if (inner != null)
                return value == "null" ? null : Convert(value, inner);
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
