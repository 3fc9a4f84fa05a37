/*
 * Contract that gives the syntax editor's IntelliPrompt everything it needs for one language. This
 * covers the root item and its type, the language assembly, a dynamic object manager, default
 * references and imports, and the bundle and Biml files. It also supplies two factories and a hook
 * called for each completion session.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Windows.Controls.AstFramework.Providers;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public interface IIntellipromptEnhancer
    {
        IRootItem RootItem { get; }

        Type RootItemType { get; }

        Assembly LanguageAssembly { get; }

        DynamicObjectManager DynamicObjectManager { get; }

        /// <summary>
        /// Called with a parse path queue, a start-tag flag and a symbol table to build a
        /// completion provider.
        /// </summary>
        ActiproCompletionListProviderFactoryDelegate ActiproCompletionListProviderFactoryDelegate { get; }

        /// <summary>
        /// Maps an input string to reflection info as an ICustomAttributeProvider.
        /// </summary>
        GetReflectionInfoFromXmlParsePathDelegate GetReflectionInfoFromXmlParsePathDelegate { get; }

        IEnumerable<string> DefaultAssemblyReferences { get; }

        IEnumerable<string> DefaultImports { get; }

        void ProcessCompletionSession(CompletionSession completionSession);

        IDocumentHandlingProvider DocumentHandlingProvider { get; }

        IEnumerable<BundleFile> BundleFiles { get; }

        IEnumerable<BimlFile> BimlFiles { get; }
    }
}
