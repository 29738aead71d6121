using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GTA;
using GTA.Math;

/// <summary>
/// Plays the host's part on the stand-in of stubs/ScriptHookVDotNet3: it creates the script and ticks it frame by
/// frame through the scenario file named on the command line.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // The player stands at the origin and the camera behind the player, looking the same way.
        Host.Start(new Vector3(0f, 0f, 0f), new Vector3(0f, -1f, 1.2f), new Vector3(0f, 1f, 0f));
        var script = new DamageIndicator();
        var peds = new List<Ped>();
        foreach (var rawLine in File.ReadAllLines(args[0]))
        {
            var line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var n = new float[words.Length];
            for (int i = 1; i < words.Length; i++) n[i] = float.Parse(words[i], CultureInfo.InvariantCulture);
            switch (words[0])
            {
                case "ped":
                    peds.Add(Host.AddPed(new Vector3(n[1], n[2], n[3]), (int)n[4], (int)n[5]));
                    break;
                case "hit":
                    Host.Damage(peds[(int)n[1] - 1], Game.Player.Character, (int)n[2], (int)n[3], (int)n[4]);
                    break;
                case "wait":
                    for (int i = 0; i < n[1]; i++) Host.NextFrame(script);
                    break;
                default:
                    throw new FormatException("Unknown step: " + line);
            }
        }
        Host.Abort(script);
    }
}
