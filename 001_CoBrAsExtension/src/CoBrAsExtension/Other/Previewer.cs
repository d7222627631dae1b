using CoBrAs.Refactorers;
using CoBrAsExtension.Higlighting;
using Community.VisualStudio.Toolkit;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CoBrAsExtension.Other
{
    /// <summary>
    /// A class to help with highlighting code with CoBrAs HighlightLabels or CoBraS refactor highlights.
    /// </summary>
    public class Previewer
    {
        private readonly Highlighter? basicHighlighter;

        /// <summary>
        /// Spans in the preview document. The refresh loop reapplies these every 100 ms.
        /// </summary>
        IEnumerable<(Microsoft.CodeAnalysis.Text.TextSpan, EHighlight)> previewHighlights = new List<(Microsoft.CodeAnalysis.Text.TextSpan, EHighlight)>();
        private readonly string uniqueFilePath;

        //The last previewed document
        DocumentView? previewDocumentView;
        /// <summary>
        /// Kept so the next replacement can lift it first. Between replacements the whole preview
        /// buffer is read-only.
        /// </summary>
        IReadOnlyRegion? readOnlyRegion;

        /// <summary>
        /// Creates a previewer that highlights through the given highlighter, if any.
        /// </summary>
        /// <param name="basicHighlighter"></param>
        public Previewer(Highlighter? basicHighlighter = null)
        {
            this.basicHighlighter = basicHighlighter;

            // Create a unique file name in the temp directory. We're gonna make this 
            // the preview file.
            uniqueFilePath = Path.GetTempPath() + "CoBrAsPreview.cs";

            // Creates the file, or empties an existing one, so the preview starts blank.
            File.WriteAllText(uniqueFilePath, "");

            StartPeriodicallyRefreshingHighlightsInPreviewFile();
        }

        public void Highlight(DocumentView documentView,
            IEnumerable<(Microsoft.VisualStudio.Text.Span, EHighlight)> toHighlight)
        {
            if (basicHighlighter != null)
                basicHighlighter.Highlight(documentView, toHighlight);
        }

        public void ClearHighlights(DocumentView documentView)
        {
            if (basicHighlighter != null)
                basicHighlighter.Clear(documentView);
        }

        public void RefreshHighlights(DocumentView documentView)
        {
            if (basicHighlighter != null)
                basicHighlighter.Refresh(documentView);
        }


        public async Task ClearPreviewAsync(DocumentView documentView)
        {
            //Clear the previewDocumentView, if it exists.
            if (await VS.Documents.IsOpenAsync(uniqueFilePath))
            {
                DocumentView dv = await VS.Documents.GetDocumentViewAsync(uniqueFilePath);
                // Goes through the helper so the read-only region is lifted before clearing and
                // reapplied afterwards.
                ReplaceAllTextInTextBufferReadOnly(dv, "");
                dv.Document.Save();

                ClearHighlights(dv);
            }
            // With the view set to null and the list emptied, the refresh loop stops highlighting
            // the preview.
            previewHighlights = new List<(Microsoft.CodeAnalysis.Text.TextSpan, EHighlight)>();
            previewDocumentView = null;

            //Clear the documentView
            ClearHighlights(documentView);
        }

        public void StartPeriodicallyRefreshingHighlightsInPreviewFile()
        {
            // This loop never ends. It switches to the main thread on each pass because
            // highlighting touches editor views.
            Task.Run(async () =>
            {
                while (true)
                {
                    await Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    // The pattern copies the field into a local, so a concurrent reset to null
                    // cannot affect this pass.
                    if (previewDocumentView is DocumentView view)
                        Highlight(view, previewHighlights.Select(x => (new Microsoft.VisualStudio.Text.Span(x.Item1.Start, x.Item1.Length), x.Item2)));
                    await Task.Delay(100);
                }
            });
        }

        public async Task OpenPreviewAsync()
        {

            //Open the previewDocumentView, if it doesn't exist.
            if (!await VS.Documents.IsOpenAsync(uniqueFilePath))
            {
                await VS.Documents.OpenInPreviewTabAsync(uniqueFilePath);
            }
        }

        public async Task ClosePreviewAsync()
        {
            //Close the previewDocumentView, if it exists.
            if (await VS.Documents.IsOpenAsync(uniqueFilePath))
            {
                DocumentView? dv = await VS.Documents.GetDocumentViewAsync(uniqueFilePath);
                if(dv is not null)
                    await dv.WindowFrame.CloseFrameAsync(FrameCloseOption.PromptUser);
            }
        }


        public async Task PreviewRefactorChangesAsync<T>(DocumentView currentDocumentView,
            IRefactorer<T> refactorer, T nodeToRefactor, bool previewInFile) where T : SyntaxNode
        {
            if (previewInFile)
            {
                //Gets the already open dv or opens one.
                DocumentView dv;
                if (await VS.Documents.IsOpenAsync(uniqueFilePath))
                {
                    dv = await VS.Documents.GetDocumentViewAsync(uniqueFilePath);
                }
                else
                {
                    dv = await VS.Documents.OpenInPreviewTabAsync(uniqueFilePath);
                }
                
                //replaces all text in it to be the modified code.
                var re = refactorer.GetRefactoredRoot(nodeToRefactor);
                // Saved right after the replacement so the file on disk matches the buffer.
                ReplaceAllTextInTextBufferReadOnly(dv, re.ToFullString());
                dv.Document.Save();

                //Then highlights for the refactoring preview per the refactorer.
                var highlights = refactorer.GetPairedHighlights(nodeToRefactor, re);

                // Roslyn TextSpan (Start, Length) becomes an editor Span with the same start and
                // length.
                Highlight(currentDocumentView, highlights.Item1.Select(x => (new Microsoft.VisualStudio.Text.Span(x.Item1.Start, x.Item1.Length), x.Item2)));
                previewHighlights = highlights.Item2;
                previewDocumentView = dv;
                //Scrolls to the last highlighted location.
                var lastSpan = FindLatestEndingHighlightSpan(highlights.Item1);
                if (lastSpan.HasValue) ScrollToSpan(currentDocumentView, lastSpan.Value);

                var lastSpan2 = FindLatestEndingHighlightSpan(highlights.Item2);
                if (lastSpan2.HasValue) ScrollToSpan(dv, lastSpan2.Value);
            }
            else
            {
                var highlights = refactorer.GetHighlights(nodeToRefactor);
                Highlight(currentDocumentView, highlights.Select(x => (new Microsoft.VisualStudio.Text.Span(x.Item1.Start, x.Item1.Length), x.Item2)));

                //Scrolls to the last highlighted location.
                var lastSpan = FindLatestEndingHighlightSpan(highlights);
                if (lastSpan.HasValue) ScrollToSpan(currentDocumentView, lastSpan.Value);
            }
        }




        private void ReplaceAllTextInTextBufferReadOnly(DocumentView documentView, string newText)
        {
            var textBuffer = documentView.TextBuffer;

            if(readOnlyRegion is not null)
            {
                var readOnlyRegionEdit = textBuffer.CreateReadOnlyRegionEdit();
                // If removal throws InvalidOperationException, that edit is cancelled and the
                // replacement still goes ahead.
                try { readOnlyRegionEdit.RemoveReadOnlyRegion(readOnlyRegion); readOnlyRegionEdit.Apply(); }
                catch (InvalidOperationException) { readOnlyRegionEdit.Cancel(); }
            }

            // Create a new ITextEdit for the text buffer.
            var edit = textBuffer.CreateEdit();

            // Replace all existing text with the new text.
            edit.Replace(0, textBuffer.CurrentSnapshot.Length, newText);

            // Apply the changes made in the edit.
            edit.Apply();

            //Make the whole range read only.
            var readOnlyEdit = textBuffer.CreateReadOnlyRegionEdit();
            // Spans 0 to the new length and stays read-only until the next call replaces it.
            readOnlyRegion = readOnlyEdit.CreateReadOnlyRegion(new Microsoft.VisualStudio.Text.Span(0, textBuffer.CurrentSnapshot.Length));
            readOnlyEdit.Apply();
        }

        private Microsoft.VisualStudio.Text.Span? FindLatestEndingHighlightSpan(IEnumerable<(Microsoft.CodeAnalysis.Text.TextSpan, EHighlight)> highlights)
        {
            // Find the highlight with the latest ending text span
            if (highlights.Count() == 0) return null;

            var starterSpan = highlights.First().Item1;
            Microsoft.VisualStudio.Text.Span latestEndingSpan = new Microsoft.VisualStudio.Text.Span(starterSpan.Start, starterSpan.Length);

            // Iterate through the highlights and update latestEndingSpan if a span with a later endIndex is found
            foreach (var highlight in highlights)
            {
                Microsoft.CodeAnalysis.Text.TextSpan span = highlight.Item1;

                // A strict comparison means ties keep the earlier span. For example, (0,5) and
                // (3,2) both end at 5, so (0,5) is kept; (10,1) ends at 11 and replaces it.
                if (span.End > latestEndingSpan.End)
                {
                    latestEndingSpan = new Microsoft.VisualStudio.Text.Span(span.Start, span.Length);
                }
            }

            return latestEndingSpan;
        }

        private void ScrollToSpan(DocumentView documentView, Microsoft.VisualStudio.Text.Span span)
        {
            //Scroll to the span in the given document view.
            var textBuffer = documentView.TextBuffer;
            var viewScroller = documentView.TextView.ViewScroller;

            // A span outside the current snapshot makes SnapshotSpan throw. The error is logged
            // and scrolling is skipped.
            try { viewScroller.EnsureSpanVisible(new SnapshotSpan(textBuffer.CurrentSnapshot, span)); }
            catch (Exception e) { e.Log("Couldn't scroll "); }
        }
    }
}
