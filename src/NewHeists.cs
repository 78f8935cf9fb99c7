/*
 * Adds a heist mod to the game that is switched on and off by two keys read from an INI file.
 * Turning it on places two short-range map blips, and turning it off removes them and deletes
 * every spawned entity. While it is on, the tick handler runs every 10 ms and moves the
 * armored-car job forward through boolean flags. Nearing the start spawns the convoy and Lester,
 * and the guards get driving tasks once all four are seated. Entering the stockade marks Lester
 * with a route, and reaching the end point drops a money case and deletes the job's entities.
 * Reaching the bank point only shows a notice.
 */
using System;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.Math;

/// <summary>
/// The game's script host creates this Script subclass and raises its Tick and key events.
/// </summary>
public class NewHeists : Script
{
    #region Variables for mod initialization
    private Blip surroundings_blip_armored_car;
    private Blip surroundings_blip_bank_robbery;
    #endregion

    #region Variables for Armored Car script
    /// <summary>
    /// Set once the guards have their driving tasks, so Give_Armored_Car_Tasks runs once per job;
    /// End_ArmoredCar and Disable_ArmoredCar clear it.
    /// </summary>
    private bool armoredCarTasksGiven = false;
    /// <summary>
    /// Set when Lester's blip is added, so staying in the stockade on later ticks does not add
    /// another blip.
    /// </summary>
    private bool setMarkerLester = false;

    private Vehicle stockade_v;
    private Vehicle Enus_Huntley_s;

    private Ped Guard_Driver_Stockade;
    private Ped Guard_Passenger_Stockade;
    private Ped Guard_Driver_Huntley;
    private Ped Guard_Passenger_Huntley;

    private Ped Lester_Crest;

    private Blip markArmoredCar;
    private Blip markLester;

    /// <summary>
    /// Stockade position, captured in End_ArmoredCar after the truck stops and used to place the
    /// money case.
    /// </summary>
    private float truckPosZ;
    private float truckPosY;
    private float truckPosX;
    #endregion

    #region Variables for Bank Robbery script
    /// <summary>
    /// Entering within 5 units of this point shows the bank notice; the second start blip also sits
    /// here.
    /// </summary>
    private Vector3 Bank_Robberystart = new Vector3(235.265f, 216.87f, 106.29f);
    #endregion

    #region Variables for major script function
    /// <summary>
    /// The player's character, read anew at each check, so a switched or recreated player ped is
    /// followed.
    /// </summary>
    private Ped playerPed { get { return Game.Player.Character; } }

    /// <summary>
    /// Coming within 200 units of this point spawns the job; the first start blip marks it.
    /// </summary>
    private Vector3 ArmoredCarStart = new Vector3(-516.355f, -612.375f, 29.9f);
    /// <summary>
    /// Delivery point a few units from Lester's spawn at 689.173, -1006.749, so the truck is handed
    /// over beside him.
    /// </summary>
    private Vector3 ArmoredCarEnd = new Vector3(693.555f, -1013.4f, 22.325f);

    private Vector3 Lester_Crest_spawn = new Vector3(689.173f, -1006.749f, 22.763f);

    private Model moneycase = "PICKUP_MONEY_SECURITY_CASE";

    /// <summary>
    /// Amount passed to the pickup call when the truck is delivered.
    /// </summary>
    private int Payout = 25000;
    #endregion

    #region Variables INI file
    private Keys enableKey;
    private Keys disableKey;
    #endregion

    #region Variables to enable/disable script and certain functions
    /// <summary>
    /// Master switch checked by every tick branch; only the key handlers change it.
    /// </summary>
    private bool ModEnabled = false;
    /// <summary>
    /// True from the spawn until delivery or disable, so the 200-unit trigger can fire again after
    /// a job ends.
    /// </summary>
    private bool startscript_ArmoredCar = false;
    /// <summary>
    /// Paired with ModEnabled to guard both key handlers against repeated presses.
    /// </summary>
    private bool createBlips = false;

    /// <summary>
    /// Set once the bank notice has shown; only ResetModification clears it.
    /// </summary>
    private bool startscript_BankRobbery = false;
    #endregion

