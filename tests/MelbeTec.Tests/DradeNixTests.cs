using System.Drawing;
using System.Linq;
using System.Threading;
using AsRogAuraServiceLib;
using AuraServiceLib;
using MelbeTec;
using UnityEngine;
using Xunit;

// the stand-ins keep static state, so every test is in this one class, which xunit runs one test at a time
public class DradeNixTests {
    const uint RED = 0x0000FF, GREEN = 0x00FF00, BLUE = 0xFF0000, WHITE = 0xFFFFFF;
    const KeyCode KEYPAD_EQUALS = (KeyCode)272; // no Aura code

    private SimulatedKeyboard m_keyboard;
    private SimulatedDevice m_strip;
    private DradeNix m_nix;

    public DradeNixTests() {
        AuraSdkClass.Devices.Clear();
        ServiceMediatorClass.Messages.Clear();
        m_keyboard = new SimulatedKeyboard(DradeNix.DEVTYPE_KEYBOARD, "keyboard", 4, 2);
        m_keyboard.AddKey(1, 0, 0);  // Esc
        m_keyboard.AddKey(16, 1, 1); // Q
        m_strip = new SimulatedDevice(DradeNix.DEVTYPE_MOTHERBOARDLEDSTRIP, "strip", 3, 1);
        AuraSdkClass.Devices.Add(m_keyboard);
        AuraSdkClass.Devices.Add(m_strip);
        m_nix = new DradeNix();
    }

    private static uint[] Lights(SimulatedDevice dev) {
        return dev.Lights.Select(light => light.Color).ToArray();
    }

    // Apply runs on the thread pool
    private static void AssertLedsShow(SimulatedDevice dev, params uint[] expected) {
        for (int i = 0; i < 500 && !dev.Leds.SequenceEqual(expected); i++)
            Thread.Sleep(10);
        Assert.Equal(expected, dev.Leds);
    }

    [Fact]
    public void FindsDevicesAndTheirSizes() {
        Assert.Equal(4, m_nix.GetDevWidth(DradeNix.DEVTYPE_KEYBOARD));
        Assert.Equal(2, m_nix.GetDevHeight(DradeNix.DEVTYPE_KEYBOARD));
        Assert.Equal(3, m_nix.GetDevWidth(DradeNix.DEVTYPE_MOTHERBOARDLEDSTRIP));
        Assert.Equal(0, m_nix.GetDevWidth(DradeNix.DEVTYPE_VGA));
        Assert.Equal(0, m_nix.GetDevHeight(DradeNix.DEVTYPE_VGA));

        AuraSdkClass.Devices.Add(new SimulatedDevice(DradeNix.DEVTYPE_VGA, "vga", 5, 1));
        m_nix.EnumerateDev();
        Assert.Equal(5, m_nix.GetDevWidth(DradeNix.DEVTYPE_VGA));
    }

    [Fact]
    public void EnterAndExitSDKMode() {
        m_nix.EnterSDKMode();
        Assert.True(AuraSdkClass.HasControl);
        m_nix.ExitSDKMode();
        Assert.False(AuraSdkClass.HasControl);
        Assert.Equal(new[] {
            "<root><header>ASUS_AURA</header><version>1.0</version><cmd>1</cmd><script></script></root>",
            "<root><header>ASUS_AURA</header><version>1.0</version><cmd>0</cmd><script></script></root>"
        }, ServiceMediatorClass.Messages);
    }

    [Fact]
    public void SetAllLightsToColor() {
        m_nix.SetAllLightsToColor(1, 2, 3, 4);
        AssertLedsShow(m_keyboard, Enumerable.Repeat(0x04030201u, 8).ToArray());
        AssertLedsShow(m_strip, 0x04030201, 0x04030201, 0x04030201);
    }

    [Fact]
    public void UpdateDevKeyLightRGB() {
        m_nix.EnterSDKMode();
        m_nix.UpdateDevKeyLightRGB(DradeNix.DEVTYPE_KEYBOARD, 2, 1, 255, 0, 0, 0);
        AssertLedsShow(m_keyboard, 0, 0, 0, 0, 0, 0, RED, 0);
    }

    [Fact]
    public void UpdateDevKeyLightRGBToKeyCode() {
        m_nix.EnterSDKMode();
        m_nix.UpdateDevKeyLightRGBToKeyCode(DradeNix.DEVTYPE_KEYBOARD, KeyCode.Q, 0, 255, 0, 0);
        AssertLedsShow(m_keyboard, 0, 0, 0, 0, 0, GREEN, 0, 0);
    }

    [Fact]
    public void UpdateDevKeyLightRGBToKeyCode_ChangesNothingWithoutAKeyToLight() {
        m_nix.UpdateDevKeyLightRGBToKeyCode(DradeNix.DEVTYPE_MOTHERBOARDLEDSTRIP, KeyCode.Q, 255, 0, 0, 0);
        m_nix.UpdateDevKeyLightRGBToKeyCode(DradeNix.DEVTYPE_KEYBOARD, KEYPAD_EQUALS, 255, 0, 0, 0);
        m_nix.UpdateDevKeyLightRGBToKeyCode(DradeNix.DEVTYPE_KEYBOARD, KeyCode.W, 255, 0, 0, 0); // not on this keyboard
        Assert.Equal(new uint[8], Lights(m_keyboard));
        Assert.Equal(new uint[3], Lights(m_strip));
    }

