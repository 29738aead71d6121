// A stand-in for the game and ScriptHookVDotNet: the script base, the player, the peds, the world and the camera
// that the script uses, on a small world of its own, and the host's side that ticks a script.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        public int Interval { get; set; }

        public event EventHandler Tick;

        public event EventHandler Aborted;

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        internal void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public static class Game
    {
        public static Player Player { get; } = new Player();

        /// <summary>Seconds that the last frame took.</summary>
        public static float LastFrameTime { get; internal set; }

        /// <summary>Milliseconds since the start.</summary>
        public static int GameTime { get; internal set; }

        internal static int FrameCount;
    }

    public sealed class Player
    {
        public Ped Character { get; internal set; }
    }

    public enum Bone
    {
        SkelHead
    }

    public sealed class Ped
    {
        internal Ped LastDamager;
        internal int LastDamageBone;

        internal Ped(int handle, Vector3 position, int health, int armor)
        {
            Handle = handle;
            Position = position;
            Health = health;
            Armor = armor;
            Bones = new PedBoneCollection(this);
        }

        public int Handle { get; }

        public Vector3 Position { get; }

        public int Health { get; internal set; }

        public int Armor { get; internal set; }

        public bool IsDead => Health <= 0;

        public PedBoneCollection Bones { get; }

        public bool Exists() => Host.Peds.Contains(this);
    }

    public sealed class PedBoneCollection
    {
        private readonly Ped _ped;

        internal PedBoneCollection(Ped ped) => _ped = ped;

        /// <summary>The head is the only bone that the script asks for; it stands 0.6 above the ped's position.</summary>
        public PedBone this[Bone bone] => new PedBone(_ped.Position + new Vector3(0f, 0f, 0.6f));
    }

    public sealed class PedBone
    {
        internal PedBone(Vector3 position) => Position = position;

        public Vector3 Position { get; }
    }

    public static class World
    {
        public static Ped[] GetNearbyPeds(Ped ped, float radius) =>
            Host.Peds.Where(p => p != ped && Vector3.Distance(p.Position, ped.Position) <= radius).ToArray();
    }

    /// <summary>One camera with a vertical field of view of 50 degrees on a 16:9 screen.</summary>
    public static class GameplayCamera
    {
        private static readonly float TanHalfFov = (float)System.Math.Tan(25.0 * System.Math.PI / 180.0);
        private static Vector3 _forward = new Vector3(0f, 1f, 0f);

        public static Vector3 Position { get; private set; }

        public static Vector3 RightVector => Normalize(Cross(_forward, new Vector3(0f, 0f, 1f)));

        internal static void Place(Vector3 position, Vector3 direction)
        {
            Position = position;
            _forward = Normalize(direction);
        }

        /// <summary>Projects a point to 0-1 screen coordinates; false behind the camera or off the screen.</summary>
        internal static bool Project(Vector3 point, out float x, out float y)
        {
            var offset = new Vector3(point.X - Position.X, point.Y - Position.Y, point.Z - Position.Z);
            var right = RightVector;
            float depth = Dot(offset, _forward);
            x = 0.5f + 0.5f * Dot(offset, right) / (depth * TanHalfFov * 16f / 9f);
            y = 0.5f - 0.5f * Dot(offset, Cross(right, _forward)) / (depth * TanHalfFov);
            return depth > 0f && x >= 0f && x <= 1f && y >= 0f && y <= 1f;
        }

        private static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        private static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        private static Vector3 Normalize(Vector3 v)
        {
            float length = (float)System.Math.Sqrt(Dot(v, v));
            return new Vector3(v.X / length, v.Y / length, v.Z / length);
        }
    }

    /// <summary>
    /// The host's side, which the example and the tests play: it builds the world, deals damage, ticks a script once
    /// a frame of 1/60 s and aborts it. Whatever the stand-in draws is written as one line to standard output, after
    /// the number of its frame.
    /// </summary>
    public static class Host
    {
        internal static readonly List<Ped> Peds = new List<Ped>();
        private static int _lastHandle;

        public static readonly HashSet<string> LoadedTextureDicts = new HashSet<string>();

        /// <summary>Empties the world and restarts time, with the player and the camera where they are given.</summary>
        public static void Start(Vector3 player, Vector3 camera, Vector3 direction)
        {
            Peds.Clear();
            LoadedTextureDicts.Clear();
            Game.FrameCount = 0;
            Game.GameTime = 0;
            Game.LastFrameTime = 0f;
            Game.Player.Character = AddPed(player, 200, 0);
            GameplayCamera.Place(camera, direction);
        }

        public static Ped AddPed(Vector3 position, int health, int armor)
        {
            var ped = new Ped(++_lastHandle, position, health, armor);
            Peds.Add(ped);
            return ped;
        }

        /// <summary>The attacker damages the victim on a bone id (0 for none), leaving it this health and armour.</summary>
        public static void Damage(Ped victim, Ped attacker, int health, int armor, int bone)
        {
            victim.Health = health;
            victim.Armor = armor;
            victim.LastDamager = attacker;
            victim.LastDamageBone = bone;
        }

        public static void NextFrame(Script script)
        {
            Game.FrameCount++;
            Game.LastFrameTime = 1f / 60f;
            Game.GameTime = Game.FrameCount * 1000 / 60;
            script.RaiseTick();
        }

        public static void Abort(Script script) => script.RaiseAborted();

        internal static void Show(FormattableString line) =>
            Console.WriteLine("frame " + Game.FrameCount + ": " + FormattableString.Invariant(line));
    }
}
