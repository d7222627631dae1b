/*
 * Tests wrapper refactorers, each of which decorates a base refactorer and tidies what it
 * produces. Each test builds a root from a snippet, runs GetRefactoredRoot on its if statement,
 * then asks the same refactorer for highlights pairing old and new code. Assertions compare the
 * rewritten body text and the text marked with one highlight kind.
 */
using CoBrAs.Refactorers;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;
using static CoBrAs.Refactorers.EHighlight;
using static CoBrAs.Tests.Code;

namespace CoBrAs.Tests;

public class WrapperTests
{
    [Fact]
    public void NegationSimplificationPropagatesTheAddedNegation()
    {
        var root = InMethod("if (!a) { x = 1; }");
        var refactorer = new NegationSimplificationWrapperRefactorer<IfStatementSyntax>(new InvertIf());

        var refactored = refactorer.GetRefactoredRoot(If(root));
        // Only the highlights on the refactored tree are checked; the first element of the pair is
        // discarded.
        var (_, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        // The result keeps the parentheses around a, so removing them is left to the parentheses
        // wrapper.
        Assert.Equal("{ if ((a)) { return; } x = 1; }", Body(refactored));
        Assert.Equal(["(a)"], Marked(refactored, @new, pairedA));
    }

    [Fact]
    public void ParenthesesSimplificationRemovesThePairsThatPropagatingAdded()
    {
        var root = InMethod("if (!(a && !b)) { x = 1; }");
        var refactorer = new ParenthesesSimplificationWrapperRefactorer<IfStatementSyntax>(new PropagateNegations());

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (_, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        // Pushing the negation into a && !b gives !a || b, with no enclosing pair left.
        Assert.Equal("{ if (!a || b) { x = 1; } }", Body(refactored));
        Assert.Equal(["!a || b"], Marked(refactored, @new, lightBackground));
    }

    [Fact]
    public void ClarityParenthesesEncloseAnAndInsideAnOr()
    {
        var root = InMethod("if (a && b || c) { if (b) { x = 1; } }");
        var refactorer = new ClarityParenthesesWrapperRefactorer<IfStatementSyntax>(new FlattenIf());

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (_, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        // The nested if is merged into the outer condition, and a && b gets parentheses inside the
        // ||.
        Assert.Equal("{ if (((a && b) || c) && (b)) { x = 1; } }", Body(refactored));
        Assert.Equal(["(a && b) || c"], Marked(refactored, @new, pairedA));
    }

    [Fact]
    public void AllThreeWrappersNestInTheToolWindowsOrder()
    {
        var root = InMethod("if ((!a || !b) && c) { x = 1; }");
        // Each wrapper decorates the previous one, so the clarity wrapper ends up outermost.
        // Inverting (!a || !b) && c gives (a && b) || !c.
        IRefactorer<IfStatementSyntax> refactorer = new InvertIf();
        refactorer = new NegationSimplificationWrapperRefactorer<IfStatementSyntax>(refactorer);
        refactorer = new ParenthesesSimplificationWrapperRefactorer<IfStatementSyntax>(refactorer);
        refactorer = new ClarityParenthesesWrapperRefactorer<IfStatementSyntax>(refactorer);

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (_, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal("{ if ((a && b) || !c) { return; } x = 1; }", Body(refactored));
        Assert.Equal(["(a && b) || !c"], Marked(refactored, @new, pairedA));
    }
}
