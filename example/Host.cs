/*
 * Drives the game from text commands. Start resets the engine, registers the scene builders, makes
 * the assets and loads scene 0. Command then maps each line to simulated touches, presses or
 * clicks, or to a screen dump, and most commands advance frames so their effect shows in the next
 * dump. Buttons and toggles are found by name among the objects Visible returns, and their actions
 * run through Engine.Queue. Screen lists texts, toggles and buttons, plus the ball and pocket in
 * screen pixels when a ball and main camera exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Starts the game at the boot scene and turns typed commands into a player's touches and presses.
/// </summary>
public static class Host
{
    public static void Start()
    {
        // Scene builders and assets must be ready before scene 0 loads, because Boot reads
        // Assets.PrivacyElement and Assets.LevelsManagerPrefab; one frame then lets the boot scene
        // start.
        Engine.Reset();
        Scenes.Register();
        Assets.Make();
        SceneManager.LoadScene(0);
        Engine.Frames(1);
    }

    /// <summary>Runs one command line; false once the player quits.</summary>
    public static bool Command(string line)
    {
        // Runs of spaces are dropped, so "click  Play 2" gives three words; a blank line does
        // nothing and keeps the loop going.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        switch (words[0])
        {
            case "wait":
                Engine.Frames(Number(words[1]));
                break;
            case "click":
                Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                break;
            case "drag":
                Drag(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4])));
                break;
            case "back":
                Input.PressCancel();
                Engine.Frame();
                break;
            case "pause":
            case "resume":
                // Both words share a case; the flag is true only for "pause".
                Engine.Queue(() => Engine.Pause(words[0] == "pause"));
                Engine.Frame();
                break;
            case "screen":
                Console.Write(Screen());
                break;
            case "quit":
                // Returning false ends Program's read loop.
                PlayerPrefs.Save();
                return false;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }

    /// <summary>
    /// Invariant culture makes "1.5" parse the same under every locale.
    /// </summary>
    static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    static void Click(string name, int n)
    {
        // Matches come in hierarchy order and n picks the nth, e.g. n = 2 skips the first; an n of
        // 0 or less gives the first, since Skip treats a negative count as zero.
        Selectable target = Visible().Select(go => go.GetComponent<Selectable>())
            .Where(s => s != null && s.name == name && s.IsInteractable() && (s is Button || s is Toggle)).Skip(n - 1).FirstOrDefault();
        if (target == null)
        {
            Console.WriteLine("no button " + name);
            return;
        }
        Engine.Queue(() =>
        {
            // A toggle is flipped rather than clicked; setting isOn to a new value raises its
            // onValueChanged.
            if (target is Button button) button.onClick.Invoke();
            else ((Toggle)target).isOn = !((Toggle)target).isOn;
        });
        Engine.Frame();
    }

    /// <summary>One finger down at from, moved to to over a few frames, then lifted.</summary>
    static void Drag(Vector2 from, Vector2 to)
    {
        Input.SetTouch(from, TouchPhase.Began);
        Engine.Frame();
        // Ten moved steps at fractions 0.1 to 1.0, e.g. from (0, 0) to (100, 0) gives x = 10, 20,
        // ..., 100; with Began and Ended the drag takes 12 frames.
        for (int i = 1; i <= 10; i++)
        {
            Input.SetTouch(Vector2.Lerp(from, to, i / 10f), TouchPhase.Moved);
            Engine.Frame();
        }
        Input.SetTouch(to, TouchPhase.Ended);
        Engine.Frame();
    }

    /// <summary>Active objects in hierarchy order, leaving out what a faded-out window holds.</summary>
    static List<GameObject> Visible()
    {
        List<GameObject> result = new List<GameObject>();
        foreach (Transform root in Engine.Active<Transform>().Where(t => t.parent == null)) Collect(root, result);
        return result;
    }

    static void Collect(Transform t, List<GameObject> result)
    {
        if (!t.gameObject.activeInHierarchy) return;
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        // Only an alpha of exactly 0 hides a subtree; a half-faded window still counts.
        if (group != null && group.alpha == 0) return;
        result.Add(t.gameObject);
        for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), result);
    }

    /// <summary>What the screen shows: texts, buttons, toggles and, in a level, the ball and the pocket.</summary>
    public static string Screen()
    {
        StringBuilder s = new StringBuilder("--- screen\n");
        foreach (GameObject go in Visible())
        {
            Text text = go.GetComponent<Text>();
            Toggle toggle = go.GetComponent<Toggle>();
            if (text != null) s.Append("text " + go.name + ": " + text.text.Replace("\n", " / ") + "\n");
            if (toggle != null) s.Append("toggle " + go.name + ": " + (toggle.isOn ? "on" : "off") + "\n");
            if (go.GetComponent<Button>() != null) s.Append("button " + go.name + "\n");
        }
        Ball ball = UnityEngine.Object.FindObjectOfType<Ball>();
        Camera camera = Camera.main;
        if (ball != null && camera != null)
        {
            s.Append("ball: " + Pixels(camera, ball.transform.position) + " " + ball.State + "\n");
            Pocket pocket = UnityEngine.Object.FindObjectOfType<Pocket>();
            if (pocket != null) s.Append("pocket: " + Pixels(camera, pocket.transform.position) + "\n");
        }
        return s.Append("---\n").ToString();
    }

    static string Pixels(Camera camera, Vector3 position)
    {
        // Screen x and y are rounded to whole pixels and depth is dropped.
        Vector3 p = camera.WorldToScreenPoint(position);
        return "(" + Mathf.RoundToInt(p.x) + ", " + Mathf.RoundToInt(p.y) + ")";
    }
}
