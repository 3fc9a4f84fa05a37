// Stands in for System.Diagnostics.EventSchemaTraceListener (System.Core on .NET Framework), which
// Mono's System.Core does not have: a method naming the missing type fails there as soon as it is
// compiled. The metadata validator only takes the type's assembly location for its compile references.
namespace System.Diagnostics
{
    internal class EventSchemaTraceListener
    {
    }
}
