/*
 * Maps types to emitter delegates built from methods that carry
 * TypeToDocumentationEmitterAttribute. The methods are collected once, at construction, from a
 * base assembly and the plugin assemblies. Only attributes whose instance name equals this
 * dispatcher's InstanceName count. GetDelegate tries an exact type match first, then any
 * registered base type or interface.
 */
using System;
using System.Collections.Generic;
using static Ixvatro.Flow.FlowFramework.Engine.Utility;
using System.Reflection;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public class TypeToDocumentationMethodDispatcher<TDelegateType>
    {
        public IDictionary<Type, TDelegateType> MethodMappingDictionary { get; private set; }
        public string InstanceName { get; private set; }

        public TypeToDocumentationMethodDispatcher(Assembly baseAssembly)
            : this(baseAssembly, string.Empty)
        {
        }

        public TypeToDocumentationMethodDispatcher(Assembly baseAssembly, string instanceName)
        {
            this.InstanceName = instanceName ?? string.Empty;

            this.MethodMappingDictionary = this.InitializeMethodDispatcher(baseAssembly);
        }

        private Dictionary<Type, TDelegateType> InitializeMethodDispatcher(Assembly baseAssembly)
        {
            var methodMappings = new Dictionary<Type, TDelegateType>();

            // The base assembly is scanned before the plugins, and only the first mapping for each
            // type is kept. A base-assembly emitter therefore wins over a plugin emitter for the
            // same type.
            var assemblies = new List<Assembly>() {baseAssembly};
            assemblies.AddRange(ModelPluginLoader.PluginAssemblies);

            foreach (var assembly in assemblies)
            {
                foreach (var classType in assembly.GetTypes())
                {
                    // GetMethods returns public methods only, so a non-public method carrying the
                    // attribute is never mapped.
                    foreach (var methodInfo in classType.GetMethods())
                    {
                        var attributes = methodInfo.GetCustomAttributes(typeof(TypeToDocumentationEmitterAttribute), true);
                        foreach (TypeToDocumentationEmitterAttribute attribute in attributes)
                        {
                            if (attribute.InstanceName == this.InstanceName)
                            {
                                // The cast through object is needed because TDelegateType has no
                                // delegate constraint. With throwOnBindFailure set to true, a
                                // marked method whose signature does not fit TDelegateType throws
                                // while the dispatcher is being built.
                                var del = (TDelegateType)(object)Delegate.CreateDelegate(typeof(TDelegateType), methodInfo, true);

                                if (!methodMappings.ContainsKey(attribute.RegisteredType))
                                {
                                    methodMappings[attribute.RegisteredType] = del;
                                }
                            }
                        }
                    }
                }
            }

            return methodMappings;
        }

        public TDelegateType GetDelegate(Type type)
        {
            TDelegateType del;
                
            if (this.MethodMappingDictionary.TryGetValue(type, out del))
            {
                return del;
            }

            // The fallback returns the first assignable key in dictionary enumeration order, which
            // is not necessarily the closest base type.
            foreach (var kvp in this.MethodMappingDictionary)
            {
                if (kvp.Key.IsAssignableFrom(type))
                {
                    return kvp.Value;
                }
            }

            // With no match this is default, which is null for a delegate type;
            // DocumenterConfiguration.Emit then falls back to its DefaultEmitter.
            return del;
        }
    }
}
