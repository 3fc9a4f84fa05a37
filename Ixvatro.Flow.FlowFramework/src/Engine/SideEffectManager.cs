namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Holds whether model changes currently keep dependent values (scoped names, name indexes)
    /// consistent. Bulk operations switch it off and back on around their work.
    /// </summary>
    public static class SideEffectManager
    {
        private static AstSideEffectMode _sideEffectMode = AstSideEffectMode.ConsistencySideEffects;

        public static AstSideEffectMode SideEffectMode
        {
            get { return _sideEffectMode; }
            set { _sideEffectMode = value; }
        }
    }
}
