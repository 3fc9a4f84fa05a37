/*
 * Factory signature that builds an IActiproCompletionListProvider from a parse path queue, a
 * start-tag flag and a symbol table.
 */
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine.Binding;

namespace Ixvatro.Windows.Controls.AstFramework.Providers
{
    public delegate IActiproCompletionListProvider ActiproCompletionListProviderFactoryDelegate(Queue<string> parsePathQueue, bool isStartTagName, SymbolTable symbolTable);
}