    [Fact]
    public void AsksAboutAKey() {
        Assert.True(m_nix.IsKeyCodeAvailable(DradeNix.DEVTYPE_KEYBOARD, KeyCode.Q));
        Assert.Equal(1, m_nix.GetKeyCodeX(DradeNix.DEVTYPE_KEYBOARD, KeyCode.Q));
        Assert.Equal(1, m_nix.GetKeyCodeY(DradeNix.DEVTYPE_KEYBOARD, KeyCode.Q));
    }

    [Fact]
    public void AsksAboutAKey_WhereItCannotBeTold() {
        Assert.False(m_nix.IsKeyCodeAvailable(DradeNix.DEVTYPE_MOTHERBOARDLEDSTRIP, KeyCode.Q));
        Assert.Equal(0, m_nix.GetKeyCodeX(DradeNix.DEVTYPE_MOTHERBOARDLEDSTRIP, KeyCode.Q));
        Assert.False(m_nix.IsKeyCodeAvailable(DradeNix.DEVTYPE_KEYBOARD, KEYPAD_EQUALS));
        Assert.Equal(0, m_nix.GetKeyCodeY(DradeNix.DEVTYPE_KEYBOARD, KEYPAD_EQUALS));
        Assert.False(m_nix.IsKeyCodeAvailable(DradeNix.DEVTYPE_KEYBOARD, (KeyCode)1024));
        Assert.Equal(0, m_nix.GetKeyCodeX(DradeNix.DEVTYPE_KEYBOARD, (KeyCode)1024));
    }

    [Fact]
    public void UpdateDevKeyLightFrameFromBitmap() {
        Bitmap bitmap = new Bitmap(4, 2);
        bitmap.SetPixel(1, 0, System.Drawing.Color.Red);
        bitmap.SetPixel(2, 1, System.Drawing.Color.Blue);
        bitmap.SetPixel(3, 1, System.Drawing.Color.White); // outside the region
        m_nix.EnterSDKMode();
        Assert.Equal(0u, m_nix.UpdateDevKeyLightFrameFromBitmap(DradeNix.DEVTYPE_KEYBOARD, bitmap, 1, 0, 2, 2));
        AssertLedsShow(m_keyboard, 0, RED, 0, 0, 0, 0, BLUE, 0);
    }

    [Fact]
    public void UpdateDevKeyLightFrameFromBitmap_RefusesANullBitmapOrARegionOffTheGrid() {
        Assert.Equal(1u, m_nix.UpdateDevKeyLightFrameFromBitmap(DradeNix.DEVTYPE_KEYBOARD, null, 0, 0, 1, 1));
        Assert.Equal(1u, m_nix.UpdateDevKeyLightFrameFromBitmap(DradeNix.DEVTYPE_KEYBOARD, new Bitmap(4, 2), 4, 0, 1, 1));
        Assert.Equal(1u, m_nix.UpdateDevKeyLightFrameFromBitmap(DradeNix.DEVTYPE_KEYBOARD, new Bitmap(4, 2), 2, 1, 3, 1));
        Assert.Equal(new uint[8], Lights(m_keyboard));
    }

    [Fact]
    public void UpdateDevKeyLightFrameFromTexture() {
        // 8 x 4, rows from the bottom: blue | white below, red | green on top
        Texture2D texture = new Texture2D(8, 4, TextureFormat.ARGB32, false);
        UnityEngine.Color[] pixels = new UnityEngine.Color[32];
        for (int i = 0; i < 32; i++) {
            bool top = i / 8 >= 2, right = i % 8 >= 4;
            pixels[i] = top ? new UnityEngine.Color(right ? 0 : 1, right ? 1 : 0, 0, 1) : new UnityEngine.Color(right ? 1 : 0, right ? 1 : 0, 1, 1);
        }
        texture.SetPixels(pixels);
        m_nix.EnterSDKMode();
        m_nix.UpdateDevKeyLightFrameFromTexture(DradeNix.DEVTYPE_KEYBOARD, texture);
        AssertLedsShow(m_keyboard, RED, RED, GREEN, GREEN, BLUE, BLUE, WHITE, WHITE);
        Assert.Null(RenderTexture.active);
    }

    [Fact]
    public void PlaysARepeatingGIF() {
        m_nix.CreateDevAnimationFullFrameLayerWithGIF(DradeNix.DEVTYPE_KEYBOARD, "two-frames.gif", true);
        uint[] first = { RED, RED, GREEN, GREEN, RED, RED, GREEN, GREEN };
        m_nix.UpdateDevAnimation(DradeNix.DEVTYPE_KEYBOARD);
        Assert.Equal(first, Lights(m_keyboard));
        m_nix.UpdateDevAnimation(DradeNix.DEVTYPE_KEYBOARD);
        Assert.Equal(new[] { BLUE, BLUE, WHITE, WHITE, BLUE, BLUE, WHITE, WHITE }, Lights(m_keyboard));
        m_nix.UpdateDevAnimation(DradeNix.DEVTYPE_KEYBOARD);
        Assert.Equal(first, Lights(m_keyboard));
    }

    [Fact]
    public void PlaysAPictureAtAnOffsetAndClearsIt() {
        m_nix.CreateDevAnimationLayerWithPicture(DradeNix.DEVTYPE_KEYBOARD, "two-frames.gif", 5, 1, 1, false, 2, 1, false);
        m_nix.UpdateDevAnimation(DradeNix.DEVTYPE_KEYBOARD);
        Assert.Equal(new uint[] { 0, 0, 0, 0, 0, RED, GREEN, 0 }, Lights(m_keyboard));
        m_nix.ClearDevAnimationLayers(DradeNix.DEVTYPE_KEYBOARD);
        m_nix.UpdateDevAnimation(DradeNix.DEVTYPE_KEYBOARD);
        Assert.Equal(new uint[8], Lights(m_keyboard));
    }
}
