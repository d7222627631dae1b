/*
 * Builds the extension's objects as a chain: a highlighter feeds a previewer, the previewer feeds
 * an updater of the shared MainViewModel, and a checker and a listener sit on top. The listener is
 * then started on workspace and caret changes, and activating any window restarts caret listening.
 * The tool window is shown last. This package acts as its own async tool window factory, so the
 * window's constructor receives the package and reads MainViewModel and Listener, which must both
 * be set first.
 */
using CoBrAsExtension.Binding;
using CoBrAsExtension.Higlighting;
using CoBrAsExtension.Other;
using CoBrAsExtension.ToolWindow;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace CoBrAsExtension
{
    /// <summary>
    /// The package that Visual Studio loads once a solution is open: it creates the extension's parts,
    /// sets them listening and shows the tool window.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(PackageGuidString)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideToolWindow(typeof(CoBrAsToolWindow))]
    public sealed class CoBrAsPackage : AsyncPackage
    {
        public const string PackageGuidString = "1f194e27-340e-4eb2-abd5-93afa1f9b1c1";

        // Kept referenced, or the handlers of its events are collected.
        private WindowEvents windowEvents;

        public MainViewModel MainViewModel { get; private set; }

        public Listener Listener { get; private set; }

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // The DTE events object below is used from the main thread.
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            var highlighter = new Highlighter();
            var previewer = new Previewer(highlighter);
            MainViewModel = new MainViewModel();
            // The updater writes to the same view model that the tool window binds to.
            var updater = new MainViewModelUpdater(MainViewModel, previewer);
            var checker = new RoslynFinderChecker(updater);
            Listener = new Listener(checker, updater);

            await Listener.ListenForWorkspaceChangesAsync();
            await Listener.ListenForCaretChangesAsync();

            var dte = (DTE2)await GetServiceAsync(typeof(DTE));
            windowEvents = dte.Events.WindowEvents;
            // The returned task is discarded, so the handler does not wait for listening to start.
            windowEvents.WindowActivated += (gotFocus, lostFocus) => _ = Listener.ListenForCaretChangesAsync();

            await ShowToolWindowAsync(typeof(CoBrAsToolWindow), 0, true, cancellationToken);
        }

        public override IVsAsyncToolWindowFactory GetAsyncToolWindowFactory(Guid toolWindowType)
        {
            // Returning the package as factory routes this window through
            // InitializeToolWindowAsync, and other windows get null.
            return toolWindowType == typeof(CoBrAsToolWindow).GUID ? this : null;
        }

        /// <summary>
        /// Hands this package to the tool window's constructor.
        /// </summary>
        protected override Task<object> InitializeToolWindowAsync(Type toolWindowType, int id, CancellationToken cancellationToken)
        {
            return Task.FromResult<object>(this);
        }
    }
}
