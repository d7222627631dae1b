using CoBrAsExtension.Binding;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CoBrAsExtension.ToolWindow
{
    /// <summary>
    /// The tool window's view: a click on a branch moves the caret to it, a click on a refactoring applies it,
    /// and the mouse entering a refactoring previews it.
    /// </summary>
    public partial class CoBrAsToolWindowControl : UserControl
    {
        public CoBrAsToolWindowControl()
        {
            InitializeComponent();
        }

        private void Branch_Click(object sender, RoutedEventArgs e)
        {
            ((BranchingStatementViewModel)((FrameworkElement)sender).DataContext).MoveCaretToIt();
        }

        private void Refactorer_Click(object sender, RoutedEventArgs e)
        {
            ((RefactorerViewModel)((FrameworkElement)sender).DataContext).Apply();
        }

        private void Refactorer_MouseEnter(object sender, MouseEventArgs e)
        {
            ((RefactorerViewModel)((FrameworkElement)sender).DataContext).Preview();
        }
    }
}
