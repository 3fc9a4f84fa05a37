/*
 * Maps Biml AST node types to translator methods found by reflection, and calls them. The
 * dispatcher scans the executing assembly and the plugin assemblies for public methods that carry
 * AstToSsisTranslatorAttribute with a matching instance name. It binds each such method to a
 * delegate keyed by the attribute's node type. TranslatorManagement keeps one dispatcher with the
 * empty instance name in static fields, so the scan runs once when that class is initialized.
 * Lower then looks up a node's exact runtime type and casts the translator's result to the
 * requested type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using static Ixvatro.Flow.FlowFramework.Engine.Utility;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using AstNode = Ixvatro.Languages.Biml.AstNode;

namespace Ixvatro.Biml.SsisEmitter.Translator.PlugIns
{
    internal class TypeToTranslatorMethodDispatcher<TDelegateType>
    {
        /// <summary>
        /// Filled once in the constructor and never changed here; it holds one delegate per
        /// registered node type.
        /// </summary>
        public IDictionary<Type, TDelegateType> MethodMappingDictionary  { get; private set; }

        public string                           InstanceName { get; private set; }

        public TypeToTranslatorMethodDispatcher()
            : this(string.Empty)
        {
        }

        public TypeToTranslatorMethodDispatcher(string instanceName)
        {
            // A null name becomes empty, matching the attribute, which normalizes its own name the
            // same way.
            InstanceName = instanceName ?? string.Empty;
            MethodMappingDictionary = InitializeTypeToTranslatorMethodDispatcher();
        }

        private Dictionary<Type, TDelegateType> InitializeTypeToTranslatorMethodDispatcher()
        {
            var dict = new Dictionary<Type, TDelegateType>();
            // The executing assembly comes before plugin assemblies, and the first registration
            // for a type is kept, so a built-in translator takes priority over a plugin translator
            // for the same node type.
            var assemblies = new List<Assembly> { Assembly.GetExecutingAssembly() };
            assemblies.AddRange(ModelPluginLoader.PluginAssemblies);

            foreach (var assembly in assemblies)
            {
                var types = assembly.GetTypes();

                foreach (var itemClass in types)
                {
                    foreach (var method in itemClass.GetMethods())
                    {
                        foreach (AstToSsisTranslatorAttribute attribute in method.GetCustomAttributes(typeof(AstToSsisTranslatorAttribute), true))
                        {
                            // Names are compared exactly, so a method registered under another
                            // instance name belongs to a different dispatcher.
                            if (attribute.InstanceName != InstanceName) continue;
                            // With throwOnBindFailure set to true, an attributed method whose
                            // signature does not fit the delegate type throws instead of being
                            // skipped.
                            var del = Delegate.CreateDelegate(typeof(TDelegateType), method, true);
                            // Later registrations for an already-mapped type are ignored; which
                            // one is first depends on assembly, type and method enumeration order.
                            if (!dict.ContainsKey(attribute.RegisteredType))
                            {
                                // The cast goes through object because a Delegate cannot be cast
                                // directly to the generic parameter TDelegateType.
                                dict[attribute.RegisteredType] = (TDelegateType) (object) del;
                            }
                        }
                    }
                }
            }

            return dict;
        }
    }

    /// <summary>
    /// AllowMultiple lets one method register for several node types or several instance names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class AstToSsisTranslatorAttribute : Attribute
    {
        public AstToSsisTranslatorAttribute(Type astNodeType)
            : this(astNodeType, string.Empty)
        {
        }

        public AstToSsisTranslatorAttribute(Type astNodeType, string instanceName)
        {
            AstNodeType = astNodeType;
            InstanceName = instanceName ?? string.Empty;
        }

        public Type AstNodeType { get; private set; }

        public string InstanceName { get; private set; }

        /// <summary>
        /// RegisteredType is the key used in the dispatcher's dictionary; it is always the same as
        /// AstNodeType.
        /// </summary>
        public Type RegisteredType => AstNodeType;
    }

    internal static class TranslatorManagement
    {
        #region Translator Methods

        /// <summary>
        /// Static readonly initializers, so the reflection scan happens once, when
        /// TranslatorManagement is first initialized.
        /// </summary>
        private static readonly TypeToTranslatorMethodDispatcher<AstTranslatorMethod> TranslatorMethod = new TypeToTranslatorMethodDispatcher<AstTranslatorMethod>();
        private static readonly IDictionary<Type, AstTranslatorMethod> MethodMappingDictionary = TranslatorMethod.MethodMappingDictionary;

        /// <summary>
        /// Lookup uses the node's exact runtime type, so a subclass of a registered type is not
        /// matched unless it is registered itself. When nothing matches, or the translator returns
        /// null, the result is default (null).
        /// </summary>
        public static TReturnType Lower<TReturnType>(AstNode node, IFrameworkItem parentItem, Context context)
            where TReturnType : Model.AstNode
        {
            var returnType = default(TReturnType);
            var type = node.GetType();

            if (MethodMappingDictionary.ContainsKey(type))
            {
                // The result is cast through object, so a translator that returns an object of a
                // different type throws InvalidCastException.
                returnType = (TReturnType) (object) MethodMappingDictionary[type].Invoke(node, parentItem, context);
            }

            return returnType;
        }

        /// <summary>
        /// The translator is chosen by nodeToMatch's type but receives nodeToTranslate. The
        /// translators shown here return null when given a node of another type, so the two nodes
        /// must fit the same translator.
        /// </summary>
        public static TReturnType Lower<TReturnType>(AstNode nodeToMatch, AstNode nodeToTranslate, IFrameworkItem parentItem, Context context)
            where TReturnType : Model.AstNode
        {
            var returnType = default(TReturnType);
            var type = nodeToMatch.GetType();

            if (MethodMappingDictionary.ContainsKey(type))
            {
                returnType = (TReturnType) (object) MethodMappingDictionary[type].Invoke(nodeToTranslate, parentItem, context);
            }

            return returnType;
        }

        #endregion
    }
}
