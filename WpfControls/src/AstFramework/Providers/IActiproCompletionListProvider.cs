/*
 * Supplies SyntaxEditor completion items, optionally with their start delimiter; the second
 * overload also receives a Type.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace Ixvatro.Windows.Controls.AstFramework.Providers
{
    public interface IActiproCompletionListProvider
    {
        IEnumerable<CompletionItem> GetCompletionItems(bool includeStartDelimiter);
        IEnumerable<CompletionItem> GetCompletionItems(bool includeStartDelimiter, Type type);
    }
}
