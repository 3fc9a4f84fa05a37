using System;

namespace Ixvatro.Languages.Biml
{
    public enum FuzzyLookupTransformMatchIndexOption
    {
        GenerateAndStore,
        GenerateAndStoreAndMaintain
    }
}
