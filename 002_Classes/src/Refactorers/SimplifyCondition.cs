/*
 * Rewrites an if statement's condition using what must hold wherever that if is reached: earlier
 * conditions in its else-if chain are false, and enclosing if conditions are true.
 * GetGuaranteedFalseExpressionsAndOriginals walks outward from the if to collect these facts as
 * expressions known to be false. It stops at any side-effect-prone condition and keeps only
 * comparisons, member accesses, identifiers and their negations. SimplifyWithAlwaysFalse folds
 * each fact into the condition and returns either a remaining expression, or null with a bool
 * giving the constant value. GetRecommendation, GetRefactoredRoot and GetHighlights each rebuild
 * the same fact list from the tree, and GetPairedHighlights finds rewritten nodes through static
 * annotations that GetRefactoredRoot attaches.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using static Microsoft.CodeAnalysis.CSharp.SyntaxKind;
using static CoBrAs.Helpers;

namespace CoBrAs.Refactorers
{
    /// <summary>
    /// The class has no instance fields. Facts pass between methods only as return values, and the
    /// refactored root is tied back to the highlights only through the two static annotations.
    /// </summary>
    public class SimplifyCondition : IRefactorer<IfStatementSyntax>
    {

        /* We cannot simplify:
         *      if (<side-effect>) {}
         *      if (<whatever> && <side-effect>) {}
         *      if (<whatever>) { if (<side-effect>) {} }
         */

        #region Recommend
        public static bool IsAnAtom(ExpressionSyntax node)
        {
            // Atoms are the only conditions kept as facts and the only leaves matched against
            // facts: the six comparison kinds, a dotted member access such as a.b, or a bare
            // identifier. Anything else, such as a call or a literal, is neither collected nor
            // simplified.
            return node.IsKind(NotEqualsExpression)
                || node.IsKind(EqualsExpression)
                || node.IsKind(GreaterThanExpression)
                || node.IsKind(LessThanExpression)
                || node.IsKind(GreaterThanOrEqualExpression)
                || node.IsKind(LessThanOrEqualExpression)
                || node.IsKind(SimpleMemberAccessExpression)
                || node.IsKind(IdentifierName);
        }

        /// <summary>
        /// A negation qualifies only when its direct child is an atom. So !x and !a.b pass, but !(a
        /// == b) does not, because its child is a parenthesized expression.
        /// </summary>
        public static bool IsAnAtomOrANegationOfAnAtom(ExpressionSyntax node)
        {
            return IsAnAtom(node)
                || (node.IsKind(LogicalNotExpression) && IsAnAtom((ExpressionSyntax)node.ChildNodes().First()));
        }
        #endregion

        #region GetGuaranteedFalseExpressionsFromPreviousConditionsInASingleIfElseIfChain
        /// <summary>
        /// Climbs from ifStatement through each else-if link, where an if is the else branch of
        /// another if, and returns the conditions of those earlier ifs; all of them must be false
        /// for control to reach ifStatement. The starting if's own condition is excluded.
        /// Non-atomic conditions are skipped and the climb goes on, but a side-effect-prone one
        /// ends it and sets the flag. For if (a) {} else if (b) {} else if (c) {}, starting at c
        /// gives [b, a].
        /// </summary>
        static private List<ExpressionSyntax> GetGuaranteedFalseExpressionsFromPreviousConditionsInASingleIfElseIfChain(IfStatementSyntax ifStatement,
             out bool stoppedDueToSideEffects)
        {
            stoppedDueToSideEffects = false;
            var result = new List<ExpressionSyntax>();

            var ifElseIfChainIf = ifStatement;
            while (ifElseIfChainIf.Parent.IsKind(ElseClause) && ifElseIfChainIf.Parent.Parent.IsKind(IfStatement))
            {
                ifElseIfChainIf = (IfStatementSyntax)ifElseIfChainIf.Parent.Parent;
                if (IsASideEffectProneExpression(ifElseIfChainIf.Condition))
                {
                    stoppedDueToSideEffects = true;
                    break;
                }
                else if (IsAnAtomOrANegationOfAnAtom(ifElseIfChainIf.Condition))
                    result.Add(ifElseIfChainIf.Condition);
            }

            return result;
        }

        /// <summary>
        /// Same climb, but it starts at the if that owns elseClauseSyntax and includes that if's
        /// own condition, since its else branch runs only when that condition is false.
        /// </summary>
        static private List<ExpressionSyntax> GetGuaranteedFalseExpressionsFromPreviousConditionsInASingleIfElseIfChain(ElseClauseSyntax elseClauseSyntax,
             out bool stoppedDueToSideEffects)
        {
            stoppedDueToSideEffects = false;
            var result = new List<ExpressionSyntax>();

            var ifElseIfChainIf = (IfStatementSyntax)elseClauseSyntax.Parent;
            while (true)
            {

                if (IsASideEffectProneExpression(ifElseIfChainIf.Condition))
                {
                    stoppedDueToSideEffects = true;
                    break;
                }
                else if (IsAnAtomOrANegationOfAnAtom(ifElseIfChainIf.Condition))
                    result.Add(ifElseIfChainIf.Condition);

                // Stop once the current if is not the else branch of another if, meaning it is the
                // head of the chain.
                if (!ifElseIfChainIf.Parent.IsKind(ElseClause) || !ifElseIfChainIf.Parent.Parent.IsKind(IfStatement))
                    break;

                ifElseIfChainIf = (IfStatementSyntax)ifElseIfChainIf.Parent.Parent;
            }

            return result;
        }



        /// <summary>
        /// Returns (facts, originals). Facts are expressions known to be false at ifStatement:
        /// earlier conditions of its own chain, negated conditions of enclosing ifs whose then
        /// branch holds the chain, and earlier conditions of the enclosing chains. Originals keeps
        /// the unnegated source nodes of those enclosing conditions so highlights can point at real
        /// text. If the first climb hits a side effect, its partial list is returned with no
        /// originals.
        /// </summary>
        static private (List<ExpressionSyntax>, List<ExpressionSyntax>) GetGuaranteedFalseExpressionsAndOriginals(IfStatementSyntax ifStatement)
        {
            List<ExpressionSyntax> result = GetGuaranteedFalseExpressionsFromPreviousConditionsInASingleIfElseIfChain(ifStatement, out var stoppedDueToCondition);

            List<ExpressionSyntax> resultOriginal = new();

            if (stoppedDueToCondition)
                return (result, resultOriginal);


            // Each pass of the loop climbs one nesting level, starting from the head of the
            // current chain.
            var firstIf = Helpers.GetFirstIfOfElseIfChain(ifStatement);

            do
            {
#nullable disable
                SyntaxNode previousASTContainer = firstIf.Parent;
                // True when the chain head is the first statement of a block, so no earlier
                // statement in that block runs between entering the enclosing branch and reaching
                // this chain.
                bool presentInIfThenThatIsThenInElseIfChainNotInBraces = previousASTContainer.IsKind(Block)
                    && previousASTContainer.ChildNodes().First() == firstIf;

            // Case one: the chain is the then branch of an enclosing if, either directly without
            // braces or as the first statement of its block. Reaching the chain then means the
            // enclosing condition was true.
            if (previousASTContainer.IsKind(IfStatement) || (presentInIfThenThatIsThenInElseIfChainNotInBraces && previousASTContainer.Parent.IsKind(IfStatement)))
            {
                IfStatementSyntax previousIfStatement;
                if (previousASTContainer.IsKind(IfStatement))
                {
                    previousIfStatement = (IfStatementSyntax)previousASTContainer;
                }
                else
                {
                    previousIfStatement = (IfStatementSyntax)previousASTContainer.Parent;
                }
                // A side-effect-prone enclosing condition ends the whole climb and keeps what was
                // gathered so far.
                if (Helpers.IsASideEffectProneExpression(previousIfStatement.Condition))
                {
                    break;
                }
                else
                {
                    // The enclosing condition is true here, so its wrapped negation is the false
                    // fact. GetHighlights later treats a fact whose SpanStart is 0 as this !(x)
                    // form and matches x against the originals.
                    if (IsAnAtomOrANegationOfAnAtom(previousIfStatement.Condition))
                    {
                        result.Add(Helpers.WrapInParenthesesAndNegation(previousIfStatement.Condition));
                        resultOriginal.Add(previousIfStatement.Condition);
                    }
                    // The enclosing if's own earlier chain conditions are false here too. This
                    // call also refreshes stoppedDueToCondition, which the while test reads, so a
                    // side effect there ends the climb after its partial list is added.
                    result = result.Concat(GetGuaranteedFalseExpressionsFromPreviousConditionsInASingleIfElseIfChain(previousIfStatement, out stoppedDueToCondition)).ToList();
                    firstIf = Helpers.GetFirstIfOfElseIfChain(previousIfStatement);
                }
                // Inside a do-while, continue jumps to the while test, not to the top of the loop.
                continue;
            }
            else if (presentInIfThenThatIsThenInElseIfChainNotInBraces && previousASTContainer.Parent.IsKind(ElseClause))
            {
                ElseClauseSyntax previousElseClause = (ElseClauseSyntax)previousASTContainer.Parent;
                result = result.Concat(GetGuaranteedFalseExpressionsFromPreviousConditionsInASingleIfElseIfChain(previousElseClause, out stoppedDueToCondition)).ToList();
                firstIf = Helpers.GetFirstIfOfElseIfChain(previousElseClause);
                continue;
            }
            else
            {
                // Any other container, such as a method body or a later position in a block, ends
                // the climb.
                break;
            }
#nullable enable

            } while (!stoppedDueToCondition);

            return (result, resultOriginal);
        }
        #endregion

        #region Recommend and refactor (a lot of the code is shared (contained in the GetGuaranteedFalseExpressions functions), so it's in the same place)
        /// <summary>
        /// Recommends only when the condition itself has no side effects and at least one fact,
        /// taken alone, turns some atom in it into a constant. The first such fact ends the scan.
        /// </summary>
        public ERefactoringRecommendation GetRecommendation(IfStatementSyntax ifStatement)
        {
            if (Helpers.IsASideEffectProneExpression(ifStatement.Condition))
                return ERefactoringRecommendation.Impossible;

            var guaranteedFalsePreviousConditions = GetGuaranteedFalseExpressionsAndOriginals(ifStatement).Item1;

            foreach (var falseCondition in guaranteedFalsePreviousConditions)
            {
                // Only the found flag is read here, so the annotation is a throwaway. A new
                // annotator for each fact keeps the flag from carrying over.
                var annotator = new CanSimplifySomethingBasedOnAlwaysFalseAnnotator(
                    falseCondition,
                    new SyntaxAnnotation()
                );
                annotator.Visit(ifStatement.Condition);
                if (annotator.found)
                    return ERefactoringRecommendation.Recommended;
            }

            return ERefactoringRecommendation.Impossible;
        }

        /// <summary>
        /// Given that alwaysFalse is false, toDetermine is true when
        /// Helpers.AreNegationsOfEachOther pairs the two.
        /// </summary>
        public static bool TrueIfFirstIsFalse(ExpressionSyntax alwaysFalse, ExpressionSyntax toDetermine)
        {
            return AreNegationsOfEachOther(alwaysFalse, toDetermine);
        }

        /// <summary>
        /// Given that alwaysFalse is false, toDetermine is also false when AreSameIfSimplified
        /// matches the two.
        /// </summary>
        public static bool FalseIfFirstIsFalse(ExpressionSyntax alwaysFalse, ExpressionSyntax toDetermine)
        {
            return AreSameIfSimplified(alwaysFalse, toDetermine);
        }

        /// <summary>
        /// All the Simplify helpers return the same shape: a non-null expression is what remains,
        /// with the bool false, and a null expression means the input became a constant whose value
        /// is the bool. For &amp;&amp;, a true side drops out and a false side makes the whole
        /// false. With fact a, a &amp;&amp; b gives (null, false), while !a &amp;&amp; b gives b
        /// because !a becomes (null, true).
        /// </summary>
        private static (ExpressionSyntax?, bool) AndSimplifyWithAlwaysFalse(ExpressionSyntax toSimplify, ExpressionSyntax alwaysFalse)
        {
            BinaryExpressionSyntax binary = (BinaryExpressionSyntax)toSimplify;

            var (newLeft, willBeEq1) = SimplifyWithAlwaysFalse(binary.Left, alwaysFalse);
            var (newRight, willBeEq2) = SimplifyWithAlwaysFalse(binary.Right, alwaysFalse);

            if (newLeft is null && newRight is null)
                return (null, willBeEq1 && willBeEq2);
            if (newLeft is null)
            {
                if (willBeEq1)
                    return (newRight, false);
                return (null, false);
            }
            if (newRight is null)
            {
                if (willBeEq2)
                    return (newLeft, false);
                return (null, false);
            }

            // When both sides remain, a new && node is built from the possibly rewritten sides.
            return (SyntaxFactory.BinaryExpression(
                LogicalAndExpression,
                newLeft,
                newRight
            ), false);
        }

        /// <summary>
        /// Mirrors the &amp;&amp; case: a false side drops out and a true side makes the whole
        /// true. With fact a, a || b gives b, and !a || b gives (null, true).
        /// </summary>
        private static (ExpressionSyntax?, bool) OrSimplifyWithAlwaysFalse(ExpressionSyntax toSimplify, ExpressionSyntax alwaysFalse)
        {
            BinaryExpressionSyntax binary = (BinaryExpressionSyntax)toSimplify;

            var (newLeft, willBeEq1) = SimplifyWithAlwaysFalse(binary.Left, alwaysFalse);
            var (newRight, willBeEq2) = SimplifyWithAlwaysFalse(binary.Right, alwaysFalse);

            if (newLeft is null && newRight is null)
                return (null, willBeEq1 || willBeEq2);
            if (newLeft is null)
            {
                if (willBeEq1)
                    return (null, true);
                return (newRight, false);
            }
            if (newRight is null)
            {
                if (willBeEq2)
                    return (null, true);
                return (newLeft, false);
            }

            return (SyntaxFactory.BinaryExpression(
                LogicalOrExpression,
                newLeft,
                newRight
            ), false);
        }


        /// <summary>
        /// A constant child flips its value. Otherwise a new ! node wraps the simplified child.
        /// </summary>
        private static (ExpressionSyntax?, bool) NotSimplifyWithAlwaysFalse(ExpressionSyntax toSimplify, ExpressionSyntax alwaysFalse)
        {
            var (newSubExpr, willBeEquivalentIfDoesWill) = SimplifyWithAlwaysFalse((ExpressionSyntax)toSimplify.ChildNodes().First(), alwaysFalse);

            if (newSubExpr is null)
            {
                if (willBeEquivalentIfDoesWill)
                    return (null, false);
                return (null, true);
            }

            return (SyntaxFactory.PrefixUnaryExpression(
                LogicalNotExpression,
                newSubExpr
            ), false);
        }

        /// <summary>
        /// A constant passes through without parentheses, and a remaining expression is wrapped
        /// again.
        /// </summary>
        private static (ExpressionSyntax? , bool) ParenthesizedExpressionSimplifyWithAlwaysFalse(ExpressionSyntax toSimplify, ExpressionSyntax alwaysFalse)
        {
            var (newSubExpr, willBeEquivalentIfDoesWill) = SimplifyWithAlwaysFalse((ExpressionSyntax)toSimplify.ChildNodes().First(), alwaysFalse);

            if (newSubExpr is null)
            {
                return (null, willBeEquivalentIfDoesWill);
            }

            return (SyntaxFactory.ParenthesizedExpression(
                newSubExpr
            ), false);
        }


        /// <summary>
        /// The false match is tried before the negation match. With fact x &gt; 0, the atom x &gt;
        /// 0 gives (null, false); an atom matching neither test is returned unchanged.
        /// </summary>
        private static (ExpressionSyntax?, bool) SimplifyAtomWithAlwaysFalse(ExpressionSyntax toSimplify, ExpressionSyntax alwaysFalse)
        {
            if (FalseIfFirstIsFalse(alwaysFalse, toSimplify))
                return (null, false);
            if (TrueIfFirstIsFalse(alwaysFalse, toSimplify))
                return (null, true);
            return (toSimplify, false);
        }

        /// <summary>
        /// The order of checks matters. !atom also passes IsAnAtomOrANegationOfAnAtom, but the
        /// LogicalNotExpression branch catches it first, so the atom branch here only receives
        /// plain atoms. Kinds not listed, such as calls, are kept as they are.
        /// </summary>
        private static (ExpressionSyntax?, bool) SimplifyWithAlwaysFalse(ExpressionSyntax toSimplify, ExpressionSyntax alwaysFalse)
        {
#nullable disable
            if (toSimplify.IsKind(LogicalAndExpression))
                return AndSimplifyWithAlwaysFalse(toSimplify, alwaysFalse);
            if (toSimplify.IsKind(LogicalOrExpression))
                return OrSimplifyWithAlwaysFalse(toSimplify, alwaysFalse);
            if (toSimplify.IsKind(LogicalNotExpression))
                return NotSimplifyWithAlwaysFalse(toSimplify, alwaysFalse);
            if (toSimplify.IsKind(ParenthesizedExpression))
                return ParenthesizedExpressionSimplifyWithAlwaysFalse(toSimplify, alwaysFalse);
            if (IsAnAtomOrANegationOfAnAtom(toSimplify))
                return SimplifyAtomWithAlwaysFalse(toSimplify, alwaysFalse);
            return (toSimplify, false);
#nullable enable

        }

        /// <summary>
        /// Applies the facts one after another to the evolving expression and stops once it becomes
        /// constant. An empty list returns the input with false, which means unchanged; the bool
        /// only carries meaning when the expression is null.
        /// </summary>
        private static (ExpressionSyntax? , bool) SimplifyWithListOfAlwaysFalse(
            ExpressionSyntax toSimplify, List<ExpressionSyntax> alwaysFalses)
        {
            (ExpressionSyntax?, bool) result = (toSimplify, false);

            foreach (var alwaysFalse in alwaysFalses)
            {
                if (result.Item1 is null)
                    return result;
                result = SimplifyWithAlwaysFalse(result.Item1, alwaysFalse);
            }

            return result;
        }


        /// <summary>
        /// Static markers set by GetRefactoredRoot and searched for by GetPairedHighlights. Every
        /// instance shares them, so they are found only in a root that GetRefactoredRoot produced.
        /// </summary>
        static readonly SyntaxAnnotation bodyLiftedUpCauseAlwaysTrueHA = new();
        static readonly SyntaxAnnotation remainingSimplifiedConditionHA = new();

        /// <summary>
        /// Builds a new whole-file root with the if rewritten according to how its condition
        /// simplifies. Every outcome is normalized with four-space indents and CRLF line ends.
        /// </summary>
        public SyntaxNode GetRefactoredRoot(IfStatementSyntax ifStatement)
        {
            var guaranteedFalsePreviousConditions = GetGuaranteedFalseExpressionsAndOriginals(ifStatement).Item1;

            var (simplifiedCondition, willBeEquivalentIfDoesWill) = SimplifyWithListOfAlwaysFalse(ifStatement.Condition, guaranteedFalsePreviousConditions);
            var currentRoot = ifStatement.SyntaxTree.GetRoot();

            // A remaining condition replaces the old one and is marked so the refactored text can
            // be highlighted and checked again.
            if (simplifiedCondition is not null)
            {
                var newIfStatement = ifStatement.WithCondition(
                    simplifiedCondition
                        .WithAdditionalAnnotations(remainingSimplifiedConditionHA, PossiblySimplifiableConditionAfterRefactorAnnotation)
                );
                return currentRoot.ReplaceNode(ifStatement, newIfStatement).NormalizeWhitespace("    ", "\r\n");
            }

#nullable disable
            // An else-if keeps its else keyword. Always true turns else if (c) S into else S,
            // always false with an else turns it into else T, and always false without an else
            // removes the whole else clause.
            if (ifStatement.Parent.IsKind(ElseClause))
            {
                if (willBeEquivalentIfDoesWill)
                    return currentRoot.ReplaceNode(ifStatement, ifStatement.Statement.WithAdditionalAnnotations(bodyLiftedUpCauseAlwaysTrueHA)).NormalizeWhitespace("    ", "\r\n");
                else if (ifStatement.Else is not null)
                    return currentRoot.ReplaceNode(ifStatement, ifStatement.Else.Statement).NormalizeWhitespace("    ", "\r\n");
                else
                    return currentRoot.RemoveNode(ifStatement.Parent, SyntaxRemoveOptions.KeepLeadingTrivia | SyntaxRemoveOptions.KeepTrailingTrivia).NormalizeWhitespace("    ", "\r\n");
            }
            else
            {
                if (willBeEquivalentIfDoesWill)
                {
                    // When the body is a block inside a block, its statements are spliced into the
                    // parent block. Each one is marked so the first and last can bound the
                    // highlight later.
                    if (ifStatement.Statement.IsKind(Block) && ifStatement.Parent.IsKind(Block))
                    {
                        var possiblyNewRoot = currentRoot.ReplaceNode(
                            ifStatement,
                            ifStatement.Statement
                            .ChildNodes().Select(
                                x => x.WithAdditionalAnnotations(bodyLiftedUpCauseAlwaysTrueHA)
                            )
                        );

                        // If the helper finds duplicate variable declarations after splicing, the
                        // body block is kept intact instead.
                        if (!Helpers.ContainsDuplicitVariableDeclarationsSimplifiedSemanticCheck(possiblyNewRoot.SyntaxTree))
                            return (possiblyNewRoot.NormalizeWhitespace("    ", "\r\n"));
                        return currentRoot.ReplaceNode(ifStatement, ifStatement.Statement.WithAdditionalAnnotations(bodyLiftedUpCauseAlwaysTrueHA)).NormalizeWhitespace("    ", "\r\n");
                    }
                    else
                    {
                        return currentRoot.ReplaceNode(ifStatement, ifStatement.Statement.WithAdditionalAnnotations(bodyLiftedUpCauseAlwaysTrueHA)).NormalizeWhitespace("    ", "\r\n");
                    }
                }
                else if (ifStatement.Else is not null)
                {
                    return currentRoot.ReplaceNode(ifStatement, ifStatement.Else.Statement).NormalizeWhitespace("    ", "\r\n");
                }
                else
                {
                    return currentRoot.RemoveNode(ifStatement, SyntaxRemoveOptions.KeepLeadingTrivia | SyntaxRemoveOptions.KeepTrailingTrivia).NormalizeWhitespace("    ", "\r\n");
                }
            }
#nullable enable
        }
        #endregion

        #region Create highlights
        /// <summary>
        /// Spans point into ifStatement's source text. The whole condition gets a light background,
        /// each useful fact shares a paired colour with the atoms it decides, and a constant result
        /// marks the parts to be removed.
        /// </summary>
        public IEnumerable<(TextSpan, EHighlight)> GetHighlights(IfStatementSyntax ifStatement)
        {
            List<(TextSpan, EHighlight)> result = new() { (ifStatement.Condition.Span, EHighlight.lightBackground) };

            var (guaranteedFalsePreviousConditions, guaranteedFalsePreviousConditionsOriginals) = GetGuaranteedFalseExpressionsAndOriginals(ifStatement);


            var number = 0;
            var pairedHighlight = EHighlight.pairedB;
            foreach (var falseCondition in guaranteedFalsePreviousConditions)
            {
                // The number makes each fact's annotation distinct. The number and the colour
                // advance only when a fact was used, so the colours stay consecutive.
                var numberAnnotation = new SyntaxAnnotation("canBeSimplified", number.ToString());
                var annotator = new CanSimplifySomethingBasedOnAlwaysFalseAnnotator(
                    falseCondition,
                    numberAnnotation
                );
                var annotatedIfCondition = annotator.Visit(ifStatement.Condition);

                if (annotator.found)
                {
                    if (falseCondition.SpanStart == 0) //was created by a refactoring
                    {
#nullable disable
                        // A fact at position 0 is read as the wrapped form !(x). Its inner x, the
                        // child of its child, is compared by equivalence with the original
                        // enclosing conditions, and every match is highlighted.
                        var relevantPart = falseCondition.ChildNodes().First().ChildNodes().First();
#nullable enable

                        foreach (var originalCondition in guaranteedFalsePreviousConditionsOriginals)
                        {
                            if (originalCondition.IsEquivalentTo(relevantPart))
                            {
                                result.Add((originalCondition.Span, pairedHighlight));
                            }
                        }
                    }
                    else
                    {
                        result.Add((falseCondition.Span, pairedHighlight));
                    }
                    foreach (var condition in annotatedIfCondition.GetAnnotatedNodes(numberAnnotation))
                    {
                        // Marked nodes sit in the rewritten copy returned by Visit, so their
                        // offsets are shifted by the condition's start. An atom at offset 5 in a
                        // condition starting at 120 is highlighted from 125.
                        result.Add((new TextSpan(ifStatement.Condition.Span.Start + condition.Span.Start, condition.Span.Length), pairedHighlight));
                    }
                    number += 1;
                    pairedHighlight = Helpers.GetIncrementedPairedHighlight(pairedHighlight);
                }

            }

            var (newCondition, willBeEquivalentIfDoesWill) = SimplifyWithListOfAlwaysFalse(ifStatement.Condition, guaranteedFalsePreviousConditions);

            if (newCondition is null)
            {
                if (willBeEquivalentIfDoesWill)
                {
                    // Always true: the header, from the if keyword through the closing
                    // parenthesis, is marked deleted. The body gets pairedA to match the lifted
                    // body in the new code.
                    var conditionStart = ifStatement.IfKeyword.SpanStart;
                    var deletedSpanLength = ifStatement.CloseParenToken.Span.End - conditionStart;
                    result.Add((new TextSpan(conditionStart, deletedSpanLength), EHighlight.deleted));
                    result.Add((ifStatement.Statement.Span, EHighlight.pairedA));
                }
                else
                {
                    // Always false: the deleted span starts at the else keyword for an else-if, or
                    // at the if keyword otherwise, and ends with the then branch. An else branch
                    // of this if lies outside the span.
                    int deletedSpanStart;
                    if (ifStatement.Parent.IsKind(ElseClause))
                        deletedSpanStart = ifStatement.Parent.SpanStart;
                    else
                        deletedSpanStart = ifStatement.SpanStart;

                    int deletedSpanEnd = ifStatement.Statement.Span.End;
                    var deletedSpanLength = deletedSpanEnd - deletedSpanStart;
                    result.Add((new TextSpan(deletedSpanStart, deletedSpanLength), EHighlight.deleted));
                }
            }
            return result;
        }
        #endregion

        #region Create paired highlights from highlights (the above highlights only point to the original code, this creates the other highlights to the new code)
        /// <summary>
        /// Returns highlights for the original text and for the refactored text. The lifted body
        /// and the remaining condition are found through the static annotations in
        /// annotatedRefactoredRoot.
        /// </summary>
        public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(IfStatementSyntax ifStatement, SyntaxNode annotatedRefactoredRoot)
        {
            var result1 = GetHighlights(ifStatement).ToList();

            List<(TextSpan, EHighlight)> result2 = new();

            // Tracking lets the same if be found after NormalizeWhitespace, which is called with
            // the same settings GetRefactoredRoot uses.
            IfStatementSyntax normalizedIfStatement = ifStatement
                .SyntaxTree.GetRoot()
                    .TrackNodes(ifStatement)
                        .NormalizeWhitespace("    ", "\r\n")
                            .GetCurrentNode(ifStatement);

            foreach (var highlight in GetHighlights(normalizedIfStatement))
            {
                // Only highlights ending before the if are kept. These lie on earlier conditions,
                // and the text before the rewritten if reads the same in the normalized original
                // and the refactored root.
                if ((highlight.Item1.End < normalizedIfStatement.SpanStart))
                {
                    result2.Add(highlight);
                    continue;
                }
            }

            // The lifted body is either one node or several spliced statements, so the highlight
            // runs from the first one's start to the last one's end.
            var liftedUpBody = annotatedRefactoredRoot.GetAnnotatedNodes(bodyLiftedUpCauseAlwaysTrueHA);
            if (liftedUpBody.Any())
            {
                var spanStart = liftedUpBody.First().SpanStart;
                var spanLength = liftedUpBody.Last().Span.End - spanStart;
                result2.Add((new TextSpan(spanStart, spanLength), EHighlight.pairedA));
            }
            var remainingSimplifiedCondition = annotatedRefactoredRoot.GetAnnotatedNodes(remainingSimplifiedConditionHA);
            if (remainingSimplifiedCondition.Any())
            {
                // Only the first node carrying the remaining-condition marker is highlighted.
                result2.Add((remainingSimplifiedCondition.First().Span, EHighlight.lightBackground));
            }

            return (result1, result2);
        }
        #endregion
        #region Extra data-defined class definitions for Refactorer
        /// <summary>
        /// Rewriter that marks each atom or negated atom that the given fact alone makes constant,
        /// and records in found whether any did. base(false) leaves structured trivia unvisited.
        /// </summary>
        class CanSimplifySomethingBasedOnAlwaysFalseAnnotator : CSharpSyntaxRewriter
        {
            public bool found;
            private readonly ExpressionSyntax alwaysFalse;
            private readonly SyntaxAnnotation annotation;

            public CanSimplifySomethingBasedOnAlwaysFalseAnnotator(ExpressionSyntax alwaysFalse, SyntaxAnnotation annotation) : base(false)
            {
                this.alwaysFalse = alwaysFalse;
                this.annotation = annotation;
            }

            public override SyntaxNode? Visit(SyntaxNode? node)
            {
                if (node is null)
                    return null;

                if (node is ExpressionSyntax toSimplify)
                {
                    // A matched node is returned marked and its children are not visited, so in !x
                    // only the whole negation is marked. Unmatched atoms such as a == b still have
                    // their children visited.
                    if (IsAnAtomOrANegationOfAnAtom(toSimplify))
                    {
                        (ExpressionSyntax?, bool) res = SimplifyAtomWithAlwaysFalse(toSimplify, alwaysFalse);
                        if (res.Item1 is null)
                        {
                            found = true;
                            return node.WithAdditionalAnnotations(annotation);
                        }
                    }
                }
                return base.Visit(node);
            }
        }
        #endregion
    }
}