    /// <summary>
    /// Both blips share one style: alpha 130 makes them half transparent, and short range limits
    /// where they appear.
    /// </summary>
    private void Create_Blips()
    {
        surroundings_blip_armored_car = World.CreateBlip(ArmoredCarStart); //Begin blip
        surroundings_blip_armored_car.Alpha = 130;
        surroundings_blip_armored_car.Scale = 0.8f;
        surroundings_blip_armored_car.Sprite = BlipSprite.HeistSetup;
        surroundings_blip_armored_car.Color = BlipColor.Blue;
        surroundings_blip_armored_car.IsShortRange = true;

        surroundings_blip_bank_robbery = World.CreateBlip(Bank_Robberystart); //Begin blip
        surroundings_blip_bank_robbery.Alpha = 130;
        surroundings_blip_bank_robbery.Scale = 0.8f;
        surroundings_blip_bank_robbery.Sprite = BlipSprite.HeistSetup;
        surroundings_blip_bank_robbery.Color = BlipColor.Blue;
        surroundings_blip_bank_robbery.IsShortRange = true;
    }

    /// <summary>
    /// Only ResetModification calls this, and that only happens after the enable key has run
    /// Create_Blips.
    /// </summary>
    private void Remove_Blips()
    {
        surroundings_blip_armored_car.Remove(); //Remove blip
        surroundings_blip_bank_robbery.Remove(); //Remove blip
    }

    private void Start_Robbery()
    {
        UI.Notify("Find the ~g~Bank Manager ~w~ and get the Keycard.", true);
    }

    /// <summary>
    /// Clears the job flags so that enabling the mod again starts from scratch; the key handler
    /// clears ModEnabled and createBlips itself.
    /// </summary>
    private void ResetModification()
    {
        Remove_Blips();

        Disable_ArmoredCar();
        startscript_ArmoredCar = false;

        setMarkerLester = false;

        startscript_BankRobbery = false;
    }

    private void Start_ArmoredCar()
    {
        Spawn_ArmoredCarScript();

        UI.Notify("An ~b~armored truck~w~ has been spotted! Get him and bring him to ~y~Lester!", true);
    }

    /// <summary>
    /// Spawns both vehicles, four armed guards and Lester, then makes one native call per guard
    /// with a 50 ms wait between calls. Because this runs inside a tick, those waits hold the
    /// handler for about 150 ms. OnTick gives driving tasks only after all four guards report
    /// IsInVehicle.
    /// </summary>
    private void Spawn_ArmoredCarScript()
    {
        //Stockade
        stockade_v = World.CreateVehicle(VehicleHash.Stockade, new Vector3(-515.66f, -612.7f, 30.0f), 180.385f);

        //Huntley
        Enus_Huntley_s = World.CreateVehicle(VehicleHash.Huntley, new Vector3(-516.125f, -604.835f, 29.64f), 180.385f);

        //Lester Crest
        Lester_Crest = World.CreatePed(PedHash.LesterCrest, Lester_Crest_spawn);
        Lester_Crest.Heading = 260.0f;

        //Stockade's atribuites
        stockade_v.MarkAsNoLongerNeeded();
        stockade_v.CanTiresBurst = false;
        stockade_v.DirtLevel = 0.0f;
        stockade_v.HasAlarm = true;
        stockade_v.NumberPlate = "MoneyCar";
        stockade_v.WindowTint = VehicleWindowTint.PureBlack;
        stockade_v.PrimaryColor = VehicleColor.PureWhite;
        stockade_v.SecondaryColor = VehicleColor.MetallicSecuricorGreen;

        markArmoredCar = stockade_v.AddBlip();
        markArmoredCar.Sprite = BlipSprite.Standard;
        markArmoredCar.Scale = 0.8f;
        markArmoredCar.Color = BlipColor.Blue;

        //Huntley's atribuites
        Enus_Huntley_s.MarkAsNoLongerNeeded();
        Enus_Huntley_s.CanTiresBurst = false;
        Enus_Huntley_s.DirtLevel = 0.0f;
        Enus_Huntley_s.HasAlarm = true;
        Enus_Huntley_s.NumberPlate = "Security";
        Enus_Huntley_s.WindowTint = VehicleWindowTint.PureBlack;
        Enus_Huntley_s.PrimaryColor = VehicleColor.MatteBlack;
        Enus_Huntley_s.SecondaryColor = VehicleColor.MatteBlack;
        Enus_Huntley_s.SetMod(VehicleMod.Roof, 1, true);

        //Driver of the Stockade
        Guard_Driver_Stockade = World.CreatePed(PedHash.Armoured02SMM, new Vector3(-514.21f, -612.85f, 30.3f), 270.325f);
        Guard_Driver_Stockade.Weapons.Give(WeaponHash.CarbineRifle, 300, true, true);
        Guard_Driver_Stockade.Weapons.Give(WeaponHash.APPistol, 300, false, true);

        //Passenger of the Stockade
        Guard_Passenger_Stockade = World.CreatePed(PedHash.Armoured01, new Vector3(-520.035f, -594.34f, 30.445f), 180.89f);
        Guard_Passenger_Stockade.Weapons.Give(WeaponHash.CarbineRifle, 300, true, true);
        Guard_Passenger_Stockade.Weapons.Give(WeaponHash.APPistol, 300, false, true);

        //Driver of the Huntley
        Guard_Driver_Huntley = World.CreatePed(PedHash.Armoured02SMM, new Vector3(-514.935f, -604.035f, 30.3f), 272.105f);
        Guard_Driver_Huntley.Weapons.Give(WeaponHash.CarbineRifle, 300, true, true);
        Guard_Driver_Huntley.Weapons.Give(WeaponHash.APPistol, 300, false, true);

        //Passenger of the Huntley
        Guard_Passenger_Huntley = World.CreatePed(PedHash.Armoured01SMM, new Vector3(-520.035f, -592.9f, 30.445f), 180.89f);
        Guard_Passenger_Huntley.Weapons.Give(WeaponHash.CarbineRifle, 300, false, true);
        Guard_Passenger_Huntley.Weapons.Give(WeaponHash.APPistol, 300, false, true);

        // Only the stockade driver gets a relationship group here.
        Guard_Driver_Stockade.RelationshipGroup = 1;
        Guard_Driver_Huntley.GetRelationshipWithPed(Guard_Driver_Stockade);
        Guard_Passenger_Stockade.GetRelationshipWithPed(Guard_Driver_Huntley);
        Guard_Passenger_Huntley.GetRelationshipWithPed(Guard_Passenger_Stockade);

        Function.Call((Hash)(-4463541488414843736L), Guard_Driver_Stockade, stockade_v, 20000, -1, 1.0, 0, 0);
        Script.Wait(50);

        Function.Call((Hash)(-4463541488414843736L), Guard_Driver_Huntley, Enus_Huntley_s, 20000, -1, 1.0, 0, 0);
        Script.Wait(50);

        Function.Call((Hash)(-4463541488414843736L), Guard_Passenger_Stockade, stockade_v, 20000, 0, 1.0, 0, 0);
        Script.Wait(50);

        Function.Call((Hash)(-4463541488414843736L), Guard_Passenger_Huntley, Enus_Huntley_s, 20000, 0, 1.0, 0, 0);
    }

