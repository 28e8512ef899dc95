// The game's part: plugs a simulated keyboard and a mainboard LED strip into the Aura stand-in,
// drives them through DradeNix, and prints what each device's LEDs show (0xAABBGGRR) after each step.
// Given a GIF on the command line, it also plays it on the keyboard for a few frames.
using System;
using System.Threading;
using AuraServiceLib;
using MelbeTec;
using UnityEngine;

class Program {
    static void Main(string[] args) {
        SimulatedKeyboard keyboard = new SimulatedKeyboard(DradeNix.DEVTYPE_KEYBOARD, "keyboard", 4, 2);
        keyboard.AddKey(1, 0, 0);  // Esc
        keyboard.AddKey(2, 1, 0);  // 1
        keyboard.AddKey(3, 2, 0);  // 2
        keyboard.AddKey(16, 1, 1); // Q
        keyboard.AddKey(17, 2, 1); // W
        AuraSdkClass.Devices.Add(keyboard);
        AuraSdkClass.Devices.Add(new SimulatedDevice(DradeNix.DEVTYPE_MOTHERBOARDLEDSTRIP, "LED strip", 3, 1));

        DradeNix nix = new DradeNix();
        nix.EnterSDKMode();

        nix.SetAllLightsToColor(255, 0, 0, 0);
        Show("all red");

        nix.UpdateDevKeyLightRGBToKeyCode(DradeNix.DEVTYPE_KEYBOARD, KeyCode.Q, 0, 255, 0, 0);
        Show("Q green");

        // 2 x 2, rows from the bottom: white below, blue on top
        Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        UnityEngine.Color white = new UnityEngine.Color(1, 1, 1, 1), blue = new UnityEngine.Color(0, 0, 1, 1);
        texture.SetPixels(new UnityEngine.Color[] { white, white, blue, blue });
        nix.UpdateDevKeyLightFrameFromTexture(DradeNix.DEVTYPE_KEYBOARD, texture);
        Show("texture: blue over white");

        if (args.Length > 0) {
            nix.CreateDevAnimationFullFrameLayerWithGIF(DradeNix.DEVTYPE_KEYBOARD, args[0], true);
            for (int i = 1; i <= 3; i++) {
                nix.UpdateDevAnimation(DradeNix.DEVTYPE_KEYBOARD);
                Show("GIF frame " + i);
            }
        }

        nix.ExitSDKMode();
    }

    // waits, at most a second, for each device's queued Apply, then prints its LEDs row by row
    static void Show(string step) {
        Console.WriteLine(step + ":");
        foreach (SimulatedDevice dev in AuraSdkClass.Devices) {
            for (int i = 0; i < 100 && !Shown(dev); i++)
                Thread.Sleep(10);
            string leds = "";
            for (int i = 0; i < dev.Leds.Length; i++)
                leds += (i % dev.Width == 0 ? "\n    " : " ") + dev.Leds[i].ToString("X8");
            Console.WriteLine("  " + dev.Name + ":" + leds);
        }
    }

    static bool Shown(SimulatedDevice dev) {
        for (int i = 0; i < dev.Leds.Length; i++) {
            if (dev.Leds[i] != dev.Lights[i].Color)
                return false;
        }
        return true;
    }
}
