using Microsoft.VisualStudio.Text.Tagging;

namespace CoBrAsExtension.Higlighting.Raw
{
    /// <summary>
    /// Simple class inheriting from TextMarkerTag and passing in the format 
    /// as an argument.
    /// </summary>
    class HighlightWordTag : TextMarkerTag
    {
        public HighlightWordTag(string format) : base(format)
        {
        }
    }
}
