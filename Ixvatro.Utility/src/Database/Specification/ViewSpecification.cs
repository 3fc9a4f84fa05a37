namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// Object that defines the specification of a view
    /// </summary>
    public class ViewSpecification
	{
        public ViewSpecification(string viewName, string schemaName, bool hasOpaqueMetadata, bool withCheckOption, bool isSchemaBound, string definition)
		{
			// All values are fixed at construction and stored as given, with no validation or
			// trimming. Nothing here relates Definition to HasOpaqueMetadata.
			ViewName = viewName;
			SchemaName = schemaName;
			HasOpaqueMetadata = hasOpaqueMetadata;
			WithCheckOption = withCheckOption;
			IsSchemaBound = isSchemaBound;
			Definition = definition;
		}

		/// <summary>
		/// The name of the view
		/// </summary>
		public string ViewName { get; private set; }

		/// <summary>
		/// The name of the schema the view belongs to
		/// </summary>
		public string SchemaName { get; private set; }

        /// <summary>
        /// Indicates whether the definition is encrypted or otherwise obfuscated.
        /// </summary>
        public bool HasOpaqueMetadata { get; private set; }

		/// <summary>
		/// Indicates whether views with CHECK_OPTION are enforced.
		/// </summary>
        public bool WithCheckOption { get; private set; }

		/// <summary>
		/// Indicates that the view is bound to the schema.
		/// </summary>
        public bool IsSchemaBound { get; private set; }

		/// <summary>
		/// Definition of the view.
		/// </summary>
        public string Definition { get; private set; }
	}
}
