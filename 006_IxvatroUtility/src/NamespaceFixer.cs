// Namespaces that files in other parts name in using directives but take nothing from.
// Each empty class gives its namespace at least one type, so those using directives compile;
// C# rejects a using for a namespace that declares no types. The classes are internal and have
// no members (the NamespaceFixer pattern of the project's Hadron extensions).

namespace Ixvatro.Utility.Api
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Attributes
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Base
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Buildables
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.BundleFiles
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Collections.Attributes
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Collections.Immutable
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Collections.Specialized
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Common.AstNode
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Common.Attributes
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Common.Collections
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Common.Extensions
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Common.Logging
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Common.Svg
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.ComponentModel.BuildServices
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Conversion
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Core.Biml
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Csg
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Data.Query.Linq
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.DataStructures
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Database.Attributes
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Diagnostics
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Documentation
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Encryption
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Enterprise
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Evaluation
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Exceptions
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Exceptions.Framework
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Expressions
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Globalization
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.IO
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.IR.Annotation
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Io
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Language.Tokens
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Linq
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Liquid
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Locking.Singletons
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Logging.LogElements
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Mapping
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Metadata
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Misc
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Output
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Parsing
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Parsing.MSBuild
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Resolution
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Resources
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Runtime
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Scripting
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Security
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Serialization
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Strings
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Threading
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Tokenization
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Tools
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.User
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Xml.Emission
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Xml.Schemas
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Xml.Support
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Xml.Validation
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Utility.Xml.Xsd.XmlMappings
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}
