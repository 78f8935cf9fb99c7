// Stand-in for the game's scripting API: the world's state (entities, blips, pickups), with one
// printed line for each thing a player would see happen. Nothing moves by itself.
using System;
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        public static readonly List<Entity> Entities = new List<Entity>();
        public static readonly List<Blip> Blips = new List<Blip>();
        public static readonly List<Pickup> Pickups = new List<Pickup>();

        public static Blip CreateBlip(Vector3 position)
        {
            return Add(new Blip(null, position));
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading)
        {
            return Add(new Vehicle(model, position, heading));
        }

        public static Ped CreatePed(Model model, Vector3 position)
        {
            return CreatePed(model, position, 0);
        }

        public static Ped CreatePed(Model model, Vector3 position, float heading)
        {
            return Add(new Ped(model, position, heading));
        }

        private static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            Show(entity + " made at " + entity.Position);
            return entity;
        }

        internal static Blip Add(Blip blip)
        {
            Blips.Add(blip);
            Show("blip made " + blip.Place);
            return blip;
        }

        internal static void Show(string line)
        {
            Console.WriteLine(line);
        }
    }

    public struct Model
    {
        private readonly string name;

        private Model(string name)
        {
            this.name = name;
        }

        public static implicit operator Model(string name)
        {
            return new Model(name);
        }

        public static implicit operator Model(VehicleHash hash)
        {
            return new Model(hash.ToString());
        }

        public static implicit operator Model(PedHash hash)
        {
            return new Model(hash.ToString());
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class Blip
    {
        private readonly Vector3 position;
        private bool showRoute;

        internal Blip(Entity entity, Vector3 position)
        {
            Entity = entity;
            this.position = position;
        }

        public Entity Entity { get; private set; }
        public Vector3 Position { get { return Entity != null ? Entity.Position : position; } }
        public int Alpha { get; set; } = 255;
        public float Scale { get; set; } = 1.0f;
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public bool IsShortRange { get; set; }

        public bool ShowRoute
        {
            get { return showRoute; }
            set
            {
                showRoute = value;
                if (value) World.Show("route shown to " + this);
            }
        }

        internal string Place { get { return Entity != null ? "on " + Entity : "at " + Position; } }

        public void Remove()
        {
            if (World.Blips.Remove(this)) World.Show(this + " removed");
        }

        public override string ToString()
        {
            return Color + " " + Sprite + " blip " + Place;
        }
    }

    public abstract class Entity
    {
        private Vector3 position;

        internal Entity(Model model, Vector3 position, float heading)
        {
            Model = model;
            this.position = position;
            Heading = heading;
        }

        public Model Model { get; private set; }
        public virtual Vector3 Position { get { return position; } set { position = value; } }
        public float Heading { get; set; }
        /// <summary>Set once the script hands the entity to the game's clean-up.</summary>
        public bool NoLongerNeeded { get; private set; }

        /// <summary>A blip that follows the entity and goes when the entity is deleted.</summary>
        public Blip AddBlip()
        {
            return World.Add(new Blip(this, Position));
        }

        public void MarkAsNoLongerNeeded()
        {
            NoLongerNeeded = true;
        }

        public void Delete()
        {
            if (!World.Entities.Remove(this)) return;
            foreach (Blip blip in World.Blips.FindAll(blip => blip.Entity == this)) blip.Remove();
            World.Show(this + " deleted");
        }

        public override string ToString()
        {
            return Model.ToString();
        }
    }

    public class Vehicle : Entity
    {
        private bool engineRunning;

        internal Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
        }

        public bool CanTiresBurst { get; set; } = true;
        public float DirtLevel { get; set; }
        public bool HasAlarm { get; set; }
        public string NumberPlate { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public readonly Dictionary<VehicleMod, int> Mods = new Dictionary<VehicleMod, int>();
        public readonly HashSet<VehicleDoor> OpenDoors = new HashSet<VehicleDoor>();

        public bool EngineRunning
        {
            get { return engineRunning; }
            set
            {
                if (engineRunning && !value) World.Show(this + " engine stopped");
                engineRunning = value;
            }
        }

        public void SetMod(VehicleMod mod, int index, bool variations)
        {
            // Only the index is recorded and the variations flag is ignored, whereas the game also
            // applies the variations the flag asks for.
            Mods[mod] = index;
        }

        public void OpenDoor(VehicleDoor door, bool loose, bool instantly)
        {
            // The loose and instantly flags are ignored and the door is only noted as open,
            // whereas in the game they change how the door opens.
            if (OpenDoors.Add(door)) World.Show(this + " " + door + " opened");
        }
    }

    public class Ped : Entity
    {
        private Vehicle vehicle;

        internal Ped(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
            Weapons = new WeaponCollection();
            Task = new Tasks(this);
        }

        public WeaponCollection Weapons { get; private set; }
        public Tasks Task { get; private set; }
        public int RelationshipGroup { get; set; }
        /// <summary>The seat taken: -1 the driver's, 0 a passenger's.</summary>
        public int Seat { get; private set; }

        /// <summary>A ped in a vehicle is where the vehicle is, and takes it along when moved.</summary>
        public override Vector3 Position
        {
            get { return IsInVehicle() ? vehicle.Position : base.Position; }
            set
            {
                base.Position = value;
                if (IsInVehicle()) vehicle.Position = value;
            }
        }

        public Relationship GetRelationshipWithPed(Ped ped)
        {
            return RelationshipGroup == ped.RelationshipGroup ? Relationship.Companion : Relationship.Neutral;
        }

        public bool IsInVehicle()
        {
            return vehicle != null && World.Entities.Contains(vehicle);
        }

        public bool IsInVehicle(Vehicle vehicle)
        {
            return IsInVehicle() && this.vehicle == vehicle;
        }

        internal void SitIn(Vehicle vehicle, int seat)
        {
            base.Position = vehicle.Position;
            this.vehicle = vehicle;
            Seat = seat;
            if (seat == -1) vehicle.EngineRunning = true;
            World.Show(this + " seated in " + vehicle + (seat == -1 ? " as driver" : " as passenger"));
        }
    }

    public class WeaponCollection
    {
        public readonly Dictionary<WeaponHash, int> Ammo = new Dictionary<WeaponHash, int>();

        public void Give(WeaponHash weapon, int ammo, bool equipNow, bool isAmmoLoaded)
        {
            // Only the ammo count is kept and equipNow and isAmmoLoaded are ignored, whereas the
            // game uses them to put the weapon in hand and load it.
            Ammo[weapon] = ammo;
        }
    }

    public class Tasks
    {
        private readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public readonly List<string> Given = new List<string>();

        public void CruiseWithVehicle(Vehicle vehicle, float speed, int drivingStyle)
        {
            // Only a line is recorded and the driving style is ignored, whereas in the game the
            // ped actually drives the vehicle.
            Give("cruise in " + vehicle + " at speed " + speed);
        }

        internal void Give(string task)
        {
            Given.Add(task);
            World.Show(ped + " told to " + task);
        }
    }

    public class Pickup
    {
        public readonly Model Model;
        public readonly Vector3 Position;
        public readonly int Value;

        internal Pickup(Model model, Vector3 position, int value)
        {
            Model = model;
            Position = position;
            Value = value;
        }

        public override string ToString()
        {
            return Model + " worth " + Value + " at " + Position;
        }
    }
}
