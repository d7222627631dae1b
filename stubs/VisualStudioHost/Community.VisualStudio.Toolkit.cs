// Replacement for the Community.VisualStudio.Toolkit package (Community.VisualStudio.Toolkit.17), a thin library over
// the Visual Studio SDK that no registry here serves. It holds only the members the extension calls, and each hands on
// to the SDK: on the main thread, through ServiceProvider.GlobalProvider and the editor adapters. With no Visual Studio
// running, they find no service. With Visual Studio, the real package replaces this file.
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Community.VisualStudio.Toolkit
{
    public static class VS
    {
        public static Windows Windows { get; } = new Windows();

        public static Documents Documents { get; } = new Documents();

        /// <summary>
        /// Without a component model service this stub yields null; the toolkit gets it as a
        /// required service and throws instead.
        /// </summary>
        public static Task<T?> GetMefServiceAsync<T>() where T : class
        {
            var componentModel = Package.GetGlobalService(typeof(SComponentModel)) as IComponentModel;
            return Task.FromResult(componentModel?.GetService<T>());
        }
    }

    public class Windows
    {
        public Task<WindowFrame?> GetCurrentWindowAsync() => GetCurrentFrameAsync(VSConstants.VSSELELEMID.SEID_WindowFrame);

        internal static async Task<WindowFrame?> GetCurrentFrameAsync(VSConstants.VSSELELEMID element)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            object? frame = null;
            (ServiceProvider.GlobalProvider.GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection)?.GetCurrentElementValue((uint)element, out frame);
            return frame is IVsWindowFrame vsWindowFrame ? new WindowFrame(vsWindowFrame) : null;
        }
    }

    public class Documents
    {
        public async Task<bool> IsOpenAsync(string fileName) => await GetOpenFrameAsync(fileName) is not null;

        public async Task<DocumentView?> GetDocumentViewAsync(string fileName)
        {
            IVsWindowFrame? frame = await GetOpenFrameAsync(fileName);
            return frame is null ? null : await new WindowFrame(frame).GetDocumentViewAsync();
        }

        public async Task<DocumentView?> OpenInPreviewTabAsync(string file)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            IVsWindowFrame frame;
            using (new NewDocumentStateScope(__VSNEWDOCUMENTSTATE.NDS_Provisional, VSConstants.NewDocumentStateReason.Navigation))
            {
                VsShellUtilities.OpenDocument(ServiceProvider.GlobalProvider, file, Guid.Empty, out _, out _, out frame);
                frame.Show();
            }
            return await new WindowFrame(frame).GetDocumentViewAsync();
        }

        public async Task<DocumentView?> GetActiveDocumentViewAsync()
        {
            WindowFrame? frame = await Windows.GetCurrentFrameAsync(VSConstants.VSSELELEMID.SEID_DocumentFrame);
            return frame is null ? null : await frame.GetDocumentViewAsync();
        }

        private static async Task<IVsWindowFrame?> GetOpenFrameAsync(string fileName)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            VsShellUtilities.IsDocumentOpen(ServiceProvider.GlobalProvider, fileName, Guid.Empty, out _, out _, out IVsWindowFrame? frame);
            return frame;
        }
    }

    public enum FrameCloseOption
    {
        PromptUser = (int)__FRAMECLOSE.FRAMECLOSE_PromptSave,
    }

    public class WindowFrame
    {
        private readonly IVsWindowFrame frame;

        public WindowFrame(IVsWindowFrame frame)
        {
            this.frame = frame;
        }

        public async Task<DocumentView?> GetDocumentViewAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var vsTextView = VsShellUtilities.GetTextView(frame);
            var editorAdapters = await VS.GetMefServiceAsync<IVsEditorAdaptersFactoryService>();
            IWpfTextView? textView = vsTextView is null ? null : editorAdapters?.GetWpfTextView(vsTextView);
            return textView is null ? null : new DocumentView(this, textView);
        }

        public async Task<bool> CloseFrameAsync(FrameCloseOption option)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            return ErrorHandler.Succeeded(frame.CloseFrame((uint)option));
        }
    }

    public class DocumentView
    {
        public DocumentView(WindowFrame windowFrame, IWpfTextView textView)
        {
            WindowFrame = windowFrame;
            TextView = textView;
            TextBuffer = textView.TextBuffer;
            Document = TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document) ? document : null;
            FilePath = Document?.FilePath;
        }

        public ITextBuffer? TextBuffer { get; }

        public IWpfTextView? TextView { get; }

        public string? FilePath { get; }

        public ITextDocument? Document { get; }

        public WindowFrame? WindowFrame { get; }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// This stub only writes to Trace; the toolkit's Log writes the exception to an output
        /// window pane.
        /// </summary>
        public static void Log(this Exception exception, string? message = null)
        {
            Trace.TraceError(message + Environment.NewLine + exception);
        }
    }
}
