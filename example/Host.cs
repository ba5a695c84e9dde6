using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs the frames and turns the typed commands into the player's input. A command's input is
/// spread over the frames it takes (a swipe is three frames, a wait as many as its seconds).
/// </summary>
public class Host
{
    public const float FrameTime = 1 / 60f;
    public const string Usage = "commands: tap NAME, type NAME TEXT, swipe up|down, drag NAME DX, key KEY, wait SECONDS, show, quit";
    readonly Queue<Action> frames = new Queue<Action>();
    public TextWriter Output = Console.Out;
    public bool Quit { get; private set; }
    public bool Busy => frames.Count > 0;

    public void Command(string line)
    {
        var words = line.Trim().Split(' ', 2);
        string arg = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "":
                break;
            case "tap":
                frames.Enqueue(() => Tap(arg));
                break;
            case "type":
                var field = arg.Split(' ', 2);
                frames.Enqueue(() => Type(field[0], field.Length > 1 ? field[1] : ""));
                break;
            case "swipe":
                float y = arg == "down" ? -150 : 150;
                frames.Enqueue(() => Input.SetTouch(new Vector2(960, 500)));
                frames.Enqueue(() => Input.SetTouch(new Vector2(960, 500 + y)));
                frames.Enqueue(() => Input.SetTouch(null));
                break;
            case "drag":
                int space = arg.LastIndexOf(' ');
                Drag(arg.Substring(0, Math.Max(space, 0)), float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture));
                break;
            case "key":
                var key = Enum.Parse<KeyCode>(arg, true);
                frames.Enqueue(() => Input.PressKey(key));
                break;
            case "wait":
                for (int i = (int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) / FrameTime); i > 0; i--)
                    frames.Enqueue(null);
                break;
            case "show":
                frames.Enqueue(Show);
                break;
            case "quit":
                Quit = true;
                break;
            default:
                Output.WriteLine("unknown command: " + line + "\n" + Usage);
                break;
        }
    }

    /// <summary>One frame: the next piece of input, then the engine's frame. An exception in a handler
    /// is logged and the game goes on, as Unity's event system does.</summary>
    public void Frame()
    {
        try
        {
            if (frames.Count > 0)
                frames.Dequeue()?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        Engine.Step(FrameTime);
    }

    /// <summary>A command and the frames it takes, without waiting for real time.</summary>
    public void Do(string line)
    {
        Command(line);
        do
            Frame();
        while (Busy);
    }

    public void Run(float seconds)
    {
        for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--)
            Frame();
    }

    static IEnumerable<GameObject> Shown => Engine.Objects.Where(o => o && o.activeInHierarchy);

    /// <summary>The path from the canvas or the scene root, which names an object where its own name is shared.</summary>
    static string Path(Transform t) => t.parent == null || t.parent.parent == null && t.parent.name == "Canvas" ? t.name : Path(t.parent) + "/" + t.name;

    /// <summary>An object named so, or whose path ends so, or a button whose label reads so.</summary>
    static T Named<T>(string name) where T : Component
    {
        var all = Shown.Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();
        return all.FirstOrDefault(c => c.name == name) ?? all.FirstOrDefault(c => Path(c.transform).EndsWith("/" + name))
            ?? all.FirstOrDefault(c => c.GetComponentInChildren<Text>()?.text == name);
    }

    /// <summary>The panels that cover the whole screen while open and take the taps aimed at what they cover.</summary>
    static readonly string[] Covers = { "PanelAssetLoad", "PanelLoading", "PanelWaiting" };

    static GameObject Cover(Component target) => target == null ? null : Shown.FirstOrDefault(o => Covers.Contains(o.name) && !Within(target.transform, o.transform));

    static bool Within(Transform t, Transform panel) => t != null && (t == panel || Within(t.parent, panel));

    void Tap(string name)
    {
        var button = Named<Button>(name);
        var toggle = Named<Toggle>(name);
        var cover = Cover((Component)button ?? toggle);
        if (cover != null)
        {
            Output.WriteLine(name + " is covered by " + cover.name);
            return;
        }
        if (button != null && button.interactable)
        {
            button.onClick.Invoke();
            return;
        }
        if (toggle != null && toggle.interactable)
        {
            toggle.isOn = !toggle.isOn;
            return;
        }
        Output.WriteLine("nothing to tap named " + name);
    }

    void Type(string name, string text)
    {
        var input = Named<InputField>(name);
        if (input != null && input.interactable)
            input.text = text;
        else
            Output.WriteLine("nothing to type in named " + name);
    }

    /// <summary>The drag events on the object, in two steps of half the width, with the mouse button held.</summary>
    void Drag(string name, float dx)
    {
        GameObject target = null;
        var eventData = new PointerEventData { delta = new Vector2(dx / 2, 0) };
        frames.Enqueue(() =>
        {
            target = Named<Transform>(name)?.gameObject;
            if (target == null)
                Output.WriteLine("nothing to drag named " + name);
            Input.SetMouseButton(true);
            foreach (var h in Handlers<IBeginDragHandler>(target))
                h.OnBeginDrag(eventData);
        });
        for (int i = 0; i < 2; i++)
            frames.Enqueue(() =>
            {
                foreach (var h in Handlers<IDragHandler>(target))
                    h.OnDrag(eventData);
            });
        frames.Enqueue(() =>
        {
            Input.SetMouseButton(false);
            foreach (var h in Handlers<IEndDragHandler>(target))
                h.OnEndDrag(eventData);
        });
    }

    static IEnumerable<T> Handlers<T>(GameObject target) => target == null ? new T[0] : target.GetComponents<T>();

    /// <summary>The open panels, the texts, named pictures (the shift light) and fields in view, and what can be tapped.</summary>
    void Show()
    {
        Output.WriteLine("panels: " + string.Join(", ", Shown.Where(o => o.GetComponent<Visibility>() != null || o.name.StartsWith("Panel")).Select(o => o.name)));
        foreach (var o in Shown)
        {
            var text = o.GetComponent<Text>();
            if (text != null && text.enabled && text.text != "")
                Output.WriteLine("  " + Path(o.transform) + ": " + text.text.Replace("\r\n", " "));
            var light = o.GetComponent<Image>();
            if (light != null && light.enabled && light.sprite != null && light.sprite.name != "")
                Output.WriteLine("  " + Path(o.transform) + ": [" + light.sprite.name + "]");
            var input = o.GetComponent<InputField>();
            if (input != null)
                Output.WriteLine("  " + Path(o.transform) + " [" + input.text + "]" + (input.interactable ? "" : " (locked)"));
        }
        var taps = Shown.Where(o => (o.GetComponent<Button>() != null && o.GetComponent<Button>().interactable || o.GetComponent<Toggle>() != null) && Cover(o.transform) == null)
            .Select(o => o.GetComponent<Toggle>() != null ? o.name + (o.GetComponent<Toggle>().isOn ? " (on)" : " (off)") : o.name).ToList();
        Output.WriteLine("tap: " + string.Join(", ", taps.Distinct()));
    }
}
