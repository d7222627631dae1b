using System;
using System.Collections.ObjectModel;

namespace CoBrAsExtension.Binding
{
    /// <summary>
    /// A branch (if, else if or else) in the tool window's tree: its text, its refactorings and its nested branches.
    /// </summary>
    public class BranchingStatementViewModel
    {
        public BranchingStatementViewModel(string text, Action moveCaretToIt)
        {
            Text = text;
            MoveCaretToIt = moveCaretToIt;
        }

        public string Text { get; }

        public Action MoveCaretToIt { get; }

        public ObservableCollection<RefactorerViewModel> RefactorersViewModels { get; } = new ObservableCollection<RefactorerViewModel>();

        public ObservableCollection<BranchingStatementViewModel> NestedBranchesViewModels { get; } = new ObservableCollection<BranchingStatementViewModel>();
    }
}
