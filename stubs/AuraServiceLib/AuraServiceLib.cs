// Stand-in for the Aura SDK's COM service (AuraServiceLib) and the devices it drives. The hardware is
// simulated: a caller plugs devices into AuraSdkClass.Devices before it creates DradeNix, and reads
// each device's Leds to see what it shows.
using System.Collections;
using System.Collections.Generic;

namespace AuraServiceLib {
    public interface IAuraRgbLight {
        uint Color { get; set; }
    }

    public interface IAuraRgbKey : IAuraRgbLight {
        ushort Code { get; }
        int X { get; }
        int Y { get; }
    }

    public interface IAuraSyncDevice {
        uint Type { get; }
        string Name { get; }
        int Width { get; }
        int Height { get; }
        List<IAuraRgbLight> Lights { get; }
        void Apply();
    }

    public interface IAuraSyncKeyboard : IAuraSyncDevice {
        List<IAuraRgbKey> Keys { get; }
        IAuraRgbKey get_Key(ushort code);
    }

    public interface IAuraSyncDeviceCollection : IEnumerable {
    }

    public interface IAuraSdk {
        IAuraSyncDeviceCollection Enumerate(uint devType);
        void SwitchMode();
    }

    public interface IAuraSdk2 : IAuraSdk {
        void ReleaseControl(uint devType);
    }

    class AuraSyncDeviceCollection : List<IAuraSyncDevice>, IAuraSyncDeviceCollection {
    }

    class AuraRgbLight : IAuraRgbLight {
        public uint Color { get; set; }
    }

    // a key shows the colour of the light at its x, y
    class AuraRgbKey : IAuraRgbKey {
        private IAuraRgbLight m_light;

        public AuraRgbKey(ushort code, int x, int y, IAuraRgbLight light) {
            Code = code; X = x; Y = y;
            m_light = light;
        }

        public ushort Code { get; }
        public int X { get; }
        public int Y { get; }
        public uint Color { get { return m_light.Color; } set { m_light.Color = value; } }
    }

    public class SimulatedDevice : IAuraSyncDevice {
        // what the LEDs show since the last Apply, row by row from the top
        public uint[] Leds;

        public SimulatedDevice(uint type, string name, int width, int height) {
            Type = type; Name = name; Width = width; Height = height;
            Lights = new List<IAuraRgbLight>();
            for (int i = 0; i < width * height; i++)
                Lights.Add(new AuraRgbLight());
            Leds = new uint[width * height];
        }

        public uint Type { get; }
        public string Name { get; }
        public int Width { get; }
        public int Height { get; }
        public List<IAuraRgbLight> Lights { get; }

        public void Apply() {
            if (!AuraSdkClass.HasControl)
                return;
            for (int i = 0; i < Leds.Length; i++)
                Leds[i] = Lights[i].Color;
        }
    }

    public class SimulatedKeyboard : SimulatedDevice, IAuraSyncKeyboard {
        public SimulatedKeyboard(uint type, string name, int width, int height) : base(type, name, width, height) {
            Keys = new List<IAuraRgbKey>();
        }

        public List<IAuraRgbKey> Keys { get; }

        public void AddKey(ushort code, int x, int y) {
            Keys.Add(new AuraRgbKey(code, x, y, Lights[Width * y + x]));
        }

        public IAuraRgbKey get_Key(ushort code) {
            foreach (IAuraRgbKey key in Keys) {
                if (key.Code == code)
                    return key;
            }
            return null;
        }
    }

    public class AuraSdkClass : IAuraSdk2 {
        // the devices plugged in
        public static List<SimulatedDevice> Devices = new List<SimulatedDevice>();

        // whether the program, not the service, drives the lighting
        public static bool HasControl { get; private set; }

        public IAuraSyncDeviceCollection Enumerate(uint devType) {
            AuraSyncDeviceCollection found = new AuraSyncDeviceCollection();
            foreach (SimulatedDevice dev in Devices) {
                if (devType == 0 || dev.Type == devType)
                    found.Add(dev);
            }
            return found;
        }

        public void SwitchMode() {
            HasControl = true;
        }

        public void ReleaseControl(uint devType) {
            HasControl = false;
        }
    }
}
