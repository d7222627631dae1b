namespace CoBrAs.Refactorers
{
    /// <summary>
    /// A refactoring of a branching statement: whether it is recommended, the refactored root,
    /// highlights of the old code and paired highlights of the old and the new code.
    /// </summary>
    public interface IRefactorer<T> where T : SyntaxNode
    {
        ERefactoringRecommendation GetRecommendation(T node);

        /// <summary>
        /// Returns the node's whole refactored tree root; GetPairedHighlights expects a root
        /// produced by the same refactorer.
        /// </summary>
        SyntaxNode GetRefactoredRoot(T node);

        IEnumerable<(TextSpan, EHighlight)> GetHighlights(T node);

        (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(T node, SyntaxNode annotatedRefactoredRoot);
    }
}
