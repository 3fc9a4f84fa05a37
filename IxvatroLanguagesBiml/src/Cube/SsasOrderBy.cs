/*
 * Four SSAS sort options; AttributeKey comes first and is the zero default.
 */
using System;

namespace Ixvatro.Languages.Biml.Cube
{
    public enum SsasOrderBy
    {
        AttributeKey,
        AttributeName,
        Key,
        Name
    }
}
