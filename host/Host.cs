/*
 * Runs the game from text commands against the engine. Start fixes the culture, routes engine
 * logging through Log, resets the engine with the prefs file and seed, loads "Garage" and steps
 * one frame. Run then splits each line and dispatches it on its first word and argument count, to
 * helpers that step frames, hold keys, set the tilt, fake collisions and triggers, set component
 * members or call component methods by reflection. Find resolves object names and Parse converts
 * argument text; the ArgumentException, FormatException and IndexOutOfRangeException they raise
 * are printed by Run instead of ending the session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Does the host's part for the game's scripts: loads the scenes that Scenes builds, runs frames of
/// 1/60 s and turns typed lines into what a player and the physics engine do.
/// </summary>
public class Host
{
    /// <summary>
    /// Each simulated frame lasts 1/60 s, and wait turns seconds into a frame count with it.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    Action<string> print;
    /// <summary>
    /// Holds the messages containing "Exception" that have already been printed; it only grows, so
    /// each distinct message prints once per Host.
    /// </summary>
    HashSet<string> exceptionsShown = new HashSet<string>();

    public Host(Action<string> print)
    {
        this.print = print;
    }

    /// <summary>Loads PlayerPrefs from prefsFile and opens "Garage", as the device starts the game.</summary>
    public void Start(string prefsFile, int seed)
    {
        // Both the current and the default thread culture are fixed, so culture-dependent
        // formatting such as the "0.00" in Show gives the same text on every machine.
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        Engine.log = Log;
        Engine.Reset(prefsFile, seed);
        // The scene list and the builder are set before LoadScene asks for "Garage".
        Engine.scenes = new[] { "Garage", "Stadium" };
        Engine.buildScene = Scenes.Build;
        Engine.LoadScene("Garage");
        Engine.Frame(FrameTime);
    }

    public bool Quit { get { return Engine.quit; } }

    /// <summary>An exception that repeats every frame is printed once.</summary>
    void Log(string message)
    {
        // Only messages containing "Exception" are filtered: HashSet.Add returns false for a
        // repeat, so an identical second message is dropped, while other messages always print.
        if (message.Contains("Exception") && !exceptionsShown.Add(message))
            return;
        print(message);
    }

    public void Run(string line)
    {
        try
        {
            Do(line);
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
        {
            print(e.Message);
        }
    }

    void Do(string line)
    {
        // RemoveEmptyEntries keeps repeated spaces from making empty words; a blank line or one
        // starting with "#" does nothing.
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return;
        // The case key joins the command and its argument count, so "set Car maxSpeed 200" becomes
        // "set/3"; a known command with the wrong count falls to the default and prints the usage.
        switch (words[0] + "/" + (words.Length - 1))
        {
            case "wait/1":
                // Seconds become whole frames: 2 gives 120 frames, 0.01 rounds to 1, and zero or a
                // negative value gives none; the loop also stops as soon as the engine quits.
                for (int frames = Mathf.RoundToInt(Parse<float>(words[1]) / FrameTime); frames > 0 && !Engine.quit; frames--)
                    Engine.Frame(FrameTime);
                break;
            case "key/1":
                Engine.HoldKey(Parse<KeyCode>(words[1]));
                Engine.Frame(FrameTime);
                break;
            case "tilt/1":
                // Only the x axis is set and no frame runs, so the tilt takes effect from the next
                // wait or key.
                Input.acceleration = new Vector3(Parse<float>(words[1]), 0, 0);
                break;
            case "set/3":
                Set(Find(words[1]), words[2], words[3]);
                break;
            case "show/0":
                Show();
                break;
            case "quit/0":
                Application.Quit();
                break;
            case "collide/2":
                Collide(Find(words[1]), Find(words[2]), "OnCollisionEnter");
                break;
            case "part/2":
                Collide(Find(words[1]), Find(words[2]), "OnCollisionExit");
                break;
            case "trigger/2":
                // The zone receives the other object's Collider, which is null if that object has
                // none.
                Find(words[1]).SendMessage("OnTriggerEnter", Find(words[2]).GetComponent<Collider>());
                break;
            default:
                // tap takes any number of arguments, so it has no fixed case key.
                if (words[0] == "tap" && words.Length > 1)
                    Tap(words[1], words.Skip(2).ToArray());
                else
                    print("Commands: tap <Type>.<Method> [args], set <object> <field> <value>, key <KeyCode>, tilt <x>, wait <seconds>, show, collide <a> <b>, part <a> <b>, trigger <zone> <object>, quit");
                break;
        }
    }

    /// <summary>Calls a public handler on the scene's component of that type, as a GUI event binding does.</summary>
    void Tap(string handler, string[] args)
    {
        string[] parts = handler.Split('.');
        // The type is the text before the first dot and the method the text after the last dot;
        // the first MonoBehaviour whose class name matches is used.
        MonoBehaviour target = ((MonoBehaviour[])Object.FindObjectsOfType(typeof(MonoBehaviour))).FirstOrDefault(b => b.GetType().Name == parts[0]);
        // The method must be public and take exactly as many parameters as there are arguments;
        // the first such overload wins.
        MethodInfo method = target == null ? null : target.GetType().GetMethods().FirstOrDefault(m => m.Name == parts.Last() && m.GetParameters().Length == args.Length);
        if (method == null)
        {
            print("No handler " + handler + " in the scene");
            return;
        }
        try
        {
            // Arguments are parsed by parameter type before Invoke, so a parse error escapes this
            // catch and is printed by Run; only exceptions thrown inside the handler arrive
            // wrapped in TargetInvocationException.
            method.Invoke(target, method.GetParameters().Select((p, i) => Parse(args[i], p.ParameterType)).ToArray());
        }
        catch (TargetInvocationException e)
        {
            // Reporting through Log means a handler that fails the same way again and again is
            // printed once.
            Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " in " + handler);
        }
    }

    /// <summary>Sets a public field or property of one of the object's components, as a swipe or a drag does.</summary>
    void Set(GameObject target, string member, string value)
    {
        // Components are tried in order. The first one with a public field of that name wins, a
        // field beats a property on the same component, and a read-only property is passed over.
        foreach (Component c in target.GetComponents<Component>())
        {
            FieldInfo field = c.GetType().GetField(member);
            PropertyInfo property = c.GetType().GetProperty(member);
            if (field != null)
                field.SetValue(c, Parse(value, field.FieldType));
            else if (property != null && property.CanWrite)
                property.SetValue(c, Parse(value, property.PropertyType));
            else
                continue;
            return;
        }
        print("No member " + member + " on " + target.name);
    }

    /// <summary>The physics engine's report of a touch, to both bodies, computed from their positions and velocities.</summary>
    static void Collide(GameObject a, GameObject b, string message)
    {
        // Each body gets the contact seen from its own side, so the two normals and the two
        // relative velocities are opposite.
        a.SendMessage(message, Contact(a, b));
        b.SendMessage(message, Contact(b, a));
    }

    static Collision Contact(GameObject self, GameObject other)
    {
        // A body without a Rigidbody counts as still. Example: a at the origin moving at (10,0,0)
        // and a still b at (4,0,0) give a the point (2,0,0), the normal (-1,0,0) and the relative
        // velocity (10,0,0); b gets the normal (1,0,0) and (-10,0,0).
        Vector3 selfVelocity = self.rigidbody != null ? self.rigidbody.velocity : Vector3.zero;
        Vector3 otherVelocity = other.rigidbody != null ? other.rigidbody.velocity : Vector3.zero;
        ContactPoint contact = new ContactPoint
        {
            point = (self.transform.position + other.transform.position) / 2,
            normal = (self.transform.position - other.transform.position).normalized,
        };
        return new Collision { gameObject = other, contacts = new[] { contact }, relativeVelocity = selfVelocity - otherVelocity };
    }

    /// <summary>Prints each visible GUI control: shown itself and under shown controls only.</summary>
    void Show()
    {
        foreach (dfControl control in (dfControl[])Object.FindObjectsOfType(typeof(dfControl)))
        {
            bool visible = true;
            // Walks up to the root: a transform without a dfControl does not hide anything, but
            // any invisible dfControl above hides the control.
            for (Transform t = control.transform; t != null && visible; t = t.parent)
                visible = t.GetComponent<dfControl>() == null || t.GetComponent<dfControl>().IsVisible;
            if (!visible)
                continue;
            // Labels and buttons show their text, a progress bar its value to two places (0.5
            // prints "0.50"), a sprite its sprite name, and any other control nothing.
            string text = control is dfLabel ? ((dfLabel)control).Text
                : control is dfButton ? ((dfButton)control).Text
                : control is dfProgressBar ? ((dfProgressBar)control).Value.ToString("0.00")
                : control is dfSprite ? ((dfSprite)control).SpriteName : null;
            // Empty text adds no colon, and a disabled control gets " (disabled)" appended.
            print("  " + control.name + (string.IsNullOrEmpty(text) ? "" : ": " + text) + (control.IsEnabled ? "" : " (disabled)"));
        }
    }

    GameObject Find(string name)
    {
        GameObject found = GameObject.Find(name);
        // The ArgumentException ends the command, and Run prints this message.
        if (found == null)
            throw new ArgumentException("No object " + name + " in the scene");
        return found;
    }

    static T Parse<T>(string text) { return (T)Parse(text, typeof(T)); }

    static object Parse(string text, Type type)
    {
        // Enum values are given by name, such as "UpArrow" for a KeyCode.
        if (type.IsEnum)
            return Enum.Parse(type, text);
        if (type == typeof(Vector3))
        {
            // A Vector3 is written "x,y,z" with invariant decimal points, such as "0,1.5,-2".
            float[] v = text.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }
        // Other types use Convert.ChangeType with the invariant culture, so "0.5" reads the same
        // whatever CurrentCulture is.
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
