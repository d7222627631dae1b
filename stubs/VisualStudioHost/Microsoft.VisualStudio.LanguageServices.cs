// Stand-in for the Microsoft.VisualStudio.LanguageServices package, part of the Visual Studio host's API, which
// no registry here serves. VisualStudioWorkspace is the Roslyn workspace that Visual Studio hands out through
// MEF; the extension uses only what Roslyn's Workspace already has. With Visual Studio, the real package replaces this file.
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host;

namespace Microsoft.VisualStudio.LanguageServices
{
    public abstract class VisualStudioWorkspace : Workspace
    {
        protected VisualStudioWorkspace(HostServices hostServices) : base(hostServices, WorkspaceKind.Host)
        {
        }
    }
}
