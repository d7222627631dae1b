/*
 * Runs each refactorer on a small method body and checks its recommendation, the refactored body
 * text, and the source text its highlights mark. Old highlights are read against the parsed root
 * and new ones against the refactored root. Later tests show that a condition with a call or an
 * increment makes refactorings that would repeat or drop its evaluation Impossible, list cases
 * where a refactoring doesn't apply, and decide when a lifted body keeps its braces.
 */
using CoBrAs.Refactorers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;
using static CoBrAs.Refactorers.EHighlight;
using static CoBrAs.Refactorers.ERefactoringRecommendation;
using static CoBrAs.Tests.Code;

namespace CoBrAs.Tests;

public class RefactorerTests
{
    [Fact]
    public void SimplifyConditionDropsWhatAPrecedingConditionDecides()
    {
        // The else if runs only when a is false, so !a is already decided and only b is left; the
        // old side pairs the deciding a with the dropped !a.
        var root = InMethod("if (a) { x = 1; } else if (!a && b) { x = 2; }");
        var refactorer = new SimplifyCondition();

        var refactored = refactorer.GetRefactoredRoot(If(root, 1));
        var (old, @new) = refactorer.GetPairedHighlights(If(root, 1), refactored);

        Assert.Equal(Recommended, refactorer.GetRecommendation(If(root, 1)));
        Assert.Equal("{ if (a) { x = 1; } else if (b) { x = 2; } }", Body(refactored));
        Assert.Equal(["a", "!a"], Marked(root, old, pairedB));
        Assert.Equal(["b"], Marked(refactored, @new, lightBackground));
    }

