namespace Ixvatro.Utility.Database.Providers
{
	using System;

	/// <summary>
	/// Registers a database provider class for an ADO.NET connection type and an optional OLEDB provider.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	internal sealed class DbProviderAttribute : Attribute
	{
		/// <summary>
		/// AllowMultiple lets one provider class register for several connection types. The shorter
		/// constructors default to no OLE DB provider name, ProviderType.Any and an empty instance
		/// name.
		/// </summary>
		public DbProviderAttribute(string adoNetIdentifier)
			: this(adoNetIdentifier, string.Empty, ProviderType.Any, string.Empty)
		{
		}

		public DbProviderAttribute(string adoNetIdentifier, string oleDbProvider)
			: this(adoNetIdentifier, oleDbProvider, ProviderType.Any, string.Empty)
		{
		}

		public DbProviderAttribute(string adoNetIdentifier, string oleDbProvider, ProviderType providerType)
			: this(adoNetIdentifier, oleDbProvider, providerType, string.Empty)
		{
		}

		public DbProviderAttribute(string adoNetIdentifier, string oleDbProvider, ProviderType providerType, string instanceName)
		{
			this.ConnectionIdentifier = new DbConnectionIdentifier(adoNetIdentifier, oleDbProvider, providerType);
			// A null instance name becomes empty, so InstanceName is never null.
			this.InstanceName = instanceName ?? string.Empty;
		}

		/// <summary>
		/// Gets the identifier of the connection type this provider handles.
		/// </summary>
		public DbConnectionIdentifier ConnectionIdentifier { get; private set; }

		/// <summary>
		/// Gets the instance name of the provider, or an empty string.
		/// </summary>
		public string InstanceName { get; private set; }

		/// <summary>
		/// Gets the registered connection identifier.
		/// </summary>
		public DbConnectionIdentifier RegisteredType
		{
			// Returns the same value as ConnectionIdentifier.
			get
			{
				return this.ConnectionIdentifier;
			}
		}
	}
}
