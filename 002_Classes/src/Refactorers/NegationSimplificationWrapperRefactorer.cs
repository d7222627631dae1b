namespace CoBrAs.Refactorers
{
    /// <summary>
    /// Propagates the negations in the conditions that the wrapped refactorer builds or moves.
    /// </summary>
    public class NegationSimplificationWrapperRefactorer<T> : ConditionRewritingWrapperRefactorer<T> where T : SyntaxNode
    {
        public NegationSimplificationWrapperRefactorer(IRefactorer<T> wrapped) : base(wrapped)
        {
        }

        /// <summary>
        /// Every condition the wrapped refactorer yields goes through the same helper that
        /// PropagateNegations applies to its own rewritten condition.
        /// </summary>
        protected override ExpressionSyntax Rewrite(ExpressionSyntax condition) => Helpers.GetWithPropagatedNegations(condition);
    }
}
