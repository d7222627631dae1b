/*
 * Offers a refactoring that turns an if/else whose branches return opposite boolean literals into
 * one return of the condition. GetPotentialReturns accepts the statement only when the first
 * non-block statement of each branch is a return. GetReturnValues pulls their expressions, and
 * GetRecommendation requires one true and one false. GetRefactoredRoot annotates the moved
 * condition and the new return so GetPairedHighlights can find them after reformatting.
 */
namespace CoBrAs.Refactorers {
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.Text;
    using System.Collections.Generic;
    using System.Linq;
    using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
    
    public class ReturnCondition : IRefactorer<IfStatementSyntax> {

        /// <summary>
        /// Shared by all instances; they locate the moved condition and the new return statement
        /// inside the refactored root.
        /// </summary>
        private static readonly SyntaxAnnotation formerConditionHA = new SyntaxAnnotation();
        private static readonly SyntaxAnnotation returnStatementHA = new SyntaxAnnotation();

        private (ReturnStatementSyntax, ReturnStatementSyntax)? GetPotentialReturns(IfStatementSyntax ifStatement) {
            ElseClauseSyntax elseClause = Helpers.GetElseNotIfOfIf(ifStatement);
            // Without an else clause there is nothing to pair with the if branch.
            if (elseClause == null) return null;
            var ifReturn = Helpers.GetFirstNonblockDescendant(ifStatement.Statement);
            var elseReturn = Helpers.GetFirstNonblockDescendant(elseClause.Statement);

            if (ifReturn.IsKind(SyntaxKind.ReturnStatement) && elseReturn.IsKind(SyntaxKind.ReturnStatement)) {
                return ((ReturnStatementSyntax)ifReturn, (ReturnStatementSyntax)elseReturn);
            } else return null;
        }

        private (SyntaxNode, SyntaxNode) GetReturnValues((ReturnStatementSyntax, ReturnStatementSyntax) returns) {
            var (ifReturn, elseReturn) = returns;
            // A return's first child node is its expression; FirstOrDefault yields null for a bare
            // `return;`.
            var ifReturnValue = ifReturn.ChildNodes().FirstOrDefault();
            var elseReturnValue = elseReturn.ChildNodes().FirstOrDefault();
            return (ifReturnValue, elseReturnValue);
        }

        public ERefactoringRecommendation GetRecommendation(IfStatementSyntax ifStatement) {
            var potentialReturns = GetPotentialReturns(ifStatement);
            if (potentialReturns == null) return ERefactoringRecommendation.Impossible;
            var (ifReturnValue, elseReturnValue) = GetReturnValues(potentialReturns.Value);

            // Only true/false or false/true qualify; `return x;` paired with `return false;` is
            // Impossible, since the result would not be the bare condition.
            if (
                ifReturnValue.IsKind(SyntaxKind.TrueLiteralExpression) && elseReturnValue.IsKind(SyntaxKind.FalseLiteralExpression) ||
                ifReturnValue.IsKind(SyntaxKind.FalseLiteralExpression) && elseReturnValue.IsKind(SyntaxKind.TrueLiteralExpression)
            ) {
                return ERefactoringRecommendation.Recommended;
            } else {
                return ERefactoringRecommendation.Impossible;
            }
        }

        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(IfStatementSyntax ifStatement) {
            List<(TextSpan, EHighlight)> list = new List<(TextSpan, EHighlight)>() {
                (ifStatement.Condition.Span, EHighlight.pairedA)
            };

            // Value throws unless both branches are returns, so this only suits statements
            // GetRecommendation did not rule out. The if value takes pairedC, the color the added
            // `!` gets afterwards.
            var (ifReturn, elseReturn) = GetPotentialReturns(ifStatement).Value;
            list.Add((ifReturn.ReturnKeyword.Span, EHighlight.pairedB));
            list.Add((elseReturn.ReturnKeyword.Span, EHighlight.pairedB));
            list.Add((ifReturn.Expression.Span, EHighlight.pairedC));
            list.Add((elseReturn.Expression.Span, EHighlight.pairedD));
            return list;
        }

        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(IfStatementSyntax ifStatement, SyntaxNode annotatedRefactoredRoot) {
            var pastHighlights = GetHighlights(ifStatement);

            List<(TextSpan, EHighlight)> postHighlights = new List<(TextSpan, EHighlight)>() {
                (annotatedRefactoredRoot.GetAnnotatedNodes(formerConditionHA).First().Span, EHighlight.pairedA)
            };

            ReturnStatementSyntax returnStatement = (ReturnStatementSyntax)annotatedRefactoredRoot.GetAnnotatedNodes(returnStatementHA).First();
            ExpressionSyntax returnValue = returnStatement.Expression;

            var (ifReturnValue, elseReturnValue) = GetReturnValues(GetPotentialReturns(ifStatement).Value);

            // The `!` exists only when the if branch returned false, so it inherits that literal's
            // pairedC color; the parentheses built around the condition are shown as added.
            if (ifReturnValue.IsKind(SyntaxKind.FalseLiteralExpression) && returnValue.IsKind(SyntaxKind.LogicalNotExpression)) {
                var logicalNot = (PrefixUnaryExpressionSyntax)returnValue;
                /* highlights for '!' operator */
                postHighlights.Add((logicalNot.OperatorToken.Span, EHighlight.pairedC));
                if (logicalNot.ChildNodes().First().IsKind(SyntaxKind.ParenthesizedExpression)) {
                    var parenthesizedExpression = (ParenthesizedExpressionSyntax)logicalNot.ChildNodes().First();
                    /* highlights for '(' and ')' parentheses */
                    postHighlights.Add((parenthesizedExpression.OpenParenToken.Span, EHighlight.added));
                    postHighlights.Add((parenthesizedExpression.CloseParenToken.Span, EHighlight.added));
                }
            }

            /* highlight for return keyword */
            postHighlights.Add((returnStatement.ReturnKeyword.Span, EHighlight.pairedB));
            return (pastHighlights, postHighlights);
        }

        public SyntaxNode GetRefactoredRoot(IfStatementSyntax ifStatement) {
            var (ifReturn, elseReturn) = GetPotentialReturns(ifStatement).Value;
            var (ifReturnValue, elseReturnValue) = GetReturnValues((ifReturn, elseReturn));
            ExpressionSyntax ifCondition = ifStatement.Condition.WithAdditionalAnnotations(formerConditionHA);

            ExpressionSyntax returnExpression;
            // The else value is never read, because GetRecommendation already required the
            // opposite literal. Example: `if (x > 0) return false; else return true;` becomes
            // `return !(x > 0);`, and the parentheses keep `a && b` as `!(a && b)` rather than `!a
            // && b`.
            if (ifReturnValue.IsKind(SyntaxKind.TrueLiteralExpression)) {
                returnExpression = ifCondition;
            } else {
                returnExpression = PrefixUnaryExpression(SyntaxKind.LogicalNotExpression, Token(SyntaxKind.ExclamationToken), ParenthesizedExpression(ifCondition));
            }

            var returnStatement = ReturnStatement(
                Token(SyntaxKind.ReturnKeyword),
                returnExpression.WithAdditionalAnnotations(Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation),
                Token(SyntaxKind.SemicolonToken)
            ).WithAdditionalAnnotations(returnStatementHA);

            // The whole if statement, both branches included, becomes the single return;
            // NormalizeWhitespace then moves positions, which is why both annotations are needed.
            return ifStatement.SyntaxTree.GetRoot().ReplaceNode(ifStatement, returnStatement).NormalizeWhitespace();
        }

    }
}
