// The example host: plays the engine's part. It loads the entry scene, reads one command a line
// from standard input (see README.md), and saves PlayerPrefs at the end, as the engine does on quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MelviNor.NinjaWorm.Core;
using MelviNor.NinjaWorm.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

var touches = new List<(Vector2 position, int steps, bool began)>();
var keys = new Dictionary<KeyCode, int>();

Scenes.Hook();
SceneManager.LoadScene(GameManager.ENTRY_SCENE);
Host.Step();

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;

    switch (words[0])
    {
        case "click":
            if (!Scenes.Click(words[1])) Console.WriteLine($"cannot click {words[1]}");
            break;
        case "touch":
            touches.Add((new Vector2(Number(words[1]), Number(words[2])), int.Parse(words[3]), false));
            break;
        case "key":
            keys[Enum.Parse<KeyCode>(words[1])] = int.Parse(words[2]);
            break;
        case "step":
            Run(int.Parse(words[1]));
            break;
        case "show":
            Show();
            break;
        default:
            Console.WriteLine($"unknown command: {line}");
            break;
    }
}

PlayerPrefs.Save();

static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

// Each held touch and key counts down one a step; a touch is lifted when its steps run out.
void Run(int steps)
{
    for (int i = 0; i < steps; i++)
    {
        foreach (KeyCode key in keys.Keys.ToList())
        {
            Input.SetKey(key, keys[key] > 0);
            keys[key]--;
        }

        touches.RemoveAll(t => t.steps <= 0);
        Input.touches = touches
            .Select(t => new Touch { position = t.position, phase = t.began ? TouchPhase.Stationary : TouchPhase.Began })
            .ToArray();
        for (int t = 0; t < touches.Count; t++) touches[t] = (touches[t].position, touches[t].steps - 1, true);

        Host.Step();
    }
}

// What the screen shows: the active scene, the shown panels, every shown text, the worm's position.
void Show()
{
    Console.WriteLine($"scene: {SceneManager.GetActiveScene().name}");
    Transform canvas = CanvasManager.Instance.transform;
    foreach (Transform node in canvas)
    {
        if (!node.gameObject.activeSelf) continue;
        var shown = new List<string>();
        foreach (Transform panel in node)
        {
            if (panel.gameObject.activeSelf) shown.Add(panel.name);
        }
        Console.WriteLine($"panel: {node.name} [{string.Join(", ", shown)}]");
    }

    ShowTexts(canvas, "");
    Movement worm = GameManager.Instance.Movement;
    if (worm != null) Console.WriteLine($"worm: {worm.transform.position.x:0.00}, {worm.transform.position.y:0.00}");
}

void ShowTexts(Transform node, string path)
{
    foreach (Transform child in node)
    {
        if (!child.gameObject.activeSelf) continue;
        string childPath = path + child.name;
        Text text = child.GetComponent<Text>();
        if (text != null && !string.IsNullOrEmpty(text.text)) Console.WriteLine($"text: {childPath} = {text.text}");
        ShowTexts(child, childPath + "/");
    }
}
