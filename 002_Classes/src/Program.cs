/*
 * Command-line entry point that parses a C# file, outlines the method around a given line and
 * offers refactorings for the branch that starts on that line. Main finds the caret position, the
 * enclosing method and the branch. Offer, which is generic over the branch's node type, discovers
 * matching refactorers by reflection. It then either lists each refactorer's recommendation or
 * applies the one named, with optional wrappers.
 */
using CoBrAs.Refactorers;
namespace CoBrAs
{
    class Program
    {
        /// <summary>
        /// Usage: &lt;file.cs&gt; &lt;line&gt; [refactoring [negations] [parentheses] [clarity]].
        /// Prints the outline of the method at the line's first non-blank character and the refactorings of the branch
        /// that starts on that line; given a refactoring's class name, prints the refactored code, wrapped by the settings named after it.
        /// </summary>
        public static void Main(string[] args)
        {
            SyntaxNode root = CSharpSyntaxTree.ParseText(File.ReadAllText(args[0])).GetRoot();
            // args[1] is 1-based while Roslyn's line collection is 0-based, hence the minus one.
            TextLine line = root.SyntaxTree.GetText().Lines[int.Parse(args[1]) - 1];
            // Skipping leading whitespace puts the caret on the line's first token: a line
            // starting at offset 100 with four spaces of indent gives 104.
            int caret = line.Start + line.ToString().TakeWhile(char.IsWhiteSpace).Count();

            MethodLikeSummary summary = Helpers.GetAncestorMethodLikeSummary(root.FindNode(new TextSpan(caret, 0)));
            if (summary == null)
            {
                Console.WriteLine("Click into a method!");
                return;
            }
            Console.WriteLine(summary);
            foreach (var ifSummary in Helpers.GetIfSummaries(summary.node))
            {
                Console.Write(ifSummary.ToString(BranchingStatementSummary<SyntaxNode>.oneNestingPrefix));
            }

            // DescendantNodes walks in document order, so the first if or qualifying else clause
            // whose span starts on the chosen 0-based line wins. An else clause counts only when
            // Helpers.GetElseNotIfOfIf returns non-null for its parent, which in C# syntax is
            // always an IfStatementSyntax.
            SyntaxNode branch = summary.node.DescendantNodes().FirstOrDefault(node =>
                (node is IfStatementSyntax || node is ElseClauseSyntax elseClause && Helpers.GetElseNotIfOfIf((IfStatementSyntax)elseClause.Parent) != null)
                && root.SyntaxTree.GetLineSpan(node.Span).StartLinePosition.Line == line.LineNumber);
            if (branch is IfStatementSyntax ifStatement)
                Offer(ifStatement, args);
            else if (branch is ElseClauseSyntax elseClause)
                Offer(elseClause, args);
            else
                Console.WriteLine($"No branch starts on line {args[1]}.");
        }

        private static void Offer<T>(T branch, string[] args) where T : SyntaxNode
        {
            // The query is lazy: each enumeration reflects again and creates fresh instances, so
            // every type found needs a public parameterless constructor.
            IEnumerable<IRefactorer<T>> refactorers = typeof(IRefactorer<>).Assembly.GetTypes()
                .Where(type => !type.IsAbstract && !type.IsGenericTypeDefinition && typeof(IRefactorer<T>).IsAssignableFrom(type))
                .Select(type => (IRefactorer<T>)Activator.CreateInstance(type));
            if (args.Length < 3)
            {
                foreach (var refactorer in refactorers)
                {
                    Console.WriteLine($"{refactorer.GetType().Name}: {GetRecommendation(refactorer, branch)}");
                }
                return;
            }

            IRefactorer<T> chosen = refactorers.FirstOrDefault(refactorer => refactorer.GetType().Name == args[2]);
            if (chosen == null || GetRecommendation(chosen, branch) is ERefactoringRecommendation.Impossible or ERefactoringRecommendation.NoRecommendation)
            {
                Console.WriteLine($"{args[2]} is not a refactoring of this branch.");
                return;
            }
            // Flags are looked up anywhere in args, but the wrapping order is fixed: negations
            // innermost, clarity outermost.
            if (args.Contains("negations")) chosen = new NegationSimplificationWrapperRefactorer<T>(chosen);
            if (args.Contains("parentheses")) chosen = new ParenthesesSimplificationWrapperRefactorer<T>(chosen);
            if (args.Contains("clarity")) chosen = new ClarityParenthesesWrapperRefactorer<T>(chosen);
            Console.WriteLine(chosen.GetRefactoredRoot(branch).ToFullString());
        }

        private static ERefactoringRecommendation GetRecommendation<T>(IRefactorer<T> refactorer, T branch) where T : SyntaxNode
        {
            // Any exception from a refactorer becomes NoRecommendation, so a failing refactorer
            // neither stops the listing nor can be chosen.
            try
            {
                return refactorer.GetRecommendation(branch);
            }
            catch (Exception)
            {
                return ERefactoringRecommendation.NoRecommendation;
            }
        }
    }
}
