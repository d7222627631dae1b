/*
 * Finds the Roslyn document for the active editor file and checks it. Only when its syntax tree
 * has no diagnostics and its semantic model has no error-severity diagnostics does it hand the
 * tree, document id, DTE document and caret positions to MainViewModelUpdater. Each run cancels
 * the one before it, so a stale run neither updates nor invalidates the view.
 * CheckDiagnosticsAndFindTreeAsync writes the syntaxTree and documentId fields and UpdateTreeView
 * reads them, so the check must succeed before the update.
 */
using CoBrAsExtension.Binding;
using Community.VisualStudio.Toolkit;
using EnvDTE;
using EnvDTE80;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Shell;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CoBrAsExtension.Other
{
    /// <summary>
    /// This class allows one to retrieve the active documentView with Roslyn,
    /// and if it passes lexical/semantic checks will trigger
    /// an update of the tree view.
    /// </summary>
    public class RoslynFinderChecker
    {
        CancellationTokenSource c_src = new CancellationTokenSource();

        private readonly MainViewModelUpdater mainViewModelUpdater;
        private SyntaxTree? syntaxTree;
        private DocumentId? documentId;

        public RoslynFinderChecker(MainViewModelUpdater mainViewModelUpdater)
        {
            this.mainViewModelUpdater = mainViewModelUpdater;
        }

        public async Task GetSyntaxTreeAndTreeifyIfNoErrorsAsync()
        {
            // Starting a new run cancels the token the previous run is still checking.
            c_src.Cancel(); c_src = new CancellationTokenSource();
            CancellationToken c = c_src.Token;

            // First completely get the semantic model and then treeify.
            // If there are problems, we'll wait for them to be resolved
            // before treeifying entirely again.
            if (await CheckDiagnosticsAndFindTreeAsync(c) && !c.IsCancellationRequested)
                UpdateTreeView();
            else if (!c.IsCancellationRequested)
                mainViewModelUpdater.InvalidateWithReasonAndClearPreview("Semantic analysis didn't complete without errors.");
        }

        private async Task<bool> CheckDiagnosticsAndFindTreeAsync(CancellationToken c)
        {
            // Both lookups start before either is awaited, so they run concurrently.
            var visualStudioWorkspaceTask = VS.GetMefServiceAsync<VisualStudioWorkspace>();
            var documentViewTask = VS.Documents.GetActiveDocumentViewAsync();

            var vsw = await visualStudioWorkspaceTask;
            var solution = vsw.CurrentSolution;
            try
            {
                var documentView = await documentViewTask;
                // One path can map to several document ids; the first is taken. A null active view
                // or document throws NullReferenceException, which ends the check with false.
                documentId = solution.GetDocumentIdsWithFilePath(documentView.Document.FilePath).FirstOrDefault();
            }
            catch (NullReferenceException) { return false; }

            var document = solution.GetDocument(documentId);
            // A missing document yields false, which the caller reports as an invalidation unless
            // the run was cancelled.
            if (document == null) return false;
            var semanticModel = await document.GetSemanticModelAsync(c);
            syntaxTree = semanticModel.SyntaxTree;

            //Checks the syntax diagnostics first.
            if (syntaxTree.GetDiagnostics(c).Count() == 0)
            {
                //Get the errors on the semantic model too. This takes time.
                if (semanticModel.GetDiagnostics(null, c).Count(d => d.Severity == DiagnosticSeverity.Error) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdateTreeView()
        {
            // Must run on the UI thread; the Result below blocks it until the active view is
            // returned.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(UpdateTreeView));

            DocumentView documentView = VS.Documents.GetActiveDocumentViewAsync().Result;
            // The DTE document travels alongside the Roslyn document id to the updater.
            EnvDTE.Document? activeDocument = (Package.GetGlobalService(typeof(DTE)) as DTE2)!.ActiveDocument;
            var (roslynCaretPosition, dteCaretPosition) = GetCurrentCaretPosition();

            mainViewModelUpdater.UpdateTreeView(
                syntaxTree!,
                documentView,
                documentId!,
                activeDocument!,
                roslynCaretPosition,
                dteCaretPosition);
        }

        public (int, int) GetCurrentCaretPosition()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetCurrentCaretPosition));

            (int, int) position;

            try
            {
                var dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
                if (dte == null || dte.ActiveDocument == null) return (0, 0);

                TextSelection textSelection = (TextSelection)dte.ActiveDocument.Selection;
                position = (textSelection.ActivePoint.AbsoluteCharOffset + textSelection.ActivePoint.Line, textSelection.ActivePoint.AbsoluteCharOffset);
            }
            catch (NullReferenceException)
            {
                // A null along the selection chain gives (0, 0), the same result as a missing DTE
                // or active document.
                position = (0, 0);
            }

            return position;
        }
    }
}
