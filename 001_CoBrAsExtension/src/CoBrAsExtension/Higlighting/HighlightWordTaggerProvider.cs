using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text;

namespace CoBrAsExtension.Higlighting.Raw
{
    /// <summary>
    /// This class causes a tagger to be attached to the text view.
    /// </summary>
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("text")]
    [TagType(typeof(TextMarkerTag))]
    internal class HighlightWordTaggerProvider : IViewTaggerProvider
    {

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            //provide highlighting only on the source buffer
            if (textView.TextBuffer != buffer)
                return null;

            return buffer.Properties.GetOrCreateSingletonProperty(() => new HighlightWordTagger(buffer)) as ITagger<T>;
        }
    }
}
