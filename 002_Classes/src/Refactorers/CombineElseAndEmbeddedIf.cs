/*
 * Refactoring that turns an else whose braced block holds only an if into an else-if.
 * GetRecommendation decides whether it applies, and GetRefactoredRoot produces the rewritten tree
 * with the new else annotated. GetPairedHighlights uses that annotation to pair spans in the old
 * code with spans in the new code.
 */
namespace CoBrAs.Refactorers
{
    public class CombineElseAndEmbeddedIf : IRefactorer<ElseClauseSyntax>
    {
        /// <summary>
        /// A new annotation is made for each instance, so GetPairedHighlights finds nodes only in
        /// roots produced by this same instance's GetRefactoredRoot; with any other root, First
        /// throws.
        /// </summary>
        private readonly SyntaxAnnotation elseTurnedElseIfAnnotationHA = new SyntaxAnnotation();

        public ERefactoringRecommendation GetRecommendation(ElseClauseSyntax elseClause)
        {
            StatementSyntax elseStatement = elseClause.Statement;
            // A block's ChildNodes are its statements, so this requires exactly one statement, and
            // that statement must be an if.
            if (elseStatement.IsKind(SyntaxKind.Block) && elseStatement.ChildNodes().Count() == 1 && elseStatement.ChildNodes().First().IsKind(SyntaxKind.IfStatement))
                return ERefactoringRecommendation.Recommended;
            return ERefactoringRecommendation.Impossible;
        }

        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(ElseClauseSyntax elseClause)
        {
            List<(TextSpan, EHighlight)> highlights = [];
            // The cast assumes GetRecommendation returned Recommended for this clause.
            BlockSyntax block = (BlockSyntax)elseClause.Statement;
            SyntaxNode blockContents = block.ChildNodes().First();
            highlights.Add((block.OpenBraceToken.Span, EHighlight.deleted));
            highlights.Add((block.CloseBraceToken.Span, EHighlight.deleted));
            highlights.Add((elseClause.ElseKeyword.Span, EHighlight.pairedA));
            highlights.Add((blockContents.Span, EHighlight.pairedB));
            return highlights;
        }

        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(ElseClauseSyntax elseClause, SyntaxNode annotatedRefactoredRoot)
        {
            IEnumerable<(TextSpan, EHighlight)> origHLs = GetHighlights(elseClause);

            List<(TextSpan, EHighlight)> newHLs = [];

            ElseClauseSyntax pairedElse = (ElseClauseSyntax)annotatedRefactoredRoot.GetAnnotatedNodes(elseTurnedElseIfAnnotationHA).First();
            newHLs.Add((pairedElse.ElseKeyword.Span, EHighlight.pairedA));
            newHLs.Add((pairedElse.Statement.Span, EHighlight.pairedB));
            return (origHLs, newHLs);
        }

        public SyntaxNode GetRefactoredRoot(ElseClauseSyntax elseClause)
        {
            IfStatementSyntax innerIfBeforeRebracket = (IfStatementSyntax)elseClause.Statement.ChildNodes().First();
            IfStatementSyntax innerIfWithMaybeUnnecessaryBrackets = innerIfBeforeRebracket.WithCondition(

                innerIfBeforeRebracket.Condition.WithAdditionalAnnotations(Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation));
            ElseClauseSyntax replacementElse = elseClause.WithStatement(innerIfWithMaybeUnnecessaryBrackets).WithAdditionalAnnotations(elseTurnedElseIfAnnotationHA);
            // The inner if takes the block's place, which drops the braces, and its condition is
            // tagged as possibly simplifiable. NormalizeWhitespace then re-formats the entire
            // tree.
            return elseClause.SyntaxTree.GetRoot().ReplaceNode(elseClause, replacementElse).NormalizeWhitespace();
        }
    }
}
