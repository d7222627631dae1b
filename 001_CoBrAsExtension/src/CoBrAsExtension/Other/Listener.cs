/*
 * Keeps the tree view in step with the editor by reacting to two event sources: caret moves in the
 * current document view and changes anywhere in the Visual Studio workspace. A caret move with no
 * selection runs RoslynFinderChecker's check at once. A workspace change invalidates the view and
 * schedules the check after a 500 ms quiet period. Both paths share c_src, so a caret-triggered
 * run cancels any pending delayed run. Setting listen to false makes either handler invalidate the
 * view instead of checking.
 */
using CoBrAsExtension.Binding;
using Community.VisualStudio.Toolkit;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Threading;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CoBrAsExtension.Other
{
    /// <summary>
    /// This class allows one to setup listeners to the various caret-changing events
    /// and subsequently trigger changes that then modify the treeView.
    /// </summary>
    public class Listener
    {
        private readonly RoslynFinderChecker semanticsFinderChecker;
        private readonly MainViewModelUpdater mainViewModelUpdater;

        /// <summary>
        /// Replaced for each workspace change; each delayed check keeps the token that was current
        /// when it was scheduled.
        /// </summary>
        CancellationTokenSource c_src = new CancellationTokenSource();

        public bool listen = true;

        public Listener(RoslynFinderChecker semanticsFinderChecker, MainViewModelUpdater mainViewModelUpdater)
        {
            this.semanticsFinderChecker = semanticsFinderChecker;
            this.mainViewModelUpdater = mainViewModelUpdater;
        }

        /// <summary>
        /// Documents under the system temp directory, such as the preview file Previewer writes
        /// there, are ignored; any failure reading the path counts as not temporary.
        /// </summary>
        private bool IsTemporaryDocument(DocumentView documentView)
        {
            try
            {
                return documentView.FilePath.StartsWith(Path.GetTempPath());
            }
            catch { return false; }
        }

        private void InvalidateAndResetDelayedTask()
        {
            mainViewModelUpdater.InvalidateWithReasonAndClearPreview("Waiting for the workspace to settle.");
            // Cancelling before replacing debounces the check: for workspace changes at 0, 200 and
            // 400 ms, the first two continuations see their tokens cancelled and only the last
            // runs, near 900 ms.
            c_src.Cancel(); c_src = new CancellationTokenSource();

            CancellationToken cancellationToken = c_src.Token;
            Task.Delay(500).ContinueWith(c =>
            {
                if (cancellationToken.IsCancellationRequested) return;
                _ = semanticsFinderChecker.GetSyntaxTreeAndTreeifyIfNoErrorsAsync();
            });
        }

        void ListenForCaretChanges(object o, CaretPositionChangedEventArgs e)
        {
            if (!listen)
            {
                mainViewModelUpdater.InvalidateWithReasonAndClearPreview("Not listening when closed.");
                return;
            }

            var anchorCaretPosition = e.TextView.Selection.AnchorPoint;
            var activeCaretPosition = e.TextView.Selection.ActivePoint;

            // Equal anchor and active points mean a bare caret with nothing selected.
            if (anchorCaretPosition.CompareTo(activeCaretPosition) == 0)
            {
                // Drops any pending delayed check, since this one runs immediately; the source is
                // not replaced here, but the next workspace change replaces it.
                c_src.Cancel();
                semanticsFinderChecker.GetSyntaxTreeAndTreeifyIfNoErrorsAsync(); //don't await to return immediately.
            }
            else
            {
                mainViewModelUpdater.InvalidateWithReasonAndClearPreview("Not acting on selections.");
            }
        }

        /// <summary>
        /// Listens for changes to caret position in a document view and then Treeifyifies if no Errors discovered.
        /// </summary>
        public async Task ListenForCaretChangesAsync()
        {
            WindowFrame? windowFrame = await VS.Windows.GetCurrentWindowAsync();
            if (windowFrame is null) return;

            DocumentView? documentView = await windowFrame.GetDocumentViewAsync();
            if (documentView == null) return;
            if (IsTemporaryDocument(documentView)) return;

            try
            {
                //(Re)Listens to this current documentView that was found.
                var textView = documentView.TextView;
                // Removing before adding leaves a single subscription however often this runs for
                // the same view; failures while hooking up are swallowed.
                textView.Caret.PositionChanged -= ListenForCaretChanges;
                textView.Caret.PositionChanged += ListenForCaretChanges;
            }
            catch { }
        }

        /// <summary>
        /// Allows us to listen not to caret position, but to any change in the workspace and retreeify if it settles down.
        /// </summary>
        void ListenForWorkspaceChanges(object o, WorkspaceChangeEventArgs e)
        {
            if (!listen)
            {
                mainViewModelUpdater.InvalidateWithReasonAndClearPreview("Not listening when closed.");
                return;
            }

            InvalidateAndResetDelayedTask();
        }

        public async Task ListenForWorkspaceChangesAsync()
        {
            var workspace = await VS.GetMefServiceAsync<Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace>();
            // Same remove-then-add pattern, so repeated calls keep one handler on the workspace.
            workspace.WorkspaceChanged -= ListenForWorkspaceChanges;
            workspace.WorkspaceChanged += ListenForWorkspaceChanges;
        }
    }
}
