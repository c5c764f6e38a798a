// The start's console: each line acts on the scene by path ("Canvas/Login/Email"; a number picks
// the child at that index, any other segment a child by name, else the child showing that text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Turns one console line into tokens, dispatches on the first word, and acts on the scene. Quit,
/// wait, key, show, clipboard and help are handled directly. Every other accepted command first
/// resolves a GameObject through Find and refuses a missing or hidden target, then drives the
/// current EventSystem with clicks, pointer enter and exit, scrolling or dragging. Any exception
/// raised while a command runs, including Num's argument errors, comes back as an "error: ..."
/// string and is not rethrown, so one bad line never stops the caller's loop.
/// </summary>
public static class ConsoleCommands
{
    public const string Help = "commands: type <path> <text...> | click <path> | rclick <path> | enter <path> | exit <path> [<toward path>]"
        + " | scroll <path> <delta> | drag <path> <dx> <dy> | key <KeyCode> [ctrl] [shift] | show [<path>] | clipboard | wait <seconds> | quit";

    /// <summary>
    /// Only these commands reach the path lookup; any name not handled by the first switch and
    /// absent here is reported as unknown, with Help appended.
    /// </summary>
    static readonly string[] PathCommands = { "type", "click", "rclick", "enter", "exit", "scroll", "drag" };

    /// <summary>
    /// Quit sets this before calling Player.Quit; Program checks it after each line has run and
    /// printed, and returns 0 when it is set.
    /// </summary>
    public static bool QuitRequested { get; set; }

    // Runs one line; returns what it prints (empty when nothing), errors as "error: ...".
    public static string Run(string line)
    {
        // The start offsets in at let the type command take the raw rest of the line, not the
        // re-joined tokens.
        var t = Split(line, out var at);
        if (t.Count == 0) return "";
        // Only the command word is case-insensitive; paths and text arguments keep their case.
        string cmd = t[0].ToLowerInvariant();
        try
        {
            switch (cmd)
            {
                case "quit":
                    QuitRequested = true;
                    Player.Quit();
                    return "";
                case "wait":
                    Player.RunFor(Num(t, 1));
                    return "";
                case "key":
                    // KeyCode names parse without regard to case, but the modifier words after the
                    // key must be exactly "ctrl" or "shift"; any other words there are ignored.
                    if (t.Count < 2 || !Enum.TryParse(t[1], true, out KeyCode key)) return "error: unknown key " + (t.Count > 1 ? t[1] : "");
                    Input.SimulateKey(key, t.Skip(2).Contains("ctrl"), t.Skip(2).Contains("shift"));
                    return "";
                case "show":
                    return Show(t.Count > 1 ? t[1] : null);
                case "clipboard":
                    return GUIUtility.systemCopyBuffer ?? "";
                case "help":
                    return Help;
            }
            if (!PathCommands.Contains(cmd)) return "error: unknown command " + t[0] + " (" + Help + ")";
            if (t.Count < 2) return "error: " + cmd + " needs a path";
            var go = Find(t[1]);
            if (go == null) return "error: no object at " + t[1];
            // Exit is exempt from this check, so the pointer can still leave an object that has
            // just been hidden.
            if (cmd != "exit" && !go.activeInHierarchy) return "error: " + t[1] + " is not shown";
            var es = EventSystem.current;
            switch (cmd)
            {
                case "type":
                    var field = go.GetComponent<TMP_InputField>();
                    if (field == null) return "error: no input field at " + t[1];
                    es.Click(go);
                    // One text token is used as it stands, without its quotes; with more than one,
                    // the line is copied verbatim from the third token's start, so `type X a  b`
                    // keeps the double space and any quotes. With no text the field is cleared.
                    field.text = t.Count == 3 ? t[2] : t.Count > 3 ? line.Substring(at[2]) : "";
                    break;
                case "click":
                    es.Click(go);
                    break;
                case "rclick":
                    es.PointerEnter(go);
                    // The pointer enters the object before the right-button click is sent, and the
                    // simulated press of mouse button 1 comes last.
                    es.Click(go, PointerEventData.InputButton.Right);
                    Input.SimulateMouseDown(1);
                    break;
                case "enter":
                    es.PointerEnter(go);
                    break;
                case "exit":
                    var toward = t.Count > 2 ? Find(t[2]) : null;
                    // The optional second path must resolve when given; without it, null is passed
                    // as the object being moved toward.
                    if (t.Count > 2 && toward == null) return "error: no object at " + t[2];
                    es.PointerExit(toward);
                    break;
                case "scroll":
                    es.Scroll(go, Num(t, 2));
                    break;
                case "drag":
                    es.Drag(go, new Vector2(Num(t, 2), Num(t, 3)));
                    break;
            }
            return "";
        }
        catch (Exception e)
        {
            // The inner exception's message is preferred, so a wrapped failure reports its cause,
            // not the wrapper.
            return "error: " + (e.InnerException ?? e).Message;
        }
    }

