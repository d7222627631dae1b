/*
 * Checks, scores, highlights and performs the rewrite of an else-less if statement at the top
 * level of a void method or local function, turning `if (c) { body; return; } rest;` into `if
 * (!(c)) { rest; return; } body;`. GetRecommendation decides whether the rewrite applies and
 * compares line counts. GetRefactoredRoot builds the new tree and tags its parts with the static
 * annotations. GetPairedHighlights finds those tagged parts again so each old region can be
 * matched with its new position. GetPairedHighlights therefore expects a root produced by
 * GetRefactoredRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace CoBrAs.Refactorers
{
    public class InvertIf : IRefactorer<IfStatementSyntax>
    {
        /// <summary>
        /// These annotations are shared by every instance, so any tree built by GetRefactoredRoot
        /// can be searched by GetPairedHighlights to find the new condition, the new if body, the
        /// moved statements, and the block that is kept around them.
        /// </summary>
        static readonly SyntaxAnnotation conditionHA = new SyntaxAnnotation();
        static readonly SyntaxAnnotation bodyHA = new SyntaxAnnotation();
        static readonly SyntaxAnnotation followingHA = new SyntaxAnnotation();
        static readonly SyntaxAnnotation necessaryUglyBlockHA = new SyntaxAnnotation();

        /// <summary>
        /// The return type is compared as text, so only a literal `void` matches. Constructors,
        /// accessors and lambdas return false because their nodes are not method or local function
        /// declarations.
        /// </summary>
        private bool IsADirectChildOfMethodLikeThatReturnsVoid(IfStatementSyntax ifStatement)
        {
            var block = ifStatement.Parent;
            if (block == null || !block.IsKind(SyntaxKind.Block))
                return false;
            var maybeMethodLike = block.Parent;
            if (maybeMethodLike != null)
            {
                if (maybeMethodLike.IsKind(SyntaxKind.MethodDeclaration) && ((MethodDeclarationSyntax)maybeMethodLike).ReturnType.ToString() == "void")
                    return true;
                if (maybeMethodLike.IsKind(SyntaxKind.LocalFunctionStatement) && ((LocalFunctionStatementSyntax)maybeMethodLike).ReturnType.ToString() == "void")
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The Any() check stops Last() from throwing on an empty block. In that case the method
        /// returns false.
        /// </summary>
        private bool BlockHasAReturnAtTheEnd(BlockSyntax block)
        {
            return block.ChildNodes().Any() && block.ChildNodes().Last().IsKind(SyntaxKind.ReturnStatement);
        }

        /// <summary>
        /// Returns the siblings after the if, in source order, by comparing each node with the if.
        /// Each cast holds when the parent is a Block, whose children are all statements.
        /// </summary>
        private List<StatementSyntax> GetFollowingStatements(IfStatementSyntax ifStatement)
        {
            var statements = new List<StatementSyntax>();
            var nodes = ifStatement.Parent.ChildNodes();
            bool after = false;
            foreach (var node in nodes)
            {
                if (node == ifStatement)
                    after = true;
                else if (after)
                    statements.Add((StatementSyntax)node);
            }
            return statements;
        }

        public ERefactoringRecommendation GetRecommendation(IfStatementSyntax ifStatement)
        {
            // Other callers cast without checking, so they depend on these guards: no else branch,
            // a Block parent inside a void method, and a block body.
            if (ifStatement.Else != null ||
                !IsADirectChildOfMethodLikeThatReturnsVoid(ifStatement) ||
                !ifStatement.Statement.IsKind(SyntaxKind.Block))
                return ERefactoringRecommendation.Impossible;

            List<StatementSyntax> followingStatements = GetFollowingStatements(ifStatement);
            var block = (BlockSyntax)ifStatement.Statement;
            // If the body can fall through into the following statements, moving those statements
            // into the if would change what the method runs.
            if (!BlockHasAReturnAtTheEnd(block) && followingStatements.Any()) // refactoring is only possible if the body ends with a return or if there are no following statements
                return ERefactoringRecommendation.Impossible;

            var blockStatementBlock = (BlockSyntax)ifStatement.Parent;
            // Example: with a helper count of 7 between the body braces, the body scores 6, and 5
            // if it ends with a return. A count of 3 from the body's closing brace to the parent's
            // closing brace gives 2. That becomes 3 when a return must be added. The difference of
            // 2 gives Sidegrade.
            int numberOfLinesInBlock = Helpers.GetNumberOfLinesBetweenTwoTokens(block.OpenBraceToken, block.CloseBraceToken) - 1;
            if (BlockHasAReturnAtTheEnd(block))
                numberOfLinesInBlock -= 1;
            int numberOfLinesOutsideBlock = Helpers.GetNumberOfLinesBetweenTwoTokens(block.CloseBraceToken, blockStatementBlock.CloseBraceToken) - 1;
            // The added 1 counts the return statement that the rewrite puts at the end of the new
            // if body.
            if (numberOfLinesInBlock != 0 && !ifStatement.Parent.ChildNodes().Last().IsKind(SyntaxKind.ReturnStatement))
                numberOfLinesOutsideBlock += 1;
            int diff = numberOfLinesInBlock - numberOfLinesOutsideBlock;
            if (diff > 2)
                return ERefactoringRecommendation.Recommended;
            if (diff < -2)
                return ERefactoringRecommendation.Discouraged;
            return ERefactoringRecommendation.Sidegrade;
        }

        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(IfStatementSyntax ifStatement)
        {
            var output = new List<(TextSpan, EHighlight)>
            {
                (ifStatement.Condition.Span, EHighlight.pairedA)
            };

            // A return at the end of the body is left unhighlighted, because GetRefactoredRoot
            // removes it instead of moving it.
            var bodyNodes = ((BlockSyntax)ifStatement.Statement).ChildNodes();
            foreach (var node in bodyNodes)
            {
                if (node != bodyNodes.Last())
                    output.Add((node.Span, EHighlight.pairedB));
                else
                {
                    if (!node.IsKind(SyntaxKind.ReturnStatement))
                        output.Add((node.Span, EHighlight.pairedB));
                }
            }

            if (ifStatement != ifStatement.Parent.ChildNodes().Last())
            {
                foreach (var statement in GetFollowingStatements(ifStatement))
                {
                    output.Add((statement.Span, EHighlight.pairedC));
                }
            }
            return output;
        }

        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(IfStatementSyntax ifStatement, SyntaxNode annotatedRefactoredRoot)
        {
            var oldHighlights = GetHighlights(ifStatement);

            var newHighlights = new List<(TextSpan, EHighlight)>();

            // First() throws unless the root contains the condition annotated by
            // GetRefactoredRoot. When the condition is a negation, the `!` and any parentheses are
            // marked as added, and only the original condition is paired.
            var conditionHighlight = annotatedRefactoredRoot.GetAnnotatedNodes(conditionHA).First();
            if (conditionHighlight.IsKind(SyntaxKind.LogicalNotExpression))
            {
                var logNotExpression = (PrefixUnaryExpressionSyntax)conditionHighlight;
                newHighlights.Add((logNotExpression.OperatorToken.Span, EHighlight.added));
                if (logNotExpression.Operand.IsKind(SyntaxKind.ParenthesizedExpression))
                {
                    var parenExpression = (ParenthesizedExpressionSyntax)logNotExpression.Operand;
                    newHighlights.Add((parenExpression.OpenParenToken.Span, EHighlight.added));
                    newHighlights.Add((parenExpression.CloseParenToken.Span, EHighlight.added));
                    newHighlights.Add((parenExpression.Expression.Span, EHighlight.pairedA));
                }
                else
                {
                    newHighlights.Add((logNotExpression.Operand.Span, EHighlight.pairedA));

                }
            }
            else
            {
                newHighlights.Add((conditionHighlight.Span, EHighlight.pairedA));
            }

            var bodyHighlightsAll = annotatedRefactoredRoot.GetAnnotatedNodes(bodyHA).First();
            foreach (var node in ((BlockSyntax)bodyHighlightsAll).ChildNodes())
            {
                // Statements that moved into the new if body keep the pairedC colour they had as
                // following statements. The trailing return is handled separately below.
                if (node != bodyHighlightsAll.ChildNodes().Last())
                {
                    newHighlights.Add((node.Span, EHighlight.pairedC));
                }
                else
                {
                    if (!node.IsKind(SyntaxKind.ReturnStatement))
                        newHighlights.Add((node.Span, EHighlight.pairedC));
                }
            }

            // The final return is marked as added only when the original body did not already end
            // with one.
            if (bodyHighlightsAll.ChildNodes().Last().IsKind(SyntaxKind.ReturnStatement) &&
                !BlockHasAReturnAtTheEnd((BlockSyntax)ifStatement.Statement))
                newHighlights.Add((bodyHighlightsAll.ChildNodes().Last().Span, EHighlight.added));

            var followingHighlight = annotatedRefactoredRoot.GetAnnotatedNodes(followingHA);
            // A single node carrying the block annotation means the original body was kept as its
            // own block. Its braces are new, and its statements are paired with the old body.
            if (followingHighlight.Count() == 1 && followingHighlight.First().HasAnnotation(necessaryUglyBlockHA))
            {
                var possiblyUglyBlock = (BlockSyntax)followingHighlight.First();
                newHighlights.Add((possiblyUglyBlock.OpenBraceToken.Span, EHighlight.added));
                newHighlights.Add((possiblyUglyBlock.CloseBraceToken.Span, EHighlight.added));

                foreach (var st in possiblyUglyBlock.ChildNodes())
                    newHighlights.Add((st.Span, EHighlight.pairedB));
            }
            else if (followingHighlight.Any())
            {
                foreach (var highlight in followingHighlight)
                    newHighlights.Add((highlight.Span, EHighlight.pairedB));
            }

            return (oldHighlights, newHighlights);
        }

        public SyntaxNode GetRefactoredRoot(IfStatementSyntax ifStatement)
        {
            var body = (BlockSyntax)ifStatement.Statement;
            List<StatementSyntax> followingStatements = GetFollowingStatements(ifStatement);
            BlockSyntax newBody;
            // If the only following statement is already a block, it is used as-is so that its
            // braces are not nested again.
            if (followingStatements.Count() == 1 && followingStatements.First().IsKind(SyntaxKind.Block))
            {
                newBody = (BlockSyntax)followingStatements.First();
            }
            else
            {
                newBody = SyntaxFactory.Block(followingStatements);
            }
            // A body that is only a return needs no added return. Any other body gets one so the
            // new if body cannot fall through.
            if (!(body.Statements.Count() == 1 && body.Statements.First().IsKind(SyntaxKind.ReturnStatement)))
            {
                newBody = newBody.AddStatements(SyntaxFactory.ReturnStatement());
            }
            newBody = newBody.WithAdditionalAnnotations(bodyHA);

            IfStatementSyntax inverted = ifStatement
                .WithCondition(Helpers.WrapInParenthesesAndNegation(ifStatement.Condition).WithAdditionalAnnotations(
                    conditionHA, Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation))
                .WithStatement(newBody);

            // Nodes are tracked so that the if statement and the following statements can still be
            // found after the tree is changed.
            SyntaxNode root = ifStatement.SyntaxTree.GetRoot().TrackNodes(followingStatements.Concat(new List<StatementSyntax>() { ifStatement }));
            SyntaxNode removedFollowingStatements = root.RemoveNodes(root.GetCurrentNodes(followingStatements), SyntaxRemoveOptions.KeepNoTrivia);

            var originalBody = body;
            if (body.Statements.Any() && body.Statements.Last().IsKind(SyntaxKind.ReturnStatement))
            {
                // refactoring: remove ending return
                originalBody = body.RemoveNode(body.ChildNodes().Last(), SyntaxRemoveOptions.KeepNoTrivia);
            }
            // The if statement is replaced by the inverted if, followed by the original body's
            // statements without its trailing return. Each of those statements is annotated for
            // GetPairedHighlights.
            SyntaxNode replacedIfStatement = removedFollowingStatements.ReplaceNode(
                removedFollowingStatements.GetCurrentNode(ifStatement),
                new List<StatementSyntax>() { inverted }.Concat(originalBody.ChildNodes().Select(node => node.WithAdditionalAnnotations(followingHA))));
            // Remove block after if to avoid ugly code
            if (Helpers.ContainsDuplicitVariableDeclarationsSimplifiedSemanticCheck(replacedIfStatement.SyntaxTree))
            {
                var currIf = removedFollowingStatements.GetCurrentNode(ifStatement);
                var invertedIfAndOriginalBlock = new List<StatementSyntax>()
                {
                    inverted,
                    originalBody.WithAdditionalAnnotations(followingHA, necessaryUglyBlockHA)
                };
                // Whitespace is normalised to four-space indentation and CRLF line endings, so the
                // returned root no longer keeps the original formatting.
                return removedFollowingStatements.ReplaceNode(currIf, invertedIfAndOriginalBlock).NormalizeWhitespace("    ", "\r\n");
            }
            return replacedIfStatement.NormalizeWhitespace("    ", "\r\n");
        }
    }
}
