using CoBrAs.Refactorers;
using System;

namespace CoBrAsExtension.Binding
{
    /// <summary>
    /// A refactoring of a branch in the tool window's tree: its name and recommendation, and the actions that apply and preview it.
    /// </summary>
    public class RefactorerViewModel
    {
        public RefactorerViewModel(string name, ERefactoringRecommendation recommendation, Action apply, Action preview)
        {
            Name = name;
            Recommendation = recommendation;
            Apply = apply;
            Preview = preview;
        }

        public string Name { get; }

        public ERefactoringRecommendation Recommendation { get; }

        public Action Apply { get; }

        public Action Preview { get; }
    }
}