    /// <summary>
    /// Called once per job from OnTick: the stockade driver cruises at speed 20 with driving style
    /// 4, and the Huntley driver gets a native task that also takes the stockade.
    /// </summary>
    private void Give_Armored_Car_Tasks()
    {
        Guard_Driver_Stockade.Task.CruiseWithVehicle(stockade_v, 20, 4);

        Function.Call((Hash)1127840232930026496L, Guard_Driver_Huntley, Enus_Huntley_s, stockade_v, 1, 20.0, 4, 2.0, 0, 1.0);
    }

    /// <summary>
    /// Runs inside the tick, so its 25 s of waits stall the whole handler. The position is read
    /// only after the engine is off and 5 s have passed. The case goes 2.9 units along Y and 0.6 up
    /// from the truck, so a truck at (693, -1013, 22) gives (693, -1010.1, 22.6).
    /// </summary>
    private void End_ArmoredCar()
    {
        stockade_v.EngineRunning = false;
        Script.Wait(5000);

        truckPosZ = stockade_v.Position.Z;
        truckPosY = stockade_v.Position.Y;
        truckPosX = stockade_v.Position.X;

        stockade_v.OpenDoor(VehicleDoor.BackLeftDoor, true, true);
        stockade_v.OpenDoor(VehicleDoor.BackRightDoor, true, true);

        Function.Call((Hash)7438089100197720433L, moneycase, truckPosX, 2.9f + truckPosY, 0.6f + truckPosZ, -1, Payout, 0, 1, 1);

        Script.Wait(20000);

        // startscript_ArmoredCar is not touched here; OnTick clears it after this returns.
        armoredCarTasksGiven = false;

        stockade_v.Delete();
        Enus_Huntley_s.Delete();
        Guard_Driver_Huntley.Delete();
        Guard_Driver_Stockade.Delete();
        Guard_Passenger_Huntley.Delete();
        Guard_Passenger_Stockade.Delete();
        Lester_Crest.Delete();
        setMarkerLester = false;

        UI.Notify("\"Armored_Car_Script\" has been ~r~ended.", true);
    }

