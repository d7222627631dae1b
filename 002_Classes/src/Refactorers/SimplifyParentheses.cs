/*
 * Offers to strip the parentheses that precedence makes unnecessary from an if statement's
 * condition, a pair around the whole condition included. The search for such pairs runs on an
 * annotated copy of the condition and reads the marked pairs back; the recommendation and the
 * old-code highlights both rest on it, so the refactoring is a Sidegrade exactly when at least one
 * pair is found. The refactored root carries a private annotation on the new condition, which the
 * paired highlights later look up in that root.
 */
namespace CoBrAs.Refactorers {
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.Text;
    using System.Collections.Generic;
    using System.Linq;

    public class SimplifyParentheses : IRefactorer<IfStatementSyntax> {

        /// <summary>
        /// Lets the new condition be found again after the whole root is rebuilt and whitespace is
        /// normalized, when spans from the old tree no longer fit.
        /// </summary>
        private static readonly SyntaxAnnotation simplifiedConditionHA = new SyntaxAnnotation();

        private IEnumerable<ParenthesizedExpressionSyntax> GetUnnecessaryParentheses(IfStatementSyntax ifStatement) {
            // Outer pairs count too: in the condition ((a)) && (b == c) all three pairs are found,
            // since == binds tighter than &&.
            return Helpers.AnnotateUnnecessaryParentheses(ifStatement.Condition, tagOuterParentheses: true)
                .GetAnnotatedNodes(Helpers.UnnecessaryParenthesesAnnotation).Cast<ParenthesizedExpressionSyntax>();
        }

        public ERefactoringRecommendation GetRecommendation(IfStatementSyntax ifStatement) {
            if (GetUnnecessaryParentheses(ifStatement).Any()) return ERefactoringRecommendation.Sidegrade;
            return ERefactoringRecommendation.Impossible;
        }

        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(IfStatementSyntax ifStatement) {
            List<(TextSpan, EHighlight)> list = new List<(TextSpan, EHighlight)>() {
                (ifStatement.Condition.Span, EHighlight.lightBackground)
            };

            /* the annotated condition is a tree of its own: its positions start at the condition's */
            int conditionStart = ifStatement.Condition.FullSpan.Start;
            // Each pair gives two one-character deleted spans, one per paren, so the condition
            // above yields six spans.
            foreach (var parenthesized in GetUnnecessaryParentheses(ifStatement)) {
                list.Add((new TextSpan(conditionStart + parenthesized.OpenParenToken.SpanStart, 1), EHighlight.deleted));
                list.Add((new TextSpan(conditionStart + parenthesized.CloseParenToken.SpanStart, 1), EHighlight.deleted));
            }
            return list;
        }

        public SyntaxNode GetRefactoredRoot(IfStatementSyntax ifStatement) {
            // The extra annotation lets a condition-rewriting wrapper refactorer find this
            // condition and rewrite it further.
            IfStatementSyntax newIfStatement = ifStatement.WithCondition(
                Helpers.GetWithSimplifiedParentheses(ifStatement.Condition, simplifyOuterParentheses: true)
                .WithAdditionalAnnotations(simplifiedConditionHA, Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation)
            );

            // Replacing the node in the if statement's own tree gives a new root; the caller's
            // tree stays as it was.
            return ifStatement.SyntaxTree.GetRoot().ReplaceNode(ifStatement, newIfStatement).NormalizeWhitespace();
        }

        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(IfStatementSyntax ifStatement, SyntaxNode annotatedRefactoredRoot) {
            // The old side is exactly GetHighlights, so the removed parens show as deleted over a
            // light background.
            var pastHighlights = GetHighlights(ifStatement);
            List<(TextSpan, EHighlight)> postHighlights = new List<(TextSpan, EHighlight)>() {
                (annotatedRefactoredRoot.GetAnnotatedNodes(simplifiedConditionHA).First().Span, EHighlight.lightBackground)
            };
            return (pastHighlights, postHighlights);
        }

    }
}
