// Stand-in for the Unity engine, not the engine itself: only what the scripts in src/ call, the
// lifecycle as the engine calls it, and the host's loop (Engine), so the scripts run without Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

public class Object
{
    public string name;
    internal bool destroyed;

    public static void Destroy(Object obj)
    {
        Engine.Destroy(obj);
    }

    /// <summary>
    /// Moves the object into the scene that scene loads leave alone.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
        (target as GameObject ?? ((Component)target).gameObject).scene = new SceneManagement.Scene { name = "DontDestroyOnLoad" };
    }

    /// <summary>
    /// A destroyed object equals null, as in the engine.
    /// </summary>
    public static bool operator ==(Object a, Object b)
    {
        bool aNull = a is null || a.destroyed;
        bool bNull = b is null || b.destroyed;
        return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => ReferenceEquals(this, other);

    public override int GetHashCode() => base.GetHashCode();
}

public class Component : Object
{
    internal bool awoken, enabled, started;

    public GameObject gameObject { get; internal set; }
}

public class MonoBehaviour : Component
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        return Engine.StartCoroutine(this, routine);
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        Engine.objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;

    public SceneManagement.Scene scene { get; internal set; }

    public static GameObject Find(string name)
    {
        return Engine.objects.Find(o => o.activeSelf && o.name == name);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        if (activeSelf) Engine.Enable(component);
        return component;
    }

    public T GetComponent<T>()
    {
        return components.OfType<T>().FirstOrDefault();
    }

    public void SetActive(bool value)
    {
        if (value == activeSelf) return;
        activeSelf = value;
        foreach (Component component in components.ToList())
        {
            if (value) Engine.Enable(component);
            else Engine.Disable(component);
        }
    }
}

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal int startFrame;
}

public abstract class YieldInstruction
{
    internal abstract bool keepWaiting { get; }
}

/// <summary>
/// Counts the loop's unscaled clock, which runs on while Time.timeScale is 0.
/// </summary>
public sealed class WaitForSecondsRealtime(float seconds) : YieldInstruction
{
    private readonly float until = Time.unscaledTime + seconds;

    internal override bool keepWaiting => Time.unscaledTime < until;
}

public class AsyncOperation
{
    internal int doneFrame;

    public bool isDone => Engine.frame >= doneFrame;
}

public static class Time
{
    public static float timeScale { get; set; } = 1;
    public static float unscaledTime { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);

    public static void LogError(object message) => Console.WriteLine("Error: " + message);

    public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message);
}

/// <summary>
/// The host's part, not a Unity API: runs frames on a game clock at a fixed step, calls the
/// scripts' lifecycle methods by name, and resets the engine for a new run.
/// </summary>
public static class Engine
{
    public const float Step = 1f / 60;

    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static int frame;
    private static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static readonly LoopContext context = new LoopContext();

    /// <summary>
    /// Destroys every object and starts the clocks and the services anew.
    /// </summary>
    public static void Reset()
    {
        objects.ToList().ForEach(Destroy);
        coroutines.Clear();
        frame = 0;
        Time.timeScale = 1;
        Time.unscaledTime = 0;
        Unity.Services.Core.UnityServices.initialized = false;
        Unity.Services.Authentication.AuthenticationService.instance = new Unity.Services.Authentication.AuthenticationService();
    }

    /// <summary>
    /// Runs the frames of a span of game clock: Start, then Update, then the coroutines.
    /// </summary>
    public static void Run(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / Step); i++)
        {
            frame++;
            Time.unscaledTime += Step;
            List<Component> live = objects.Where(o => o.activeSelf).SelectMany(o => o.components).ToList();
            foreach (Component component in live.Where(c => c.enabled && !c.started))
            {
                component.started = true;
                Call(component, "Start");
            }
            foreach (Component component in live.Where(c => c.enabled && c.started))
            {
                Call(component, "Update");
            }
            coroutines.Where(c => c.startFrame < frame).ToList().ForEach(Advance);
        }
    }

    internal static void Enable(Component component)
    {
        if (!component.awoken && !component.destroyed)
        {
            component.awoken = true;
            Call(component, "Awake");
        }
        if (component.destroyed) return;
        component.enabled = true;
        Call(component, "OnEnable");
    }

    internal static void Disable(Component component)
    {
        if (!component.enabled) return;
        component.enabled = false;
        Call(component, "OnDisable");
    }

    internal static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject)
        {
            gameObject.components.ToList().ForEach(Destroy);
            objects.Remove(gameObject);
        }
        else if (obj is Component component)
        {
            Disable(component);
            component.gameObject.components.Remove(component);
        }
        obj.destroyed = true;
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        var coroutine = new Coroutine { owner = owner, routine = routine, startFrame = frame };
        coroutines.Add(coroutine);
        Advance(coroutine);
        return coroutine;
    }

    /// <summary>
    /// Steps a coroutine to its next yield unless what it yielded still waits; it stops with its owner.
    /// </summary>
    private static void Advance(Coroutine coroutine)
    {
        if (coroutine.routine.Current is YieldInstruction wait && wait.keepWaiting && !coroutine.owner.destroyed) return;
        bool more = false;
        try
        {
            more = !coroutine.owner.destroyed && coroutine.owner.gameObject.activeSelf && coroutine.routine.MoveNext();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        if (!more) coroutines.Remove(coroutine);
    }

    /// <summary>
    /// Calls a lifecycle method if the script has one; what it throws, now or later from an async
    /// void method, is logged and the loop goes on.
    /// </summary>
    private static void Call(Component component, string method)
    {
        MethodInfo info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (info == null) return;
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            info.Invoke(component, null);
        }
        catch (TargetInvocationException ex)
        {
            Debug.LogException(ex.InnerException);
        }
        context.RunPosted();
    }

    private sealed class LoopContext : SynchronizationContext
    {
        private readonly Queue<Action> posted = new Queue<Action>();

        public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue(() => callback(state));

        public void RunPosted()
        {
            while (posted.TryDequeue(out Action action))
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }
}
