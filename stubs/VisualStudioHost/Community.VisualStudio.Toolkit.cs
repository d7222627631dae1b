// Stand-in for the Community.VisualStudio.Toolkit package (Community.VisualStudio.Toolkit.17), part of the
// Visual Studio host's API, which no registry here serves. It holds only the members the extension calls.
// With no Visual Studio running there is no window, document or MEF service to hand out, and each member
// says so: null, false or a completed task. With Visual Studio, the real package replaces this file.
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Shell;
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

        public static Task<T?> GetMefServiceAsync<T>() where T : class
        {
            var componentModel = Package.GetGlobalService(typeof(SComponentModel)) as IComponentModel;
            return Task.FromResult(componentModel?.GetService<T>());
        }
    }

    public class Windows
    {
        public Task<WindowFrame?> GetCurrentWindowAsync() => Task.FromResult<WindowFrame?>(null);
    }

    public class Documents
    {
        public Task<bool> IsOpenAsync(string fileName) => Task.FromResult(false);

        public Task<DocumentView?> GetDocumentViewAsync(string fileName) => Task.FromResult<DocumentView?>(null);

        public Task<DocumentView?> OpenInPreviewTabAsync(string file) => Task.FromResult<DocumentView?>(null);

        public Task<DocumentView?> GetActiveDocumentViewAsync() => Task.FromResult<DocumentView?>(null);
    }

    public enum FrameCloseOption
    {
        PromptUser,
    }

    public class WindowFrame
    {
        public Task<DocumentView?> GetDocumentViewAsync() => Task.FromResult<DocumentView?>(null);

        public Task<bool> CloseFrameAsync(FrameCloseOption option) => Task.FromResult(false);
    }

    public class DocumentView
    {
        public ITextBuffer? TextBuffer { get; }

        public IWpfTextView? TextView { get; }

        public string? FilePath { get; }

        public ITextDocument? Document { get; }

        public WindowFrame? WindowFrame { get; }
    }

    public static class ExceptionExtensions
    {
        public static void Log(this Exception exception, string? message = null)
        {
            Trace.TraceError(message + Environment.NewLine + exception);
        }
    }
}
