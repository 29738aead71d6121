using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using GTA;
using GTA.Math;
using GTA.Native;
using Resources;
using Xunit;

// The tests share the stand-in's world, the console and the current directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the script as its host does: the stand-in's world, Tick once a frame and Aborted, and reads back the
/// lines that the stand-in draws.
/// </summary>
public class DamageIndicatorTests : IDisposable
{
    private const int HeadBone = 31086;
    /// <summary>
    /// Groups: 1 caption, 2 and 3 the position in 1280x720 pixels, 4 scale, 5 colour as six hex
    /// digits, 6 alpha.
    /// </summary>
    private static readonly Regex Text = new Regex(@"text (\S+) at \((\d+), (\d+)\) scale (\S+) colour #(\w{6}) alpha (\d+)");

    private readonly StringWriter _drawn = new StringWriter();
    private readonly TextWriter _console = Console.Out;
    private readonly string _folder = Environment.CurrentDirectory;
    private readonly string _game = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private DamageIndicator _script;
    private Ped _ped;

    public DamageIndicatorTests()
    {
        // An empty folder of its own stands for the game's folder.
        Directory.CreateDirectory(Path.Combine(_game, StringTable.GetString2()));
        // Begin writes the settings file to a path relative to the current directory, so it lands
        // inside this folder.
        Environment.CurrentDirectory = _game;
        Console.SetOut(_drawn);
        // The camera is close enough behind the ped that the text keeps its size.
        Host.Start(new Vector3(0f, 0f, 0f), new Vector3(0f, -1f, 1.2f), new Vector3(0f, 1f, 0f));
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        Environment.CurrentDirectory = _folder;
        Directory.Delete(_game, true);
    }

    /// <summary>Writes the settings file, if any lines are given, starts the script and lets it see the ped.</summary>
    private string[] Begin(params string[] settings)
    {
        // With no lines no file is written, so the script runs with its defaults.
        if (settings.Length > 0) File.WriteAllLines(Path.Combine(StringTable.GetString2(), StringTable.GetString3()), settings);
        _script = new DamageIndicator();
        // Added after the script is created, at 200 health and 50 armour; the first frame lets the
        // script record these as its baseline.
        _ped = Host.AddPed(new Vector3(0f, 0.5f, 0f), 200, 50);
        return Frames(1);
    }

    /// <summary>Lets frames pass and returns what was drawn since the last call.</summary>
    private string[] Frames(int count)
    {
        for (int i = 0; i < count; i++) Host.NextFrame(_script);
        var lines = _drawn.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        _drawn.GetStringBuilder().Clear();
        return lines;
    }

    private string[] Hit(int health, int armor, int bone = 0)
    {
        // The player is the attacker; bone 0 stands for no bone.
        Host.Damage(_ped, Game.Player.Character, health, armor, bone);
        return Frames(1);
    }

    [Fact]
    public void HitShowsArmourPlusHealthLostAboveTheHeadInTheBodyColourOnce()
    {
        Begin();
        // From 200 health and 50 armour to 165 and 30: 35 health plus 20 armour gives the 55 that
        // is the only line drawn.
        var text = Text.Match(Assert.Single(Hit(165, 30)));
        Assert.Equal("55", text.Groups[1].Value);
        Assert.Equal("31A372", text.Groups[5].Value);
        var head = _ped.Bones[Bone.SkelHead].Position;
        var headY = new OutputArgument();
        Function.Call<bool>(Hash.GET_SCREEN_COORD_FROM_WORLD_COORD, head.X, head.Y, head.Z, new OutputArgument(), headY);
        // The head at (0, 0.5, 0.6) is 1.5 ahead of the camera, so it projects to y = 0.5 + 0.5 *
        // 0.6 / (1.5 * tan 25°) ≈ 0.929, about pixel 669; a smaller text y means the text is drawn
        // higher.
        Assert.True(int.Parse(text.Groups[3].Value) < headY.GetResult<float>() * 720);

        Assert.Equal("55", Text.Match(Assert.Single(Frames(1))).Groups[1].Value);
    }

    [Fact]
    public void CriticalBoneShowsTheHeadShotColourAndAnArmourOnlyHitTheArmourColour()
    {
        Begin();
        // The first hit loses 50 armour on the critical bone; the second loses 30 armour and no
        // health, and Last is expected to be that newer number while the first one is still drawn.
        Assert.Equal("FFFF00", Text.Match(Hit(150, 50, HeadBone).Last()).Groups[5].Value);
        Assert.Equal("3989FF", Text.Match(Hit(150, 20).Last()).Groups[5].Value);
    }

    [Fact]
    public void KillShowsTheSpriteRequestingItsDictionaryAndNoNumber()
    {
        Begin();
        // The sprite's texture dictionary is not requested before a kill is shown.
        Assert.DoesNotContain(StringTable.GetString15(), Host.LoadedTextureDicts);
        var sprite = Assert.Single(Hit(0, 0));
        Assert.StartsWith("frame 2: sprite " + StringTable.GetString15() + "/" + StringTable.GetString16() + " ", sprite);
        Assert.Contains(StringTable.GetString15(), Host.LoadedTextureDicts);
    }

