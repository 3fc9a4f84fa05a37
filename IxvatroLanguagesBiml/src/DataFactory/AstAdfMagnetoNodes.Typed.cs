namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfMagnetoDatasetNode
    {
        /// <summary>
        /// The dataset's linked service as the Magneto linked service it must be; null when the
        /// bound linked service is of another kind.
        /// </summary>
        public new AstAdfMagnetoLinkedServiceNode LinkedService
        {
            get { return base.LinkedService as AstAdfMagnetoLinkedServiceNode; }
            set { base.LinkedService = value; }
        }
    }

    public partial class AstAdfMagnetoSourceNode
    {
        /// <summary>
        /// The source's dataset as the Magneto dataset it must be; null when the bound dataset is
        /// of another kind.
        /// </summary>
        public new AstAdfMagnetoDatasetNode Dataset
        {
            get { return base.Dataset as AstAdfMagnetoDatasetNode; }
            set { base.Dataset = value; }
        }
    }
}
