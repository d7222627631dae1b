/*
 * Exports MEF editor format definitions that give the extension's text marker tags their
 * background colours. Each class registers under the name "MarkerFormatDefinition/" plus its class
 * name, which is the key a marker tag uses to select it, and sets a colour and a ZOrder.
 * UserVisible(true) makes each one appear in the Fonts and Colors options, where the colour can be
 * changed. The light background and the eight paired formats use ZOrder 5, the added and deleted
 * formats use 4, so where markers overlap the higher ones are drawn on top.
 */
using Microsoft.VisualStudio.Text.Classification;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Utilities;

namespace CoBrAsExtension.Higlighting.Raw
{
    #region Format definition

    /// <summary>
    /// Sets a gray BackgroundBrush directly instead of BackgroundColor, unlike every other format
    /// here.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsLightBackground))]
    [UserVisible(true)]
    internal class CoBrAsLightBackground : MarkerFormatDefinition
    {
        public CoBrAsLightBackground()
        {
            var brush = new SolidColorBrush(Colors.Gray);
            this.BackgroundBrush = brush;
            this.ZOrder = 5;
        }
    }

    /// <summary>
    /// CoBrAsAdded and CoBrAsDeleted share ZOrder 4, one below the rest, so a paired or
    /// light-background marker covering the same text is drawn over them.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsAdded))]
    [UserVisible(true)]
    internal class CoBrAsAdded : MarkerFormatDefinition
    {
        public CoBrAsAdded()
        {
            this.BackgroundColor = Colors.Green;
            this.ZOrder = 4;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsDeleted))]
    [UserVisible(true)]
    internal class CoBrAsDeleted : MarkerFormatDefinition
    {
        public CoBrAsDeleted()
        {
            this.BackgroundColor = Colors.Red;
            this.ZOrder = 4;
        }
    }

    /// <summary>
    /// A through H are eight formats that differ only in name and colour and all sit at ZOrder 5.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedA))]
    [UserVisible(true)]
    internal class CoBrAsPairedA : MarkerFormatDefinition
    {
        public CoBrAsPairedA()
        {
            this.BackgroundColor = Colors.DarkCyan;
            this.ZOrder = 5;
        }
    }

    /// <summary>
    /// Same ZOrder as CoBrAsPairedA; only the name and colour change.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedB))]
    [UserVisible(true)]
    internal class CoBrAsPairedB : MarkerFormatDefinition
    {
        public CoBrAsPairedB()
        {
            this.BackgroundColor = Colors.DarkGoldenrod;
            this.ZOrder = 5;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedC))]
    [UserVisible(true)]
    internal class CoBrAsPairedC : MarkerFormatDefinition
    {
        public CoBrAsPairedC()
        {
            this.BackgroundColor = Colors.DarkOrchid;
            this.ZOrder = 5;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedD))]
    [UserVisible(true)]
    internal class CoBrAsPairedD : MarkerFormatDefinition
    {
        public CoBrAsPairedD()
        {
            this.BackgroundColor = Colors.DarkSalmon;
            this.ZOrder = 5;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedE))]
    [UserVisible(true)]
    internal class CoBrAsPairedE : MarkerFormatDefinition
    {
        public CoBrAsPairedE()
        {
            this.BackgroundColor = Colors.DarkSlateBlue;
            this.ZOrder = 5;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedF))]
    [UserVisible(true)]
    internal class CoBrAsPairedF : MarkerFormatDefinition
    {
        public CoBrAsPairedF()
        {
            this.BackgroundColor = Colors.DarkOrange;
            this.ZOrder = 5;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedG))]
    [UserVisible(true)]
    internal class CoBrAsPairedG : MarkerFormatDefinition
    {
        public CoBrAsPairedG()
        {
            this.BackgroundColor = Colors.DarkMagenta;
            this.ZOrder = 5;
        }
    }

    /// <summary>
    /// Last of the eight paired formats; adding another needs a new exported class with its own
    /// name.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [Name("MarkerFormatDefinition/" + nameof(CoBrAsPairedH))]
    [UserVisible(true)]
    internal class CoBrAsPairedH : MarkerFormatDefinition
    {
        public CoBrAsPairedH()
        {
            this.BackgroundColor = Colors.DarkTurquoise;
            this.ZOrder = 5;
        }
    }
    #endregion
}