    [Fact]
    public void NumberRisesFadesAndGoesAfterItsLifetimeAndSoDoesTheKillSprite()
    {
        Begin();
        Hit(150, 50);
        // 1100 ms at 16 ms a frame: drawn on 68 more frames.
        var texts = Frames(68).Select(line => Text.Match(line)).ToArray();
        Assert.Equal(68, texts.Length);
        // Text y shrinks over the lifetime, so the number rises on screen, while alpha never grows
        // and ends under 20.
        Assert.True(int.Parse(texts.Last().Groups[3].Value) < int.Parse(texts.First().Groups[3].Value));
        var alphas = texts.Select(text => int.Parse(text.Groups[6].Value)).ToArray();
        Assert.Equal(alphas.OrderByDescending(a => a), alphas);
        Assert.True(alphas.Last() < 20);
        Assert.Empty(Frames(1));

        Hit(0, 0);
        // 1300 ms: drawn on 81 more frames.
        Assert.Equal(81, Frames(81).Length);
        Assert.Empty(Frames(1));
    }

    [Fact]
    public void SettingsFileChangesColoursSizesAndTheSoundSwitch()
    {
        // The blank, separator-less and two StringTable-prefixed lines must not stop loading, and
        // the padded, upper-case key still sets the body colour.
        Begin(
            "",
            StringTable.GetString4() + " a comment",
            StringTable.GetString5() + " a comment",
            "a line without the separator",
            " " + StringTable.GetString10().ToUpperInvariant() + " = 102030",
            StringTable.GetString7() + "=405060",
            StringTable.GetString11() + "=1.5",
            StringTable.GetString12() + "=1.5",
            StringTable.GetString13() + "=false");
        var body = Text.Match(Assert.Single(Hit(150, 50)));
        Assert.Equal("1", body.Groups[4].Value);
        Assert.Equal("102030", body.Groups[5].Value);
        // The setting from StringTable.GetString7 colours the critical-bone hit.
        Assert.Equal("405060", Text.Match(Hit(100, 50, HeadBone).Last()).Groups[5].Value);
        // The switch has no public access, so the private instance field is read by reflection and
        // must keep this name.
        var soundEnabled = typeof(DamageIndicator).GetField("SoundEnabled", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.False((bool)soundEnabled.GetValue(_script));
    }

    [Fact]
    public void ColourThatIsNotHexShowsTheLoadErrorAndKeepsTheSettingsReadBeforeIt()
    {
        var notification = Assert.Single(Begin(
            StringTable.GetString10() + "=102030",
            StringTable.GetString9() + "=zzzzzz",
            StringTable.GetString7() + "=405060"));
        // Frame 0 shows the error came while the script was created, before any tick.
        Assert.StartsWith("frame 0: notification " + StringTable.GetString14(), notification);
        Assert.Equal("102030", Text.Match(Assert.Single(Hit(150, 50))).Groups[5].Value);
        // The head-shot colour keeps its default, so the line after the bad one is not applied.
        Assert.Equal("FFFF00", Text.Match(Hit(100, 50, HeadBone).Last()).Groups[5].Value);
    }

    [Fact]
    public void AbortClearsWhatIsShownAndTheBaselines()
    {
        Begin();
        Hit(150, 50);
        Host.Abort(_script);
        // The number is gone and, with the baseline gone too, the ped is seen anew, so this hit shows nothing.
        Assert.Empty(Hit(120, 50));
    }

    [Fact]
    public void FirstSightingOfAPedShowsNothing()
    {
        Begin();
        // The damage lands before the script first sees this ped, so 100 health becomes its
        // baseline and nothing shows.
        Host.Damage(Host.AddPed(new Vector3(0f, 0.5f, 0f), 200, 0), Game.Player.Character, 100, 0, 0);
        Assert.Empty(Frames(1));
    }

    [Fact]
    public void HealingBetweenTicksNeverShowsANegativeNumber()
    {
        Begin();
        // 30 armour gained and 20 health lost show 20, not -10.
        Assert.Equal("20", Text.Match(Assert.Single(Hit(180, 80))).Groups[1].Value);
    }

    [Fact]
    public void ColourOfAnyLengthOtherThanSixHexDigitsGivesWhite()
    {
        // Hex 10, 20 and 30 give 16, 32 and 48.
        Assert.Equal(Color.FromArgb(16, 32, 48), DamageIndicator.ParseHexColor(StringTable.GetString4() + "102030"));
        // Five or seven digits, or a doubled prefix, all fall back to white.
        Assert.Equal(Color.White, DamageIndicator.ParseHexColor("10203"));
        Assert.Equal(Color.White, DamageIndicator.ParseHexColor("1020304"));
        Assert.Equal(Color.White, DamageIndicator.ParseHexColor(StringTable.GetString4() + StringTable.GetString4() + "102030"));
    }
}
