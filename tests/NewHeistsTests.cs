using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using Xunit;

// Drives the real NewHeists as the host does, through the stand-in; one class, so one test at a time.
public class NewHeistsTests : IDisposable
{
    static readonly Vector3 Depot = new Vector3(-516.355f, -612.375f, 29.9f);
    static readonly Vector3 Bank = new Vector3(235.265f, 216.87f, 106.29f);
    static readonly string ShippedDirectory = AppDomain.CurrentDomain.BaseDirectory;

    readonly Ped player = Game.Player.Character;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    public NewHeistsTests()
    {
        // World's lists are static and outlive each test, so anything a previous test spawned
        // would otherwise still be counted here.
        World.Entities.Clear();
        World.Blips.Clear();
        World.Pickups.Clear();
        player.Position = new Vector3(0, 0, 0);
        // The settings test moves the working directory to a temporary folder, so each test
        // returns to the shipped directory, where the build lays the scripts folder with its ini.
        Environment.CurrentDirectory = ShippedDirectory;
        Console.SetOut(output);
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    static void Press(Script script, Keys key)
    {
        script.RaiseKeyDown(key);
        script.RaiseKeyUp(key);
    }

    /// <summary>
    /// Presses F10, then places the player and ticks once, so whatever the mod spawns at that spot
    /// already exists when the helper returns.
    /// </summary>
    NewHeists Enabled(Vector3 at)
    {
        NewHeists script = new NewHeists();
        Press(script, Keys.F10);
        player.Position = at;
        script.RaiseTick();
        return script;
    }

    int Count(string text)
    {
        // Splitting on the text gives one piece more than its occurrences: "a x b x" split on "x"
        // gives three pieces, so a count of two.
        return output.ToString().Split(new[] { text }, StringSplitOptions.None).Length - 1;
    }

    static T[] Made<T>(object model) where T : Entity
    {
        // Matching is by name, so a VehicleHash, a PedHash or a string all work, because a Model
        // made from an enum keeps the enum's ToString name.
        return World.Entities.OfType<T>().Where(entity => entity.Model.ToString() == model.ToString()).ToArray();
    }

    static Ped DriverOf(VehicleHash model)
    {
        // Single throws unless there is exactly one vehicle of that model and exactly one ped in
        // its driver's seat, -1.
        return World.Entities.OfType<Ped>().Single(ped => ped.IsInVehicle(Made<Vehicle>(model).Single()) && ped.Seat == -1);
    }

    [Fact]
    public void Settings_KeysComeFromTheIni_NamesIgnoreCase_AndAnUnknownNameThrows()
    {
        Press(new NewHeists(), Keys.F10);
        Assert.Equal(1, Count("enabled"));

        string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // The ini goes to scripts\NewHeists_config.ini under a fresh current directory, so the
        // next instance reads this file and not the shipped one.
        string ini = Path.Combine(Directory.CreateDirectory(Path.Combine(directory, "scripts")).FullName, "NewHeists_config.ini");
        Environment.CurrentDirectory = directory;
        File.WriteAllText(ini, "[Core]\nEnableKey=numpad7\nDisableKey=NUMPAD8\n");
        NewHeists script = new NewHeists();
        Press(script, Keys.NumPad7);
        Press(script, Keys.NumPad8);
        Assert.Equal(2, Count("enabled"));
        Assert.Equal(1, Count("disabled"));

        File.WriteAllText(ini, "[Core]\nEnableKey=NoSuchKey\nDisableKey=F11\n");
        // Enum.Parse throws ArgumentException for a name that Keys lacks, and the constructor lets
        // that exception through.
        Assert.Throws<ArgumentException>(() => new NewHeists());
        Directory.Delete(directory, true);
    }

    [Fact]
    public void EnableKey_MakesTwoMissionBlips_Once()
    {
        // A second F10 press while the mod is on must neither print again nor add blips.
        Press(Enabled(player.Position), Keys.F10);

        Assert.Equal(new[] { Depot, Bank }, World.Blips.Select(blip => blip.Position));
        Assert.All(World.Blips, blip => Assert.Equal("130 0.8 HeistSetup Blue True", string.Join(" ", blip.Alpha, blip.Scale, blip.Sprite, blip.Color, blip.IsShortRange)));
        Assert.Equal(1, Count("NewHeists Modification ~g~enabled!"));
    }

    [Fact]
    public void DisableKey_RemovesBlipsAndMissionEntities_OnlyWhileOn()
    {
        // An F11 press before any enable must print nothing, and of the two later presses only the
        // first may reset.
        Press(new NewHeists(), Keys.F11);
        NewHeists script = Enabled(Depot);
        Press(script, Keys.F11);
        Press(script, Keys.F11);

        Assert.Empty(World.Blips);
        Assert.Empty(World.Entities);
        Assert.Equal(1, Count("has been ~r~resetted."));
        Assert.Equal(1, Count("NewHeists Modification ~r~disabled!"));
    }

    [Fact]
    public void NearTheDepot_TheArmoredTruckMissionSpawns()
    {
        NewHeists script = Enabled(player.Position);
        // The player switches to another character, at the depot, after the script started.
        Game.Player.Character = World.CreatePed("player", Depot);
        script.RaiseTick();

        Vehicle truck = Made<Vehicle>(VehicleHash.Stockade).Single();
        Assert.Equal("MoneyCar", truck.NumberPlate);
        Assert.Single(World.Blips, blip => blip.Entity == truck);
        Assert.Single(Made<Vehicle>(VehicleHash.Huntley));
        Assert.Single(Made<Ped>(PedHash.LesterCrest));
        // Guards are told apart from Lester and the player as peds holding exactly two weapons,
        // each with 300 rounds.
        Ped[] guards = World.Entities.OfType<Ped>().Where(ped => ped.Weapons.Ammo.Count == 2 && ped.Weapons.Ammo.Values.All(ammo => ammo == 300)).ToArray();
        Assert.Equal(4, guards.Length);
        foreach (Vehicle vehicle in World.Entities.OfType<Vehicle>())
            Assert.Equal(new[] { -1, 0 }, guards.Where(guard => guard.IsInVehicle(vehicle)).Select(guard => guard.Seat).OrderBy(seat => seat));
        Assert.Equal(1, Count("An ~b~armored truck~w~ has been spotted!"));
    }

    [Fact]
    public void TheTruckMission_SpawnsOnlyWithin200Units_WhileEnabled_AndOnce()
    {
        // The offset is along X only, so the distances are exactly 200.5 and 199.5, one on each
        // side of the 200 limit. Between them, the tick at the depot while the mod is disabled
        // must spawn nothing.
        NewHeists script = Enabled(new Vector3(Depot.X + 200.5f, Depot.Y, Depot.Z));
        Press(script, Keys.F11);
        player.Position = Depot;
        script.RaiseTick();
        Assert.Empty(World.Entities);

        Press(script, Keys.F10);
        player.Position = new Vector3(Depot.X + 199.5f, Depot.Y, Depot.Z);
        script.RaiseTick();
        // A second tick within range must not spawn a second truck.
        script.RaiseTick();
        Assert.Single(Made<Vehicle>(VehicleHash.Stockade));
    }

    [Fact]
    public void OnceTheGuardsSit_TheEscortIsOrderedOnce()
    {
        NewHeists script = Enabled(Depot);
        script.RaiseTick();

        Assert.Equal(new[] { "cruise in Stockade at speed 20" }, DriverOf(VehicleHash.Stockade).Task.Given);
        Assert.Equal(new[] { "follow Stockade in Huntley" }, DriverOf(VehicleHash.Huntley).Task.Given);
    }

    [Fact]
    public void InTheTruck_LesterGetsABlipAndRoute_Once()
    {
        NewHeists script = Enabled(Depot);
        Ped lester = Made<Ped>(PedHash.LesterCrest).Single();
        Assert.DoesNotContain(World.Blips, blip => blip.Entity == lester);

        Function.Call((Hash)(-4463541488414843736L), player, Made<Vehicle>(VehicleHash.Stockade).Single(), 20000, -1, 1.0, 0, 0);
        script.RaiseTick();
        script.RaiseTick();

        Blip mark = Assert.Single(World.Blips, blip => blip.Entity == lester);
        Assert.Equal("Lester Yellow 0.8 True", string.Join(" ", mark.Sprite, mark.Color, mark.Scale, mark.ShowRoute));
    }

    [Fact]
    public void AtLestersSpot_TheTruckIsOpened_TheCaseDropped_AndAllIsDeleted()
    {
        NewHeists script = Enabled(Depot);
        Vehicle truck = Made<Vehicle>(VehicleHash.Stockade).Single();
        // The player stands on foot 4.9 units along X from (693.555, -1013.4, 22.325), and nothing
        // may happen yet.
        player.Position = new Vector3(693.555f + 4.9f, -1013.4f, 22.325f);
        script.RaiseTick();
        Assert.Empty(World.Pickups);

        Function.Call((Hash)(-4463541488414843736L), player, truck, 20000, -1, 1.0, 0, 0);
        // Moving a seated player moves the truck too, so the truck now stands on this spot.
        player.Position = new Vector3(693.555f + 4.9f, -1013.4f, 22.325f);
        script.RaiseTick();

        Assert.False(truck.EngineRunning);
        Assert.Equal("BackLeftDoor BackRightDoor", string.Join(" ", truck.OpenDoors.OrderBy(door => door)));
        // The case lies at the truck's X, 2.9 further along Y and 0.6 higher: -1013.4 + 2.9 =
        // -1010.5 and 22.325 + 0.6 = 22.925.
        Assert.Equal("PICKUP_MONEY_SECURITY_CASE worth 25000 at (698.455, -1010.5, 22.925)", Assert.Single(World.Pickups).ToString());
        Assert.Empty(World.Entities);
        Assert.Equal(1, Count("has been ~r~ended."));

        // After the mission has ended, coming back to the depot spawns it again.
        player.Position = Depot;
        script.RaiseTick();
        Assert.Single(Made<Vehicle>(VehicleHash.Stockade));
    }

    [Fact]
    public void NearTheBank_TheRobberyIsPrompted_OncePerEnable_WithinFiveUnits()
    {
        NewHeists script = new NewHeists();
        player.Position = Bank;
        // A tick at the bank before the mod is enabled must not prompt.
        script.RaiseTick();
        Press(script, Keys.F10);
        player.Position = new Vector3(Bank.X, Bank.Y + 5.1f, Bank.Z);
        script.RaiseTick();
        Assert.Equal(0, Count("Find the ~g~Bank Manager"));

        player.Position = new Vector3(Bank.X, Bank.Y + 4.9f, Bank.Z);
        script.RaiseTick();
        // Two ticks within range print the prompt once. Disabling and enabling again lets the next
        // tick print it a second time.
        script.RaiseTick();
        Press(script, Keys.F11);
        Press(script, Keys.F10);
        script.RaiseTick();
        Assert.Equal(2, Count("Find the ~g~Bank Manager ~w~ and get the Keycard."));
    }
}
