/*
 * Offers a refactoring that pushes logical negations inward in an if condition. A nested rewriter
 * marks each `!` whose operand is another negation, parentheses, &&, ||, == or !=.
 * GetRecommendation and GetHighlights rerun it to decide and show where negations could move.
 * GetRefactoredRoot delegates the rewrite to Helpers and tags the result, so GetPairedHighlights
 * can find it afterwards.
 */
namespace CoBrAs.Refactorers {
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.Text;
    using System.Collections.Generic;
    using System.Linq;

    public class PropagateNegations : IRefactorer<IfStatementSyntax> {

        /// <summary>
        /// Annotations match by instance, so every object of this class marks and finds the same
        /// nodes; this one tags `!` tokens, the next the rewritten condition.
        /// </summary>
        private static readonly SyntaxAnnotation propagableNegationAnnotation = new SyntaxAnnotation();
        private static readonly SyntaxAnnotation simplifiedConditionHA = new SyntaxAnnotation();

        private class PropagableNegationAnnotator : CSharpSyntaxRewriter {

            /// <summary>
            /// Only the operator token is annotated. The operand is visited as well, so in `!!(a ||
            /// b)` both `!` tokens get marked; any other `!` falls through to the base visit.
            /// </summary>
            public override SyntaxNode VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node) {
                ExpressionSyntax operand = node.Operand;

                if (node.IsKind(SyntaxKind.LogicalNotExpression) && (
                    operand.IsKind(SyntaxKind.LogicalNotExpression) ||
                    operand.IsKind(SyntaxKind.ParenthesizedExpression) ||
                    operand.IsKind(SyntaxKind.LogicalAndExpression) || operand.IsKind(SyntaxKind.LogicalOrExpression) ||
                    operand.IsKind(SyntaxKind.EqualsExpression) || operand.IsKind(SyntaxKind.NotEqualsExpression)
                )) return node.WithOperand((ExpressionSyntax)Visit(operand)).WithOperatorToken(node.OperatorToken.WithAdditionalAnnotations(propagableNegationAnnotation));
                else return base.VisitPrefixUnaryExpression(node);
            }

        }

        public ERefactoringRecommendation GetRecommendation(IfStatementSyntax ifStatement) {
            SyntaxNode condition = ifStatement.Condition;
            SyntaxNode annotatedCondition = new PropagableNegationAnnotator().Visit(condition);

            // Each marked token's parent is its negation. Parentheses are peeled, so `!((a && b))`
            // is judged by `a && b`, while `!(flag)` or `!(obj.Run())` has nothing to propagate.
            // One qualifying negation is enough for Sidegrade.
            foreach (var t in annotatedCondition.GetAnnotatedNodesAndTokens(propagableNegationAnnotation)) {
                PrefixUnaryExpressionSyntax parent = (PrefixUnaryExpressionSyntax)t.Parent;
                ExpressionSyntax operand = parent.Operand;
                while (operand is ParenthesizedExpressionSyntax parenthesized)
                    operand = parenthesized.Expression;

                if (!operand.IsKind(SyntaxKind.IdentifierName) && !operand.IsKind(SyntaxKind.SimpleMemberAccessExpression) && !operand.IsKind(SyntaxKind.InvocationExpression))
                    return ERefactoringRecommendation.Sidegrade;
            }
            return ERefactoringRecommendation.Impossible;
        }

        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(IfStatementSyntax ifStatement) {
            List<(TextSpan, EHighlight)> list = new List<(TextSpan, EHighlight)>() {
                (ifStatement.Condition.Span, EHighlight.lightBackground)
            };

            SyntaxNode condition = ifStatement.Condition;
            // A marked negation makes the rewriter return a new parentless node whose positions
            // count from zero, hence the shift by the condition's start below.
            SyntaxNode annotatedCondition = new PropagableNegationAnnotator().Visit(condition);

            foreach (var t in annotatedCondition.GetAnnotatedNodesAndTokens(propagableNegationAnnotation)) {
                list.Add((new TextSpan(ifStatement.Condition.SpanStart + t.Span.Start, t.Span.Length), EHighlight.pairedA));
            }
            return list;
        }

        public SyntaxNode GetRefactoredRoot(IfStatementSyntax ifStatement) {
            ExpressionSyntax condition = ifStatement.Condition;

            IfStatementSyntax newIfStatement = ifStatement.WithCondition(
                Helpers.GetWithPropagatedNegations(condition)
                .WithAdditionalAnnotations(simplifiedConditionHA, Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation)
            );

            // NormalizeWhitespace shifts positions across the tree, so the new condition is later
            // found by annotation, not span.
            return ifStatement.SyntaxTree.GetRoot().ReplaceNode(ifStatement, newIfStatement).NormalizeWhitespace();
        }

        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(IfStatementSyntax ifStatement, SyntaxNode annotatedRefactoredRoot) {
            var pastHighlights = GetHighlights(ifStatement);
            List<(TextSpan, EHighlight)> postHighlights = new List<(TextSpan, EHighlight)>() {
                (annotatedRefactoredRoot.GetAnnotatedNodes(simplifiedConditionHA).First().Span, EHighlight.lightBackground)
            };
            return (pastHighlights, postHighlights);
        }

    }
}
