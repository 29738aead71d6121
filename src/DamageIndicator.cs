/*
 * Shows floating damage numbers and a kill sprite above peds the player hurts, with optional
 * sounds. Every frame OnTick first advances the live indicators and removes the expired ones. It
 * then compares each nearby ped's health and armor with the snapshot kept in _states to work out
 * the damage the player dealt and to classify the hit. Each hit becomes an IIndicator in
 * _indicators, which moves, fades and expires by itself. Colours, the size range and the sound
 * switch come from a settings file read once in the constructor, and the file, key and sound names
 * all come from StringTable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Media;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using Resources;

public class DamageIndicator : Script
{
    /// <summary>
    /// Projects a world point to normalized screen coordinates. When the native reports failure,
    /// screenPos is zero and false is returned, so callers skip drawing. WorldSpriteIndicator uses
    /// this method, while ScreenTextIndicator calls its own equivalent.
    /// </summary>
    private static bool WorldToScreen(Vector3 worldPos, out Vector2 screenPos)
    {
        OutputArgument screenX = new OutputArgument();
        OutputArgument screenY = new OutputArgument();
        bool result = Function.Call<bool>(Hash.GET_SCREEN_COORD_FROM_WORLD_COORD, worldPos.X, worldPos.Y, worldPos.Z, screenX, screenY);
        screenPos = result ? new Vector2(screenX.GetResult<float>(), screenY.GetResult<float>()) : Vector2.Zero;
        return result;
    }

    /// <summary>
    /// Holds the last seen health and armor for each ped handle, and damage is the drop from this
    /// snapshot. Entries are added when a ped is first seen and removed only in OnAborted.
    /// </summary>
    private readonly Dictionary<int, PedHealthState> _states = new Dictionary<int, PedHealthState>();
    private readonly Random _rng = new Random();

    // Конфигурация (значения будут переопределены из файла при чтении)
    private Color CriticalColor = Color.Yellow;
    private Color ArmorColor = Color.FromArgb(57, 137, 255);
    private Color BodyColor = Color.FromArgb(49, 163, 114);
    private Color KillColor = Color.FromArgb(128, 0, 0);

    /// <summary>
    /// These defaults are used as they are, but values from the settings file are multiplied by
    /// 0.6666667 before storing, so a file value of 1.2 gives 0.8.
    /// </summary>
    private float MinSize = 0.8f;
    private float MaxSize = 1.1f;

    /// <summary>
    /// Base names of the sound files, which PlaySound combines with a folder and an extension.
    /// </summary>
    private string BoneHitSound = StringTable.GetString0();
    private string KillSound = StringTable.GetString1();

    private bool SoundEnabled = true;

    /// <summary>
    /// Live indicators, stepped and drawn once per tick. Each one asks to be removed by returning
    /// true from Step.
    /// </summary>
    private readonly List<IIndicator> _indicators = new List<IIndicator>();

    public DamageIndicator()
    {
        // Interval 0 runs OnTick every frame, which the indicators need because their text and
        // sprites are drawn for one frame at a time.
        Interval = 0;
        Tick += OnTick;
        Aborted += OnAborted;

        // Settings are read only here, so edits to the file take effect only when the script is
        // created again.
        LoadSettings();
    }

    private void LoadSettings()
    {
        try
        {
            // The settings path is a base folder plus a file name from StringTable. If the file is
            // missing, every default stays.
            var path = Path.Combine(StringTable.GetString2(), StringTable.GetString3());
            if (!File.Exists(path)) return;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                // Skips blank lines, lines that start with either of two comment prefixes and
                // lines that lack the separator text.
                if (string.IsNullOrEmpty(line) || line.StartsWith(StringTable.GetString4()) || line.StartsWith(StringTable.GetString5()) || !line.Contains(StringTable.GetString6())) continue;
                // Splits on the first '=' only, so a value may itself contain '='.
                var parts = line.Split(new[] { '=' }, 2);
                // Keys are trimmed and lower-cased before matching. Unknown keys fall through the
                // switch and are ignored.
                var key = parts[0].Trim().ToLowerInvariant();
                var value = parts[1].Trim();
                switch (key)
                {
                    case var k when k == StringTable.GetString7():
                        CriticalColor = ParseHexColor(value);
                        break;
                    case var k when k == StringTable.GetString9():
                        ArmorColor = ParseHexColor(value);
                        break;
                    case var k when k == StringTable.GetString10():
                        BodyColor = ParseHexColor(value);
                        break;
                    case var k when k == StringTable.GetString8():
                        KillColor = ParseHexColor(value);
                        break;
                    case var k when k == StringTable.GetString11():
                        // An unparsable number leaves the current size unchanged.
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var minV)) MinSize = 0.6666667f * minV;
                        break;
                    case var k when k == StringTable.GetString12():
                        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var maxV)) MaxSize = 0.6666667f * maxV;
                        break;
                    case var k when k == StringTable.GetString13():
                        // bool.TryParse accepts true or false in any letter case, and anything
                        // else keeps the current setting.
                        if (bool.TryParse(value, out var sndEnabled)) SoundEnabled = sndEnabled;
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception stops reading the remaining lines, including a FormatException from
            // ParseHexColor on bad hex digits. Settings already applied stay, and the message is
            // shown as a notification.
            Notification.Show(StringTable.GetString14() + ex.Message, false);
        }
    }

    private void OnAborted(object sender, EventArgs e)
    {
        // Drops all indicators and ped snapshots when the script is aborted.
        _indicators.Clear();
        _states.Clear();
    }

    private void OnTick(object sender, EventArgs e)
    {
        var player = Game.Player.Character;
        if (!player.Exists()) return;

        // Обновляем активные индикаторы и удаляем устаревшие
        for (int i = _indicators.Count - 1; i >= 0; i--)
        {
            // Walks backwards so RemoveAt does not shift items not yet visited. Stepping happens
            // before drawing, so an indicator is not drawn on the tick it expires.
            if (_indicators[i].Step())
            {
                _indicators.RemoveAt(i);
            }
        }

        // Only peds within 60 units of the player are checked. Peds outside that range keep their
        // old snapshot until they come back.
        var peds = World.GetNearbyPeds(player, 60.0f);
        foreach (var ped in peds)
        {
            if (!ped.Exists() || ped.Handle == player.Handle) continue;
            // A ped seen for the first time gets a snapshot of its current values, so damage taken
            // on that same tick adds up to zero and shows nothing.
            if (!_states.TryGetValue(ped.Handle, out var st))
            {
                st = new PedHealthState(ped.Health, ped.Armor);
                _states[ped.Handle] = st;
            }
            // The two trailing flags are passed unchanged to the native check. Because
            // CLEAR_ENTITY_LAST_DAMAGE_ENTITY below clears the last damager, one hit is reported
            // only once, not on every tick until the ped is damaged again.
            bool hasDamage = Function.Call<bool>(Hash.HAS_ENTITY_BEEN_DAMAGED_BY_ENTITY, ped, player, true, true);

            if (hasDamage)
            {
                int prevHealth = st.Health;
                int prevArmor = st.Armor;

                int currentHealth = ped.Health;
                int currentArmor = ped.Armor;

                // Damage is the drop since the snapshot, floored at zero so that healing or new
                // armor never counts. For example, armor falling from 50 to 20 with health
                // unchanged gives armorDamage 30 and an ArmorHit.
                int armorDamage = Math.Max(0, prevArmor - currentArmor);
                int healthDamage = Math.Max(0, prevHealth - currentHealth);

                HitKind hitType = HitKind.None;

                // Death takes priority over every other kind. Otherwise a hit that only reduced
                // armor is an ArmorHit, and anything else is body damage unless the last damaged
                // bone is critical.
                if (ped.IsDead)
                {
                    hitType = HitKind.Kill;
                }
                else if (armorDamage > 0 && healthDamage == 0)
                {
                    // Урон пришёлся в броню вместо здоровья
                    hitType = HitKind.ArmorHit;
                }
                else
                {
                    // Попытка определить точное попадание через последнюю кость
                    Function.Call<bool>(Hash.GET_PED_LAST_DAMAGE_BONE, ped, new OutputArgument());
                    var outputArg = new OutputArgument();
                    // When the native reports a last bone, IsCriticalBone decides between HeadShot
                    // and the default body hit.
                    bool hasLastDamage = Function.Call<bool>(Hash.GET_PED_LAST_DAMAGE_BONE, ped, outputArg);
                    if (hasLastDamage)
                    {
                        int lastHitBone = outputArg.GetResult<int>();
                        if (IsCriticalBone(lastHitBone))
                        {
                            hitType = HitKind.HeadShot;
                        }
                    }
                }

                int totalDamage = armorDamage + healthDamage;
                // Nothing is shown or played when the damage sums to zero, but the damage flag is
                // still cleared and the snapshot still updated below.
                if (totalDamage > 0)
                {
                    if (hitType == HitKind.Kill)
                    {
                        // A kill shows a sprite one unit above the ped's origin instead of a
                        // number.
                        var pos = ped.Position + new Vector3(0, 0, 1.0f);
                        _indicators.Add(new WorldSpriteIndicator(pos, StringTable.GetString15(), StringTable.GetString16(), 0.05f));
                    }
                    else
                    {
                        CreateIndicator(ped, totalDamage, hitType);
                    }

                    // Every non-kill hit, whether armor, body or headshot, plays the same hit
                    // sound.
                    PlaySound(hitType == HitKind.Kill ? KillSound : BoneHitSound);
                }
                Function.Call(Hash.CLEAR_ENTITY_LAST_DAMAGE_ENTITY, ped);
                st.Health = currentHealth;
                st.Armor = currentArmor;
            }
            else
            {
                // Without a hit from the player, the snapshot still follows the ped, so damage
                // from other sources or healing is not later counted as the player's.
                st.Health = ped.Health;
                st.Armor = ped.Armor;
            }
        }
        // Drawing comes after stepping and scanning, so hits registered on this tick appear at
        // once.
        foreach (var indicator in _indicators)
        {
            indicator.Draw();
        }
    }

    private void CreateIndicator(Ped target, int damage, HitKind hitType)
    {
        // Starts 0.3 above the head bone and adds jitter of -0.1 to 0.1 on X and Y and 0 to 0.2
        // upward, so repeated hits do not stack on one spot.
        var pos = target.Bones[Bone.SkelHead].Position + new Vector3(0f, 0f, 0.3f);
        float randX = (float)(_rng.NextDouble() - 0.5) * 0.2f;
        float randY = (float)(_rng.NextDouble() - 0.5) * 0.2f;
        float randZ = (float)_rng.NextDouble() * 0.2f;
        pos += new Vector3(randX, randY, randZ);

        Color color;
        switch (hitType)
        {
            case HitKind.HeadShot:
                color = CriticalColor;
                break;
            case HitKind.ArmorHit:
                color = ArmorColor;
                break;
            case HitKind.Kill:
                color = KillColor;
                break;
            default:
                color = BodyColor;
                break;
        }

        // The size is uniform in [MinSize, MaxSize) because NextDouble stays below 1.
        float size = Lerp(MinSize, MaxSize, (float)_rng.NextDouble());
        _indicators.Add(new ScreenTextIndicator(pos, damage, color, size));
    }

    private static float Lerp(float min, float max, float t) => min + (max - min) * t;

    /// <summary>
    /// Does nothing when sound is off. It builds the path from the base folder, a sound subfolder,
    /// the name and an extension, and skips missing files. Playback errors are swallowed, so a
    /// sound problem never stops the tick.
    /// </summary>
    private void PlaySound(string soundName)
    {
        if (!SoundEnabled) return;

        try
        {
            var soundPath = Path.Combine(StringTable.GetString2(), StringTable.GetString17(), soundName + StringTable.GetString18());
            if (File.Exists(soundPath))
            {
                using (var player = new SoundPlayer(soundPath))
                {
                    player.Play();
                }
            }
        }
        catch
        {
            // игнорируем ошибки воспроизведения
        }
    }

    /// <summary>
    /// Returns true for six fixed bone ids. OnTick turns a true result into HeadShot, which is
    /// coloured with CriticalColor.
    /// </summary>
    private bool IsCriticalBone(int boneId)
    {
        switch (boneId)
        {
            case 4089:
            case 39317:
            case 14283:
            case 17188:
            case 12844:
            case 31086:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Requests the texture dictionary only when it is not loaded yet. WorldSpriteIndicator.Draw
    /// calls this every frame.
    /// </summary>
    private static void EnsureStreamedTextureDict(string name)
    {
        if (!Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, name))
        {
            Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, name, true);
        }
    }

    /// <summary>
    /// Accepts six hex digits with an optional one-character prefix, so FF8000 gives (255, 128, 0).
    /// Any other length gives white, and non-hex digits make Convert.ToInt32 throw.
    /// </summary>
    internal static Color ParseHexColor(string hex)
    {
        if (hex.StartsWith(StringTable.GetString4())) hex = hex.Substring(1);
        if (hex.Length == 6)
        {
            int r = Convert.ToInt32(hex.Substring(0, 2), 16);
            int g = Convert.ToInt32(hex.Substring(2, 2), 16);
            int b = Convert.ToInt32(hex.Substring(4, 2), 16);
            return Color.FromArgb(r, g, b);
        }
        return Color.White;
    }

    /// <summary>
    /// A mutable snapshot stored per ped in _states and overwritten in place on each tick.
    /// </summary>
    private class PedHealthState
    {
        public int Health;
        public int Armor;
        public PedHealthState(int health, int armor)
        {
            Health = health;
            Armor = armor;
        }
    }

    /// <summary>
    /// Step advances the indicator by one frame and returns true when it should be removed. Draw
    /// renders it for the current frame.
    /// </summary>
    private interface IIndicator
    {
        bool Step();
        void Draw();
    }

    /// <summary>
    /// A damage number anchored in world space that rises, sways and fades, and is projected to the
    /// screen again each frame.
    /// </summary>
    private class ScreenTextIndicator : IIndicator
    {
        private Vector3 _position;
        private readonly string _text;
        private readonly Color _color;
        private readonly float _baseSize;
        private int _elapsed;
        private readonly int _lifetime = 1100; // мс
        private float _verticalVelocity = 0.6f;
        private float _horizontalAmplitude = 0.02f;
        public ScreenTextIndicator(Vector3 position, int damage, Color color, float size)
        {
            _position = position;
            _text = damage.ToString();
            _color = color;
            _baseSize = size;
        }
        public bool Step()
        {
            // Each frame the position rises by 0.6 units per second. It also shifts 0.02 units
            // along the camera's right axis, to the right or left depending on whether the game
            // time in milliseconds is even or odd.
            float delta = Game.LastFrameTime;
            // Frame time is truncated to whole milliseconds, so 0.0167 s adds 16 and the 1100 ms
            // lifetime runs slightly longer in real time.
            _elapsed += (int)(delta * 1000f);
            // Движение: поднимаемся вверх и чуть покачиваемся по сторонам
            _position += new Vector3(
                GameplayCamera.RightVector.X * _horizontalAmplitude * (Game.GameTime % 2 == 0 ? 1 : -1),
                GameplayCamera.RightVector.Y * _horizontalAmplitude * (Game.GameTime % 2 == 0 ? 1 : -1),
                _verticalVelocity * delta);
            return _elapsed >= _lifetime;
        }
        public void Draw()
        {
            if (!WorldToScreen(_position, out var screenPos)) return;
            // Alpha falls linearly from 255 to 0 over the lifetime. At 550 of 1100 ms the factor
            // is 0.5, which gives 127.
            float alpha = Math.Max(0f, Math.Min(1f, 1f - (float)_elapsed / _lifetime));
            int a = (int)(255 * alpha);
            float distance = Vector3.Distance(GameplayCamera.Position, _position);
            // The size shrinks with camera distance beyond about 1.67 units and never drops below
            // 0.4. For example, base 0.8 at distance 10 gives 0.8 / 6 = 0.13, which is raised to
            // 0.4.
            float sizeMultiplier = Math.Max(0.4f, _baseSize * (1f / Math.Max(1f, distance * 0.6f)));
            // Normalized screen coordinates are scaled to the 1280 by 720 space used for the text
            // position.
            var textElement = new TextElement(_text, new PointF((int)(screenPos.X * 1280), (int)(screenPos.Y * 720)), sizeMultiplier, Color.FromArgb(a, _color), GTA.UI.Font.ChaletComprimeCologne, Alignment.Center)
            {
                Outline = true
            };
            textElement.Draw();
        }
        /// <summary>
        /// Works the same way as the outer static WorldToScreen, which this instance method hides
        /// inside this class.
        /// </summary>
        private bool WorldToScreen(Vector3 worldPos, out Vector2 screenPos)
        {
            OutputArgument screenX = new OutputArgument();
            OutputArgument screenY = new OutputArgument();
            bool result = Function.Call<bool>(Hash.GET_SCREEN_COORD_FROM_WORLD_COORD, worldPos.X, worldPos.Y, worldPos.Z, screenX, screenY);
            if (result)
            {
                screenPos = new Vector2(screenX.GetResult<float>(), screenY.GetResult<float>());
                return result;
            }
            screenPos = Vector2.Zero;
            return result;
        }
    }

    /// <summary>
    /// A kill marker drawn as a texture sprite that rises and fades over a lifetime of 1300 ms.
    /// </summary>
    private class WorldSpriteIndicator : IIndicator
    {
        private Vector3 _position;
        private readonly string _textureDict;
        private readonly string _textureName;
        private readonly float _baseSize;
        private int _elapsed;
        private readonly int _lifetime = 1300; // мс
        private float _upwardSpeed = 0.6f;

        public WorldSpriteIndicator(Vector3 position, string textureDict, string textureName, float baseSize = 0.05f)
        {
            _position = position;
            _textureDict = textureDict;
            _textureName = textureName;
            _baseSize = baseSize;
        }

        public bool Step()
        {
            float delta = Game.LastFrameTime;
            _elapsed += (int)(delta * 1000f);
            // Moves only straight up, at 0.6 units per second, with no sway.
            _position += new Vector3(0f, 0f, _upwardSpeed * delta);
            return _elapsed >= _lifetime;
        }

        public void Draw()
        {
            if (!WorldToScreen(_position, out var screen))
                return;

            float progress = 1f - (float)_elapsed / _lifetime;
            // progress turns negative once _elapsed passes the lifetime, so alpha is clamped at
            // zero.
            int a = (int)(255 * Math.Max(0f, progress));

            float distance = Vector3.Distance(GameplayCamera.Position, _position);
            // The scale is 1.5 times the base size divided by max(1, 0.6 × distance), with a floor
            // of 0.02. With base 0.05 at distance 10 that is 0.075 / 6 = 0.0125, which is raised
            // to 0.02. The sprite's height is 1.5 times its width.
            float scale = Math.Max(0.02f, _baseSize * 1.5f * (1f / Math.Max(1f, distance * 0.6f)));

            EnsureStreamedTextureDict(_textureDict);
            // DrawSprite с актуальной альфой
            Function.Call(Hash.DRAW_SPRITE, _textureDict, _textureName, screen.X, screen.Y, scale, scale * 1.5f, 0.0f, 255, 255, 255, a);
        }
    }
    /// <summary>
    /// The hit classification chosen in OnTick. None means a body hit and selects BodyColor.
    /// </summary>
    private enum HitKind
    {
        None,
        ArmorHit,
        HeadShot,
        Kill
    }
}
