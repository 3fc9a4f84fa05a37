namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
	#region Using Directives

	using System;

    #endregion

	/// <summary>
	/// Maps a dataflow item type to its associated tuple provider.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
	public sealed class TupleProviderMappingAttribute : Attribute
	{
		/// <summary>
		/// The type of the dataflow item. Instances of this type will be mapped to the associated provider.
		/// </summary>
        public Type AstNodeType { get; private set; }

        public TupleProviderMappingAttribute(Type astNodeType)
        {
            AstNodeType = astNodeType;
        }

        /// <summary>
        /// Equality and hash depend only on AstNodeType, so a key built for lookup matches the
        /// loader's entry for that type.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as TupleProviderMappingAttribute);
        }

        public bool Equals(TupleProviderMappingAttribute tupleProviderMappingAttribute)
        {
            return tupleProviderMappingAttribute != null &&
                   tupleProviderMappingAttribute.AstNodeType == this.AstNodeType;
        }

        public override int GetHashCode()
        {
            // A null type still gets a stable hash, so a mapping without a type can be used as a
            // key.
            if (this.AstNodeType == null)
            {
                return Type.Missing.GetHashCode();
            }

            return AstNodeType.GetHashCode();
        }

        public override string ToString()
        {
            return AstNodeType.ToString();
        }
	}
}
