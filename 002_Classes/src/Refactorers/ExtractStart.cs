/*
 * Refactoring that pulls the first && operand shared by every condition of an if/else-if chain out
 * into an enclosing if. GetFirstLazilyEvaluatedAndedCommonCondition finds that operand and checks
 * the chain, and RemoveFirstLazilyEvaluatedAndedCommonCondition rebuilds the chain without it.
 * GetRefactoredRoot then wraps the rebuilt chain in a block under a new if. The two static
 * annotations mark the new outer if and each shortened condition, so GetPairedHighlights can find
 * them after normalization and match them to the spans GetHighlights marks in the original.
 */
using System;

namespace CoBrAs.Refactorers
{
    public class ExtractStart : IRefactorer<IfStatementSyntax>
    {
        private static readonly SyntaxAnnotation extractedIfHA = new SyntaxAnnotation();
        private static readonly SyntaxAnnotation shorterIfAfterExtractionHA = new SyntaxAnnotation();


        /// <summary>
        /// Removes the leftmost operand of a &amp;&amp; tree; null means the whole expression was
        /// that operand. For (a &amp;&amp; b) &amp;&amp; c the inner call on a &amp;&amp; b returns
        /// b, so the result is b &amp;&amp; c. For (a &amp;&amp; b) the result is (b), and for (a)
        /// it is null.
        /// </summary>
        public static ExpressionSyntax GetWithoutFirstLazilyEvaluatedAndedExpression(ExpressionSyntax expression)
        {
            if (expression.IsKind(SyntaxKind.LogicalAndExpression))
            {
                BinaryExpressionSyntax binaryExpression = (BinaryExpressionSyntax)expression;
                ExpressionSyntax newLeft = GetWithoutFirstLazilyEvaluatedAndedExpression(binaryExpression.Left);
                return newLeft == null ? binaryExpression.Right : SyntaxFactory.BinaryExpression(SyntaxKind.LogicalAndExpression, newLeft, binaryExpression.Right);
            } else if (expression.IsKind (SyntaxKind.ParenthesizedExpression))
            {
                ExpressionSyntax innards = GetWithoutFirstLazilyEvaluatedAndedExpression((ExpressionSyntax)expression.ChildNodes ().First ());
                if (innards == null)
                    return null;
                return SyntaxFactory.ParenthesizedExpression(innards);
            }
            return null;
        }

        public static ExpressionSyntax GetFirstLazilyEvaluatedAndedExpression(ExpressionSyntax expression)
        {
            // Descends through left operands and parentheses to the leftmost leaf: for (a && b) &&
            // c it returns a; any other expression is returned unchanged.
            while (expression.IsKind(SyntaxKind.LogicalAndExpression) || expression.IsKind(SyntaxKind.ParenthesizedExpression))
            {
                expression = (ExpressionSyntax)expression.ChildNodes ().First ();
            }
            return expression;
        }


        private static ExpressionSyntax GetFirstLazilyEvaluatedAndedCommonCondition(IfStatementSyntax ifStatement)
        {
            ExpressionSyntax firstAndedExpression = GetFirstLazilyEvaluatedAndedExpression(ifStatement.Condition);
            if (firstAndedExpression == null)
                return null;
            // If the first operand is the whole condition, nothing would remain for the inner if,
            // so the refactoring does not apply.
            if (Helpers.AreSameIfSimplified(firstAndedExpression, ifStatement.Condition))
                return null;
            ElseClauseSyntax elseClause = Helpers.GetElseOfIf(ifStatement);
            IfStatementSyntax elseIfClause = Helpers.GetElseIfOfIf(ifStatement);
            // Each else must be an else-if that starts with the same operand; a plain else or a
            // different operand rejects the chain. A link whose whole condition is the operand is
            // accepted only as the last link, because it turns into a plain else. For example, if
            // (x && a) ... else if (x && b) ... else if (x) ... yields x.
            while (elseClause != null)
            {
                if (elseIfClause == null || !Helpers.AreSameIfSimplified(GetFirstLazilyEvaluatedAndedExpression(elseIfClause.Condition), firstAndedExpression))
                    return null;
                if (Helpers.AreSameIfSimplified(elseIfClause.Condition, firstAndedExpression))
                    return Helpers.GetElseOfIf(elseIfClause) == null ? firstAndedExpression : null;
                elseClause = Helpers.GetElseOfIf(elseIfClause);
                elseIfClause = Helpers.GetElseIfOfIf(elseIfClause);
            }
            return firstAndedExpression;
        }

