/*
 * Finds, creates and caches a tuple provider for each dataflow item. On a cache miss, the indexer
 * builds a mapping key from the item's runtime type and looks up the plugin type registered for
 * that key. It then invokes that type's constructor with the item.
 */
namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
	using Ixvatro.Utility.Plugin;

    #endregion

    /// <summary>
	/// Looks up and caches the tuple provider registered for each dataflow item.
	/// </summary>
    public class TupleProviderManager
	{
        private readonly PluginLoader<TupleProvider, TupleProviderMappingAttribute> _pluginLoader;
        /// <summary>
        /// Holds one provider per item key; entries are never removed.
        /// </summary>
        private readonly Dictionary<IDataflowItem, TupleProvider> _tupleProviders;

        public TupleProviderManager()
		{
			_tupleProviders = new Dictionary<IDataflowItem, TupleProvider>();
			_pluginLoader = new PluginLoader<TupleProvider, TupleProviderMappingAttribute>();
		    _pluginLoader.LoadPlugins();
        }

	    public TupleProvider this[IDataflowItem dataflowAstNode]
	    {
	        get
	        {
	            if (!_tupleProviders.ContainsKey(dataflowAstNode))
	            {
	                LoadDataflowAstNodeTupleProvider(dataflowAstNode);
	            }

	            // If no plugin is mapped, or no suitable constructor exists, nothing is cached and
	            // this dictionary read throws KeyNotFoundException.
	            return _tupleProviders[dataflowAstNode];
	        }
	    }

	    private void LoadDataflowAstNodeTupleProvider(IDataflowItem dataflowAstNode)
		{
            // Key equality compares only the mapped type, so a plugin matches the item's exact
            // runtime type, not its base types or interfaces.
            var key = new TupleProviderMappingAttribute(dataflowAstNode.GetType());
            if (_pluginLoader.PluginTypesByAttribute.ContainsKey(key))
            {
                var tupleProvider = RunTupleProviderConstructor(_pluginLoader.PluginTypesByAttribute[key], dataflowAstNode);
                if (tupleProvider != null)
                {
                    _tupleProviders.Add(dataflowAstNode, tupleProvider);
                }
            }
        }

        private static TupleProvider RunTupleProviderConstructor(Type type, IDataflowItem dataflowAstNode)
        {
            object value = null;
            if (type != null)
            {
                // Looks for a public one-argument constructor matching the item's runtime type.
                var pipelineTypeConstructor = type.GetConstructor(new[] { dataflowAstNode.GetType() });
                if (pipelineTypeConstructor != null)
                {
                    value = pipelineTypeConstructor.Invoke(new object[] {dataflowAstNode});
                }
            }

            return value as TupleProvider;
        }
	}
}
