using CoBrAsExtension.Higlighting.Raw;
using Community.VisualStudio.Toolkit;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using System.Collections.Generic;

namespace CoBrAsExtension.Higlighting
{
    /// <summary>
    /// A class to help with highlighting code with CoBrAs HighlightLabels.
    /// </summary>
    public class Highlighter
    {
        public void Highlight(DocumentView documentView,
            IEnumerable<(Microsoft.VisualStudio.Text.Span, CoBrAs.Refactorers.EHighlight)> toHighlight)
        {
            //Get the buffer and give the highlights to our HighlightWordTagger.
            var textBuffer = documentView.TextBuffer;

            if (textBuffer.Properties.TryGetProperty(typeof(HighlightWordTagger), out HighlightWordTagger hwt))
            {
                hwt.ToHighlight = toHighlight;
            }
        }

        public void Clear(DocumentView documentView)
        {
            //Get the buffer and clear the highlights of our HighlightWordTagger.
            var textBuffer = documentView.TextBuffer;

            if (textBuffer.Properties.TryGetProperty(typeof(HighlightWordTagger), out HighlightWordTagger hwt))
            {
                hwt.ToHighlight = new List<(Microsoft.VisualStudio.Text.Span, CoBrAs.Refactorers.EHighlight)>();
            }
        }

        public void Refresh(DocumentView documentView)
        {
            var textBuffer = documentView.TextBuffer;

            if (textBuffer.Properties.TryGetProperty(typeof(HighlightWordTagger), out HighlightWordTagger hwt))
            {
                hwt.RefreshAll();
            }
        }
    }
}
