/*
 * Keeps a tool-window view model in step with the method under the editor caret, and turns that
 * method's if/else structure into a tree of entries, each with a list of refactoring commands.
 * UpdateTreeView clears the view, stores the current document view, workspace document id, DTE
 * document and DTE caret offset in fields, finds the enclosing method-like node, highlights its
 * span and builds the tree recursively. The apply and hover closures read those fields only when
 * the user acts, so they target the document from the latest UpdateTreeView call. Applying a
 * refactoring swaps the document's syntax root in the Visual Studio workspace. Changes to the
 * Preview flag open or close the previewer.
 */
using CoBrAs;
using CoBrAs.Refactorers;
using CoBrAsExtension.Higlighting.Raw;
using Community.VisualStudio.Toolkit;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;

namespace CoBrAsExtension.Binding
{
    public class MainViewModelUpdater
    {
        private readonly MainViewModel mainViewModel;
        private readonly CoBrAsExtension.Other.Previewer previewer;

        /// <summary>
        /// These four fields are set together by UpdateTreeView; before the first update
        /// currentDocumentView is null, so InvalidateWithReasonAndClearPreview skips the preview
        /// clear.
        /// </summary>
        private DocumentView currentDocumentView = null;
        private DocumentId documentId = null;
        private EnvDTE.Document currentEnvDTEDocument = null;
        private int DTECaretPosition;

        public MainViewModelUpdater(MainViewModel mainViewModel, CoBrAsExtension.Other.Previewer previewer)
        {
            this.mainViewModel = mainViewModel;
            this.previewer = previewer;

            // Subscribing here lets preview open and close follow the Preview flag from
            // construction onward.
            mainViewModel.PropertyChanged += mainViewModel_PropertyChanged;
        }

