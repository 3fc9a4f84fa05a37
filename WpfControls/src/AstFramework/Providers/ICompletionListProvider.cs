using System;
using System.Collections.Generic;
using Ixvatro.Utility.Intellisense;

namespace Ixvatro.Windows.Controls.AstFramework.Providers
{
    /// <summary>
    /// CompletionItem here is the Ixvatro.Utility.Intellisense type, not SyntaxEditor's.
    /// </summary>
    public interface ICompletionListProvider
    {
        IEnumerable<CompletionItem> GetCompletionItems(bool includeStartDelimiter);
        IEnumerable<CompletionItem> GetCompletionItems(bool includeStartDelimiter, Type type);
    }
}
