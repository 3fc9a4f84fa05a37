/*
 * Event arguments carrying one BimlFile, passed in through the constructor and replaceable
 * afterwards through its public setter.
 */
using System;
using Ixvatro.Flow.FlowFramework.Files;


namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class AnyBimlFileTextChangedEventArgs : EventArgs
    {
        public BimlFile BimlFile { get; set; }
        
        public AnyBimlFileTextChangedEventArgs(BimlFile bimlFile)
        {
            this.BimlFile = bimlFile;
        }
    }
}
