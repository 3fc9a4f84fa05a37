using System;

namespace Ixvatro.Flow.FlowFramework.Files
{
    /// <summary>
    /// Tells TextChanged handlers whether the raw text or the XDocument caused the change.
    /// </summary>
    public class BimlFileTextChangedEventArgs : EventArgs
    {
        public BimlFileTextChangedSource BimlFileTextChangedSource { get; private set; }

        public BimlFileTextChangedEventArgs(BimlFileTextChangedSource bimlFileTextChangedSource)
        {
            BimlFileTextChangedSource = bimlFileTextChangedSource;
        }
    }
}
