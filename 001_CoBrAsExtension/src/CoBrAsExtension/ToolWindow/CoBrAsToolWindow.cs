using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using System.Windows.Data;

namespace CoBrAsExtension.ToolWindow
{
    /// <summary>
    /// The tool window: it shows the package's view model, and the listener listens only while it is shown.
    /// </summary>
    [Guid("dc895a13-cc27-4ffd-ab4a-0560480c6347")]
    public class CoBrAsToolWindow : ToolWindowPane
    {
        public CoBrAsToolWindow(CoBrAsPackage package) : base(null)
        {
            Caption = "CoBrAs";

            // The tree is cleared from the workspace's threads too.
            BindingOperations.EnableCollectionSynchronization(package.MainViewModel.Items, package.MainViewModel.Items);

            var view = new CoBrAsToolWindowControl { DataContext = package.MainViewModel };
            view.IsVisibleChanged += (sender, e) => package.Listener.listen = (bool)e.NewValue;
            Content = view;
        }
    }
}
