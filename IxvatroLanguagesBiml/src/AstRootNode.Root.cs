/*
 * Gives the Biml root node its framework-facing side. The constructor calls InitializeRoot to
 * create the symbol table. Parse and Serialize are the entry points for reading and writing the
 * document. Framework items are mapped to root collections by their runtime type. A private list
 * of name, collection and item-type triples drives adding, removing and naming items. The static
 * type check keeps its own list of the same eleven item types. Friendly type names resolve through
 * one static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// The Biml document root: the element &lt;Biml&gt; and its root collections. It owns the
    /// symbol table that every reference in the document binds against.
    /// </summary>
    public partial class AstRootNode : IRootItem, ISymbolTableProvider
    {
        /// <summary>
        /// Static, so every AstRootNode shares it. GetFriendlyTypeNames hands out this same
        /// dictionary, so entries added through it change what ResolveFriendlyTypeName returns.
        /// </summary>
        private static Dictionary<string, string> _friendlyTypeNameMapping = new Dictionary<string, string>();

        /// <summary>
        /// Set by InitializeRoot, which the constructor calls before creating any root collection.
        /// </summary>
        public SymbolTable SymbolTable { get; private set; }

        public VulcanCollection<IFrameworkItem> Items
        {
            // Each read calls DefinedAstNodes. That lists the base node's items first, then the
            // items of all fifteen collections in their fixed order.
            get { return DefinedAstNodes(); }
        }

        public IBuildSettings BuildSettings { get; set; }

        partial void InitializeRoot()
        {
            SymbolTable = new SymbolTable(this);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void Parse(ParserContext context)
        {
            // The comparison is by reference, not Equals. A context aimed at any other item, even
            // an equal one, returns without parsing and without an error.
            if (!Object.ReferenceEquals(context.FrameworkItem, this))
            {
                return;
            }

            ParseInto(context);
        }

        /// <summary>
        /// The whole document, with the Biml namespace declared on the root element.
        /// </summary>
        public string Serialize()
        {
            return GetBiml();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Type TierFilteredRootItemType
        {
            get { return typeof(TierFilteredAstRootNode); }
        }

        /// <summary>
        /// Only eleven of the fifteen collections appear here; Dimensions, Facts, MetadataModels
        /// and TabularModels are absent. So AddRootNode, RemoveRootNode and GetRootCollectionName
        /// never reach items of those types. Order matters, because every lookup takes the first
        /// triple whose item type fits.
        /// </summary>
        private IEnumerable<Tuple<string, System.Collections.IList, Type>> RootCollections
        {
            get
            {
                yield return Tuple.Create("Connections", (System.Collections.IList)Connections, typeof(AstConnectionBaseNode));
                yield return Tuple.Create("Databases", (System.Collections.IList)Databases, typeof(AstDatabaseNode));
                yield return Tuple.Create("Schemas", (System.Collections.IList)Schemas, typeof(AstSchemaNode));
                yield return Tuple.Create("Tables", (System.Collections.IList)Tables, typeof(AstTableNode));
                yield return Tuple.Create("FileFormats", (System.Collections.IList)FileFormats, typeof(AstFileFormatBaseNode));
                yield return Tuple.Create("Packages", (System.Collections.IList)Packages, typeof(AstPackageNode));
                yield return Tuple.Create("Projects", (System.Collections.IList)Projects, typeof(AstProjectBaseNode));
                yield return Tuple.Create("ScriptProjects", (System.Collections.IList)ScriptProjects, typeof(AstScriptProjectNode));
                yield return Tuple.Create("Cubes", (System.Collections.IList)Cubes, typeof(AstCubeNode));
                yield return Tuple.Create("Principals", (System.Collections.IList)Principals, typeof(AstPrincipalNode));
                yield return Tuple.Create("DataFactories", (System.Collections.IList)DataFactories, typeof(AstAdfDataFactoryNode));
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public void AddRootNode(IFrameworkItem frameworkItem)
        {
            // Items that belong to no root collection are ignored without any error.
            var collection = RootCollections.FirstOrDefault(c => frameworkItem != null && c.Item3.IsInstanceOfType(frameworkItem));
            if (collection != null)
            {
                collection.Item2.Add(frameworkItem);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool RemoveRootNode(IFrameworkItem frameworkItem)
        {
            // Returns false and changes nothing in three cases: a null item, an item type that no
            // listed collection accepts, or an item its collection does not contain.
            var collection = RootCollections.FirstOrDefault(c => frameworkItem != null && c.Item3.IsInstanceOfType(frameworkItem));
            if (collection == null || !collection.Item2.Contains(frameworkItem))
            {
                return false;
            }

            collection.Item2.Remove(frameworkItem);
            return true;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollection(object collection)
        {
            // Both sides are typed object, so == compares references. Only the live collection
            // instances match.
            return RootCollections.Any(c => c.Item2 == collection);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static bool IsRootCollectionObjectType(Type type)
        {
            // Tests assignability, so subtypes match too. For example, AstOleDbConnectionNode
            // passes through AstConnectionBaseNode. This list repeats the item types of
            // RootCollections, so adding a root collection means changing both.
            return new[] { typeof(AstConnectionBaseNode), typeof(AstDatabaseNode), typeof(AstSchemaNode), typeof(AstTableNode), typeof(AstFileFormatBaseNode), typeof(AstPackageNode), typeof(AstProjectBaseNode), typeof(AstScriptProjectNode), typeof(AstCubeNode), typeof(AstPrincipalNode), typeof(AstAdfDataFactoryNode) }.Any(t => t.IsAssignableFrom(type));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
        {
            return GetRootCollectionName(frameworkItem) != null;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(IFrameworkItem frameworkItem)
        {
            // Matches on runtime type. An AstOleDbConnectionNode therefore gives "Connections",
            // and a null item gives null.
            var collection = RootCollections.FirstOrDefault(c => frameworkItem != null && c.Item3.IsInstanceOfType(frameworkItem));
            return collection == null ? null : collection.Item1;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string GetRootCollectionName(Type type)
        {
            // Only the collection's own item type matches here, not its subtypes.
            var collection = RootCollections.FirstOrDefault(c => c.Item3 == type);
            // typeof(AstConnectionBaseNode) gives "Connections", while
            // typeof(AstOleDbConnectionNode) gives null.
            return collection == null ? null : collection.Item1;
        }

        /// <summary>
        /// The node type an element of a root collection parses into, or null for an unknown
        /// collection or element name.
        /// </summary>
        public Type GetRootItemType(string collectionName, string elementName)
        {
            // Collection names compare case-sensitively. "Dimensions" returns null here because
            // RootCollections does not list it.
            var collection = RootCollections.FirstOrDefault(c => c.Item1 == collectionName);
            if (collection == null)
            {
                return null;
            }

            // On every call, reflects over all types in this assembly. It keeps concrete subtypes
            // of the collection's item type that have a public constructor taking one
            // IFrameworkItem. It builds a throwaway instance of each with a null parent and
            // returns the first whose schema element name equals elementName. Candidates are tried
            // in GetTypes order, which is not a defined order.
            return typeof(AstRootNode).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && collection.Item3.IsAssignableFrom(t) && t.GetConstructor(new[] { typeof(IFrameworkItem) }) != null)
                .FirstOrDefault(t => ((AstNode)Activator.CreateInstance(t, new object[] { null })).GetSchemaLocalName() == elementName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string RootItemXsdName
        {
            // The same name GetSchemaLocalName returns for the root element.
            get { return "Biml"; }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static string ResolveFriendlyTypeName(string friendlyTypeName)
        {
            string resolvedFriendlyTypeName;

            // A name with no entry passes through unchanged. A null name makes TryGetValue throw
            // ArgumentNullException.
            if (_friendlyTypeNameMapping.TryGetValue(friendlyTypeName, out resolvedFriendlyTypeName))
            {
                return resolvedFriendlyTypeName;
            }

            return friendlyTypeName;
        }

        public static Dictionary<string, string> GetFriendlyTypeNames()
        {
            return _friendlyTypeNameMapping;
        }

        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // The explicit interface member forwards to the class's own
            // ForceNotifyPropertyChanged.
            ForceNotifyPropertyChanged(propertyName);
        }
    }
}
