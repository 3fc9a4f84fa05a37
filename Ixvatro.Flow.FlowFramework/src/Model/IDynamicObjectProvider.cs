using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Validation;
using System.CodeDom.Compiler;
using CSharp = Microsoft.CSharp;
namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// Identifies an implementing <see cref="IReferenceableItem"/> as being able to provide its own compilable class/object.
    /// </summary>
    public interface IDynamicObjectProvider
    {
        /// <summary>
        /// Returns source code for this item in the named language, as text.
        /// </summary>
        string GenerateDynamicObjectCode(string language);
    }
}
