/*
 * Test helpers that parse a snippet into the body of a method whose parameters a, b, c and x it
 * may use, pick out its if statements, and turn results back into text. The refactored body is
 * read with its white space folded, and highlight spans are cut from the full text of the root
 * they are given.
 */
using System.Text.RegularExpressions;
using CoBrAs.Refactorers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace CoBrAs.Tests;

/// <summary>Parses test sources and reads refactorings' results back as text.</summary>
static class Code
{
    public static SyntaxNode InMethod(string body) =>
        CSharpSyntaxTree.ParseText("class C { void M(bool a, bool b, bool c, int x) { " + body + " } }").GetRoot();

    /// <summary>
    /// Nested ifs count in document order, so in if (a) { if (b) ... } index 1 is the inner one.
    /// </summary>
    public static IfStatementSyntax If(SyntaxNode root, int index = 0) =>
        root.DescendantNodes().OfType<IfStatementSyntax>().ElementAt(index);

    /// <summary>The body of the first method, its white space folded.</summary>
    public static string Body(SyntaxNode root) =>
        Regex.Replace(root.DescendantNodes().OfType<BaseMethodDeclarationSyntax>().First().Body!.ToString(), @"\s+", " ");

    /// <summary>
    /// Spans must belong to the root passed: old highlights go with the parsed root, new ones with
    /// the refactored root.
    /// </summary>
    public static string[] Marked(SyntaxNode root, IEnumerable<(TextSpan, EHighlight)> highlights, EHighlight highlight) =>
        highlights.Where(h => h.Item2 == highlight).Select(h => root.ToFullString().Substring(h.Item1.Start, h.Item1.Length)).ToArray();
}
