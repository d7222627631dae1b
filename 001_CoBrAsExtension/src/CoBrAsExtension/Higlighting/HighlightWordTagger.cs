/*
 * Supplies highlight tags to the editor for a list of (span, highlight) pairs held by the tagger.
 * Assigning ToHighlight replaces that list and raises TagsChanged over the whole buffer, so the
 * editor asks GetTags again. GetTags then clips each stored span to the spans the editor asks
 * about and turns its highlight kind into a marker format name. The stored list is the only state
 * shared between setting highlights and answering tag requests.
 */
using CoBrAs.Refactorers;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;

namespace CoBrAsExtension.Higlighting.Raw
{
    /// <summary>
    /// The highlight tagger provides tag spans that contain the highlight tag.
    /// </summary>
    internal class HighlightWordTagger : ITagger<HighlightWordTag>
    {
        /// <summary>
        /// The buffer is kept only so RefreshAll can build a span over its current snapshot.
        /// </summary>
        private ITextBuffer SourceBuffer { get; set; }
        /// <summary>
        /// Starts empty, so GetTags yields nothing until a list is assigned.
        /// </summary>
        private IEnumerable<(Span span, EHighlight highlight)> _toHighlight = new List<(Span, EHighlight)>();

        public HighlightWordTagger(ITextBuffer sourceBuffer)
        {
            this.SourceBuffer = sourceBuffer;
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public IEnumerable<(Span span, EHighlight highlight)> ToHighlight
        {
            get => _toHighlight;
            // Each assignment raises a refresh, even if the same collection is assigned again.
            set
            {
                _toHighlight = value;
                this.RefreshAll();
            }
        }

        /// <summary>
        /// Refreshes all visible spans, to be used upon events telling us to recolor.
        /// </summary>
        public void RefreshAll()
        {
            // With no subscribers nothing is raised, and the new list is used only on the next
            // GetTags call.
            if (TagsChanged != null)
            {
                // The span covers the whole current snapshot; for a 500-character buffer that is 0
                // to 500, so every visible tag is asked for again.
                TagsChanged(this, new SnapshotSpanEventArgs(
                    new SnapshotSpan(SourceBuffer.CurrentSnapshot, 0, SourceBuffer.CurrentSnapshot.Length)
                ));
            }
        }

        /// <summary>
        /// Provides spans to highlight.
        /// </summary>
        public IEnumerable<ITagSpan<HighlightWordTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            foreach (var spanToTag in spans)
            {
                // Every requested span is checked against every stored pair. A stored span that
                // crosses two requested spans yields one clipped tag for each of them.
                foreach (var (span, highlight) in ToHighlight)
                {
                    if (spanToTag.IntersectsWith(span))
                    {
                        // Intersection returns a nullable span, and the IntersectsWith check above
                        // is relied on for it to hold a value. For example, a requested span of 10
                        // to 30 and a stored span of 25 to 40 give a tag over 25 to 30.
                        var intersection = spanToTag.Intersection(span).Value;
                        // Each case builds the tag name as "MarkerFormatDefinition/" plus the
                        // format class name taken with nameof. An EHighlight value with no case
                        // here yields no tag.
                        switch (highlight)
                        {
                            case EHighlight.lightBackground:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsLightBackground)));
                                break;
                            case EHighlight.added:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsAdded)));
                                break;
                            case EHighlight.deleted:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsDeleted)));
                                break;
                            case EHighlight.pairedA:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedA)));
                                break;
                            case EHighlight.pairedB:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedB)));
                                break;
                            case EHighlight.pairedC:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedC)));
                                break;
                            case EHighlight.pairedD:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedD)));
                                break;
                            case EHighlight.pairedE:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedE)));
                                break;
                            case EHighlight.pairedF:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedF)));
                                break;
                            case EHighlight.pairedG:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedG)));
                                break;
                            case EHighlight.pairedH:
                                yield return new TagSpan<HighlightWordTag>(intersection, new HighlightWordTag("MarkerFormatDefinition/" + nameof(CoBrAsPairedH)));
                                break;
                        }
                    }
                }
            }
        }
    }
}
