// Stands in for the Unity player: loads the scene, then plays it from typed commands, one a line, and prints
// after each what a player would see. Log lines go to standard error.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Scene scene = Scene.load();
        Engine.Play(0.02f); // the first frame, which Unity shows before any input
        Console.WriteLine(screen(scene));
        string line;
        // Reads one command per line until input ends or Engine.HasQuit turns true; HasQuit is
        // tested before each read, so a quit stops the loop without consuming another line.
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            // Runs of spaces collapse, so a blank line yields no words and is skipped without
            // advancing time or printing anything.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            // Only "wait" with exactly one argument is a wait; "wait" alone falls through to tap,
            // which answers that there is no button for it.
            if (words[0] == "wait" && words.Length == 2)
            {
                // Invariant culture makes "0.5" parse the same on every machine, and
                // AllowThousands also lets "1,000" through.
                if (!float.TryParse(words[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float seconds))
                {
                    Console.WriteLine("wait takes seconds, not " + words[1]);
                    continue;
                }
                Engine.Play(seconds);
            }
            else if (words[0] == "key" && words.Length == 2)
            {
                // Matching ignores case, so "space" gives KeyCode.Space; as with any
                // Enum.TryParse, a plain number is accepted as well.
                if (!Enum.TryParse(words[1], true, out KeyCode key))
                {
                    Console.WriteLine("there is no key " + words[1]);
                    continue;
                }
                Engine.PressKey(key);
                Engine.Play(1);
            }
            else
            {
                // Words are rejoined with single spaces so the text matches the keys Scene builds,
                // e.g. "ChestsController.chestSelected 2".
                string refused = scene.tap(string.Join(" ", words));
                // A refused tap prints its reason only: no time passes and no screen is printed.
                if (refused != null)
                {
                    Console.WriteLine(refused);
                    continue;
                }
                Engine.Play(1);
            }
            Console.WriteLine(screen(scene));
        }
    }

    public static string screen(Scene scene)
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("---- " + GameController.currentState + " | coins " + scene.coinsText.text + " | bet " + scene.betText.text + " | lines " + scene.linesText.text
            + " | total bet " + scene.totalBetText.text + " | win " + scene.winText.text + " | " + scene.freeSpinsText.text + " | music " + (scene.music.isPlaying ? "on" : "off"));
        ItemDefinition[][] reels = Enumerable.Range(0, 3).Select(scene.visibleItems).ToArray();
        // visibleItems lists each reel bottom row first, so counting rows down from 2 prints the
        // top row first; a reel with fewer than three visible items leaves its upper cells blank.
        for (int row = 2; row >= 0; row--)
        {
            s.AppendLine("   " + string.Join("", reels.Select(r => (r.Length > row ? r[row].type.ToString() : "").PadRight(12))));
        }
        s.AppendLine("paylines: " + string.Join(" ", scene.bars.payLines.Where(p => p.activeInHierarchy).Select(p => scene.bars.payLines.IndexOf(p) + 1)));
        s.AppendLine("lit: " + string.Join(" ", scene.canvas.GetComponentsInChildren<AnimationScriptButton>()
            .Where(b => Scene.onScreen(b.gameObject) && b.GetComponent<Image>().sprite == b.onDefault).Select(b => b.name)));
        s.AppendLine("card: " + scene.card.GetComponent<Image>().sprite.name);
        if (Scene.onScreen(scene.chests.chestWindow))
        {
            s.AppendLine("chests: " + string.Join(" | ", scene.chests.chests.Select(c => c.GetComponent<Image>().sprite.name)));
        }
        Text[] status = { scene.coinsText, scene.betText, scene.linesText, scene.totalBetText, scene.winText, scene.freeSpinsText };
        foreach (Text text in scene.canvas.GetComponentsInChildren<Text>().Where(t => t.enabled && !status.Contains(t) && Scene.onScreen(t.gameObject)))
        {
            s.AppendLine(text.name + ": " + text.text);
        }
        return s.ToString();
    }
}