    /// <summary>
    /// Reads argument i as an invariant-culture float, so "0.5" parses whatever the system locale;
    /// a missing or non-numeric argument throws, and Run reports the argument's index.
    /// </summary>
    static float Num(List<string> t, int i)
    {
        if (t.Count <= i || !float.TryParse(t[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            throw new ArgumentException("expected a number as argument " + i);
        return f;
    }

    // Splits on spaces; "double quotes" keep spaces. at[i] is where token i starts in the line.
    static List<string> Split(string line, out List<int> at)
    {
        var tokens = new List<string>();
        at = new List<int>();
        int i = 0;
        while (i < line.Length)
        {
            // Runs of whitespace between tokens are skipped, and each token's offset is recorded
            // at its first non-space character.
            if (char.IsWhiteSpace(line[i])) { i++; continue; }
            at.Add(i);
            var sb = new StringBuilder();
            bool quoted = false;
            // A quote toggles quoting and is dropped, and spaces inside quotes stay in the token:
            // a"b c"d gives the single token "ab cd". An unclosed quote runs to the end of the
            // line, and "" gives an empty token.
            for (; i < line.Length && (quoted || !char.IsWhiteSpace(line[i])); i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else sb.Append(line[i]);
            }
            tokens.Add(sb.ToString());
        }
        return tokens;
    }

    /// <summary>
    /// Passing true includes inactive objects, so a path can reach hidden panels. The order of the
    /// roots, which index segments use at the top level, is whatever FindObjectsOfType returns.
    /// </summary>
    static IEnumerable<GameObject> Roots() => Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null);

    /// <summary>
    /// Each segment picks among the children of the current transform, or among the scene roots for
    /// the first segment. A numeric segment is an index and fails when it is out of range, so an
    /// object whose name is all digits can only be reached by position. Otherwise an exact name
    /// match wins over a child whose subtree shows that exact text. Outer slashes are ignored, and
    /// any unmatched segment returns null.
    /// </summary>
    public static GameObject Find(string path)
    {
        Transform cur = null;
        foreach (var seg in path.Trim('/').Split('/'))
        {
            Transform next = null;
            var kids = cur == null ? Roots().Select(g => g.transform).ToList() : cur.Cast<Transform>().ToList();
            if (int.TryParse(seg, out int n)) next = n >= 0 && n < kids.Count ? kids[n] : null;
            else next = kids.FirstOrDefault(k => k.name == seg) ?? kids.FirstOrDefault(k => Shows(k, seg));
            if (next == null) return null;
            cur = next;
        }
        return cur == null ? null : cur.gameObject;
    }

    static bool Shows(Transform t, string text)
    {
        var x = t.GetComponent<TMP_Text>();
        // && binds tighter than ||, so this is true when the object's own TMP_Text matches or any
        // descendant's does, searched depth-first.
        return x != null && x.text == text || t.Cast<Transform>().Any(c => Shows(c, text));
    }

    // The active objects under path (or every root), indented, with texts, inputs and images.
    static string Show(string path)
    {
        var sb = new StringBuilder();
        // Without a path, every root is passed to Dump, which skips the inactive ones. With a
        // path, the object is printed even when hidden, and it is marked first.
        if (path == null)
        {
            foreach (var r in Roots()) Dump(r, 0, sb);
        }
        else
        {
            var go = Find(path);
            if (go == null) return "error: no object at " + path;
            if (!go.activeInHierarchy) sb.Append("(inactive) ");
            Dump(go, 0, sb, true);
        }
        return sb.ToString().TrimEnd('\n');
    }

    static void Dump(GameObject go, int depth, StringBuilder sb, bool force = false)
    {
        // Only activeSelf is checked, because children of a skipped object are never visited.
        // Force prints the requested root itself, but its inactive children are still skipped.
        if (!go.activeSelf && !force) return;
        sb.Append(' ', depth * 2).Append(go.name);
        var input = go.GetComponent<TMP_InputField>();
        var text = go.GetComponent<TMP_Text>();
        var img = go.GetComponent<Image>();
        if (input != null) sb.Append(" [input \"").Append(input.text).Append("\"]");
        else if (text != null && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
        if (img != null && img.sprite != null)
            sb.Append(" [image ").Append(img.sprite.name).Append(img.sprite.name.Length > 0 ? " " : "").Append(img.sprite.rect.width).Append('x').Append(img.sprite.rect.height).Append(']');
        sb.Append('\n');
        if (input != null) return;
        foreach (Transform c in go.transform) Dump(c.gameObject, depth + 1, sb);
    }
}