        /// <summary>
        /// Only the Preview property is acted on; the open and close calls are started without
        /// being awaited.
        /// </summary>
        private void mainViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(mainViewModel.Preview))
            {
                if (mainViewModel.Preview)
                {
                    previewer.OpenPreviewAsync();
                }
                else
                {
                    previewer.ClosePreviewAsync();
                }
            }
        }

        /// <summary>
        /// MethodSignature doubles as the status line, so the reason text shows where the signature
        /// would. The preview clear is waited on synchronously.
        /// </summary>
        public void InvalidateWithReasonAndClearPreview(string reason)
        {
            mainViewModel.ClearNonSettings();
            mainViewModel.MethodSignature = reason;
            if (currentDocumentView != null)
            {
                previewer.ClearPreviewAsync(currentDocumentView).Wait();
            }
        }

        public void UpdateTreeView(SyntaxTree syntaxTree, DocumentView currentDocumentView, DocumentId documentId, EnvDTE.Document currentEnvDTEDocument, int roslynCaretPosition, int DTECaretPosition)
        {
            // Throws when called off the UI thread; ApplyRefactorer and
            // MoveToTextActionableOffstet make the same check.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(UpdateTreeView));

            // Clearing first means each early return below leaves an emptied view with a message
            // instead of entries from the previous method.
            this.InvalidateWithReasonAndClearPreview("Refreshing.");

            // Stored before the lookup so that a later invalidation clears the preview of this
            // view even when no method is found.
            this.currentDocumentView = currentDocumentView;
            this.currentEnvDTEDocument = currentEnvDTEDocument;
            this.documentId = documentId;
            this.DTECaretPosition = DTECaretPosition;

            SyntaxNode root = syntaxTree.GetRoot();
            MethodLikeSummary summary;
            try
            {
                // A zero-length span at the caret offset selects the innermost node there; an
                // exception from the lookup, such as an offset outside the tree, is reported the
                // same way as a caret outside any method.
                summary = Helpers.GetAncestorMethodLikeSummary(root.FindNode(new TextSpan(roslynCaretPosition, 0)));
            }
            catch (Exception)
            {
                this.InvalidateWithReasonAndClearPreview("Click into a method!");
                return;
            }

            List<IfSummary> ifSummaries;
            if (summary != null)
            {
                // TrackNodes returns a new root, so GetCurrentNode maps summary.node to its
                // counterpart in that tree before the if summaries are gathered.
                root = root.TrackNodes(summary.node);
                ifSummaries = Helpers.GetIfSummaries(root.GetCurrentNode(summary.node));
                mainViewModel.MethodSignature = summary.ToString();
                // The span is given as start and length: a method from offset 100 to 250 becomes
                // Span(100, 150), drawn with the light background.
                previewer.Highlight(currentDocumentView, new List<(Microsoft.VisualStudio.Text.Span, EHighlight)>() { (new Microsoft.VisualStudio.Text.Span(summary.spanStart, summary.spanEnd - summary.spanStart), EHighlight.lightBackground)});
            }
            else
            {
                this.InvalidateWithReasonAndClearPreview("Click into a method!");
                return;
            }

            // Each top-level if summary becomes a root entry; nesting and else chains are added by
            // the recursion.
            mainViewModel.Items.Clear();
            foreach (var ifSummary in ifSummaries)
            {
                ViewifyIfSummaryRecursive(mainViewModel.Items, ifSummary);
            }
        }

        /// <summary>
        /// The refactored root replaces the whole tree of the stored documentId in the current
        /// solution; the caret is first moved back to the stored DTE offset and the view shows a
        /// waiting message before the changes are applied.
        /// </summary>
        private void ApplyRefactorer<T>(T nodeToRefactor, IRefactorer<T> refactorer) where T : SyntaxNode
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(ApplyRefactorer));

            VisualStudioWorkspace visualStudioWorkspace = (Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SComponentModel)) as IComponentModel)?.GetService<VisualStudioWorkspace>();
            Microsoft.CodeAnalysis.Solution solution = visualStudioWorkspace.CurrentSolution;

            SyntaxNode root = refactorer.GetRefactoredRoot(nodeToRefactor);
            Microsoft.CodeAnalysis.Solution newSolution = solution.WithDocumentSyntaxRoot(documentId, root);

            // Uses the DTE caret offset recorded by the last UpdateTreeView, not a Roslyn
            // position.
            MoveToTextActionableOffstet(currentEnvDTEDocument, this.DTECaretPosition);

            this.InvalidateWithReasonAndClearPreview("Waiting for the workspace to settle.");
            visualStudioWorkspace.TryApplyChanges(newSolution);
        }

        /// <summary>
        /// Places the caret at an absolute offset without extending the selection (false), then
        /// activates the document so the editor takes focus.
        /// </summary>
        private static void MoveToTextActionableOffstet(EnvDTE.Document document, int textActionableOffset)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(MoveToTextActionableOffstet));

            (document.Selection as TextSelection).MoveToAbsoluteOffset(textActionableOffset, false);
            document.Activate();
        }

        /// <summary>
        /// List order is the order of commands under every if entry; these instances are static and
        /// shared by all entries.
        /// </summary>
        private static readonly IEnumerable<(IRefactorer<IfStatementSyntax> refactorer, string name)> namedIfRefactorers = new List<(IRefactorer<IfStatementSyntax>, string)>()
        {
            (new SimplifyCondition(), "Simplify condition based on preceding conditions"),
            (new FlattenIf(), "Flatten if"),
            (new ExtractStart(), "Extract start"),
            (new SimplifyParentheses(), "Simplify parentheses"),
            (new ReturnCondition(), "Return condition"),
            (new PropagateNegations(), "Propagate negations"),
            (new InvertIf(), "Invert if"),
        };

        /// <summary>
        /// Else clauses are offered only this one command.
        /// </summary>
        private static readonly IEnumerable<(IRefactorer<ElseClauseSyntax> refactorer, string name)> namedElseRefactorers = new List<(IRefactorer<ElseClauseSyntax>, string)>()
        {
            (new CombineElseAndEmbeddedIf(), "Combine else and embedded if"),
        };

        /// <summary>
        /// Label comes from the non-recursive summary text, and clicking moves the caret to
        /// textActionableOffset. For each recommended refactorer the refactoring and its highlights
        /// are computed speculatively and discarded, so one that throws is shown as
        /// NoRecommendation rather than failing later.
        /// </summary>
        private BranchingStatementViewModel ViewifyBranchingStatementSummary<T>(BranchingStatementSummary<T> summary, IEnumerable<(IRefactorer<T> refactorer, string name)> namedRefactorers) where T : SyntaxNode
        {
            BranchingStatementViewModel ifViewModel = new BranchingStatementViewModel(summary.ToStringNonrecursive(), () => MoveToTextActionableOffstet(currentEnvDTEDocument, summary.textActionableOffset));

            foreach (var namedRefactorer in namedRefactorers)
            {
                ERefactoringRecommendation refactoringRecommendation = ERefactoringRecommendation.NoRecommendation;
                try
                {
                    // A throwing GetRecommendation is logged and leaves NoRecommendation.
                    refactoringRecommendation = namedRefactorer.refactorer.GetRecommendation(summary.ActualNode);
                }
                catch (Exception e)
                {
                    e.Log("Refactor recommendation threw for span " + summary.ActualNode.Span);
                }

                // Builds the wrapped refactorer on every call, so settings are read at click or
                // hover time. Wrap order puts negation innermost: with all three settings on the
                // result is Clarity(Parentheses(Negation(base))).
                IRefactorer<T> refactorer()
                {
                    IRefactorer<T> result = namedRefactorer.refactorer;
                    if (mainViewModel.AutoSimplifyNegations)
                    {
                        result = new NegationSimplificationWrapperRefactorer<T>(result);
                    }
                    if (mainViewModel.AutoSimplifyParentheses)
                    {
                        result = new ParenthesesSimplificationWrapperRefactorer<T>(result);
                    }
                    if (mainViewModel.ClarityParentheses)
                    {
                        result = new ClarityParenthesesWrapperRefactorer<T>(result);
                    }
                    return result;
                }

                if (refactoringRecommendation != ERefactoringRecommendation.NoRecommendation)
                {
                    try
                    {
                        // The speculative check uses the unwrapped refactorer, so it does not
                        // exercise the setting wrappers.
                        IRefactorer<T> refactorerApplied = namedRefactorer.refactorer;
                        SyntaxNode refactoredRoot = refactorerApplied.GetRefactoredRoot(summary.ActualNode);

                        refactorerApplied.GetHighlights(summary.ActualNode);
                        refactorerApplied.GetPairedHighlights(summary.ActualNode, refactoredRoot);
                    }
                    catch (Exception e)
                    {
                        refactoringRecommendation = ERefactoringRecommendation.NoRecommendation;
                        e.Log("Speculative refactor or highlight calculation threw for span " + summary.ActualNode.Span);
                    }
                }

                // Both closures catch and log, so a failing refactoring or preview stays inside
                // the handler; the hover preview is waited on synchronously.
                ifViewModel.RefactorersViewModels.Add(new RefactorerViewModel(namedRefactorer.name, refactoringRecommendation,
                    () =>
                    {
                        try
                        {
                            ApplyRefactorer(summary.ActualNode, refactorer());
                        }
                        catch (Exception e)
                        {

                            e.Log("Refactor application threw for span " + summary.ActualNode.Span);
                        }
                    },
                    () =>
                    {
                        try
                        {
                            this.previewer.PreviewRefactorChangesAsync(currentDocumentView, refactorer(), summary.ActualNode, mainViewModel.Preview).Wait();
                        }
                        catch (Exception e)
                        {
                            e.Log("Highlighting on hover threw for span " + summary.ActualNode.Span);
                        }
                    }
                ));
            }

            return ifViewModel;
        }

        /// <summary>
        /// An else-if goes into the same collection isIn, not into the children, so an
        /// if/else-if/else chain appears as siblings; a plain else becomes a sibling entry with the
        /// else refactorers and its own nested ifs as children. For if A { if B } else if C { }
        /// else { }, A, C and the else are siblings and B sits under A.
        /// </summary>
        private void ViewifyIfSummaryRecursive(System.Collections.ObjectModel.ObservableCollection<BranchingStatementViewModel> isIn, IfSummary ifSummary)
        {
            var ifViewModel = ViewifyBranchingStatementSummary(ifSummary, namedIfRefactorers);

            isIn.Add(ifViewModel);

            foreach (var nifSummary in ifSummary.nestedIfSummaries)
            {
                ViewifyIfSummaryRecursive(ifViewModel.NestedBranchesViewModels, nifSummary);
            }

            if (ifSummary.elseIf != null)
            {
                ViewifyIfSummaryRecursive(isIn, ifSummary.elseIf);
            }
            else if (ifSummary.onlyElse != null)
            {
                var elseSummary = ifSummary.onlyElse;
                var elseViewModel = ViewifyBranchingStatementSummary(elseSummary, namedElseRefactorers);
                isIn.Add(elseViewModel);

                foreach (var nifSummary in elseSummary.nestedIfSummaries)
                {
                    ViewifyIfSummaryRecursive(elseViewModel.NestedBranchesViewModels, nifSummary);
                }
            }
        }
    }
}
