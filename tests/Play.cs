using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example host does, as a fresh program each time (statics reset, progress
/// kept in memory), and plays it with the host's commands.
/// </summary>
public static class Play
{
    static StringWriter output = new StringWriter();

    /// <summary>A launch of the program; keepProgress keeps the saved PlayerPrefs of the last one.</summary>
    public static void Launch(bool keepProgress = false, string remoteConfig = null)
    {
        PlayerPrefs.FilePath = null;
        if (!keepProgress) PlayerPrefs.DeleteAll();
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        if (remoteConfig != null)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, remoteConfig);
            Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", file);
        }
        ResetStatics(typeof(Ball).Assembly, t => true);
        ResetStatics(typeof(UnityEngine.Object).Assembly, t => t.Namespace == null || !t.Namespace.StartsWith("UnityEngine"));
        output = new StringWriter();
        Console.SetOut(output);
        Host.Start();
    }

    static readonly Dictionary<FieldInfo, object> initial = new Dictionary<FieldInfo, object>();

    /// <summary>Static fields back to their values at the first launch; collections new and empty.</summary>
    static void ResetStatics(Assembly assembly, Func<Type, bool> which)
    {
        foreach (Type type in assembly.GetTypes().Where(t => which(t) && !t.IsGenericTypeDefinition && !t.Name.StartsWith("<")))
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsLiteral) continue;
                if (!initial.ContainsKey(f)) initial[f] = f.GetValue(null);
                object value = initial[f];
                f.SetValue(null, value is ICollection && !(value is Array) ? Activator.CreateInstance(value.GetType()) : value);
            }
        }
    }

    /// <summary>Runs the host's commands; returns what the game printed meanwhile.</summary>
    public static string Do(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands) Host.Command(command);
        return output.ToString().Substring(start);
    }

    public static string Screen() { return Do("screen"); }

    /// <summary>Launch, accept the consent and wait for the menu.</summary>
    public static void ToMenu(bool keepProgress = false, string remoteConfig = null)
    {
        Launch(keepProgress, remoteConfig);
        Do("click Accept", "wait 4");
        Assert.Equal(1, Engine.LoadedScene);
    }

    /// <summary>From a fresh launch into the level scene, until the ball rests at the sublevel start.</summary>
    public static Ball ToLevel(int level = 0, string remoteConfig = null)
    {
        Launch(false, remoteConfig);
        ToLevelScene(level);
        WaitFor(() => Ball.ActiveBall != null && Ball.ActiveBall.State == Ball.BallState.idle, 40);
        Do("wait 0.5");
        return Ball.ActiveBall;
    }

    /// <summary>After a launch: the saved level, tutorial done, accept, then Play; returns what was printed.</summary>
    public static string ToLevelScene(int level)
    {
        PlayerPrefs.SetInt("CurrentLevel", level);
        PlayerPrefs.SetInt("TutorComplete", 1);
        return Do("click Accept", "wait 4", "click Play", "wait 0.05");
    }

    public static void WaitFor(Func<bool> condition, float seconds)
    {
        for (int i = 0; i < seconds * 60 && !condition(); i++) Engine.Frame();
        Assert.True(condition(), "waited " + seconds + " s");
    }

    /// <summary>Whether an object of that name is active in the scene.</summary>
    public static bool Shown(string name)
    {
        return Engine.Active<Transform>().Any(t => t.name == name);
    }

    public static Vector2 BallOnScreen()
    {
        return Camera.main.WorldToScreenPoint(Ball.ActiveBall.transform.position);
    }

    /// <summary>A drag from the ball, dy pixels down (negative: up) and dx to the side: the ball flies the other way.</summary>
    public static string Strike(float dx, float dy)
    {
        Vector2 ball = BallOnScreen();
        return Do(FormattableString.Invariant($"drag {ball.x} {ball.y} {ball.x + dx} {ball.y - dy}"));
    }
}
