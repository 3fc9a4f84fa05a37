/*
 * A flag set of rules for ignoring differences. Each value is a distinct bit, so options combine
 * with bitwise OR, and None applies no rule.
 */
using System;
namespace Ixvatro.Flow.FlowFramework.Compare
{
    [Flags]
    public enum AstComparerOptions
    {
        None = 0,
        IgnoreNonFrameworkProperties = 0x1,
        IgnoreExternalReferences = 0x2,
        IgnoreNameDifferences = 0x4,
        IgnoreStringDifferences = 0x8,
        IgnoreStringWhiteSpaceDifferences = 0x10
    }
}
