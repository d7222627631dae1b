/*
 * Flattens an if whose body is nothing but another if into one if-chain, joining the outer
 * condition to the front of each inner condition with &&. GetRecommendation rates the rewrite from
 * the shape of the two statements and whether the outer condition is side-effect prone.
 * GetRefactoredRoot performs the rewrite over the whole syntax tree. GetHighlights colours the
 * original code, and GetPairedHighlights finds the annotated pieces again in a rewritten root so
 * the colours of the before and after code line up.
 */
namespace CoBrAs.Refactorers;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;

public class FlattenIf : IRefactorer<IfStatementSyntax>
{
	/// <summary>
	/// These are static so the tags set while rewriting are the same objects GetPairedHighlights
	/// searches for later, whichever instance did the rewrite.
	/// </summary>
	private static readonly SyntaxAnnotation commonPartOfConditionHA = new();
	private static readonly SyntaxAnnotation individualPartOfConditionHA = new();
	private static readonly SyntaxAnnotation elseTurnedElseIfHA = new();
	private static readonly SyntaxAnnotation newParenthesesHA = new();
	private static readonly SyntaxAnnotation newAndHA = new();


	/// <summary>
	/// A block qualifies only when its single child node is an if, so `{ if (b) x(); }` passes but
	/// `{ if (b) x(); y(); }` does not.
	/// </summary>
	public static bool ContainsOnlyIf(StatementSyntax statement)
	{
		if (statement.IsKind(SyntaxKind.IfStatement))
		{
			return true;
		}
		else if (statement.IsKind(SyntaxKind.Block))
		{
			var childNodes = statement.ChildNodes();
			if (childNodes.Count() == 1 && childNodes.First().IsKind(SyntaxKind.IfStatement))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Expects a statement that ContainsOnlyIf accepted; the cast and First rely on that shape.
	/// </summary>
	public static IfStatementSyntax GetInnerIf(StatementSyntax statement)
	{
		if (statement.IsKind(SyntaxKind.IfStatement))
		{
			return (IfStatementSyntax)statement;
		}
		else //Assume it is only len(1) block
		{
			return (IfStatementSyntax)statement.ChildNodes().First();
		}
	}

	public ERefactoringRecommendation GetRecommendation(IfStatementSyntax ifStatement)
	{
		// The outer if must have no else, because the outer if is dropped by the rewrite and an
		// else on it would have nowhere to go.
		if (ContainsOnlyIf(ifStatement.Statement) && ifStatement.Else is null)
		{
			var innerIfElseCount = Helpers.GetElseCount(GetInnerIf(ifStatement.Statement));
			// With no inner else the outer condition ends up written once; each inner else-if or
			// else adds another copy of it, which is why a side-effect prone outer condition makes
			// those cases Impossible.
			if (innerIfElseCount == 0)
			{
				return ERefactoringRecommendation.Recommended;
			}
			else if (!Helpers.IsASideEffectProneExpression(ifStatement.Condition))
			{
				if (innerIfElseCount == 1)
				{
					return ERefactoringRecommendation.Sidegrade;
				}
				else
				{
					return ERefactoringRecommendation.Discouraged;
				}
			}
		}
		return ERefactoringRecommendation.Impossible;
	}

	/// <summary>
	/// Recurses down the else-if chain, turning each condition c into (outer) &amp;&amp; (c); a
	/// trailing plain else becomes `else if (outer)`, so for example `if (a) { if (b) X; else Y; }`
	/// becomes `if ((a) &amp;&amp; (b)) X; else if (a) Y;`.
	/// </summary>
	private static IfStatementSyntax AddToStartsOfConditions(IfStatementSyntax ifStatement, ExpressionSyntax addToStartOfCondition)
	{
		//Original conditionExpression might go changed.
		addToStartOfCondition = addToStartOfCondition.WithAdditionalAnnotations(commonPartOfConditionHA);
		var elseIfOfIf = Helpers.GetElseIfOfIf(ifStatement);
		var elseOfIf = Helpers.GetElseOfIf(ifStatement);

		var refactoredCondition = SyntaxFactory.BinaryExpression(
			SyntaxKind.LogicalAndExpression,
			SyntaxFactory.ParenthesizedExpression(addToStartOfCondition).WithAdditionalAnnotations(newParenthesesHA),
			SyntaxFactory.ParenthesizedExpression(
				ifStatement.Condition.WithAdditionalAnnotations(individualPartOfConditionHA)).WithAdditionalAnnotations(newParenthesesHA))
			.WithAdditionalAnnotations(
				Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation,
				newAndHA);

		if (elseIfOfIf is not null)
		{
			var refactoredElseIfStatement = AddToStartsOfConditions(elseIfOfIf, addToStartOfCondition);
			return ifStatement
				.WithCondition(refactoredCondition)
				.WithElse(SyntaxFactory.ElseClause(refactoredElseIfStatement));
		}
		else if (elseOfIf is not null)
		{
			// The new if reuses the old else body unchanged; only its condition and keywords are
			// new.
			var newIfWithConditionCopy = SyntaxFactory.IfStatement(
					addToStartOfCondition.WithAdditionalAnnotations(
						Helpers.PossiblySimplifiableConditionAfterRefactorAnnotation),
					elseOfIf.Statement)
				.WithIfKeyword(
					SyntaxFactory.Token(SyntaxKind.IfKeyword).WithAdditionalAnnotations(elseTurnedElseIfHA));
			var newElseHoldingNewIfWithConditionCopy = SyntaxFactory.ElseClause(
				SyntaxFactory.Token(SyntaxKind.ElseKeyword).WithAdditionalAnnotations(elseTurnedElseIfHA),
				newIfWithConditionCopy);

			return ifStatement
				.WithCondition(refactoredCondition)
				.WithElse(newElseHoldingNewIfWithConditionCopy);
		}
		else
		{
			return ifStatement.WithCondition(refactoredCondition);
		}
	}

	public SyntaxNode GetRefactoredRoot(IfStatementSyntax ifStatement)
	{
		var refactoredInnerIf = AddToStartsOfConditions(
			GetInnerIf(ifStatement.Statement) ?? throw new ArgumentException(),
			ifStatement.Condition);
		// The outer if is replaced by the rewritten inner if, and then the whole tree is
		// reformatted.
		return ifStatement.SyntaxTree.GetRoot()
			.ReplaceNode(ifStatement, refactoredInnerIf)
			.NormalizeWhitespace();
	}

	public IEnumerable<(TextSpan, EHighlight)> GetHighlights(IfStatementSyntax ifStatement)
	{
		// The outer condition gets pairedA, and each inner branch condition, or the final else
		// keyword, gets the next paired colour in order.
		var nextHighlight = EHighlight.pairedA;
		var highlights = new List<(TextSpan Span, EHighlight Highlight)>
		{
			(ifStatement.Condition.Span, nextHighlight),
		};

		nextHighlight = Helpers.GetIncrementedPairedHighlight(nextHighlight);
		var innerIf = GetInnerIf(ifStatement.Statement);
		highlights.Add((innerIf.Condition.Span, nextHighlight));

		var elseOfIf = Helpers.GetElseOfIf(innerIf);
		while (elseOfIf is not null)
		{
			nextHighlight = Helpers.GetIncrementedPairedHighlight(nextHighlight);
			// An else clause's first child is either an if (an else-if) or the body of a plain
			// else.
			var elseIfOfIf = elseOfIf.ChildNodes().First() as IfStatementSyntax;
			if (elseIfOfIf is not null)
			{
				//Else if
				highlights.Add((elseIfOfIf.Condition.Span, nextHighlight));

				elseOfIf = Helpers.GetElseOfIf(elseIfOfIf);
			}
			else
			{
				//Else
				highlights.Add((elseOfIf.ElseKeyword.Span, nextHighlight));
				break;
			}
		}

		return highlights;
	}

	public (IEnumerable<(TextSpan, EHighlight)>, IEnumerable<(TextSpan, EHighlight)>) GetPairedHighlights(
		IfStatementSyntax ifStatement, SyntaxNode annotatedRefactoredRoot)
	{
		var declarationHighlights = GetHighlights(ifStatement);

		var resultHighlights = new List<(TextSpan Span, EHighlight Highlight)>();

		// Colours advance in the same order as in GetHighlights, so the common part matches the
		// outer condition and each individual part matches its original branch.
		var nextHighlight = EHighlight.pairedA;
		//Add commonPart
		foreach (var commonPartOfCondition in annotatedRefactoredRoot.GetAnnotatedNodes(commonPartOfConditionHA))
		{
			resultHighlights.Add((commonPartOfCondition.Span, nextHighlight));
		}
		//Add individualParts
		foreach (var individualPartOfCondition in annotatedRefactoredRoot.GetAnnotatedNodes(individualPartOfConditionHA))
		{
			nextHighlight = Helpers.GetIncrementedPairedHighlight(nextHighlight);
			resultHighlights.Add((individualPartOfCondition.Span, nextHighlight));
		}

		//Add else-if-handling ifKeywordTokens
		nextHighlight = Helpers.GetIncrementedPairedHighlight(nextHighlight);
		var ifKeywordsOfElseTurnedIfs = annotatedRefactoredRoot.GetAnnotatedNodesAndTokens(elseTurnedElseIfHA);
		// Two tagged tokens exist only when a trailing else was converted. In document order the
		// first is the else keyword, which takes the colour of the original else, and the second
		// is the new if keyword, which is marked as added.
		if (ifKeywordsOfElseTurnedIfs.Count() == 2)
		{
			SyntaxNodeOrToken addedIfKeywordOfNewIf = ifKeywordsOfElseTurnedIfs.First();
			SyntaxNodeOrToken existingElseKeywordOfPrevElse = ifKeywordsOfElseTurnedIfs.Last();

			resultHighlights.Add((addedIfKeywordOfNewIf.Span, nextHighlight));
			resultHighlights.Add((existingElseKeywordOfPrevElse.Span, EHighlight.added));
		}

		//Add other additions
		foreach (var newParenthesizedExpression in annotatedRefactoredRoot.GetAnnotatedNodes(newParenthesesHA))
		{
			// Only the new parentheses are marked as added; the expressions inside them keep their
			// paired colours.
			if (newParenthesizedExpression.IsKind(SyntaxKind.ParenthesizedExpression))
			{
				var parenthesizedExpression = (ParenthesizedExpressionSyntax)newParenthesizedExpression;
				resultHighlights.Add((parenthesizedExpression.OpenParenToken.Span, EHighlight.added));
				resultHighlights.Add((parenthesizedExpression.CloseParenToken.Span, EHighlight.added));
			}
		}
		// There is one new && per rewritten condition, and its operator token is shown as added.
		foreach (var newAnd in annotatedRefactoredRoot.GetAnnotatedNodes(newAndHA))
		{
			resultHighlights.Add((((BinaryExpressionSyntax)newAnd).OperatorToken.Span, EHighlight.added));
		}

		return (declarationHighlights, resultHighlights);
	}
}
