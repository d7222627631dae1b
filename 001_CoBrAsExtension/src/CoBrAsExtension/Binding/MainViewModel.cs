using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CoBrAsExtension.Binding
{
    /// <summary>
    /// What the tool window shows: the signature and branch tree of the method at the caret, and the settings.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private bool preview;
        private string methodSignature = "Click into a method!";
        private bool autoSimplifyNegations;
        private bool autoSimplifyParentheses;
        private bool clarityParentheses;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Preview { get => preview; set => Set(ref preview, value); }

        public string MethodSignature { get => methodSignature; set => Set(ref methodSignature, value); }

        public ObservableCollection<BranchingStatementViewModel> Items { get; } = new ObservableCollection<BranchingStatementViewModel>();

        public bool AutoSimplifyNegations { get => autoSimplifyNegations; set => Set(ref autoSimplifyNegations, value); }

        public bool AutoSimplifyParentheses { get => autoSimplifyParentheses; set => Set(ref autoSimplifyParentheses, value); }

        public bool ClarityParentheses { get => clarityParentheses; set => Set(ref clarityParentheses, value); }

        /// <summary>
        /// Clears the method's signature and branch tree, keeping the settings.
        /// </summary>
        public void ClearNonSettings()
        {
            MethodSignature = "";
            Items.Clear();
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
