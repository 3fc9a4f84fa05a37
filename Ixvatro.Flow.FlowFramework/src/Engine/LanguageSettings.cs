using System;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Settings of the language being parsed: its default XML namespace and root item type.
    /// </summary>
    public class LanguageSettings
    {
        public string DefaultXmlNamespace { get; private set; }

        public Type RootItemType { get; private set; }

        public bool ForceDisableIncrementalChangeTracking { get; set; }

        public bool AddToHeadOfCollectionByDefault { get; set; }

        public LanguageSettings(string defaultXmlNamespace, Type rootItemType)
        {
            DefaultXmlNamespace = defaultXmlNamespace;
            RootItemType = rootItemType;
        }
    }
}
