/*
 * Rewrites boolean conditions by pushing logical negations inward through &&, ||, equality and
 * ordering comparisons, then tags and strips parentheses judged redundant. The two passes are
 * combined to test whether two conditions are syntactically the same, or negations of each other.
 * The rest of the class walks if/else-if chains, flags expressions with possible side effects,
 * runs a throwaway compilation to look for conflicting local declarations, finds the enclosing
 * method-like member, and builds a tree of IfSummary objects. Syntax nodes are immutable, so every
 * rewrite returns new nodes. The only shared state is the static annotation that the tagging pass
 * sets and the remover later looks up, so tagging must run before removal.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using CoBrAs.Refactorers;

namespace CoBrAs
{
    public static class Helpers
    {
        /// <summary>
        /// Marker put on ParenthesizedExpression nodes by the tagging pass;
        /// AnnotatedUnnecessaryParenthesesRemover strips any pair carrying it. HasAnnotation
        /// matches this same instance, so tagging and removal must both use this field's current
        /// object.
        /// </summary>
        public static SyntaxAnnotation UnnecessaryParenthesesAnnotation = new SyntaxAnnotation();
        /// <summary>
        /// Each new SyntaxAnnotation is distinct, so nodes tagged with this marker never match the
        /// parentheses marker above.
        /// </summary>
        public static SyntaxAnnotation PossiblySimplifiableConditionAfterRefactorAnnotation = new SyntaxAnnotation();


        /// <summary>
        /// The parentheses make the negation cover the whole expression: for a &amp;&amp; b the
        /// result is !(a &amp;&amp; b), not !a &amp;&amp; b.
        /// </summary>
        public static PrefixUnaryExpressionSyntax WrapInParenthesesAndNegation(ExpressionSyntax expression)
        {
            return SyntaxFactory.PrefixUnaryExpression(SyntaxKind.LogicalNotExpression,
                                                       SyntaxFactory.ParenthesizedExpression(expression));
        }

        /// <summary>
        /// Negates both operands through the recursive call when a negation is pending, and swaps
        /// &amp;&amp; with || (De Morgan). Example: a carried negation over a || b &amp;&amp; c,
        /// where b &amp;&amp; c has no parentheses node, gives left !a and right (!b) || (!c).
        /// Wrapping gives (!a) &amp;&amp; ((!b) || (!c)). Without the wrap the result would read !a
        /// &amp;&amp; !b || !c, which groups differently.
        /// </summary>
        private static ExpressionSyntax AndOrNegationPropagation(BinaryExpressionSyntax andOr,
                                                                 bool carryoverNegation)
        {
            var left = GetWithPropagatedNegations(andOr.Left, carryoverNegation);
            var right = GetWithPropagatedNegations(andOr.Right, carryoverNegation);

            if (carryoverNegation)
            {
                // Operands that were under one operator end up under the other, so they get their
                // own parentheses to keep their grouping; redundant pairs are removed later by
                // GetWithSimplifiedParentheses.
                left = SyntaxFactory.ParenthesizedExpression(left);
                right = SyntaxFactory.ParenthesizedExpression(right);
            }

            // The XOR picks the output operator: && with no pending negation stays &&, && with one
            // becomes ||, || with one becomes &&, and || with none stays ||.
            if (andOr.IsKind(SyntaxKind.LogicalAndExpression) ^ carryoverNegation)
            {
                // Copies annotations from the original node onto the rebuilt one so markers
                // survive the rewrite.
                return andOr.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.LogicalAndExpression, left, right));
            }
            else
            {
                return andOr.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.LogicalOrExpression, left, right));
            }
        }

        /// <summary>
        /// Negation flips == to != and != to ==; the operands are reused untouched because the
        /// negation never reaches inside a comparison. Example: a pending negation over x == 1
        /// gives x != 1.
        /// </summary>
        private static ExpressionSyntax EqualsNotequalsNegationPropagation(BinaryExpressionSyntax eqaulsNotequals,
                                                                           bool carryoverNegation)
        {
            if (eqaulsNotequals.IsKind(SyntaxKind.NotEqualsExpression) ^ carryoverNegation)
            {
                return eqaulsNotequals.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.NotEqualsExpression,
                                                                                        eqaulsNotequals.Left,
                                                                                        eqaulsNotequals.Right));
            }
            else
            {
                return eqaulsNotequals.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.EqualsExpression,
                                                                                        eqaulsNotequals.Left,
                                                                                        eqaulsNotequals.Right));
            }
        }

        /// <summary>
        /// &lt; and &gt;= are treated as complements: with a pending negation x &lt; y becomes x
        /// &gt;= y and x &gt;= y becomes x &lt; y. With no negation the operator is kept.
        /// </summary>
        private static ExpressionSyntax LessThanGreaterOrEqualThanNegationPropagation(BinaryExpressionSyntax comparison,
                                                                               bool carryoverNegation)
        {
            if (comparison.IsKind(SyntaxKind.LessThanExpression) ^ carryoverNegation)
            {
                return comparison.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.LessThanExpression,
                                                                                   comparison.Left,
                                                                                   comparison.Right));
            }
            else
            {
                return comparison.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.GreaterThanOrEqualExpression,
                                                                                   comparison.Left,
                                                                                   comparison.Right));
            }
        }

        /// <summary>
        /// Same pairing for &gt; and &lt;=: with a pending negation x &gt; y becomes x &lt;= y and
        /// x &lt;= y becomes x &gt; y.
        /// </summary>
        private static ExpressionSyntax GreaterThanLessOrEqualThanNegationPropagation(BinaryExpressionSyntax comparison,
                                                                              bool carryoverNegation)
        {
            if (comparison.IsKind(SyntaxKind.GreaterThanExpression) ^ carryoverNegation)
            {
                return comparison.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.GreaterThanExpression,
                                                                                   comparison.Left,
                                                                                   comparison.Right));
            }
            else
            {
                return comparison.CopyAnnotationsTo(SyntaxFactory.BinaryExpression(SyntaxKind.LessThanOrEqualExpression,
                                                                  comparison.Left,
                                                                  comparison.Right));
            }
        }

        /// <summary>
        /// carryoverNegation is true when an odd number of ! operators have been passed on the way
        /// down. Each syntax kind is dispatched to its own rule. Example: for !!a the first ! sets
        /// the flag, the second clears it, and a comes back unchanged.
        /// </summary>
        private static ExpressionSyntax GetWithPropagatedNegations(ExpressionSyntax expression, bool carryoverNegation)
        {
            // funciton only received general expression, not Sttements!

            if (expression.IsKind(SyntaxKind.LogicalNotExpression))
            {
                // The ! node is dropped and its operand, the first child node, carries on with the
                // flag flipped. The ! node's annotations move onto that operand.
                return GetWithPropagatedNegations(expression.CopyAnnotationsTo((ExpressionSyntax)expression.ChildNodes().First()), !carryoverNegation);
            }

            if (expression.IsKind(SyntaxKind.ParenthesizedExpression))
            {
                // Parentheses are kept while their content is rewritten, and the pending negation
                // passes through them: !(a) becomes (!a).
                return expression.CopyAnnotationsTo(SyntaxFactory.ParenthesizedExpression(
                    GetWithPropagatedNegations((ExpressionSyntax)expression.ChildNodes().First(), carryoverNegation)));
            }

            // && and || are rebuilt with both operands rewritten.
            if (expression.IsKind(SyntaxKind.LogicalAndExpression) || expression.IsKind(SyntaxKind.LogicalOrExpression))
            {
                return AndOrNegationPropagation((BinaryExpressionSyntax)expression, carryoverNegation);
            }

            // == and != absorb the negation by swapping operator.
            if (expression.IsKind(SyntaxKind.EqualsExpression) || expression.IsKind(SyntaxKind.NotEqualsExpression))
            {
                return EqualsNotequalsNegationPropagation((BinaryExpressionSyntax)expression, carryoverNegation);
            }

            // < and >= absorb the negation by swapping with each other.
            if (expression.IsKind(SyntaxKind.LessThanExpression) || expression.IsKind(SyntaxKind.GreaterThanOrEqualExpression))
            {
                return LessThanGreaterOrEqualThanNegationPropagation((BinaryExpressionSyntax)expression, carryoverNegation);
            }

            // > and <= absorb the negation by swapping with each other.
            if (expression.IsKind(SyntaxKind.GreaterThanExpression) || expression.IsKind(SyntaxKind.LessThanOrEqualExpression))
            {
                return GreaterThanLessOrEqualThanNegationPropagation((BinaryExpressionSyntax)expression, carryoverNegation);
            }

            // No rule can push the negation into other kinds such as literals, casts, arithmetic
            // or conditional expressions, so a pending negation is put back at this level.
            if (carryoverNegation)
            {
                // Names, calls and member accesses bind tighter than !, so !flag, !IsValid() and
                // !obj.Flag need no parentheses. Anything else, such as c ? x : y, becomes !(c ? x
                // : y).
                if (expression.IsKind(SyntaxKind.IdentifierName) ||
                expression.IsKind(SyntaxKind.InvocationExpression) ||
                expression.IsKind(SyntaxKind.SimpleMemberAccessExpression))
                {
                    return SyntaxFactory.PrefixUnaryExpression(SyntaxKind.LogicalNotExpression, expression);
                }
                else
                {
                    return SyntaxFactory.PrefixUnaryExpression(SyntaxKind.LogicalNotExpression,
                                                               SyntaxFactory.ParenthesizedExpression(expression));
                }
            }

            // No pending negation and no matching rule: the expression is returned as is. Any !
            // inside it, for example within call arguments, is not visited.
            return expression;
        }

        /// <summary>
        /// Starts with no pending negation, so the result means the same as the input. Example: !(a
        /// &amp;&amp; b == c) gives ((!a) || (b != c)); the outer pair comes from the original
        /// parentheses node.
        /// </summary>
        public static ExpressionSyntax GetWithPropagatedNegations(ExpressionSyntax expression)
        {
            return GetWithPropagatedNegations(expression, carryoverNegation: false);
        }

        /// <summary>
        /// Peels off any number of parenthesis layers, e.g. ((x)), before testing the kind.
        /// </summary>
        private static bool FirstNonparenthesesDescendantIsKind(SyntaxNode node, SyntaxKind kind)
        {
            while (node.IsKind(SyntaxKind.ParenthesizedExpression))
            {
                node = ((ParenthesizedExpressionSyntax)node).Expression;
            }
            return node.IsKind(kind);
        }

        /// <summary>
        /// These kinds bind tighter than &amp;&amp; and ||: comparisons, !, names, calls and member
        /// accesses. As an operand of &amp;&amp; they need no surrounding parentheses.
        /// </summary>
        private static bool FirstNonparenthesesDescendantDoesntNeedParentheses(SyntaxNode node)
        {
            while (node.IsKind(SyntaxKind.ParenthesizedExpression))
            {
                node = ((ParenthesizedExpressionSyntax)node).Expression;
            }
            return node.IsKind(SyntaxKind.EqualsExpression) ||
                    node.IsKind(SyntaxKind.NotEqualsExpression) ||
                    node.IsKind(SyntaxKind.LessThanExpression) ||
                    node.IsKind(SyntaxKind.LessThanOrEqualExpression) ||
                    node.IsKind(SyntaxKind.GreaterThanExpression) ||
                    node.IsKind(SyntaxKind.GreaterThanOrEqualExpression) ||
                    node.IsKind(SyntaxKind.LogicalNotExpression) ||
                    node.IsKind(SyntaxKind.IdentifierName) ||
                    node.IsKind(SyntaxKind.InvocationExpression) ||
                    node.IsKind(SyntaxKind.SimpleMemberAccessExpression);
        }

        /// <summary>
        /// The operands are processed first without tagging their own outer pairs, because whether
        /// a pair right around an operand is needed depends on this operator and is decided below.
        /// </summary>
        private static ExpressionSyntax AndOrUnnecessaryParenthesesAnnotation(BinaryExpressionSyntax binaryExpression)
        {
            var updatedLeft = AnnotateUnnecessaryParentheses(binaryExpression.Left, tagOuterParentheses: false);
            var updatedRight = AnnotateUnnecessaryParentheses(binaryExpression.Right, tagOuterParentheses: false);

            // Under || every parenthesized operand is tagged, whatever it wraps. Example: a || (b
            // && c) becomes a || b && c.
            if (binaryExpression.IsKind(SyntaxKind.LogicalOrExpression))
            {
                if (updatedLeft.IsKind(SyntaxKind.ParenthesizedExpression))
                {
                    updatedLeft = updatedLeft.WithAdditionalAnnotations(UnnecessaryParenthesesAnnotation);
                }
                if (updatedRight.IsKind(SyntaxKind.ParenthesizedExpression))
                {
                    updatedRight = updatedRight.WithAdditionalAnnotations(UnnecessaryParenthesesAnnotation);
                }
                // WithLeft and WithRight return a new node that keeps the original operator token,
                // trivia and annotations.
                return binaryExpression.WithLeft(updatedLeft).WithRight(updatedRight);
            }
            else
            {
                // Under && an operand's parentheses are tagged only when they wrap another &&, a !
                // or one of the tighter kinds. A wrapped ||, as in a && (b || c), keeps its
                // parentheses.
                if (updatedLeft.IsKind(SyntaxKind.ParenthesizedExpression))
                {
                    if (FirstNonparenthesesDescendantIsKind(updatedLeft, SyntaxKind.LogicalAndExpression)
                        || FirstNonparenthesesDescendantIsKind(updatedLeft, SyntaxKind.LogicalNotExpression)
                        || FirstNonparenthesesDescendantDoesntNeedParentheses(updatedLeft))
                    {
                        updatedLeft = updatedLeft.WithAdditionalAnnotations(UnnecessaryParenthesesAnnotation);
                    }

                }
                if (updatedRight.IsKind(SyntaxKind.ParenthesizedExpression))
                {
                    if (FirstNonparenthesesDescendantIsKind(updatedRight, SyntaxKind.LogicalAndExpression)
                        || FirstNonparenthesesDescendantIsKind(updatedRight, SyntaxKind.LogicalNotExpression)
                        || FirstNonparenthesesDescendantDoesntNeedParentheses(updatedRight))
                    {
                        updatedRight = updatedRight.WithAdditionalAnnotations(UnnecessaryParenthesesAnnotation);
                    }

                }
                return binaryExpression.WithLeft(updatedLeft).WithRight(updatedRight);
            }
        }

        /// <summary>
        /// Tags parenthesis pairs that can be removed without changing grouping.
        /// tagOuterParentheses says whether a pair at this exact level may be tagged; the caller
        /// sets it when the surrounding context already groups the expression. A node with no child
        /// nodes, such as a name or a literal, has nothing to tag.
        /// </summary>
        public static ExpressionSyntax AnnotateUnnecessaryParentheses(ExpressionSyntax expression,
                                                                      bool tagOuterParentheses)
        {
            if (expression.ChildNodes().Count() == 0)
            {
                return expression;
            }

            // For ! this is the operand; for a parenthesized expression it is the wrapped
            // expression.
            var child = expression.ChildNodes().First();


            // Inside !( ... ) the content is processed with tagging on, so a doubled pair such as
            // !((a && b)) loses its inner pair.
            if (expression.IsKind(SyntaxKind.LogicalNotExpression) && child.IsKind(SyntaxKind.ParenthesizedExpression))
            {
                var pExpression = (ParenthesizedExpressionSyntax)child;
                var newParenthesized = AnnotateUnnecessaryParentheses(pExpression.Expression, true);

                // Looks past any nested, possibly already tagged, pairs to the innermost
                // expression to decide whether the pair after ! is needed.
                var descendant = newParenthesized;
                while (descendant.IsKind(SyntaxKind.ParenthesizedExpression))
                {
                    descendant = (ExpressionSyntax)descendant.ChildNodes().First();
                }

                // !(x), !(f()) and !(o.p) drop their parentheses because these forms bind tighter
                // than !. Anything else, such as !(a && b) or !(a == b), keeps them.
                if (descendant.IsKind(SyntaxKind.InvocationExpression)
                    || descendant.IsKind(SyntaxKind.IdentifierName)
                    || descendant.IsKind(SyntaxKind.SimpleMemberAccessExpression)
                    )
                {
                    //unnecessary parentheses
                    return ((PrefixUnaryExpressionSyntax)expression).WithOperand(
                        pExpression.WithExpression(newParenthesized).WithAdditionalAnnotations(UnnecessaryParenthesesAnnotation));
                }
                else
                {
                    //necessary parentheses
                    return ((PrefixUnaryExpressionSyntax)expression).WithOperand(pExpression.WithExpression(newParenthesized));
                }
            }

            // The content is processed with tagging on, because a pair nested directly inside
            // another pair is redundant: in ((a && b)) the inner pair is tagged. The outer pair is
            // tagged only when the caller allows it.
            if (expression.IsKind(SyntaxKind.ParenthesizedExpression))
            {
                var pExpresion = ((ParenthesizedExpressionSyntax)expression).WithExpression(AnnotateUnnecessaryParentheses((ExpressionSyntax)child, true));
                if (tagOuterParentheses)
                {
                    return pExpresion.WithAdditionalAnnotations(UnnecessaryParenthesesAnnotation);
                }
                else
                {
                    return pExpresion;
                }
            }

            // && and || are handled by the context rule in AndOrUnnecessaryParenthesesAnnotation.
            if (expression.IsKind(SyntaxKind.LogicalAndExpression) || expression.IsKind(SyntaxKind.LogicalOrExpression))
            {
                return AndOrUnnecessaryParenthesesAnnotation((BinaryExpressionSyntax)expression);
            }

            // Other kinds, such as comparisons and calls, are returned unchanged; parentheses
            // inside their operands or arguments are not examined.
            return expression;
        }


        /// <summary>
        /// Tags first, then rewrites, so every decision sees the original structure. With the
        /// default false a pair around the whole expression is kept. Example: (a || (b &amp;&amp;
        /// c)) becomes (a || b &amp;&amp; c).
        /// </summary>
        public static ExpressionSyntax GetWithSimplifiedParentheses(ExpressionSyntax expression,
                                                                    bool simplifyOuterParentheses = false)
        {
            var annotated = AnnotateUnnecessaryParentheses(expression, simplifyOuterParentheses);
            return (ExpressionSyntax)new AnnotatedUnnecessaryParenthesesRemover().Visit(annotated);
        }

        /// <summary>
        /// Rewriter that consumes UnnecessaryParenthesesAnnotation. It does not descend into
        /// structured trivia.
        /// </summary>
        private class AnnotatedUnnecessaryParenthesesRemover : CSharpSyntaxRewriter
        {
            public AnnotatedUnnecessaryParenthesesRemover() : base(visitIntoStructuredTrivia: false)
            {
            }

            public override SyntaxNode VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
            {
                if (node.HasAnnotation(Helpers.UnnecessaryParenthesesAnnotation))
                {
                    // A tagged pair is replaced by its visited content, so nested tagged pairs
                    // also go in one pass. The parenthesis tokens and their trivia are dropped.
                    return Visit(node.Expression);
                }
                else
                {
                    // An untagged pair stays, but the base visit still removes tagged pairs inside
                    // it.
                    return base.VisitParenthesizedExpression(node);
                }
            }
        }

        /// <summary>
        /// Returns null when the if has no else.
        /// </summary>
        public static ElseClauseSyntax GetElseOfIf(IfStatementSyntax ifStatement)
        {
            return ifStatement.Else;
        }

        /// <summary>
        /// Counts as an else-if only when the else's statement is itself an if. else { if (b) ... }
        /// does not count, because its child is a block. Returns null otherwise.
        /// </summary>
        public static IfStatementSyntax GetElseIfOfIf(IfStatementSyntax ifStatement)
        {
            var elseClause = GetElseOfIf(ifStatement);
            if (elseClause != null
                && elseClause.ChildNodes().Count() == 1
                && elseClause.ChildNodes().ElementAt(0).IsKind(SyntaxKind.IfStatement))
            {
                return (IfStatementSyntax)elseClause.ChildNodes().ElementAt(0);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The complement of GetElseIfOfIf: returns the else only when it is a plain else, and null
        /// when there is no else or it is an else-if.
        /// </summary>
        public static ElseClauseSyntax GetElseNotIfOfIf(IfStatementSyntax ifStatement)
        {
            var elseClause = GetElseOfIf(ifStatement);
            if (elseClause != null
                && (elseClause.ChildNodes().Count() != 1
                    || !elseClause.ChildNodes().ElementAt(0).IsKind(SyntaxKind.IfStatement)))
            {
                return elseClause;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts every else-if link plus a final plain else. Example: if (a) {} else if (b) {}
        /// else if (c) {} else {} runs the loop twice for b and c; after the loop elseClause is the
        /// plain else of the c link, so the result is 3. With no else at all the result is 0.
        /// </summary>
        public static int GetElseCount(IfStatementSyntax ifStatement)
        {
            int elsesCount = 0;
            ElseClauseSyntax elseClause = GetElseOfIf(ifStatement);

            IfStatementSyntax nextElseIf = GetElseIfOfIf(ifStatement);
            while (nextElseIf != null)
            {
                elsesCount++;
                // Kept one step behind the loop so that, when the chain ends, it holds the last
                // link's else, which is either null or a plain else.
                elseClause = GetElseOfIf(nextElseIf);
                nextElseIf = GetElseIfOfIf(nextElseIf);
            }
            if (elseClause != null)
            {
                elsesCount++;
            }
            return elsesCount;
        }

        /// <summary>
        /// Climbs while the if is the direct statement of another if's else clause, returning the
        /// head of the else-if chain. An if that is not in an else clause is returned as is.
        /// </summary>
        public static IfStatementSyntax GetFirstIfOfElseIfChain(IfStatementSyntax ifStatement)
        {
            while (ifStatement.Parent.IsKind(SyntaxKind.ElseClause)
                && ifStatement.Parent.Parent.IsKind(SyntaxKind.IfStatement))
            {
                ifStatement = (IfStatementSyntax)ifStatement.Parent.Parent;
            }
            return ifStatement;
        }

        /// <summary>
        /// The same climb, started from the if that owns the given else clause.
        /// </summary>
        public static IfStatementSyntax GetFirstIfOfElseIfChain(ElseClauseSyntax elseClauseSyntax)
        {
            var parentIf = (IfStatementSyntax)elseClauseSyntax.Parent;
            while (parentIf.Parent.IsKind(SyntaxKind.ElseClause)
                && parentIf.Parent.Parent.IsKind(SyntaxKind.IfStatement))
            {
                parentIf = (IfStatementSyntax)parentIf.Parent.Parent;
            }
            return parentIf;
        }

        /// <summary>
        /// Follows the else-if chain to its last if and returns that if's plain else.
        /// </summary>
        public static ElseClauseSyntax GetFinalElse(IfStatementSyntax ifStatement)
        {
            while (GetElseIfOfIf(ifStatement) != null)
            {
                ifStatement = GetElseIfOfIf(ifStatement);
            }
            if (GetElseOfIf(ifStatement) != null)
            {
                return GetElseOfIf(ifStatement);
            }
            else
            {
                // When the last link has no else, the result is the clause that leads into that
                // link. For if (a) {} else if (b) {} this is the else whose statement is if (b)
                // {}.
                return (ElseClauseSyntax)ifStatement.Parent;
            }
        }

        /// <summary>
        /// Walker that sets isSideEffectProne for any invocation, any assignment (compound ones
        /// such as += included) and any ++ or --. The flag is only ever set to true, never reset.
        /// </summary>
        private class SideEffectChecker : CSharpSyntaxWalker
        {
            public bool isSideEffectProne;

            public SideEffectChecker() : base(depth: SyntaxWalkerDepth.Node)
            {
            }

            /// <summary>
            /// The flag is already decided, so the walk does not continue into this node's
            /// children. The same holds for assignments below.
            /// </summary>
            public override void VisitInvocationExpression(InvocationExpressionSyntax node)
            {
                isSideEffectProne = true;
            }

            public override void VisitAssignmentExpression(AssignmentExpressionSyntax node)
            {
                isSideEffectProne = true;
            }

            public override void VisitPrefixUnaryExpression(PrefixUnaryExpressionSyntax node)
            {
                // Only ++ and -- count among prefix operators. |= keeps an earlier true. The base
                // call still walks the operand, so !f() is flagged through its call.
                isSideEffectProne |= node.IsKind(SyntaxKind.PreIncrementExpression) || node.IsKind(SyntaxKind.PreDecrementExpression);
                base.VisitPrefixUnaryExpression(node);
            }

            public override void VisitPostfixUnaryExpression(PostfixUnaryExpressionSyntax node)
            {
                isSideEffectProne |= node.IsKind(SyntaxKind.PostIncrementExpression) || node.IsKind(SyntaxKind.PostDecrementExpression);
                base.VisitPostfixUnaryExpression(node);
            }
        }

        /// <summary>
        /// A fresh checker per call, so the flag starts false. Kinds not listed in the checker,
        /// such as object creations, leave it false.
        /// </summary>
        public static bool IsASideEffectProneExpression(ExpressionSyntax expression)
        {
            var checker = new SideEffectChecker();
            checker.Visit(expression);
            return checker.isSideEffectProne;
        }

       /// <summary>
       /// Pushes negations inward, removes redundant parentheses (keeping a whole-expression pair),
       /// then peels that one remaining outer pair. Example: !(a &amp;&amp; b) gives ((!a) ||
       /// (!b)), then (!a || !b), then !a || !b.
       /// </summary>
       private static ExpressionSyntax SimplifyExpression(ExpressionSyntax expression)
        {
            var simplifiedExpression = Helpers.GetWithSimplifiedParentheses(Helpers.GetWithPropagatedNegations(expression));

            if (simplifiedExpression.IsKind(SyntaxKind.ParenthesizedExpression))
            {
                simplifiedExpression = (ExpressionSyntax)simplifiedExpression.ChildNodes().First();
            }

            return simplifiedExpression;
        }

       /// <summary>
       /// b is turned into !(b), so a matches it exactly when a simplifies to b's negation.
       /// Example: a = x &gt;= 1 and b = x &lt; 1: !(x &lt; 1) becomes (x &gt;= 1), then x &gt;= 1,
       /// which equals a.
       /// </summary>
       public static bool AreNegationsOfEachOther(ExpressionSyntax a, ExpressionSyntax b)
        {
            b = Helpers.WrapInParenthesesAndNegation(b);
            return AreSameIfSimplified(a, b);
        }

        /// <summary>
        /// The comparison is purely syntactic: a &amp;&amp; b and b &amp;&amp; a differ, and so do
        /// x &lt; 1 and 1 &gt; x.
        /// </summary>
        public static bool AreSameIfSimplified(ExpressionSyntax a, ExpressionSyntax b)
        {
            ExpressionSyntax simplifiedA = SimplifyExpression(a);
            ExpressionSyntax simplifiedB = SimplifyExpression(b);

            // Both sides get the same whitespace formatting before the structural comparison.
            return simplifiedA.NormalizeWhitespace().IsEquivalentTo(simplifiedB.NormalizeWhitespace());
        }

        /// <summary>
        /// Builds a throwaway compilation from the single tree plus a reference to the assembly
        /// that holds System.Object, then scans the semantic model's diagnostics.
        /// </summary>
        public static bool ContainsDuplicitVariableDeclarationsSimplifiedSemanticCheck(SyntaxTree syntaxTree)
        {
            var metaReference = MetadataReference.CreateFromFile(typeof(Object).Assembly.Location);

            var compilation = CSharpCompilation.Create("MyCompilation")
                .AddReferences(metaReference)
                .AddSyntaxTrees(syntaxTree);

            var semanticModel = compilation.GetSemanticModel(syntaxTree);

            foreach (var diagnostics in semanticModel.GetDiagnostics())
            {
                // Only errors with one of these two ids count; warnings and all other errors,
                // including ones caused by the minimal references, are ignored.
                if (diagnostics.Severity == DiagnosticSeverity.Error &&
                   (diagnostics.Id == "CS0128" ||
                    diagnostics.Id == "CS0136"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Descends through nested blocks by always taking the first child. Example: { { x = 1; y =
        /// 2; } } gives the statement x = 1;. An empty block at any level gives null, and a
        /// non-block node is returned unchanged.
        /// </summary>
        public static SyntaxNode GetFirstNonblockDescendant(SyntaxNode node)
        {
            while (node.IsKind(SyntaxKind.Block))
            {
                if (node.ChildNodes().Count() == 0)
                {
                    return null;
                }
                node = node.ChildNodes().First();
            }
            return node;
        }

        /// <summary>
        /// Walks up from the node's parent to the nearest method, local function or constructor.
        /// The first match wins, so code inside a local function gets the local function, not the
        /// outer method. The actionable span runs from the member's start to the end of its
        /// parameter list. The text fields are ToString of the return type, the identifier and the
        /// parameter list, including its parentheses. Returns null when no such ancestor exists.
        /// </summary>
        public static MethodLikeSummary GetAncestorMethodLikeSummary(SyntaxNode of)
        {
            SyntaxNode parent;
            while (of.Parent != null)
            {
                parent = of.Parent;
                if (parent.IsKind(SyntaxKind.MethodDeclaration))
                {
                    MethodDeclarationSyntax method = (MethodDeclarationSyntax)parent;
                    return new MethodLikeSummary(
                        methodLike: method,
                        absoluteStart: method.SpanStart,
                        absoluteActionableEnd: method.ParameterList.Span.End,
                        returnType: method.ReturnType.ToString(),
                        name: method.Identifier.ToString(),
                        parameters: method.ParameterList.ToString());
                }
                else if (parent.IsKind(SyntaxKind.LocalFunctionStatement))
                {
                    LocalFunctionStatementSyntax method = (LocalFunctionStatementSyntax)parent;
                    return new MethodLikeSummary(
                        methodLike: method,
                        absoluteStart: method.SpanStart,
                        absoluteActionableEnd: method.ParameterList.Span.End,
                        returnType: method.ReturnType.ToString(),
                        name: method.Identifier.ToString(),
                        parameters: method.ParameterList.ToString());
                }
                else if (parent.IsKind(SyntaxKind.ConstructorDeclaration))
                {
                    ConstructorDeclarationSyntax constructor = (ConstructorDeclarationSyntax)parent;
                    // Constructors have no return type, so an empty string is stored.
                    return new MethodLikeSummary(
                        methodLike: constructor,
                        absoluteStart: constructor.SpanStart,
                        absoluteActionableEnd: constructor.ParameterList.Span.End,
                        returnType: "",
                        name: constructor.Identifier.ToString(),
                        parameters: constructor.ParameterList.ToString());
                }
                of = parent;
            }
            return null;
        }

        /// <summary>
        /// Builds one IfSummary per if it meets and does not call the base visit, so the walk stops
        /// there. Ifs nested in branch bodies are gathered by fresh extractors into each summary's
        /// own list, giving a tree. Else-if links are attached through elseIf instead of being
        /// listed separately.
        /// </summary>
        private class BranchingStatementSummariesExtractor : CSharpSyntaxWalker
        {
            public List<IfSummary> listToFill;

            public BranchingStatementSummariesExtractor(List<IfSummary> listToFill) : base(depth: SyntaxWalkerDepth.Node)
            {
                this.listToFill = listToFill;
            }

            /// <summary>
            /// Takes the node's start position, which excludes leading trivia, minus its zero-based
            /// line index, plus one. Example: a node starting at position 30 on line index 2 gives
            /// 30 - 2 + 1 = 29.
            /// </summary>
            int GetTextActionableOffset(SyntaxNode node)
            {
                var lineSpan = node.SyntaxTree.GetLineSpan(node.Span);
                int lineBegin = lineSpan.StartLinePosition.Line;

                int textActionableOffset = (node.Span.Start - lineBegin) + 1;
                return textActionableOffset;
            }

            /// <summary>
            /// A fresh extractor fills the given list from each child node of the body, not from
            /// the body node itself.
            /// </summary>
            private void FillNestedIfs(SyntaxNode nodeToFillFrom, List<IfSummary> nestedIfSummaries)
            {
                var nestedVisitor = new BranchingStatementSummariesExtractor(nestedIfSummaries);
                foreach (var nestedNode in nodeToFillFrom.ChildNodes())
                {
                    nestedVisitor.Visit(nestedNode);
                }
            }

            /// <summary>
            /// Example: if (a) {} else if (b) {} else {} adds one summary. Its elseIf holds the b
            /// link, and that link's onlyElse holds the plain else.
            /// </summary>
            public override void VisitIfStatement(IfStatementSyntax node)
            {
                IfSummary ifSummary = new IfSummary(
                    node: node,
                    absoluteActionableStart: GetTextActionableOffset(node));
                FillNestedIfs(node.Statement, ifSummary.nestedIfSummaries);
                // The summary is added after its nested ifs are gathered, so the list keeps the
                // source order of the ifs at this level.
                listToFill.Add(ifSummary);

                IfStatementSyntax nextElseIf = Helpers.GetElseIfOfIf(node);
                while (nextElseIf != null)
                {
                    ifSummary.elseIf = new ElseIfSummary(
                    node: nextElseIf,
                    absoluteActionableStart: GetTextActionableOffset(nextElseIf));
                    FillNestedIfs(nextElseIf.Statement, ifSummary.elseIf.nestedIfSummaries);
                    // ifSummary moves to the newest link, so the next else-if, and finally the
                    // plain else, attach to the last link of the chain.
                    ifSummary = ifSummary.elseIf;
                    nextElseIf = GetElseIfOfIf(ifSummary.ActualNode);
                }

                var onlyElse = GetElseNotIfOfIf(ifSummary.ActualNode);
                if (onlyElse != null)
                {
                    ifSummary.onlyElse = new ElseSummary(onlyElse,
                        GetTextActionableOffset(onlyElse));
                    FillNestedIfs(onlyElse.Statement, ifSummary.onlyElse.nestedIfSummaries);
                }
            }
        }

        /// <summary>
        /// Top-level ifs under the node come back in source order, with nested ifs and else
        /// branches reachable from each summary.
        /// </summary>
        public static List<IfSummary> GetIfSummaries(SyntaxNode node)
        {
            List<IfSummary> branchingStatementSummaries = new List<IfSummary>();
            var extractor = new BranchingStatementSummariesExtractor(branchingStatementSummaries);
            extractor.Visit(node);
            return branchingStatementSummaries;
        }

        /// <summary>
        /// Steps to the next enum member by numeric value and stays at pairedRest once it is
        /// reached.
        /// </summary>
        public static EHighlight GetIncrementedPairedHighlight(EHighlight paired)
        {
            if (paired == EHighlight.pairedRest)
            {
                return EHighlight.pairedRest;
            }
            return paired + 1;
        }

        /// <summary>
        /// Difference of the zero-based start lines: 0 on the same line, positive when b starts
        /// later, negative when b starts earlier.
        /// </summary>
        public static int GetNumberOfLinesBetweenTwoTokens(SyntaxToken a, SyntaxToken b)
        {
            int firstLine = a.SyntaxTree.GetLineSpan(a.Span).StartLinePosition.Line;
            int secondLine = a.SyntaxTree.GetLineSpan(b.Span).StartLinePosition.Line;
            return secondLine - firstLine;
        }
    }
}
