using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine.Binding;

namespace Ixvatro.Windows.Controls.AstFramework.Providers
{
    /// <summary>
    /// Same parameters as the Actipro factory, but it returns a provider of
    /// Ixvatro.Utility.Intellisense completion items.
    /// </summary>
    public delegate ICompletionListProvider CompletionListProviderFactoryDelegate(Queue<string> parsePathQueue, bool isStartTagName, SymbolTable symbolTable);
}