        //assumes GetFirstLazilyEvaluatedAndedCommonCondition wasnt null
        private static StatementSyntax RemoveFirstLazilyEvaluatedAndedCommonCondition(IfStatementSyntax ifStatement)
        {
            IfStatementSyntax restOfIfStatement = Helpers.GetElseIfOfIf(ifStatement);
            ExpressionSyntax expressionWithoutFirstAndedCondition = GetWithoutFirstLazilyEvaluatedAndedExpression(ifStatement.Condition);
            // A link whose condition is only the common operand turns into its own body, which the
            // caller places as a plain else.
            if (expressionWithoutFirstAndedCondition == null)
                return ifStatement.Statement;
            expressionWithoutFirstAndedCondition = expressionWithoutFirstAndedCondition.WithAdditionalAnnotations(shorterIfAfterExtractionHA, Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation);
            // Trace: for if (x && a) A else if (x) B, the tail call returns B, giving if (a) A
            // else B.
            if (restOfIfStatement != null)
            {
                StatementSyntax ifStatementCommonRemoved = RemoveFirstLazilyEvaluatedAndedCommonCondition(restOfIfStatement);
                if (ifStatementCommonRemoved == null)
                    return SyntaxFactory.IfStatement(expressionWithoutFirstAndedCondition, ifStatement.Statement, SyntaxFactory.ElseClause(restOfIfStatement.Statement));
                return SyntaxFactory.IfStatement(expressionWithoutFirstAndedCondition, ifStatement.Statement,
                    SyntaxFactory.ElseClause(ifStatementCommonRemoved));
            }
            return ifStatement.WithCondition(expressionWithoutFirstAndedCondition);
        }

        public ERefactoringRecommendation GetRecommendation(IfStatementSyntax ifStatement)
        {
            ExpressionSyntax commonCondition = GetFirstLazilyEvaluatedAndedCommonCondition(ifStatement);
            if (commonCondition == null)
                return ERefactoringRecommendation.Impossible;
            // The cast expects the rebuilt chain to still be an if, which holds when the top
            // condition is more than the common operand.
            int elseLength = Helpers.GetElseCount((IfStatementSyntax)RemoveFirstLazilyEvaluatedAndedCommonCondition(ifStatement));
            // Zero elses is checked before side effects, so a lone if is Discouraged even when its
            // operand is side-effect prone.
            if (elseLength == 0)
                return ERefactoringRecommendation.Discouraged;
            // One else makes it a Sidegrade and more make it Recommended; a side-effect-prone
            // operand makes it Impossible.
            if (!Helpers.IsASideEffectProneExpression(commonCondition))
            {
                if (elseLength == 1)
                    return ERefactoringRecommendation.Sidegrade;
                return ERefactoringRecommendation.Recommended;
            }
            else
            {
                return ERefactoringRecommendation.Impossible;
            }
        }

        public SyntaxNode GetRefactoredRoot(IfStatementSyntax ifStatement)
        {
            // Throws ArgumentException when no common operand exists; side effects are not checked
            // here.
            ExpressionSyntax extractedCondition = GetFirstLazilyEvaluatedAndedCommonCondition(ifStatement) ?? throw new ArgumentException();

            BlockSyntax restOfOldIfBlockStatement = SyntaxFactory.Block();
            StatementSyntax removedStatement = RemoveFirstLazilyEvaluatedAndedCommonCondition(ifStatement) ?? throw new ArgumentException();

            restOfOldIfBlockStatement = restOfOldIfBlockStatement.AddStatements(removedStatement);
            IfStatementSyntax extractedIf = SyntaxFactory.IfStatement(extractedCondition.WithAdditionalAnnotations (Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation), restOfOldIfBlockStatement
                ).WithAdditionalAnnotations(extractedIfHA);
            // The original if is replaced within the whole tree, and NormalizeWhitespace
            // re-formats the result.
            return ifStatement.SyntaxTree.GetRoot().ReplaceNode(ifStatement,
                extractedIf).NormalizeWhitespace();
        }

