/*
 * Character mapping options, each a single distinct bit, so values combine with bitwise OR; None,
 * zero, sets no option.
 */
using System;

namespace Ixvatro.Languages.Biml.Transformation
{
    [Flags]
    public enum CharacterMappingOptions
    {
        None = 0,
        Lowercase = 256,
        Uppercase = 512,
        ByteReversal = 2048,
        Hiragana = 1048576,
        Katakana = 2097152,
        HalfWidth = 4194304,
        FullWidth = 8388608,
        LinguisticCasing = 16777216,
        SimplifiedChinese = 33554432,
        TraditionalChinese = 67108864
    }
}