    [Fact]
    public void FlattenIfJoinsTheConditions()
    {
        // The else branch becomes else if (a), since its body ran when a held and b didn't; each
        // joined operand gets its own parentheses.
        var root = InMethod("if (a) { if (b) { x = 1; } else { x = 2; } }");
        var refactorer = new FlattenIf();

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (old, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal(Sidegrade, refactorer.GetRecommendation(If(root)));
        Assert.Equal("{ if ((a) && (b)) { x = 1; } else if (a) { x = 2; } }", Body(refactored));
        Assert.Equal(["b"], Marked(root, old, pairedB));
        Assert.Equal(["b"], Marked(refactored, @new, pairedB));
        Assert.Equal(["a", "a"], Marked(refactored, @new, pairedA));
        Assert.Contains("&&", Marked(refactored, @new, added));
    }

    [Fact]
    public void ExtractStartLiftsTheCommonFirstCondition()
    {
        // Every branch starts with a, so a is lifted into one outer if; the last branch's
        // condition was just a, so it turns into a plain else.
        var root = InMethod("if (a && b) { x = 1; } else if (a && c) { x = 2; } else if (a) { x = 3; }");
        var refactorer = new ExtractStart();

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (old, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal(Recommended, refactorer.GetRecommendation(If(root)));
        Assert.Equal("{ if (a) { if (b) { x = 1; } else if (c) { x = 2; } else { x = 3; } } }", Body(refactored));
        Assert.Equal(["a", "a", "a"], Marked(root, old, pairedA));
        Assert.Equal(["c"], Marked(root, old, pairedC));
        Assert.Equal(["a"], Marked(refactored, @new, pairedA));
        Assert.Equal(["c"], Marked(refactored, @new, pairedC));
    }

    [Fact]
    public void ReturnConditionReturnsTheNegatedCondition()
    {
        // The method returns bool and the if returns false when a holds, so the statement
        // collapses to return !(a); the old false pairs with the added !.
        var root = CSharpSyntaxTree.ParseText("class C { bool M(bool a) { if (a) { return false; } else { return true; } } }").GetRoot();
        var refactorer = new ReturnCondition();

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (old, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal(Recommended, refactorer.GetRecommendation(If(root)));
        Assert.Equal("{ return !(a); }", Body(refactored));
        Assert.Equal(["false"], Marked(root, old, pairedC));
        Assert.Equal(["!"], Marked(refactored, @new, pairedC));
        Assert.Equal(["a"], Marked(refactored, @new, pairedA));
    }

    [Fact]
    public void PropagateNegationsPushesNotInward()
    {
        // By De Morgan, !(a && !b) becomes !a || b; each operand and the whole gain parentheses,
        // since no wrapper refactorer runs here.
        var root = InMethod("if (!(a && !b)) { x = 1; }");
        var refactorer = new PropagateNegations();

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (old, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal(Sidegrade, refactorer.GetRecommendation(If(root)));
        Assert.Equal("{ if (((!a) || (b))) { x = 1; } }", Body(refactored));
        Assert.Equal(["!"], Marked(root, old, pairedA));
        Assert.Equal(["((!a) || (b))"], Marked(refactored, @new, lightBackground));
    }

    [Fact]
    public void InvertIfSwapsBodyAndFollowingStatements()
    {
        // The body ends in return, so inverting swaps it with the statements after the if: x = 2
        // moves in beside the return and x = 1 moves after.
        var root = InMethod("if (a) { x = 1; return; } x = 2;");
        var refactorer = new InvertIf();

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (old, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal(Sidegrade, refactorer.GetRecommendation(If(root)));
        Assert.Equal("{ if (!(a)) { x = 2; return; } x = 1; }", Body(refactored));
        Assert.Equal(["x = 1;"], Marked(root, old, pairedB));
        Assert.Equal(["x = 1;"], Marked(refactored, @new, pairedB));
        Assert.Equal(["x = 2;"], Marked(refactored, @new, pairedC));
    }

    [Fact]
    public void InvertIfOfAnEmptyBodyAddsTheReturn()
    {
        // With an empty body and nothing after the if there is nothing to move, so the inverted if
        // only returns; the added marks are the !, its parentheses and return;.
        var root = InMethod("if (a) { }");
        var refactorer = new InvertIf();

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (_, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal(Sidegrade, refactorer.GetRecommendation(If(root)));
        Assert.Equal("{ if (!(a)) { return; } }", Body(refactored));
        Assert.Equal(["!", "(", ")", "return;"], Marked(refactored, @new, added));
    }

    [Fact]
    public void CombineElseAndEmbeddedIfMakesAnElseIf()
    {
        var root = InMethod("if (a) { x = 1; } else { if (b) { x = 2; } }");
        // This refactorer takes the else clause, not the if statement.
        var elseClause = If(root).Else!;
        var refactorer = new CombineElseAndEmbeddedIf();

        var refactored = refactorer.GetRefactoredRoot(elseClause);
        var (old, @new) = refactorer.GetPairedHighlights(elseClause, refactored);

        Assert.Equal(Recommended, refactorer.GetRecommendation(elseClause));
        Assert.Equal("{ if (a) { x = 1; } else if (b) { x = 2; } }", Body(refactored));
        // The deleted marks are the braces of the else block, which the else if no longer needs.
        Assert.Equal(["{", "}"], Marked(root, old, deleted));
        Assert.Equal(["else"], Marked(refactored, @new, pairedA));
    }

    [Fact]
    public void ASideEffectInAConditionForbidsRefactoringsThatWouldRepeatOrDropIt()
    {
        // N() has no declaration in the parsed source; the tests treat the call as one that could
        // have side effects.
        Assert.Equal(Impossible, new FlattenIf().GetRecommendation(If(InMethod("if (N()) { if (b) { x = 1; } else { x = 2; } }"))));
        Assert.Equal(Impossible, new ExtractStart().GetRecommendation(If(InMethod("if (N() && b) { x = 1; } else if (N() && c) { x = 2; }"))));
        Assert.Equal(Impossible, new SimplifyCondition().GetRecommendation(If(InMethod("if (a) { x = 1; } else if (!a && N()) { x = 2; }"), 1)));
        // The call N() in the middle branch runs after a is tested and before !a, and simplifying
        // the third branch is Impossible here.
        var root = InMethod("if (a) { x = 1; } else if (N()) { x = 2; } else if (!a) { x = 3; }");
        Assert.Equal(Impossible, new SimplifyCondition().GetRecommendation(If(root, 2)));
        // x++ changes x, so the first x++ > 0 does not decide the second.
        Assert.Equal(Impossible, new SimplifyCondition().GetRecommendation(If(InMethod("if (x++ > 0) { a = b; } else if (x++ > 0) { a = c; }"), 1)));
    }

    [Fact]
    public void RefactoringsThatDoNotApplyAreImpossible()
    {
        // FlattenIf doesn't apply when the outer if has an else of its own.
        Assert.Equal(Impossible, new FlattenIf().GetRecommendation(If(InMethod("if (a) { if (b) { x = 1; } } else { x = 2; }"))));
        // InvertIf is refused with an else, with a body that doesn't end in return, and in a
        // method that returns a value.
        Assert.Equal(Impossible, new InvertIf().GetRecommendation(If(InMethod("if (a) { x = 1; } else { x = 2; }"))));
        Assert.Equal(Impossible, new InvertIf().GetRecommendation(If(InMethod("if (a) { x = 1; } x = 2;"))));
        var valued = CSharpSyntaxTree.ParseText("class C { int M(bool a) { if (a) { return 1; } return 2; } }").GetRoot();
        Assert.Equal(Impossible, new InvertIf().GetRecommendation(If(valued)));
        // ReturnCondition needs branches that return bool values, as in the test above;
        // assignments and bare returns don't qualify.
        Assert.Equal(Impossible, new ReturnCondition().GetRecommendation(If(InMethod("if (a) { x = 1; } else { x = 2; }"))));
        Assert.Equal(Impossible, new ReturnCondition().GetRecommendation(If(InMethod("if (a) { return; } else { return; }"))));
        // The last branch is a plain else, so a is not common to every branch.
        Assert.Equal(Impossible, new ExtractStart().GetRecommendation(If(InMethod("if (a && b) { x = 1; } else if (a) { x = 2; } else { x = 3; }"))));
        // A single ! on a plain name has nothing to push inward.
        Assert.Equal(Impossible, new PropagateNegations().GetRecommendation(If(InMethod("if (!a) { x = 1; }"))));
        // The else block holds more than the embedded if, so it can't become an else if.
        Assert.Equal(Impossible, new CombineElseAndEmbeddedIf().GetRecommendation(If(InMethod("if (a) { x = 1; } else { x = 2; if (b) { x = 3; } }")).Else!));
    }

    [Fact]
    public void LiftedBodyKeepsItsBlockWhenItWouldDeclareAVariableTwice()
    {
        // In both cases the lifted body declares y while another y is declared in that scope or a
        // nested block, so the body stays in braces to avoid a clash.
        var simplified = new SimplifyCondition().GetRefactoredRoot(
            If(InMethod("if (a) { x = 1; } else { if (!a) { int y = 1; x = y; } int y = 2; x = y; }"), 1));
        var inverted = new InvertIf().GetRefactoredRoot(
            If(InMethod("if (b) { int y = 2; x = y; return; } if (a) { int y = 1; x = y; }"), 1));

        Assert.Equal("{ if (a) { x = 1; } else { { int y = 1; x = y; } int y = 2; x = y; } }", Body(simplified));
        Assert.Equal("{ if (b) { int y = 2; x = y; return; } if (!(a)) { return; } { int y = 1; x = y; } }", Body(inverted));
    }

    [Fact]
    public void LiftedBodyOfAnIfThatIsAnotherIfsBodyKeepsItsBlock()
    {
        // The inner if is the outer one's unbraced body and tests a again, so it is dropped and
        // its two statements keep their block as the outer body.
        var simplified = new SimplifyCondition().GetRefactoredRoot(If(InMethod("if (a) if (a) { x = 1; x = 2; }"), 1));

        Assert.Equal("{ if (a) { x = 1; x = 2; } }", Body(simplified));
    }

    [Fact]
    public void LiftedBodyLosesItsBlockWhenNoNameClashes()
    {
        // No other y is declared here, so the lifted statements join the else block directly.
        var simplified = new SimplifyCondition().GetRefactoredRoot(
            If(InMethod("if (a) { x = 1; } else { if (!a) { int y = 1; x = y; } x = 2; }"), 1));

        Assert.Equal("{ if (a) { x = 1; } else { int y = 1; x = y; x = 2; } }", Body(simplified));
    }
}
