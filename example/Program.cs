// The game's start: plays the host's part of the Unity player. It loads a scene ("Main Menu"
// unless one is named), runs frames of 1/60 s of game time and takes a player's commands from
// standard input, one a line; after each it prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        Host.Reset();
        Scenes.Register();
        Host.Load(args.Length > 0 ? string.Join(" ", args) : "Main Menu");
        Host.Frame();
        Show();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            string arg = words.Length > 1 ? words[1] : "";
            Console.WriteLine("> " + line.Trim());
            switch (words[0])
            {
                case "wait": Host.Run(Number(arg)); break;
                case "press": Host.Press(Key.Space); Host.Frame(); break;
                case "key": Host.Press(Enum.Parse<Key>(arg, true)); Host.Frame(); break;
                case "click": Pointer(arg, ExecuteEvents.pointerClickHandler, true); break;
                case "hover": Pointer(arg, ExecuteEvents.pointerEnterHandler, false); break;
                case "leave": Pointer(arg, ExecuteEvents.pointerExitHandler, false); break;
                case "set": Set(arg); break;
                case "mouse":
                    string[] xy = arg.Split(' ');
                    Host.MoveMouse(Number(xy[0]), Number(xy[1]));
                    Host.Frame();
                    break;
                case "mousedown": Host.PressMouse(); Host.Frame(); break;
                case "show": break;
                default: Console.WriteLine("commands: wait S, press, key NAME, click NAME, set NAME VALUE, hover NAME, leave NAME, mouse X Y, mousedown, show"); continue;
            }
            Show();
        }
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>A pointer event on the named object, as the event system gives it: a click selects
    /// it and goes to its nearest handler; enter and exit go to it and to each of its ancestors.</summary>
    internal static void Pointer<T>(string name, ExecuteEvents.EventFunction<T> handler, bool click) where T : IEventSystemHandler
    {
        GameObject target = GameObject.Find(name);
        if (target == null) { Console.WriteLine($"no {name} on screen"); return; }
        var data = new PointerEventData(EventSystem.current);
        if (click)
        {
            EventSystem.current?.SetSelectedGameObject(target);
            ExecuteEvents.ExecuteHierarchy(target, data, handler);
        }
        else for (Transform t = target.transform; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, data, handler);
        Host.Frame();
    }

    /// <summary>A slider's value, an input field's text as typed, or a dropdown's value.</summary>
    private static void Set(string arg)
    {
        string[] parts = arg.Split(' ', 2);
        GameObject target = GameObject.Find(parts[0]);
        string value = parts.Length > 1 ? parts[1] : "";
        if (target == null) { Console.WriteLine($"no {parts[0]} on screen"); return; }
        if (target.GetComponent<Slider>() is Slider slider) slider.value = Number(value);
        else if (target.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) dropdown.value = int.Parse(value);
        else if (target.GetComponent<TMP_InputField>() is TMP_InputField field && field.interactable) field.text = value;
        Host.Frame();
    }

    private static void Show()
    {
        Console.WriteLine($"[{Host.Scene}] t={Time.time:F2}s" + (Time.timeScale != 1f ? $" timeScale={Time.timeScale:F2}" : ""));
        if (GameManager.instance != null)
        {
            PlayerMovement player = GameManager.instance.getPlayer();
            Vector3 p = player.transform.position;
            Console.WriteLine($"  player: {player.getCurrentState()} at ({p.x:F1}, {p.y:F1})");
            Camera cam = GameManager.instance.getCam().GetComponent<Camera>();
            Console.WriteLine($"  camera: ({cam.transform.position.x:F1}, {cam.transform.position.y:F1}) size {cam.orthographicSize:F1}");
        }
        foreach (TextMeshProUGUI text in GameObject.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None).Where(t => t.text != ""))
            Console.WriteLine($"  {text.name}: {text.text.Replace("\n", " | ")}");
        string[] controls = GameObject.FindObjectsByType<Selectable>(FindObjectsSortMode.None).Select(s => s.name).ToArray();
        if (controls.Length > 0) Console.WriteLine("  controls: " + string.Join(", ", controls));
    }
}
