/*
 * Checks SimplifyParentheses on conditions with removable and with required pairs. The first test
 * also replays the deleted highlights on the source text to confirm they mark exactly the removed
 * parentheses.
 */
using CoBrAs.Refactorers;
using Xunit;
using static CoBrAs.Refactorers.EHighlight;
using static CoBrAs.Refactorers.ERefactoringRecommendation;
using static CoBrAs.Tests.Code;

namespace CoBrAs.Tests;

public class SimplifyParenthesesTests
{
    [Fact]
    public void SimplifyParenthesesRemovesThePairsThatPrecedenceMakesUnnecessary()
    {
        // ((a)) holds two removable pairs and (b == c) one, because == binds tighter than &&.
        var root = InMethod("if (((a)) && (b == c)) { x = 1; }");
        var refactorer = new SimplifyParentheses();

        var refactored = refactorer.GetRefactoredRoot(If(root));
        var (old, @new) = refactorer.GetPairedHighlights(If(root), refactored);

        Assert.Equal(Sidegrade, refactorer.GetRecommendation(If(root)));
        Assert.Equal("{ if (a && b == c) { x = 1; } }", Body(refactored));
        var text = root.ToFullString();
        // Removing from the last span backwards keeps the earlier spans' offsets valid.
        foreach (var (span, _) in old.Where(h => h.Item2 == deleted).OrderByDescending(h => h.Item1.Start))
            text = text.Remove(span.Start, span.Length);
        Assert.Contains("if (a && b == c)", text);
        Assert.Equal(["a && b == c"], Marked(refactored, @new, lightBackground));
    }

    [Fact]
    public void SimplifyParenthesesKeepsTheNeededPairs()
    {
        var refactorer = new SimplifyParentheses();
        // !(a && b) and (a || b) && c need every pair, so nothing is offered; in the mixed case
        // only the pair around c goes.
        var needed = InMethod("if (!(a && b)) { x = 1; } if ((a || b) && c) { x = 2; }");
        var mixed = InMethod("if ((a || b) && (c)) { x = 1; }");

        Assert.Equal(Impossible, refactorer.GetRecommendation(If(needed, 0)));
        Assert.Equal(Impossible, refactorer.GetRecommendation(If(needed, 1)));
        Assert.Equal("{ if ((a || b) && c) { x = 1; } }", Body(refactorer.GetRefactoredRoot(If(mixed))));
    }
}