        /// <summary>
        /// Returns the leftmost operand and the right operand of the &amp;&amp; that holds it,
        /// skipping any parentheses in between. For (a &amp;&amp; b) &amp;&amp; c that is (a, b);
        /// for a plain x no &amp;&amp; holds it, so the second item is null.
        /// </summary>
        public static (ExpressionSyntax,ExpressionSyntax) GetFirstLazilyEvaluatedAndedExpressionAndRightBrother (ExpressionSyntax expression)
        {
            ExpressionSyntax maybeFirst= GetFirstLazilyEvaluatedAndedExpression(expression);

            var maybeLop = maybeFirst.Parent;
            while (maybeLop.IsKind(SyntaxKind.ParenthesizedExpression))
                maybeLop = maybeLop.Parent;
            if (maybeLop.IsKind(SyntaxKind.LogicalAndExpression))
                return (maybeFirst, ((BinaryExpressionSyntax)maybeLop).Right);
            return (maybeFirst,null);
        }


        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(IfStatementSyntax ifStatement)
        {
            List<(TextSpan, EHighlight)> highlights = [];
            
            EHighlight pairedHighlight = EHighlight.pairedB;

            IfStatementSyntax currentIf = ifStatement;
            while (currentIf != null)
            {
                (ExpressionSyntax firstLazilyEvaluatedAndedExpression,ExpressionSyntax rest)=GetFirstLazilyEvaluatedAndedExpressionAndRightBrother(currentIf.Condition);
                highlights.Add((firstLazilyEvaluatedAndedExpression.Span, EHighlight.pairedA));


                if (rest != null)
                {
                    // Climbing from the operand to the nearest && finds the operator that
                    // disappears along with it.
                    SyntaxNode maybeOp = firstLazilyEvaluatedAndedExpression;
                    while (!maybeOp.IsKind(SyntaxKind.LogicalAndExpression))
                    {
                        maybeOp = maybeOp.Parent;
                    }
                    // The span runs from the right sibling to the closing parenthesis, so for a &&
                    // b && c it covers b && c, the condition that remains.
                    highlights.Add((new TextSpan(rest.Span.Start, currentIf.CloseParenToken.SpanStart - rest.Span.Start), pairedHighlight));
                    var andExpression = (BinaryExpressionSyntax)maybeOp;
                    highlights.Add((andExpression.OperatorToken.Span,EHighlight.deleted));
                }
                else
                {
                    // A link whose whole condition is the operand loses its if keyword and becomes
                    // a plain else.
                    highlights.Add((currentIf.IfKeyword.Span, EHighlight.deleted));
                }
                
                // Each link gets the next paired colour, in the same order GetPairedHighlights
                // assigns colours to the shortened conditions.
                pairedHighlight = Helpers.GetIncrementedPairedHighlight (pairedHighlight);
                currentIf = Helpers.GetElseIfOfIf(currentIf);
            }
            return highlights;
        }

        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(IfStatementSyntax ifStatement, SyntaxNode annotatedRefactoredRoot)
        {
            IEnumerable<(TextSpan, EHighlight)> origHLs = GetHighlights(ifStatement);
            List<(TextSpan, EHighlight)> newHLs = [];

            EHighlight pairedHighlight = EHighlight.pairedB;

            // These annotations are static and shared by all instances, so a root from any
            // instance's GetRefactoredRoot works here.
            IfStatementSyntax extractedIf = (IfStatementSyntax)annotatedRefactoredRoot.GetAnnotatedNodes(extractedIfHA).First ();

            newHLs.Add((extractedIf.Condition.Span, EHighlight.pairedA));
            newHLs.Add((extractedIf.IfKeyword.Span, EHighlight.added));
            newHLs.Add((extractedIf.OpenParenToken.Span, EHighlight.added));
            newHLs.Add((extractedIf.CloseParenToken.Span, EHighlight.added));


            BlockSyntax extractedBlock = (BlockSyntax)extractedIf.Statement;
            newHLs.Add((extractedBlock.OpenBraceToken.Span, EHighlight.added));
            newHLs.Add((extractedBlock.CloseBraceToken.Span, EHighlight.added));

            // Shortened conditions get paired colours starting from pairedB, one per annotated
            // node, in the order GetAnnotatedNodes returns them.
            foreach (SyntaxNode shorterIfNode in annotatedRefactoredRoot.GetAnnotatedNodes(shorterIfAfterExtractionHA))
            {
                newHLs.Add((shorterIfNode.Span, pairedHighlight));
                pairedHighlight = Helpers.GetIncrementedPairedHighlight(pairedHighlight);
            }

            return (origHLs, newHLs);
        }
    }
}
