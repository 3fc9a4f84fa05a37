using System;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// The emitter converts a value by the name its ToString gives, so the SSIS names come first;
    /// GenerateAndStore and GenerateAndStoreAndMaintain are their aliases.
    /// </summary>
    public enum FuzzyLookupTransformMatchIndexOption
    {
        ReuseExistingIndex = 0,
        CreateNewIndex = 1,
        GenerateAndPersistNewIndex = 2,
        GenerateAndStore = GenerateAndPersistNewIndex,
        GenerateAndMaintainNewIndex = 3,
        GenerateAndStoreAndMaintain = GenerateAndMaintainNewIndex
    }
}
