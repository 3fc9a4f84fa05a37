/*
 * Presents a Configuration root item through a tier filter: most members forward straight to the
 * wrapped configuration, while the symbol table and settings are exposed as tier-filtered views
 * built on first access. A single Tier value is shared by those views, and changing it pushes the
 * new value into any view already created. GetBimlFragment writes the filtered settings as markup,
 * so its output depends on the current tier.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Validation;

namespace Ixvatro.Flow.FlowFramework.Settings
{
    #region Filtered
    public class TierFilteredConfiguration : System.MarshalByRefObject, ITierFilteredRootItem
    {
        /// <summary>
        /// Set through an 'as' cast, so it is null when the root item passed in is not a
        /// Configuration, and the forwarding members then have no object to call.
        /// </summary>
        private Configuration _configuration;
        private int _tier;
        private Utility.TierFilteredSymbolTable _symbolTable;
        private Utility.TierFilteredVulcanCollection<SettingBase> _settings;

        public TierFilteredConfiguration(IRootItem rootItem)
        {
            InitializeAstNode(rootItem);
        }


        private void InitializeAstNode(IRootItem rootItem)
        {
            _configuration = rootItem as Configuration;
        }

        public IRootItem RootItem { get => _configuration; }

        /// <summary>
        /// Maps variable names to lists of variables of that name
        /// </summary>
        public Utility.TierFilteredSymbolTable SymbolTable { get => _symbolTable ?? (_symbolTable = new Utility.TierFilteredSymbolTable(_configuration.SymbolTable) { Tier = this.Tier }); }

        /// <summary>
        /// Defaults to 0; the setter acts only on a real change and then updates whichever lazily
        /// built views exist, while views built later take the current value when they are created.
        /// </summary>
        public int Tier
        {
            get => _tier;
            set
            {
                if (_tier != value)
                {
                    _tier = value;

                    if (_symbolTable != null) _symbolTable.Tier = _tier;
                    if (_settings != null) _settings.Tier = _tier;
                }
            }
        }

        /// <summary>
        /// The collection of all plugins and frameworks and their settings.
        /// </summary>
        public Utility.TierFilteredVulcanCollection<SettingBase> Settings { get => _settings ?? (_settings = new Utility.TierFilteredVulcanCollection<SettingBase>(_configuration.Settings) { Tier = this.Tier }); }

        public Dictionary<string, object> ObjectTag { get => _configuration.ObjectTag; }

        /// <summary>
        /// Builds a new filtered view on every call and keeps no reference to it, so a later Tier
        /// change does not reach views already handed out.
        /// </summary>
        public Utility.TierFilteredVulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            return new Utility.TierFilteredVulcanCollection<IFrameworkItem>(_configuration.DefinedAstNodes()) { Tier = this.Tier };
        }

        #region Metadata factory methods
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string GetSchemaLocalName()
        {
            return _configuration.GetSchemaLocalName();
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return _configuration.BindingScopeBoundaries();
        }

        public bool IsRootCollection(object collection)
        {
            return _configuration.IsRootCollection(collection);
        }

        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            return _configuration.IsRootCollectionObject(frameworkItem);
        }

        public string GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            return _configuration.GetRootCollectionName(frameworkItem);
        }

        public string GetRootCollectionName(System.Type type)
        {
            return _configuration.GetRootCollectionName(type);
        }

        public System.Type GetRootItemType(string collectionName, string elementName)
        {
            return _configuration.GetRootItemType(collectionName, elementName);
        }

        public string RootItemXsdName { get => _configuration.RootItemXsdName; }

        /// <summary>
        /// Static, so it needs no wrapped instance and simply defers to the Configuration type.
        /// </summary>
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
            return Configuration.ResolveFriendlyTypeName(friendlyTypeName);
        }

        #endregion

        #region IAstNode Interface Members
        /// <summary>
        /// Writes the opening tag at the given indent; with one or more filtered settings it adds a
        /// Settings element whose children are indented one level deeper, otherwise it closes the
        /// tag as self-closing. For example, with no settings at the current tier and a local name
        /// of X, the output is &lt;X /&gt; on one line.
        /// </summary>
        public void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string rootItemName = GetSchemaLocalName();
            builder.Append(indentCount, @"<{0}", rootItemName);
            if (includeDefaultNamespace) builder.Append(@" xmlns=""http://schemas.ixvatro.com/Settings.xsd""");
        
            // Reading Settings here builds the filtered view if it does not yet exist, so the
            // count already reflects the current tier.
            if (this.Settings.Count > 0)
            {
                builder.AppendLine(@">");
        
                if (this.Settings.Count > 0)
                {
                    builder.AppendLine(indentCount, @"<Settings>");
                    foreach (SettingBase item in this.Settings)
                    {
                        item.GetBimlFragment(builder, indentCount + 1, false);
                    }
                    builder.AppendLine(indentCount, @"</Settings>");
                }

                builder.AppendLine(indentCount, @"</{0}>", rootItemName);
            }
            else
            {
                builder.AppendLine(@" />");
            }
        }

        #endregion
    }
    #endregion
}
