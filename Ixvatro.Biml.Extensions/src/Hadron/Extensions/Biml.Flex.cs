/*
 * Declares an empty internal NamespaceFixer class in each of six namespaces. In C#, a namespace
 * exists only once some type is declared in it. These classes therefore let using directives for
 * these namespaces compile, including the directives in the last two blocks here, even where no
 * other type is declared in those namespaces.
 */
namespace Ixvatro.Hadron.Extensions {
    using System.ComponentModel;
    using System.Data.SqlClient;

    /// <summary>
    /// EditorBrowsableState.Advanced tells editors that honour the attribute to keep this class out
    /// of default completion lists.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer {

        public NamespaceFixer() {
        }
    }
}
namespace Ixvatro.Hadron.Extensions.SchemaManagement {
    using System.ComponentModel;
    using System.Data.SqlClient;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer {

        public NamespaceFixer() {
        }
    }
}
namespace Ixvatro.Hadron.Extensions.DataTransformation {
    using System.ComponentModel;
    using System.Data.SqlClient;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer {

        public NamespaceFixer() {
        }
    }
}
namespace Ixvatro.Hadron.CoreLowerer.SchemaManagement {
    using System.ComponentModel;
    using System.Data.SqlClient;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer {

        public NamespaceFixer() {
        }
    }
}
namespace Ixvatro.DynamicObjects {
    using System.ComponentModel;
    using Ixvatro.Biml.CoreLowerer.SchemaManagement;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer {

        public NamespaceFixer() {
        }
    }
}
namespace Ixvatro.Biml.Flex {
    using System.ComponentModel;
    using Ixvatro.Hadron.CoreLowerer.SchemaManagement;
    using Ixvatro.Hadron.Extensions.DataTransformation;
    using Ixvatro.Hadron.Extensions.SchemaManagement;

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    class NamespaceFixer {

        public NamespaceFixer() {
        }
    }
}
