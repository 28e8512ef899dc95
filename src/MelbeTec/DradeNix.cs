/*
 * Drives RGB lighting on devices reached through the Aura COM SDK from a Unity app. The
 * constructor fills a table that maps Unity KeyCode values to the keyboard's own key codes, then
 * opens the service mediator and the SDK and enumerates devices into AuraDev records. Each record
 * holds the device's light array, size, animation engine and key positions. Callers select a
 * device by its exact type value: the setters write packed colors into light objects and then
 * queue an Apply on a pool thread, and one static lock serializes those Applies. EnterSDKMode
 * sends the init-game message and then switches the SDK mode; ExitSDKMode releases control and
 * then sends the quit message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AsRogAuraServiceLib;
using AuraServiceLib;
using System.IO;
using System.Runtime.InteropServices;
using AsusAuraAnimation;


using UnityEngine;


namespace MelbeTec {
    /// <summary>
    /// Per-device state built by EnumerateDev. The frame and pixel methods index lightArray in
    /// row-major order as width*y+x, so they assume the device reports at least width*height lights
    /// in that order.
    /// </summary>
    public class AuraDev {
        public uint devType;
        public IAuraSyncDevice device;
        public int width;
        public int height;
        /// <summary>
        /// Filled in the order the device's Lights collection enumerates, so light k here is the
        /// k-th light the SDK returned.
        /// </summary>
        public IAuraRgbLight[] lightArray;
        public IAuraAnimation animation;
        public Bitmap animationBitmap;
        /// <summary>
        /// Indexed by Unity KeyCode value, not by the device's key code. Keys with no table entry,
        /// or not found on the keyboard, stay at (0,0).
        /// </summary>
        public Point[] keyLocation;
    }

    public class DradeNix {
        private const string OBJECT_STRING = "AsRogAuraService.ServiceMediator";

        private const string AURASDK_CLSID = "{05921124-5057-483E-A037-E9497B523590}";
        private const string AURASDK_PROGID = "aura.sdk.1";

        // Lua and XmlScript Message
        private const string SET_LUA_SCRIPT_PATH = "set_Lua_Script";
        private const string SET_XML_SCRIPT_FUNC = "set_XmlGameScript";
        private const string SET_EXTERNAL_SIGNAL = "set_Lua_ExternalSignal";


        // game mode script
        private const int AURA_CMD_EXIT_GAME   = 0;
        private const int AURA_CMD_INIT_GAME   = 1;
        private const int AURA_CMD_SET_SCRIPT  = 2;
        /// <summary>
        /// A message is AURA_MSG_HEAD, then one cmd prefix, then an optional script body, then
        /// AURA_MSG_END. Each prefix opens a script element and AURA_MSG_END closes it, so the init
        /// and quit messages carry an empty script element.
        /// </summary>
        private const string AURA_MSG_HEAD = "<root><header>ASUS_AURA</header><version>1.0</version>";
        private const string AURA_MSG_QUIT_GAME    = "<cmd>0</cmd><script>";
        private const string AURA_MSG_INIT_ENGINE  = "<cmd>1</cmd><script>";
        private const string AURA_MSG_SEND_SCRIPT  = "<cmd>2</cmd><script>";
        private const string AURA_MSG_END    = "</script></root>";


        /// <summary>
        /// These values put a class number in bits 16 and up and a variant in the low bits. Because
        /// &lt;&lt; binds tighter than |, 0x08 &lt;&lt; 16 | 0x1000 is 0x81000. All lookups compare
        /// the whole value, so DEVTYPE_KEYBOARD (0x80000) never matches a device that reports
        /// 0x81000.
        /// </summary>
        public const uint DEVTYPE_NBKEYBOARD    = 0x08 << 16 | 0x1000;
        public const uint DEVTYPE_KEYBOARD      = 0x08 << 16;
        /// <summary>
        /// EnumerateDev passes this value as its filter.
        /// </summary>
        public const uint DEVTYPE_ALL           = 0x00;
        public const uint DEVTYPE_MOTHERBOARD   = 0x01 << 16;
        public const uint DEVTYPE_MOTHERBOARDLEDSTRIP   = 0x01 << 16 | 0x1000;
        public const uint DEVTYPE_AIOPC         = 0x01 << 16 | 0x2000;
        public const uint DEVTYPE_VGA           = 0x02 << 16;
        public const uint DEVTYPE_DISPLAY       = 0x03 << 16;
        public const uint DEVTYPE_HEADSET       = 0x04 << 16;
        public const uint DEVTYPE_MICROPHONE    = 0x05 << 16;
        public const uint DEVTYPE_EXTHD         = 0x06 << 16;
        public const uint DEVTYPE_EXTBD         = 0x06 << 16 | 0x1000;
        public const uint DEVTYPE_DRAM          = 0x07 << 16;
        public const uint DEVTYPE_NBKEYBOARD4ZONE = 0x08 << 16 | 0x1001;
        public const uint DEVTYPE_MOUSE = 0x09 << 16;
        public const uint DEVTYPE_CHASSIS = 0x0B << 16;
        public const uint DEVTYPE_PROJECTOR = 0x0C << 16;

        /// <summary>
        /// Sets the size of AuraKeyTable and of each keyLocation array. The public key methods
        /// reject any KeyCode value at or above it before they index.
        /// </summary>
        const int MAX_KEY_DEFINE = 1024;
        
        
        private IServiceMediator m_serviceMediator;
        private IAuraSdk m_sdk;
        private IAuraSyncDeviceCollection m_syncdevices;
        private List<AuraDev> devList;
        /// <summary>
        /// Indexed by Unity KeyCode value and holding the device key code. A 0 entry means no
        /// mapping, and every key method treats it as unsupported.
        /// </summary>
        private ushort[] AuraKeyTable;
        
		/// <summary>
		/// Frees the GDI bitmap handle that the animation's Update returns, once Image.FromHbitmap
		/// has built a managed bitmap from it.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(System.IntPtr hObject);

        /// <summary>
        /// The order matters here. The key table must be filled before EnumerateDev runs, because
        /// enumeration reads it to find key positions. If creating the SDK object fails, the
        /// exception is logged and rethrown, so no half-built instance escapes.
        /// </summary>
        public DradeNix() {
            AuraKeyTable = new ushort[MAX_KEY_DEFINE];
            ContructAuraKeyTable();
            m_serviceMediator = new ServiceMediatorClass();
            try {
                m_sdk  = new AuraSdkClass();
            } catch (Exception ex) {
                Debug.Log("DradeNix new exception: "+ex.ToString());
                throw;
            }

            devList = new List<AuraDev>();

            EnumerateDev();
        }

        /// <summary>
        /// Rebuilds devList from a fresh enumeration. Calling it again discards the earlier AuraDev
        /// records along with their animation layers. It also replaces m_syncdevices, which
        /// SetAllLightsToColor walks directly.
        /// </summary>
        public void EnumerateDev() {
            m_syncdevices = m_sdk.Enumerate(DEVTYPE_ALL);
            devList.Clear();
            foreach (IAuraSyncDevice dev in m_syncdevices) {
                Console.WriteLine("dev.Type: "+ dev.Type);
                Console.WriteLine("dev.Name: " + dev.Name);
                Console.WriteLine("dev.Width: " + dev.Width);
                Console.WriteLine("dev.Height: " + dev.Height);
                Console.WriteLine("dev.Lights.Count: " + dev.Lights.Count);
                AuraDev newDev = new AuraDev();
                newDev.devType = dev.Type;
                newDev.device = dev;
                newDev.width = (int)dev.Width;
                newDev.height = (int)dev.Height;
                newDev.lightArray = new IAuraRgbLight[dev.Lights.Count];
                newDev.animation = new AuraAnimation();
                newDev.animationBitmap = new Bitmap((int)dev.Width, (int)dev.Height);
                // Every entry starts at (0,0), so a key that is missing or unmapped reads back as
                // position zero.
                newDev.keyLocation = new Point[MAX_KEY_DEFINE];

                for (int i = 0; i < MAX_KEY_DEFINE; i++)
                    newDev.keyLocation[i] = new Point(0, 0);

                // The animation engine is sized to the device, and UpdateDevAnimation later copies
                // frames of that size into the lights.
                newDev.animation.init(newDev.width, newDev.height);

                uint count = 0;
                foreach (IAuraRgbLight light in dev.Lights) {
                    newDev.lightArray[count++] = light;
                }

                // Only these two exact types get key positions; DEVTYPE_NBKEYBOARD4ZONE and every
                // other type keep all-zero locations. The cast relies on these device objects
                // implementing IAuraSyncKeyboard.
                if (dev.Type == DEVTYPE_KEYBOARD || dev.Type == DEVTYPE_NBKEYBOARD) {
                    IAuraSyncKeyboard keyboard = (IAuraSyncKeyboard)dev;
                    // For each mapped Unity key, scans every key on the keyboard for a matching
                    // code, and the last match wins. The cost is the number of table slots times
                    // the number of keyboard keys, paid once per enumeration.
                    for (int i = 0; i < MAX_KEY_DEFINE; i++) {
                        if (AuraKeyTable[i] == 0)
                            continue;

                        foreach (IAuraRgbKey key in keyboard.Keys) {
                            if (key.Code == AuraKeyTable[i]) {
                                newDev.keyLocation[i].X = key.X;
                                newDev.keyLocation[i].Y = key.Y;
                            }
                        }
                    }
                }

                devList.Add(newDev);
            }
        }
        
        /// <summary>
        /// Sends the init message with an empty script element and always returns 0.
        /// </summary>
        int EnterGameMode() {
            string xml = AURA_MSG_HEAD + AURA_MSG_INIT_ENGINE + AURA_MSG_END;
            m_serviceMediator.set_XmlGameScript(xml);
            return 0;
        }

        int ExitGameMode() {
            string xml = AURA_MSG_HEAD + AURA_MSG_QUIT_GAME + AURA_MSG_END;
            m_serviceMediator.set_XmlGameScript(xml);
            return 0;
        }

        /// <summary>
        /// The file text is inserted unchanged inside the script element. A missing file is printed
        /// and also returns 0, so the return value is the same whether or not a script was sent.
        /// </summary>
        int SendXmlScript(string path) {
            if (File.Exists(path) == false) {
                Console.WriteLine("Open script file fail!");
                return 0;
            }
            string xml = AURA_MSG_HEAD + AURA_MSG_SEND_SCRIPT + File.ReadAllText(path) + AURA_MSG_END;
            m_serviceMediator.set_XmlGameScript(xml);
            return 0;
        }


        /// <summary>
        /// Packs red into bits 0-7, green into 8-15, blue into 16-23 and a into 24-31. Nothing is
        /// masked, so a channel above 255 overlaps the next field. Example: (255, 128, 0, 0) gives
        /// 0xFF | 0x8000 = 0x000080FF.
        /// </summary>
        private uint RGBToUInt(uint r, uint g, uint b, uint a) {
            return r | (a << 24) | (g << 8) | (b<<16);
        }

        /// <summary>
        /// The init-game message goes to the mediator before the SDK switches mode.
        /// </summary>
        public void EnterSDKMode() {
            EnterGameMode();
            m_sdk.SwitchMode();
        }

        /// <summary>
        /// Reverses EnterSDKMode: control is released first, then the quit message is sent. The
        /// cast throws InvalidCastException if the SDK object does not implement IAuraSdk2.
        /// </summary>
        public void ExitSDKMode() {
            IAuraSdk2 sdk2 = (IAuraSdk2)m_sdk;
            sdk2.ReleaseControl(0);
            ExitGameMode();
        }

        //ASUS SDK only can set each device to the same color in this same time slot
        //so, please add all Lights before apply
        public void SetAllLightsToColor(uint r, uint g, uint b, uint a) {
            // Enters SDK mode on every call, then colors every light of every enumerated device
            // and queues one Apply per device. An exception is printed and swallowed, so devices
            // handled before the failure keep the new color and later ones are untouched.
            uint clr = RGBToUInt(r, g, b, a);

			EnterSDKMode ();
            try {
                foreach (IAuraSyncDevice dev in m_syncdevices) {
                    foreach (IAuraRgbLight light in dev.Lights) {
                        light.Color = clr;
                    }
                    ApplyKeyLight (dev);
                }
            } catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the width of the first device whose type equals devType exactly, or 0 when none
        /// matches.
        /// </summary>
        public int GetDevWidth(uint devType) {
            foreach(AuraDev dev in devList) {
                if(dev.devType == devType)
                    return dev.width;
            }
            return 0;
        }

        /// <summary>
        /// Same lookup as GetDevWidth, returning the height, or 0 when no device matches.
        /// </summary>
        public int GetDevHeight(uint devType) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType)
                    return dev.height;
            }
            return 0;
        }

        /// <summary>
        /// Updates every device of this type. The light index is width*y+x; with width 22, (3,2)
        /// writes light 47. x and y are not range-checked, so the index must fall inside
        /// lightArray. Each matching device gets its own queued Apply.
        /// </summary>
        public void UpdateDevKeyLightRGB(uint devType, uint x, uint y, uint r, uint g, uint b, uint a) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    dev.lightArray[dev.width * y + x].Color = RGBToUInt(r, g, b, a);
                    ApplyKeyLight(dev.device);
                }
            }
        }
        /// <summary>
        /// Draws src stretched over a new width x height render texture and leaves that texture as
        /// the active target. It neither restores the previous target nor frees the texture;
        /// ScaleTexture does both after reading the pixels back.
        /// </summary>
        private static void TextureGPUScale(Texture2D src, int width, int height, FilterMode fmode = FilterMode.Trilinear)
        {
            //We need the source texture in VRAM because we render with it
            src.filterMode = fmode;
            src.Apply(true);

            //Using RTT for best quality and performance. Thanks, Unity 5
            RenderTexture rtt = new RenderTexture(width, height,32);

            //Set the RTT in order to render to it
            UnityEngine.Graphics.SetRenderTarget(rtt);

            //Setup 2D matrix in range 0..1, so nobody needs to care about sized
            GL.LoadPixelMatrix(0, 1, 1, 0);

            //Then clear & draw the texture to fill the entire RTT.
            GL.Clear(  true, true, new UnityEngine.Color(0, 0, 0, 0));
            UnityEngine.Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
        }
        /// <summary>
        /// Saves RenderTexture.active first, because TextureGPUScale changes it. ReadPixels copies
        /// from the active target, so it must run before the old target is restored. The temporary
        /// render texture is then fetched from RenderTexture.active and destroyed.
        /// </summary>
        public static Texture2D ScaleTexture(Texture2D src, int width, int height, FilterMode mode=FilterMode.Trilinear)
        {
            Rect texR = new Rect(0, 0, width, height);
            RenderTexture previous = RenderTexture.active;

            TextureGPUScale(src, width, height, mode);

            //Get rendered data back to a new texture
            // alloc new texture because we resize it
            Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
            result.Resize(width, height);
            result.ReadPixels(texR, 0, 0, true);
            RenderTexture rtt = RenderTexture.active;
            RenderTexture.active = previous;
            UnityEngine.Object.Destroy(rtt);

            return result;
        }
        /// <summary>
        /// Scales the capture to exactly the device's width x height so that each pixel maps to one
        /// light, then flips the rows. Unity's GetPixels starts at the bottom row, so pixel row y
        /// goes to light row height-1-y.
        /// </summary>
        public void UpdateDevKeyLightFrameFromTexture(uint devType, Texture2D captureTexture) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    Texture2D downScaleTexture = ScaleTexture(captureTexture, dev.width, dev.height);
                    UnityEngine.Color[] pixcolor = downScaleTexture.GetPixels();
                    // The scaled texture is only needed for its pixel array, so it is destroyed
                    // right away instead of piling up one texture per frame.
                    UnityEngine.Object.Destroy(downScaleTexture);
                    for (uint y = 0; y < dev.height; y++) {
                        for (uint x = 0; x < dev.width; x++) {
                            UnityEngine.Color clr = pixcolor[dev.width * y + x];
                            // Channels in 0..1 are multiplied by 255 and truncated, so 0.5 becomes
                            // 127. Alpha is always 0. With height 6, pixel row 0 fills lights
                            // 5*width through 5*width+width-1.
                            dev.lightArray[dev.width * (dev.height - 1 - y) + x].Color = RGBToUInt((uint)(255 * clr.r), (uint)(255 * clr.g), (uint)(255 * clr.b), 0);
                        }
                    }
                    ApplyKeyLight(dev.device);
                }
            }
        }
        /// <summary>
        /// Returns 1 for a null bitmap or a rectangle outside the device, and 0 otherwise,
        /// including when no device matches. The bitmap is read at the same coordinates the lights
        /// use, so it must be at least ori_x+update_width wide and ori_y+update_height tall.
        /// </summary>
        public uint UpdateDevKeyLightFrameFromBitmap(uint devType, Bitmap framebitmap, int ori_x, int ori_y, int update_width, int update_height) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    if (framebitmap == null) {
                        Debug.Log("UpdateDevKeyLightFrameFromBitmap input parameter fail");
                        return 1;
                    }
                    // Example: width 10, ori_x 8, update_width 3 gives 8+3=11, which exceeds 10,
                    // so the call is rejected. Negative origins or sizes are not checked here.
                    if (ori_x >= dev.width || ori_y >= dev.height || ori_x + update_width > dev.width || ori_y + update_height > dev.height) {
                        Debug.Log("UpdateDevKeyLightFrameFromBitmap input parameter fail");
                        return 1;
                    }

                    for (int y = ori_y; y < ori_y + update_height; y++) {
                        for (int x = ori_x; x < ori_x + update_width; x++) {
                            System.Drawing.Color clr = framebitmap.GetPixel(x, y);
                            // Unlike the texture path, rows are not flipped: bitmap row 0 lights
                            // the device's row 0.
                            dev.lightArray[dev.width * y + x].Color = RGBToUInt(clr.R, clr.G, clr.B, 0);
                        }
                    }
                    ApplyKeyLight(dev.device);
                }
            }
            return 0;
        }

        private void ApplyDevKeyLight(uint devType) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    ApplyKeyLight(dev.device);
                }

            }
        }

        /// <summary>
        /// Fills the slot at each Unity KeyCode value with the device's key code. Every KeyCode
        /// used here must be below MAX_KEY_DEFINE, or the store throws IndexOutOfRangeException
        /// while the constructor runs. Keys not listed keep 0.
        /// </summary>
        private void ContructAuraKeyTable() {
            for (int i = 0; i < MAX_KEY_DEFINE; i++)
                AuraKeyTable[i] = 0;
            AuraKeyTable[(int)KeyCode.Escape] = 1;
            AuraKeyTable[(int)KeyCode.Alpha1] = 2;

            AuraKeyTable[(int)KeyCode.Alpha2] = 3;
            AuraKeyTable[(int)KeyCode.Alpha3] = 4;
            AuraKeyTable[(int)KeyCode.Alpha4] = 5;
            AuraKeyTable[(int)KeyCode.Alpha5] = 6;
            AuraKeyTable[(int)KeyCode.Alpha6] = 7;

            AuraKeyTable[(int)KeyCode.Alpha7] = 8;
            AuraKeyTable[(int)KeyCode.Alpha8] = 9;
            AuraKeyTable[(int)KeyCode.Alpha9] = 10;
            AuraKeyTable[(int)KeyCode.Alpha0] = 11;
            AuraKeyTable[(int)KeyCode.Minus] = 12;

            AuraKeyTable[(int)KeyCode.Equals] = 13;
            AuraKeyTable[(int)KeyCode.Backspace] = 14;
            AuraKeyTable[(int)KeyCode.Tab] = 15;
            AuraKeyTable[(int)KeyCode.Q] = 16;
            AuraKeyTable[(int)KeyCode.W] = 17;

            AuraKeyTable[(int)KeyCode.E] = 18;
            AuraKeyTable[(int)KeyCode.R] = 19;
            AuraKeyTable[(int)KeyCode.T] = 20;
            AuraKeyTable[(int)KeyCode.Y] = 21;
            AuraKeyTable[(int)KeyCode.U] = 22;

            AuraKeyTable[(int)KeyCode.I] = 23;
            AuraKeyTable[(int)KeyCode.O] = 24;
            AuraKeyTable[(int)KeyCode.P] = 25;
            AuraKeyTable[(int)KeyCode.LeftBracket] = 26;
            AuraKeyTable[(int)KeyCode.RightBracket] = 27;

            AuraKeyTable[(int)KeyCode.Return] = 28;
            AuraKeyTable[(int)KeyCode.LeftControl] = 29;
            AuraKeyTable[(int)KeyCode.A] = 30;
            AuraKeyTable[(int)KeyCode.S] = 31;
            AuraKeyTable[(int)KeyCode.D] = 32;

            AuraKeyTable[(int)KeyCode.F] = 33;
            AuraKeyTable[(int)KeyCode.G] = 34;
            AuraKeyTable[(int)KeyCode.H] = 35;
            AuraKeyTable[(int)KeyCode.J] = 36;
            AuraKeyTable[(int)KeyCode.K] = 37;

            AuraKeyTable[(int)KeyCode.L] = 38;
            AuraKeyTable[(int)KeyCode.Semicolon] = 39;
            AuraKeyTable[(int)KeyCode.Quote] = 40;
            AuraKeyTable[(int)KeyCode.BackQuote] = 41;
            AuraKeyTable[(int)KeyCode.LeftShift] = 42;

            AuraKeyTable[(int)KeyCode.Backslash] = 43;
            AuraKeyTable[(int)KeyCode.Z] = 44;
            AuraKeyTable[(int)KeyCode.X] = 45;
            AuraKeyTable[(int)KeyCode.C] = 46;
            AuraKeyTable[(int)KeyCode.V] = 47;

            AuraKeyTable[(int)KeyCode.B] = 48;
            AuraKeyTable[(int)KeyCode.N] = 49;
            AuraKeyTable[(int)KeyCode.M] = 50;
            AuraKeyTable[(int)KeyCode.Comma] = 51;
            AuraKeyTable[(int)KeyCode.Period] = 52;

            AuraKeyTable[(int)KeyCode.Slash] = 53;
            AuraKeyTable[(int)KeyCode.RightShift] = 54;
            AuraKeyTable[(int)KeyCode.KeypadMultiply] = 55; // on numpad	
            AuraKeyTable[(int)KeyCode.LeftAlt] = 56;
            AuraKeyTable[(int)KeyCode.Space] = 57;

            AuraKeyTable[(int)KeyCode.CapsLock] = 58;
            AuraKeyTable[(int)KeyCode.F1] = 59;
            AuraKeyTable[(int)KeyCode.F2] = 60;
            AuraKeyTable[(int)KeyCode.F3] = 61;
            AuraKeyTable[(int)KeyCode.F4] = 62;

            AuraKeyTable[(int)KeyCode.F5] = 63;
            AuraKeyTable[(int)KeyCode.F6] = 64;
            AuraKeyTable[(int)KeyCode.F7] = 65;
            AuraKeyTable[(int)KeyCode.F8] = 66;
            AuraKeyTable[(int)KeyCode.F9] = 67;

            AuraKeyTable[(int)KeyCode.F10] = 68;
            AuraKeyTable[(int)KeyCode.Numlock] = 69;
            AuraKeyTable[(int)KeyCode.ScrollLock] = 70;
            AuraKeyTable[(int)KeyCode.Keypad7] = 71;
            AuraKeyTable[(int)KeyCode.Keypad8] = 72;

            AuraKeyTable[(int)KeyCode.Keypad9] = 73;
            AuraKeyTable[(int)KeyCode.KeypadMinus] = 74; // on numpad	
            AuraKeyTable[(int)KeyCode.Keypad4] = 75;
            AuraKeyTable[(int)KeyCode.Keypad5] = 76;
            AuraKeyTable[(int)KeyCode.Keypad6] = 77;

            AuraKeyTable[(int)KeyCode.KeypadPlus] = 78; // on numpad
            AuraKeyTable[(int)KeyCode.Keypad1] = 79;
            AuraKeyTable[(int)KeyCode.Keypad2] = 80;
            AuraKeyTable[(int)KeyCode.Keypad3] = 81;
            AuraKeyTable[(int)KeyCode.Keypad0] = 82;

            AuraKeyTable[(int)KeyCode.KeypadPeriod] = 83; // on numpad
            AuraKeyTable[(int)KeyCode.F11] = 87;
            AuraKeyTable[(int)KeyCode.F12] = 88;
            AuraKeyTable[(int)KeyCode.KeypadEnter] = 156; // on numpad
            AuraKeyTable[(int)KeyCode.RightControl] = 157;

            AuraKeyTable[(int)KeyCode.KeypadDivide] = 181; // on numpad
            AuraKeyTable[(int)KeyCode.SysReq] = 183;
            AuraKeyTable[(int)KeyCode.RightAlt] = 184;
            AuraKeyTable[(int)KeyCode.Pause] = 197;
            AuraKeyTable[(int)KeyCode.Home] = 199;

            AuraKeyTable[(int)KeyCode.UpArrow] = 200;
            AuraKeyTable[(int)KeyCode.PageUp] = 201;
            AuraKeyTable[(int)KeyCode.LeftArrow] = 203;
            AuraKeyTable[(int)KeyCode.RightArrow] = 205;
            AuraKeyTable[(int)KeyCode.End] = 207;

            AuraKeyTable[(int)KeyCode.DownArrow] = 208;
            AuraKeyTable[(int)KeyCode.PageDown] = 209;
            AuraKeyTable[(int)KeyCode.Insert] = 210;
            AuraKeyTable[(int)KeyCode.Delete] = 211;

            AuraKeyTable[(int)KeyCode.LeftWindows] = 219;
            AuraKeyTable[(int)KeyCode.Menu] = 221;
        }

        /// <summary>
        /// Does no range check, so the key must be below MAX_KEY_DEFINE.
        /// </summary>
        private int UnityKeyCodeToAuraKeyCode(KeyCode key) {
            return AuraKeyTable[(int)key];
        }

        /// <summary>
        /// Rejects non-keyboard types, out-of-range keys and unmapped keys before it touches any
        /// device. get_Key is given the device key code from the table, not the Unity value. A null
        /// result is logged and that color is skipped.
        /// </summary>
        public void UpdateDevKeyLightRGBToKeyCode(uint devType, KeyCode key, uint r, uint g, uint b, uint a) {
            if (devType != (DEVTYPE_KEYBOARD) && (devType != DEVTYPE_NBKEYBOARD)) {
                Debug.Log("UpdateDevKeyLightRGBToKeyCode: DEVTYPE wrong!");
                return;
            }


            if ((int)key >= MAX_KEY_DEFINE) {
                Debug.Log("UpdateDevKeyLightRGBToKeyCode: Key Code out of range!");
                return;
            }
            if (AuraKeyTable[(int)key] == 0) {
                return;
            }


            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    IAuraSyncKeyboard keyboard = (IAuraSyncKeyboard)dev.device;
                    IAuraRgbLight light = keyboard.get_Key(AuraKeyTable[(int)key]);
                    if (light != null) {
                        light.Color = RGBToUInt(r, g, b, a);
                    } else {
                        Debug.Log("UpdateDevKeyLightRGBToKeyCode: Can not find out key");
                    }
                }
                ApplyKeyLight(dev.device);
            }
        }

        /// <summary>
        /// Checks only the static table. A true result means a mapping exists, not that a device of
        /// this type was enumerated or that its keyboard has the key.
        /// </summary>
        public bool IsKeyCodeAvailable(uint devType,  KeyCode key) {
            if (devType != (DEVTYPE_KEYBOARD) && (devType != (DEVTYPE_NBKEYBOARD))) {
                Debug.Log("IsKeyCodeAvailable: DEVTYPE wrong!");
                return false;
            }


            if ((int)key >= MAX_KEY_DEFINE) {
                Debug.Log("IsKeyCodeAvailable: Key Code out of range!");
                return false;
            }
            if (AuraKeyTable[(int)key] == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the position EnumerateDev stored under the Unity KeyCode value. It returns 0 for a
        /// wrong type, an out-of-range or unmapped key, or no matching device, and also for a key
        /// that really sits at x 0, so call IsKeyCodeAvailable to tell these cases apart.
        /// </summary>
        public int GetKeyCodeX(uint devType, KeyCode key) {
            if (devType != (DEVTYPE_KEYBOARD) && (devType != (DEVTYPE_NBKEYBOARD))) {
                Debug.Log("GetKeyCodeX: DEVTYPE wrong!");
                return 0;
            }


            if ((int)key >= MAX_KEY_DEFINE) {
                Debug.Log("GetKeyCodeX: Key Code out of range!");
                return 0;
            }
            if (AuraKeyTable[(int)key] == 0) {
                return 0;
            }

            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    return dev.keyLocation[(int)key].X;
                }
            }
            return 0;
        }

        /// <summary>
        /// Same checks and zero fallback as GetKeyCodeX, returning the Y coordinate instead.
        /// </summary>
        public int GetKeyCodeY(uint devType, KeyCode key) {
            if (devType != (DEVTYPE_KEYBOARD) && (devType != (DEVTYPE_NBKEYBOARD))) {
                Debug.Log("GetKeyCodeY: DEVTYPE wrong!");
                return 0;
            }


            if ((int)key >= MAX_KEY_DEFINE) {
                Debug.Log("GetKeyCodeY: Key Code out of range!");
                return 0;
            }
            if (AuraKeyTable[(int)key] == 0) {
                return 0;
            }

            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    return dev.keyLocation[(int)key].Y;
                }
            }
            return 0;
        }

        private static Bitmap Texture2Image(Texture2D texture) {
            if (texture == null) { return null; }

            byte[] imagedata = texture.EncodeToPNG();
            MemoryStream ms_image = new MemoryStream(imagedata);
            ms_image.Seek(0, SeekOrigin.Begin);
            Image img = Image.FromStream(ms_image);
            ms_image.Close();
            ms_image = null;

            return (Bitmap)img;
        }

        /// <summary>
        /// Clears the layers on every device of this type. Layers otherwise keep adding up across
        /// the Create calls.
        /// </summary>
        public void ClearDevAnimationLayers(uint devType) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    dev.animation.ClearLayers();
                }
            }
        }

        /// <summary>
        /// Creates a layer from the device's own animation engine, passes placement and repeat
        /// settings to init, loads the GIF, and then adds the layer. UpdateDevAnimation renders
        /// whatever layers have been added so far.
        /// </summary>
        public void CreateDevAnimationLayerWithGIF(uint devType, string pathname, int offsetX, int offsetY, bool isFullFrame, int width, int height, bool isRepeat) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    IAuraLayer layer = dev.animation.CreateLayer();
                    layer.init(isRepeat, offsetX, offsetY, isFullFrame, width, height);
                    layer.AddGif(pathname);
                    dev.animation.AddLayer(layer);
                }
            }
        }

        /// <summary>
        /// Same sequence as the GIF variant, loading a static picture with the given frame count
        /// instead.
        /// </summary>
        public void CreateDevAnimationLayerWithPicture(uint devType, string pathname, int framecount, int offsetX, int offsetY, bool isFullFrame, int width, int height, bool isRepeat) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    IAuraLayer layer = dev.animation.CreateLayer();
                    layer.init(isRepeat, offsetX, offsetY, isFullFrame, width, height);
                    layer.AddStaticPicture(pathname, framecount);
                    dev.animation.AddLayer(layer);
                }
            }
        }
        /// <summary>
        /// Forwards with zero offsets, isFullFrame true and a zero width and height.
        /// </summary>
        public void CreateDevAnimationFullFrameLayerWithGIF(uint devType, string pathname, bool isRepeat) {
            CreateDevAnimationLayerWithGIF(devType, pathname, 0, 0, true, 0, 0, isRepeat);
        }

        public void CreateDevAnimationFullFrameLayerWithPicture(uint devType, string pathname, int framecount, bool isRepeat) {
            CreateDevAnimationLayerWithPicture(devType, pathname, framecount, 0, 0, true, 0, 0, isRepeat);
        }

        /// <summary>
        /// Gets the next frame from the engine as a GDI bitmap handle, copies it into
        /// animationBitmap, frees the handle, then writes each pixel to light width*y+x. Only
        /// InvalidOperationException is caught and printed; the Apply is queued even after that
        /// exception.
        /// </summary>
        public void UpdateDevAnimation(uint devType) {
            foreach (AuraDev dev in devList) {
                if (dev.devType == devType) {
                    try {
                        IntPtr hBitmap = dev.animation.Update();
                        dev.animationBitmap = Image.FromHbitmap(hBitmap);
                        DeleteObject(hBitmap);
                        // The loop bounds come from the engine's reported size, while the index
                        // uses dev.width, so the two sizes must agree for pixels to land on the
                        // right lights.
                        for (int y = 0; y < dev.animation.GetHeight(); y++) {
                            for (int x = 0; x < dev.animation.GetWidth(); x++) {
                                System.Drawing.Color clr = dev.animationBitmap.GetPixel(x, y);
                                dev.lightArray[dev.width * y + x].Color = RGBToUInt(clr.R, clr.G, clr.B, 0);
                            }
                        }

                    }
                    catch (InvalidOperationException ex) {
                        Console.WriteLine(ex.ToString());
                    }

                    ApplyKeyLight(dev.device);
                }
            }
            return;
        }

        /// <summary>
        /// Static, so it is shared by every instance: only one Apply runs at a time across all
        /// devices and all DradeNix objects.
        /// </summary>
        private static readonly object m_applyLock = new object();

        /// <summary>
        /// Runs on a pool thread with the device that ApplyKeyLight queued.
        /// </summary>
        private static void ApplyKeyLightThread(object device) {
            lock (m_applyLock) {
                (device as IAuraSyncDevice).Apply();
            }
        }

        /// <summary>
        /// Returns at once, and Apply runs later on a pool thread. Colors written after this call
        /// but before the work item runs can be included in that Apply. The thread pool does not
        /// preserve queue order, so several pending Applies may run in any order.
        /// </summary>
        private void ApplyKeyLight(IAuraSyncDevice device) {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ApplyKeyLightThread), device);
        }
    }
}
