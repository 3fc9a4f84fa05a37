namespace Ixvatro.Windows.Controls.DragAndDrop 
{
    /// <summary>
    /// Summary description for DraggedDataWrapper.
    /// </summary>
    public class DraggedDataWrapper
    {
        #region Fields

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public object Data
        {
            get;
            private set;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="DraggedDataWrapper"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public DraggedDataWrapper(object data)
        {
            // Data is fixed at construction and may be null. The wrapper itself is never null, so
            // StartDrag's null check passes even then.
            this.Data = data;
        }
        #endregion
    }
}