    /// <summary>
    /// The null checks let this run before any job has spawned, as when the mod is disabled without
    /// ever reaching the start.
    /// </summary>
    private void Disable_ArmoredCar()
    {
        armoredCarTasksGiven = false;

        if (stockade_v != null) stockade_v.Delete();
        if (Enus_Huntley_s != null) Enus_Huntley_s.Delete();
        if (Guard_Driver_Huntley != null) Guard_Driver_Huntley.Delete();
        if (Guard_Driver_Stockade != null) Guard_Driver_Stockade.Delete();
        if (Guard_Passenger_Huntley != null) Guard_Passenger_Huntley.Delete();
        if (Guard_Passenger_Stockade != null) Guard_Passenger_Stockade.Delete();
        if (Lester_Crest != null) Lester_Crest.Delete();

        UI.Notify("\"Armored_Car_Script\" has been ~r~resetted.", true);
    }

    #region Core: Loading settings file
    /// <summary>
    /// Settings load before the handlers are attached, so both key codes are set before any key
    /// event arrives.
    /// </summary>
    public NewHeists()
    {
        LoadSettings();

        Tick += OnTick;
        KeyDown += OnKeyDown;
        KeyUp += OnKeyUp;
        // Tick interval in milliseconds.
        Interval = 10;
    }
    #endregion

    #region Major script function
    private void OnTick(object sender, EventArgs e)
    {
        // startscript_ArmoredCar stops a second spawn while a job is running.
        if (playerPed.Position.DistanceTo(ArmoredCarStart) <= 200.0f && !startscript_ArmoredCar && ModEnabled) //Mission begin
        {
            Start_ArmoredCar();

            startscript_ArmoredCar = true;
        }

        if (startscript_ArmoredCar && ModEnabled)
        {
            // Waits until all four guards are seated, because the driving tasks need the drivers
            // in their vehicles.
            if (!armoredCarTasksGiven && Guard_Driver_Huntley.IsInVehicle() && Guard_Driver_Stockade.IsInVehicle() && Guard_Passenger_Huntley.IsInVehicle() && Guard_Passenger_Stockade.IsInVehicle())
            {
                Give_Armored_Car_Tasks();

                armoredCarTasksGiven = true;
            }

            // True only while the player sits in this job's stockade; the route then leads to
            // Lester.
            if (playerPed.IsInVehicle(stockade_v) && !setMarkerLester)
            {
                markLester = Lester_Crest.AddBlip();
                markLester.Sprite = BlipSprite.Lester;
                markLester.Scale = 0.8f;
                markLester.Color = BlipColor.Yellow;
                markLester.ShowRoute = true;
                setMarkerLester = true;
            }
        }

        // The end triggers when the player, sitting in the stockade, is within 5 units of
        // ArmoredCarEnd while the mission runs.
        if (playerPed.Position.DistanceTo(ArmoredCarEnd) <= 5.0f && startscript_ArmoredCar && ModEnabled && playerPed.IsInVehicle(stockade_v)) //Mission end
        {
            End_ArmoredCar();

            startscript_ArmoredCar = false;
        }

        // Fires once per enable, since only disabling the mod resets startscript_BankRobbery.
        if (playerPed.Position.DistanceTo(Bank_Robberystart) <= 5.0f && !startscript_BankRobbery && ModEnabled)
        {
            Start_Robbery();

            startscript_BankRobbery = true;
        }
    }
    #endregion

    #region Core: Key lisitening
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Checking both ModEnabled and createBlips stops repeated presses from stacking blips.
        if (e.KeyCode == enableKey && !ModEnabled && !createBlips) //Enable mod
        {
            ModEnabled = true;

            createBlips = true;
            Create_Blips();

            UI.Notify("NewHeists Modification ~g~enabled!", true);
        }

        // Disabling needs both flags set, so pressing the key while the mod is off does nothing.
        if (e.KeyCode == disableKey && ModEnabled && createBlips) //Disable mod
        {
            ModEnabled = false;

            createBlips = false;
            ResetModification();

            UI.Notify("NewHeists Modification ~r~disabled!", true);
        }
    }
    #endregion

    #region Core: INI file
    private void LoadSettings()
    {
        // The path is relative to the game folder. Each value is read as a string, and Enum.Parse
        // with ignoreCase true maps, for example, "f5" to Keys.F5.
        ScriptSettings config = ScriptSettings.Load(".\\scripts\\NewHeists_config.ini");
        enableKey = (Keys)Enum.Parse(typeof(Keys), config.GetValue("Core", "EnableKey"), true);
        disableKey = (Keys)Enum.Parse(typeof(Keys), config.GetValue("Core", "DisableKey"), true);
    }
    #endregion

    private void OnKeyUp(object sender, KeyEventArgs e)
    {
    }
}
