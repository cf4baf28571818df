// The start: does Unity's part. Loads the scene, then plays it from typed commands, one a line, and prints
// the screen after each. PlayerPrefs are kept in twistywheel-prefs.txt, or in the file the first argument names.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class Program {
    /// <summary>
    /// Reads commands until input ends or a trimmed line is quit; a line with no words is skipped
    /// without redrawing the screen.
    /// </summary>
    public static void Main(string[] args) {
        GameManager game = TwistyWheelScene.Load(args.Length > 0 ? args[0] : "twistywheel-prefs.txt");
        Console.WriteLine("Commands: tap, wait N (N frames of 0.02 s), a button's GameManager method (OnThemes, OnThemeButtonClick 2, ...), quit.");
        ShowScreen(game);
        string line;
        while((line = Console.ReadLine()) != null && line.Trim() != "quit") {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if(words.Length > 0) {
                Run(game, words);
                ShowScreen(game);
            }
        }
    }

    static void Run(GameManager game, string[] words) {
        int number = 0;
        // A second word must be an integer: it is the frame count for wait and the argument of a
        // button method; with none, number stays 0, so a bare wait runs no frames.
        if(words.Length > 1 && !int.TryParse(words[1], out number)) {
            Console.WriteLine("not a number: " + words[1]);
            return;
        }
        if(words[0] == "wait") {
            PlayerLoop.Frames(number);
            return;
        }
        if(words[0] == "tap" || words[0] == "OnTap") {
            // The tap is refused while the tap object or any of its parents is inactive.
            if(game.tapObject.activeInHierarchy) {
                game.OnTap();
            }
            else {
                Console.WriteLine("nothing is there to tap");
            }
            return;
        }
        // The methods that the scene's buttons call: On..., ShowHowToPlay and HideHowToPlay.
        MethodInfo method = typeof(GameManager).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        // Accepted only when the word count minus one equals the parameter count and, for one
        // argument, the parameter is an int; IsSpecialName keeps out property accessors. A method
        // without parameters that is given a number is reported as unknown.
        if(method == null || method.IsSpecialName || !(method.Name.StartsWith("On") || method.Name.EndsWith("HowToPlay"))
            || method.GetParameters().Length != words.Length - 1 || (words.Length > 1 && method.GetParameters()[0].ParameterType != typeof(int))) {
            Console.WriteLine("unknown command: " + string.Join(" ", words));
            return;
        }
        method.Invoke(game, words.Length > 1 ? new object[] { number } : null);
    }

    /// <summary>
    /// Walks GameManager's public fields in reflection order: a Text active in the hierarchy with
    /// non-empty text is printed, an active GameObject is only named in the shown list, and fields
    /// of other types are skipped.
    /// </summary>
    static void ShowScreen(GameManager game) {
        List<string> shown = new List<string>();
        foreach(FieldInfo field in typeof(GameManager).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
            object value = field.GetValue(game);
            if(value is Text && (value as Text).gameObject.activeInHierarchy && (value as Text).text != "") {
                Console.WriteLine("  " + field.Name + ": " + (value as Text).text);
            }
            else if(value is GameObject && (value as GameObject).activeInHierarchy) {
                shown.Add(field.Name);
            }
        }
        Console.WriteLine("  shown: " + string.Join(", ", shown));
        if(game.themesPanel.activeInHierarchy) {
            for(int i = 0; i < game.themeButtons.Length; i++) {
                ThemeButton button = game.themeButtons[i];
                // A button counts as locked while its unlock object is itself active, whatever its
                // parents are.
                Console.WriteLine("  theme " + i + ": " + (button.unlockObject.activeSelf ? "locked, costs " + button.themeCost.text : button.themeLevel.text)
                    + (button.highlightObject.activeSelf ? " (current)" : ""));
            }
        }
        float targetAngle = game.target.rotation.eulerAngles.z;
        string wheel = "  wheel " + game.wheel.localEulerAngles.z.ToString("0.0") + "°";
        if(game.target.gameObject.activeSelf) {
            wheel += ", target " + targetAngle.ToString("0.0") + "°";
        }
        if(game.isActive) {
            // The arrow's angle minus the target's, times -direction, wrapped to 0..360 and then
            // to -180..180. Example: arrow 30°, target 10°, direction 1 gives -20, Repeat gives
            // 340, printed -20.0; with direction -1 it prints 20.0.
            float left = Mathf.Repeat((game.arrowRotator.rotation.eulerAngles.z - targetAngle) * -game.direction, 360);
            wheel += ", " + (left > 180 ? left - 360 : left).ToString("0.0") + "° to turn before it is under the arrow (a tap counts within " + game.angleAccuracy + "°)";
        }
        Console.WriteLine(wheel + "; arrow " + ArrowColour(game) + (game.starImage.gameObject.activeInHierarchy ? "; a star is on the target" : ""));
    }

    static string ArrowColour(GameManager game) {
        // The current theme's five stripe colours are matched with Color's ==, which allows a tiny
        // distance, and the first match names the stripe.
        Theme theme = game.themes[game.CurrentTheme];
        Color[] stripes = { theme.stripe1, theme.stripe2, theme.stripe3, theme.stripe4, theme.stripe5 };
        for(int i = 0; i < stripes.Length; i++) {
            if(game.arrowPointer.color == stripes[i]) {
                return "stripe " + (i + 1);
            }
        }
        return "normal";
    }
}
