// A stand-in for the game and ScriptHookVDotNet: the text and notifications that the script shows. The renderer is
// not rebuilt: each one is written as a line to standard output.
using System.Drawing;

namespace GTA.UI
{
    public enum Font
    {
        ChaletComprimeCologne
    }

    public enum Alignment
    {
        Center
    }

    public static class Notification
    {
        public static void Show(string message, bool blinking) => Host.Show($"notification {message}");
    }

    public class TextElement
    {
        private readonly string _caption;
        private readonly PointF _position;
        private readonly float _scale;
        private readonly Color _color;
        private readonly Font _font;
        private readonly Alignment _alignment;

        public TextElement(string caption, PointF position, float scale, Color color, Font font, Alignment alignment)
        {
            _caption = caption;
            _position = position;
            _scale = scale;
            _color = color;
            _font = font;
            _alignment = alignment;
        }

        public bool Outline { get; set; }

        /// <summary>Positions are in the 1280x720 space.</summary>
        public void Draw() =>
            Host.Show($"text {_caption} at ({_position.X}, {_position.Y}) scale {_scale:0.###} colour #{_color.R:X2}{_color.G:X2}{_color.B:X2} alpha {_color.A} {_font} {_alignment}{(Outline ? " outlined" : "")}");
    }
}
