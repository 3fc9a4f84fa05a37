/*
 * Marks a method as the documentation emitter for RegisteredType, optionally under a named
 * instance. AllowMultiple lets one method serve several types.
 */
using System;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class TypeToDocumentationEmitterAttribute : Attribute
    {
        public Type RegisteredType { get; private set; }

        public string InstanceName { get; private set; }

        public TypeToDocumentationEmitterAttribute(Type registeredType)
            : this(
                registeredType, string.Empty)
        {
        }

        public TypeToDocumentationEmitterAttribute(Type registeredType, string instanceName)
        {
            this.RegisteredType = registeredType;

            // Null and empty names are both stored as empty, which matches how the dispatcher
            // normalises its own instance name.
            this.InstanceName = string.IsNullOrEmpty(instanceName) ? string.Empty : instanceName;
        }
    }
}
