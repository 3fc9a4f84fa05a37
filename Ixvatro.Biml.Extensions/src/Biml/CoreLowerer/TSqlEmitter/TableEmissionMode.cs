/*
 * Three table emission modes: everything, creation only, or constraints only.
 */
namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    public enum TableEmissionMode
    {
        All,
        CreateOnly,
        ConstraintsOnly
    }
}
