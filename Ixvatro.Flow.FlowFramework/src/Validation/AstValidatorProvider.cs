/*
 * Shares one settable IAstValidator through a static property, which starts as null.
 */
namespace Ixvatro.Flow.FlowFramework.Validation
{
    public static class AstValidatorProvider
    {
        public static IAstValidator AstValidator { get; set; }        
    }
}
