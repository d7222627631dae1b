/*
 * Builds printable outlines of if/else chains and of method-like members. An IfSummary keeps the
 * ifs inside its body in nestedIfSummaries, the next else-if in elseIf and a final else in
 * onlyElse. ToString(linePrefix) prints the node's own header, then its nested ifs one
 * oneNestingPrefix deeper, then its else branches at the same depth. A whole tree of summaries
 * therefore prints as an indented outline.
 */
namespace CoBrAs
{
    public abstract class BranchingStatementSummary <T> where T : SyntaxNode 
    {
        public List<IfSummary> nestedIfSummaries = new List<IfSummary>();

        public int textActionableOffset;

        public abstract T ActualNode { get; }
        /// <summary>
        /// Each closed generic type has its own copy of this static field, so a value set through
        /// one type argument is not seen through another; every copy starts as two spaces.
        /// </summary>
        public static string oneNestingPrefix = "  ";
        public abstract string ToString(string linePrefix);

        public abstract string ToStringNonrecursive();
        public override string ToString() => ToString("");
    }

    public class IfSummary : BranchingStatementSummary<IfStatementSyntax>
    {

        public override IfStatementSyntax ActualNode { get; }
        public ElseIfSummary? elseIf;
        public ElseSummary? onlyElse;
        public IfSummary(IfStatementSyntax node, int absoluteActionableStart)
        {
            ActualNode = node;
            this.textActionableOffset = absoluteActionableStart;
        }

        public override string ToStringNonrecursive() => $"if({ActualNode.Condition})";

        /// <summary>
        /// With prefix "" an if(a) holding if(b) and followed by an else prints "if(a)\n
        /// if(b)\nelse\n".
        /// </summary>
        public override string ToString(string linePrefix)
        {
            string thisText = linePrefix +ToStringNonrecursive() + "\n";

            foreach (var nestedSummary in nestedIfSummaries)
            {
                thisText += nestedSummary.ToString(linePrefix+oneNestingPrefix);
            }
            // An else-if stays at the caller's prefix and prints the rest of the chain itself;
            // onlyElse is printed here only when elseIf is null.
            if (elseIf != null )
            {
                thisText += elseIf.ToString(linePrefix);
            }
            else if (onlyElse != null )
            {
                thisText += onlyElse.ToString(linePrefix);
            }
            return thisText;
        }
    }

    /// <summary>
    /// Inherits all of IfSummary's recursive printing and changes only the header, so an else-if
    /// prints its own nested ifs and any further else branches.
    /// </summary>
    public class ElseIfSummary : IfSummary
    {
        public ElseIfSummary(IfStatementSyntax node, int absoluteActionableStart) : base(node, absoluteActionableStart)
        {

        }

        public override string ToStringNonrecursive () => $"else if({ActualNode.Condition})";
    }

    public class ElseSummary : BranchingStatementSummary<ElseClauseSyntax>
    {
        public override ElseClauseSyntax ActualNode { get; }
        public ElseSummary(ElseClauseSyntax elseClauseNode, int textActionableOffset)
        {
            ActualNode = elseClauseNode;
            this.textActionableOffset = textActionableOffset;
        }

        public override string ToString(string linePrefix)
        {
            string thisText = linePrefix + "else\n";

            foreach (var nestedSummary in nestedIfSummaries)
            {
                thisText += nestedSummary.ToString(linePrefix + oneNestingPrefix);
            }

            return thisText;
        }

        public override string ToStringNonrecursive() => "else";
    }

    public class MethodLikeSummary
    {
        public SyntaxNode node;
        public int spanStart, spanEnd;

        public string returnType;
        public string name;
        public string parameters;

        public MethodLikeSummary(SyntaxNode methodLike, int absoluteStart, int absoluteActionableEnd, string returnType, string name, string parameters)
        {
            this.node = methodLike;
            this.spanStart = absoluteStart;
            this.spanEnd = absoluteActionableEnd;

            this.returnType = returnType;
            this.name = name;
            this.parameters = parameters;
        }

        public override string ToString()
        {
            // Joins the three stored strings with single spaces and adds no other punctuation.
            return returnType + " " + name + " " + parameters;
        }
    }
}
