// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): colours (index, true colour, colour book)
// and transparency.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer = 0xC0,
        ByBlock = 0xC1,
        ByColor = 0xC2,
        ByAci = 0xC3,
        None = 0xC8
    }

    public sealed class Color
    {
        private static readonly string[] AciNames = { "red", "yellow", "green", "cyan", "blue", "magenta", "white" };

        /// <summary>A colour of no particular method (as a fresh host colour object).</summary>
        public Color()
        {
            ColorMethod = ColorMethod.None;
        }

        public ColorMethod ColorMethod { get; private set; }

        /// <summary>The index colour (0 = by block, 256 = by layer); for true colours the nearest index is not kept: 0.</summary>
        public short ColorIndex { get; private set; }

        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }

        public string ColorName { get; private set; } = "";
        public string BookName { get; private set; } = "";
        public bool HasBookName => !string.IsNullOrEmpty(BookName);

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByColor => ColorMethod == ColorMethod.ByColor;

        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color { ColorMethod = ColorMethod.ByColor, Red = red, Green = green, Blue = blue };

        /// <summary>Index 256 gives a by-layer colour, 0 a by-block colour.</summary>
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorMethod == ColorMethod.ByAci && colorIndex == 256 || colorMethod == ColorMethod.ByLayer)
            {
                return new Color { ColorMethod = ColorMethod.ByLayer, ColorIndex = 256 };
            }
            if (colorMethod == ColorMethod.ByAci && colorIndex == 0 || colorMethod == ColorMethod.ByBlock)
            {
                return new Color { ColorMethod = ColorMethod.ByBlock, ColorIndex = 0 };
            }
            if (colorIndex < 0 || colorIndex > 256)
            {
                throw new ArgumentOutOfRangeException(nameof(colorIndex));
            }
            return new Color { ColorMethod = colorMethod, ColorIndex = colorIndex };
        }

        /// <summary>A colour of a colour book. No colour books are installed here, so its RGB value is unknown (0,0,0).</summary>
        public static Color FromNames(string colorName, string bookName) =>
            new Color { ColorMethod = ColorMethod.ByColor, ColorName = colorName ?? "", BookName = bookName ?? "" };

        public string ColorNameForDisplay
        {
            get
            {
                switch (ColorMethod)
                {
                    case ColorMethod.ByLayer: return "BYLAYER";
                    case ColorMethod.ByBlock: return "BYBLOCK";
                    case ColorMethod.ByAci: return ColorIndex >= 1 && ColorIndex <= 7 ? AciNames[ColorIndex - 1] : ColorIndex.ToString();
                    case ColorMethod.ByColor: return HasBookName ? BookName + "$" + ColorName : Red + "," + Green + "," + Blue;
                    default: return "None";
                }
            }
        }

        /// <summary>"BYLAYER", "BYBLOCK", the index number, "r,g,b", or "book$name".</summary>
        public override string ToString() => ColorMethod == ColorMethod.ByAci ? ColorIndex.ToString() : ColorNameForDisplay;
    }

    public struct Transparency
    {
        public Transparency(byte alpha)
        {
            Alpha = alpha;
        }

        /// <summary>0 = fully transparent, 255 = opaque.</summary>
        public byte Alpha { get; }
    }
}
