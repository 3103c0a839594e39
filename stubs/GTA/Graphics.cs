// Part of the stand-in for the game and its script hook: drawing on a bitmap, fonts and textures.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace GTA
{
    public sealed class DrawnText
    {
        public string Text { get; set; }
        public RectangleF Box { get; set; }
    }

    // Coordinates are pixels whatever the scaling; Scaling is only kept.
    public sealed class Graphics
    {
        static readonly Color Backdrop = Color.FromArgb(70, 90, 110);
        readonly System.Drawing.Graphics _g;

        public Graphics(int width, int height)
        {
            Bitmap = new Bitmap(width, height);
            _g = System.Drawing.Graphics.FromImage(Bitmap);
            _g.SmoothingMode = SmoothingMode.AntiAlias;
            Clear();
        }

        public Bitmap Bitmap { get; private set; }
        public List<DrawnText> Texts { get; } = new List<DrawnText>();
        public FontScaling Scaling { get; set; }

        public void Clear()
        {
            _g.Clear(Backdrop);
            Texts.Clear();
        }

        public void DrawRectangle(RectangleF box, Color color)
        {
            using (var brush = new SolidBrush(color)) _g.FillRectangle(brush, box);
        }

        public void DrawLine(float x1, float y1, float x2, float y2, float width, Color color)
        {
            using (var pen = new Pen(color, width)) _g.DrawLine(pen, x1, y1, x2, y2);
        }

        public void DrawSprite(Texture texture, RectangleF box)
        {
            if (texture?.Image != null) _g.DrawImage(texture.Image, box);
        }

        public void DrawText(string text, RectangleF box, TextAlignment alignment, Color color, Font font)
        {
            // Every call is also recorded in Texts with its box, so a test can read what was
            // drawn; the script hook's Graphics keeps no such list.
            Texts.Add(new DrawnText { Text = text, Box = box });
            using (var format = new StringFormat())
            using (var brush = new SolidBrush(color))
            {
                format.Alignment = (alignment & TextAlignment.Center) != 0 ? StringAlignment.Center
                    : (alignment & TextAlignment.Right) != 0 ? StringAlignment.Far : StringAlignment.Near;
                format.LineAlignment = (alignment & TextAlignment.VerticalCenter) != 0 ? StringAlignment.Center : StringAlignment.Near;
                if ((alignment & TextAlignment.SingleLine) != 0) format.FormatFlags |= StringFormatFlags.NoWrap;
                System.Drawing.Font drawing = font.Drawing;
                if (font.Effect == FontEffect.Shadow)
                    using (var shadow = new SolidBrush(Color.FromArgb(color.A, 0, 0, 0)))
                        _g.DrawString(text, drawing, shadow, new RectangleF(box.X + 2f, box.Y + 2f, box.Width, box.Height), format);
                _g.DrawString(text, drawing, brush, box, format);
            }
        }
    }

    public sealed class Font
    {
        System.Drawing.Font _drawing;

        public Font(string name, float height, FontScaling scaling, bool bold, bool italic)
        {
            Name = name; Height = height; Scaling = scaling; Bold = bold; Italic = italic;
        }

        public string Name { get; private set; }
        public float Height { get; private set; }
        public FontScaling Scaling { get; private set; }
        public bool Bold { get; private set; }
        public bool Italic { get; private set; }
        public FontEffect Effect { get; set; }

        // A GDI font whose line height (ascent + descent) is Height pixels.
        internal System.Drawing.Font Drawing
        {
            get
            {
                if (_drawing != null) return _drawing;
                FontStyle style = (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0);
                FontFamily family = new System.Drawing.Font(Name ?? "Arial", 10f, style).FontFamily;
                float size = Height * family.GetEmHeight(style) / (family.GetCellAscent(style) + family.GetCellDescent(style));
                return _drawing = new System.Drawing.Font(family, Math.Max(1f, size), style, GraphicsUnit.Pixel);
            }
        }
    }

    public sealed class Texture : IDisposable
    {
        public Texture(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            using (var decoded = System.Drawing.Image.FromStream(stream))
                Image = new Bitmap(decoded);
        }

        public Texture(System.Drawing.Image image) { Image = image; }

        public System.Drawing.Image Image { get; private set; }

        public void Dispose()
        {
            Image?.Dispose();
            Image = null;
        }
    }
}
