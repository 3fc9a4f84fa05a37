/*
 * Exposes the XML doc and assembly import paths and checks whether a type is registered. It also
 * records member documentation under a parent type name and member kind, with a bool result, and
 * returns all registered items.
 */
using System.Collections.Generic;
namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public interface IDocumentationManager
    {
        IEnumerable<string> XmlDocImportPaths { get; }
        
        IEnumerable<string> AssemblyImportPaths { get; }
        
        bool IsRegisteredType(string typeFullName);
        
        bool RegisterDocumentation(string parentTypeName, MemberType memberType, IEmittableMemberDocumentation documentation);

        IEnumerable<IEmittableMemberDocumentation> GetDocumentationItems();
    }
}
