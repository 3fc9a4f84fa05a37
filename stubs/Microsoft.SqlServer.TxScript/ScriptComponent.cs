// Stand-in for the SSIS script component runtime (Microsoft.SqlServer.TxScript and the
// PipelineHost buffer): the base classes the generated BufferWrapper and ComponentWrapper files of
// a script component project derive from, with only the members those files call. The rows live in
// memory; no data flow engine drives them here.
using System.Collections.Generic;

namespace Microsoft.SqlServer.Dts.Pipeline
{
    /// <summary>
    /// The rows of one input or output, with a current row.
    /// </summary>
    public class PipelineBuffer
    {
        private readonly List<object[]> _rows = new List<object[]>();
        private readonly int _columnCount;
        private int _currentRow = -1;

        public PipelineBuffer(int columnCount)
        {
            _columnCount = columnCount;
        }

        public bool EndOfRowset { get; private set; }

        public object this[int columnIndex]
        {
            get { return _rows[_currentRow][columnIndex]; }
            set { _rows[_currentRow][columnIndex] = value; }
        }

        public bool NextRow()
        {
            if (_currentRow + 1 >= _rows.Count)
            {
                return false;
            }

            _currentRow++;
            return true;
        }

        public void AddRow()
        {
            _rows.Add(new object[_columnCount]);
            _currentRow = _rows.Count - 1;
        }

        public void SetEndOfRowset()
        {
            EndOfRowset = true;
        }
    }

    /// <summary>
    /// The base of the typed buffer classes: column access by index on the current row.
    /// </summary>
    public class ScriptBuffer
    {
        private readonly PipelineBuffer _buffer;

        public ScriptBuffer(PipelineBuffer buffer)
        {
            _buffer = buffer;
        }

        protected object this[int columnIndex]
        {
            get { return _buffer[columnIndex]; }
            set { _buffer[columnIndex] = value; }
        }

        protected bool IsNull(int columnIndex)
        {
            return _buffer[columnIndex] == null;
        }

        protected void SetNull(int columnIndex)
        {
            _buffer[columnIndex] = null;
        }

        public bool NextRow()
        {
            return _buffer.NextRow();
        }

        public void AddRow()
        {
            _buffer.AddRow();
        }

        public void SetEndOfRowset()
        {
            _buffer.SetEndOfRowset();
        }
    }

    /// <summary>
    /// The base of UserComponent: the data flow hands it the input rows and the output buffers.
    /// </summary>
    public class ScriptComponent
    {
        public virtual void ProcessInput(int inputID, PipelineBuffer buffer)
        {
        }

        public virtual void PrimeOutput(int outputs, int[] outputIDs, PipelineBuffer[] buffers)
        {
        }
    }
}
