// Stand-in for game pads, which these machines lack. Started inside the game's own process through
// DOTNET_STARTUP_HOOKS, it attaches virtual game controllers to the SDL library that MonoGame uses,
// moves their triggers and Back button from commands read on standard input ("1 right 0.5",
// "2 left 0.25", "1 back 1": pad number, control, value) and prints each vibration a pad receives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// The startup hook that .NET runs before the game's Main.
/// </summary>
public static unsafe class StartupHook
{
    const uint InitJoystick = 0x200;
    const uint InitGameController = 0x2000;
    const int AxisTriggerLeft = 4;
    const int AxisTriggerRight = 5;
    const int ButtonBack = 4;

    /// <summary>
    /// SDL_VirtualJoystickDesc, version 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct VirtualJoystickDesc
    {
        public ushort Version, Type, Axes, Buttons, Hats, VendorId, ProductId, Padding;
        public uint ButtonMask, AxisMask;
        public IntPtr Name, UserData, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLed, SendEffect;
    }

    static IntPtr sdl;
    static readonly Dictionary<int, IntPtr> pads = new Dictionary<int, IntPtr>();

    /// <summary>
    /// In the game's process, loads SDL, starts its joystick and game controller parts, and starts
    /// reading commands.
    /// </summary>
    public static void Initialize()
    {
        // dotnet run, its build and the content builder inherit the hook too: only the game takes it.
        if (!Assembly.GetEntryAssembly().GetReferencedAssemblies().Any(name => name.Name == "MonoGame.Framework"))
        {
            return;
        }
        string local = Path.Combine(AppContext.BaseDirectory, "runtimes", RuntimeInformation.RuntimeIdentifier, "native", "libSDL2-2.0.so.0");
        sdl = NativeLibrary.Load(File.Exists(local) ? local : "libSDL2-2.0.so.0");
        ((delegate* unmanaged<uint, int>)Function("SDL_InitSubSystem"))(InitJoystick | InitGameController);
        new Thread(ReadCommands) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Returns the address of one of SDL's functions.
    /// </summary>
    static IntPtr Function(string name)
    {
        return NativeLibrary.GetExport(sdl, name);
    }

    /// <summary>
    /// Reads one command a line until standard input ends.
    /// </summary>
    static void ReadCommands()
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 3 || !int.TryParse(words[0], CultureInfo.InvariantCulture, out int number)
                || !float.TryParse(words[2], CultureInfo.InvariantCulture, out float value))
            {
                continue;
            }
            IntPtr pad = Attach(number);
            switch (words[1])
            {
                case "left":
                    SetTrigger(pad, AxisTriggerLeft, value);
                    break;
                case "right":
                    SetTrigger(pad, AxisTriggerRight, value);
                    break;
                case "back":
                    ((delegate* unmanaged<IntPtr, int, byte, int>)Function("SDL_JoystickSetVirtualButton"))(pad, ButtonBack, (byte)(value != 0 ? 1 : 0));
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the pad with this number, attaching it with its triggers at rest when it is new.
    /// </summary>
    static IntPtr Attach(int number)
    {
        if (pads.TryGetValue(number, out IntPtr pad))
        {
            return pad;
        }
        var desc = new VirtualJoystickDesc
        {
            Version = 1,
            Type = 1,
            Axes = 6,
            Buttons = 15,
            ButtonMask = (1u << 15) - 1,
            AxisMask = (1u << 6) - 1,
            Name = Marshal.StringToHGlobalAnsi("Virtual Pad " + number),
            UserData = number,
            Rumble = (IntPtr)(delegate* unmanaged<IntPtr, ushort, ushort, int>)&Rumble,
        };
        ((delegate* unmanaged<void>)Function("SDL_LockJoysticks"))();
        int index = ((delegate* unmanaged<VirtualJoystickDesc*, int>)Function("SDL_JoystickAttachVirtualEx"))(&desc);
        pad = ((delegate* unmanaged<int, IntPtr>)Function("SDL_JoystickOpen"))(index);
        SetTrigger(pad, AxisTriggerLeft, 0);
        SetTrigger(pad, AxisTriggerRight, 0);
        ((delegate* unmanaged<void>)Function("SDL_UnlockJoysticks"))();
        pads[number] = pad;
        return pad;
    }

    /// <summary>
    /// Sets a trigger from 0 to 1; SDL reads a virtual trigger over the whole axis range.
    /// </summary>
    static void SetTrigger(IntPtr pad, int axis, float value)
    {
        ((delegate* unmanaged<IntPtr, int, short, int>)Function("SDL_JoystickSetVirtualAxis"))(pad, axis, (short)Math.Round(value * 65535 - 32768));
    }

    /// <summary>
    /// SDL's Rumble callback: prints the low- and high-frequency motor speeds, 0 to 1.
    /// </summary>
    [UnmanagedCallersOnly]
    static int Rumble(IntPtr userData, ushort low, ushort high)
    {
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "pad {0} rumble {1:0.00} {2:0.00}", userData, low / 65535f, high / 65535f));
        return 0;
    }
}
