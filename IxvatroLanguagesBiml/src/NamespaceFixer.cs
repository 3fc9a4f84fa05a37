/*
 * Declares an empty internal class NamespaceFixer in each of 20 namespaces; the repeated name is
 * legal because every copy lives in a different namespace. Having no access modifier, every copy
 * is internal, and EditorBrowsable Advanced also keeps it out of default IntelliSense listings.
 */
namespace Ixvatro.Languages.Biml.Annotation
{
    using System.ComponentModel;

    /// <summary>
    /// Each empty class gives its namespace at least one type, so a using directive naming that
    /// namespace compiles; C# rejects a using for a namespace that declares no types. The callers
    /// name these namespaces but use nothing from them.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Annotations
{
    using System.ComponentModel;

    /// <summary>
    /// Annotations and Annotation are separate namespaces, so each needs its own class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Ast
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Connection.OleDb
{
    using System.ComponentModel;

    /// <summary>
    /// Nested under Connection, which the node files in this document import; the nested namespace
    /// still gets its own class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Constraint
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.ControlFlow
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Cube.Action
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Cube.Calculation
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Cube.Partition
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Data
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.DataFlow
{
    using System.ComponentModel;

    /// <summary>
    /// C# namespaces are case-sensitive, so DataFlow here and Dataflow below are two distinct
    /// namespaces, each with its own class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.DataFlow.Column
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Dataflow
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.IntermediateModel.BimlCode
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Library.Properties
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.LogProvider
{
    using System.ComponentModel;

    /// <summary>
    /// The using directives of the node files in this document name this namespace.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.MeasureGroup
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.Semantics
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.TypeSystem.SqlServer
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}

namespace Ixvatro.Languages.Biml.VisualStudioExtensionInterop
{
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer
    {
    }
}
