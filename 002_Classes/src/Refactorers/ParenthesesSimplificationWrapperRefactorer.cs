namespace CoBrAs.Refactorers
{
    /// <summary>
    /// Removes the unnecessary parentheses, the outer pair included, in the conditions that the wrapped refactorer builds or moves.
    /// </summary>
    public class ParenthesesSimplificationWrapperRefactorer<T> : ConditionRewritingWrapperRefactorer<T> where T : SyntaxNode
    {
        public ParenthesesSimplificationWrapperRefactorer(IRefactorer<T> wrapped) : base(wrapped)
        {
        }

        /// <summary>
        /// The outer pair is removed too, so a condition that is wrapped whole, like (a &amp;&amp;
        /// b), loses those parentheses as well.
        /// </summary>
        protected override ExpressionSyntax Rewrite(ExpressionSyntax condition) => Helpers.GetWithSimplifiedParentheses(condition, simplifyOuterParentheses: true);
    }
}
