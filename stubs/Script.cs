// Stand-in for the game's scripting API (namespaces GTA, GTA.Native, GTA.Math): the game and its
// script host are not here. Only what the mod, the start example and the tests call. Whoever hosts
// a script raises its Tick and key events through RaiseTick, RaiseKeyDown and RaiseKeyUp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        public int Interval { get; set; }

        /// <summary>Pauses the calling script for that many milliseconds.</summary>
        public static void Wait(int ms)
        {
            Thread.Sleep(ms);
        }

        public void RaiseTick()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
        }

        public void RaiseKeyDown(Keys key)
        {
            if (KeyDown != null) KeyDown(this, new KeyEventArgs(key));
        }

        public void RaiseKeyUp(Keys key)
        {
            if (KeyUp != null) KeyUp(this, new KeyEventArgs(key));
        }
    }

    /// <summary>An INI file: [Section] lines, then Key=Value lines; names match ignoring case.</summary>
    public class ScriptSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ScriptSettings Load(string path)
        {
            ScriptSettings settings = new ScriptSettings();
            string section = "";
            foreach (string text in File.ReadAllLines(path.Replace('\\', Path.DirectorySeparatorChar)))
            {
                string line = text.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (equals > 0) settings.values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
            return settings;
        }

        /// <summary>The value, or null where the file has none.</summary>
        public string GetValue(string section, string key)
        {
            string value;
            return values.TryGetValue(section + "]" + key, out value) ? value : null;
        }
    }

    public static class UI
    {
        public static void Notify(string message, bool blinking)
        {
            World.Show("notification: " + message);
        }
    }

    public static class Game
    {
        public static Player Player { get; } = new Player();
    }

    public class Player
    {
        /// <summary>The player's ped, until the host switches the player to another character.</summary>
        public Ped Character { get; set; } = new Ped("player", new Vector3(0, 0, 0), 0);
    }

    public enum BlipSprite { Standard = 1, HeistSetup, Lester }
    public enum BlipColor { Blue = 1, Yellow }
    public enum VehicleHash { Stockade, Huntley }
    public enum PedHash { LesterCrest, Armoured01, Armoured01SMM, Armoured02SMM }
    public enum WeaponHash { CarbineRifle, APPistol }
    public enum VehicleWindowTint { PureBlack }
    public enum VehicleColor { PureWhite, MetallicSecuricorGreen, MatteBlack }
    public enum VehicleMod { Roof }
    public enum VehicleDoor { BackLeftDoor, BackRightDoor }
    public enum Relationship { Neutral, Companion }
}

namespace GTA.Native
{
    /// <summary>A native function's id.</summary>
    public enum Hash : long { }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments)
        {
            switch ((long)hash)
            {
                case -4463541488414843736L: // seats the ped (0) in the vehicle (1): seat (3) -1 is the driver's, 0 a passenger's
                    ((Ped)arguments[0]).SitIn((Vehicle)arguments[1], (int)arguments[3]);
                    break;
                case 1127840232930026496L: // the driver (0) in a vehicle (1) follows another vehicle (2)
                    ((Ped)arguments[0]).Task.Give("follow " + arguments[2] + " in " + arguments[1]);
                    break;
                case 7438089100197720433L: // drops a pickup of the model (0) at x, y, z (1 to 3) worth the value (5)
                    Pickup pickup = new Pickup((Model)arguments[0], new Vector3((float)arguments[1], (float)arguments[2], (float)arguments[3]), (int)arguments[5]);
                    World.Pickups.Add(pickup);
                    World.Show(pickup + " dropped");
                    break;
                default:
                    throw new NotSupportedException("The stand-in has no native " + (long)hash + ".");
            }
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 position)
        {
            float x = position.X - X, y = position.Y - Y, z = position.Z - Z;
            return (float)System.Math.Sqrt(x * x + y * y + z * z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
        }
    }
}
