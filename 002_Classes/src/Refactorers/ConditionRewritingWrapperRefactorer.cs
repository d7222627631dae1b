namespace CoBrAs.Refactorers
{
    /// <summary>
    /// Wraps a refactorer and rewrites each expression that its refactored root marks with
    /// <see cref="Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation"/>. The rewritten expression keeps
    /// the annotations of the one it replaces, so the wrapped refactorer's paired highlights still find their nodes.
    /// </summary>
    public abstract class ConditionRewritingWrapperRefactorer<T> : IRefactorer<T> where T : SyntaxNode
    {
        private readonly IRefactorer<T> wrapped;

        protected ConditionRewritingWrapperRefactorer(IRefactorer<T> wrapped)
        {
            this.wrapped = wrapped;
        }

        protected abstract ExpressionSyntax Rewrite(ExpressionSyntax condition);

        /// <summary>
        /// Recommendation and highlights pass through, so a wrapper never changes whether a
        /// refactoring is offered.
        /// </summary>
        public ERefactoringRecommendation GetRecommendation(T node) => wrapped.GetRecommendation(node);

        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(T node) => wrapped.GetHighlights(node);

        public SyntaxNode GetRefactoredRoot(T node)
        {
            SyntaxNode root = wrapped.GetRefactoredRoot(node);
            // Nested annotated expressions are handled inside out: the callback gets the node with
            // its descendants already replaced. Whitespace is normalized again, since Rewrite may
            // build nodes without it.
            return root.ReplaceNodes(
                root.GetAnnotatedNodes(Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation).OfType<ExpressionSyntax>(),
                (original, rewritten) => rewritten.CopyAnnotationsTo(Rewrite(rewritten))).NormalizeWhitespace();
        }

        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(T node, SyntaxNode annotatedRefactoredRoot)
            => wrapped.GetPairedHighlights(node, annotatedRefactoredRoot);
    }
}
