// Does the script host's part: creates the mod as the host does, then reads the player's input
// from standard input, one command a line, and ticks the script once after each command.
//   key NAME   press and release a key
//   goto X Y Z move the player there (with the vehicle the player sits in)
//   enter      get into the nearest vehicle
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

static class Program
{
    static void Main()
    {
        // The host runs where .\scripts\NewHeists_config.ini is found; the build lays it here.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        Ped player = Game.Player.Character;
        NewHeists script = new NewHeists();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            if (words[0] == "key" && words.Length == 2)
            {
                Keys key = (Keys)Enum.Parse(typeof(Keys), words[1], true);
                script.RaiseKeyDown(key);
                script.RaiseKeyUp(key);
            }
            else if (words[0] == "goto" && words.Length == 4)
            {
                float[] xyz = words.Skip(1).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
                player.Position = new Vector3(xyz[0], xyz[1], xyz[2]);
            }
            else if (words[0] == "enter")
            {
                Vehicle nearest = World.Entities.OfType<Vehicle>().OrderBy(vehicle => vehicle.Position.DistanceTo(player.Position)).FirstOrDefault();
                // The same native the mod seats its guards with; seat -1 is the driver's.
                if (nearest != null) Function.Call((Hash)(-4463541488414843736L), player, nearest, 20000, -1, 1.0, 0, 0);
            }
            else
            {
                Console.WriteLine("commands: key NAME, goto X Y Z, enter");
            }
            script.RaiseTick();
        }
    }
}
