namespace CoBrAs.Refactorers
{
    /// <summary>
    /// Adds the parentheses that precedence doesn't need but a reader does to the conditions that the wrapped
    /// refactorer builds or moves: an && that is an operand of || gets its own pair.
    /// </summary>
    public class ClarityParenthesesWrapperRefactorer<T> : ConditionRewritingWrapperRefactorer<T> where T : SyntaxNode
    {
        public ClarityParenthesesWrapperRefactorer(IRefactorer<T> wrapped) : base(wrapped)
        {
        }

        protected override ExpressionSyntax Rewrite(ExpressionSyntax condition) => (ExpressionSyntax)new AndInOrParenthesizer().Visit(condition);

        private class AndInOrParenthesizer : CSharpSyntaxRewriter
        {
            public override SyntaxNode VisitBinaryExpression(BinaryExpressionSyntax node)
            {
                // Children are rewritten first, so nested || expressions inside the operands are
                // already handled.
                var visited = (BinaryExpressionSyntax)base.VisitBinaryExpression(node);
                if (!visited.IsKind(SyntaxKind.LogicalOrExpression))
                    return visited;
                // E.g. a && b || c becomes (a && b) || c; an && already in parentheses is a
                // parenthesized expression and gets no second pair.
                return visited.WithLeft(ParenthesizedIfAnd(visited.Left)).WithRight(ParenthesizedIfAnd(visited.Right));
            }

            private static ExpressionSyntax ParenthesizedIfAnd(ExpressionSyntax operand)
            {
                return operand.IsKind(SyntaxKind.LogicalAndExpression) ? SyntaxFactory.ParenthesizedExpression(operand) : operand;
            }
        }
    }
}
