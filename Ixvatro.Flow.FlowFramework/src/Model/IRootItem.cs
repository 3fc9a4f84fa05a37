using System;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// The root of a framework language's tree: it owns the top-level collections and the symbol
    /// table that references bind against.
    /// </summary>
    public interface IRootItem : ISymbolTableProvider
    {
        VulcanCollection<IFrameworkItem> Items { get; }

        IBuildSettings BuildSettings { get; set; }

        string RootItemXsdName { get; }

        Type TierFilteredRootItemType { get; }

        void Parse(ParserContext context);

        void AddRootNode(IFrameworkItem frameworkItem);

        bool RemoveRootNode(IFrameworkItem frameworkItem);

        bool IsRootCollection(object collection);

        bool IsRootCollectionObject(IFrameworkItem frameworkItem);

        string GetRootCollectionName(IFrameworkItem frameworkItem);

        string GetRootCollectionName(Type type);

        Type GetRootItemType(string collectionName, string elementName);
    }
}
