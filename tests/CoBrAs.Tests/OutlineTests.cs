/*
 * Checks that Helpers finds the method around a node and renders its signature and its tree of if,
 * else if and else branches, each nesting level indented two spaces, and that a node outside any
 * method gives no summary.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;
using static CoBrAs.Tests.Code;

namespace CoBrAs.Tests;

public class OutlineTests
{
    [Fact]
    public void MethodAtCaretGivesSignatureAndBranchTree()
    {
        var root = InMethod("if (a) { if (b) { x = 1; } } else if (c) { x = 2; } else { if (!a) { x = 3; } }");

        var summary = Helpers.GetAncestorMethodLikeSummary(If(root, 1).Statement);
        var tree = string.Concat(Helpers.GetIfSummaries(summary.node).Select(s => s.ToString()));

        Assert.Equal("void M (bool a, bool b, bool c, int x)", summary.ToString());
        Assert.Equal("if(a)\n  if(b)\nelse if(c)\nelse\n  if(!a)\n", tree);
    }

    [Fact]
    public void CaretOutsideAnyMethodHasNoSummary()
    {
        var root = InMethod("");

        Assert.Null(Helpers.GetAncestorMethodLikeSummary(root.DescendantNodes().OfType<ClassDeclarationSyntax>().First()));
    }
}
