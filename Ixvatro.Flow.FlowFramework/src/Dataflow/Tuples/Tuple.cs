using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    /// <summary>
    /// One three-address instruction: the definitions on LeftHandSide are produced by Opcode from
    /// the uses on RightHandSide. OriginAstNode is the item the tuple was generated for. A
    /// definition or use added to either side points back to this tuple through its Tuple
    /// property, which the tuple sequences rely on.
    /// </summary>
    public class Tuple
    {
        #region Properties

        public Opcode Opcode { get; private set; }
        public object OriginAstNode { get; set; }

        public ObservableCollection<Definition> LeftHandSide { get; private set; }
        public ObservableCollection<Use> RightHandSide { get; private set; }

        #endregion
        #region Constructor(s)

        public Tuple(Opcode opcode)
            : this(opcode, null)
        {
        }

        public Tuple(Opcode opcode, object originAstNode)
        {
            Opcode = opcode;
            OriginAstNode = originAstNode;

            // These handlers are attached first, so the back reference is set before any
            // sequence watching the sides sees the new item.
            LeftHandSide = new ObservableCollection<Definition>();
            LeftHandSide.CollectionChanged += LeftHandSideCollectionChanged;
            RightHandSide = new ObservableCollection<Use>();
            RightHandSide.CollectionChanged += RightHandSideCollectionChanged;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Example: "___ssa_x_3 = AssignNew(___ssa_y_1)".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} = {1}({2})",
                string.Join(", ", LeftHandSide.Select(item => item.ToString()).ToArray()),
                Opcode,
                string.Join(", ", RightHandSide.Select(item => item.ToString()).ToArray()));
        }

        #endregion
        #region Event Handling

        private void LeftHandSideCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null) { foreach (Definition definition in e.NewItems) { definition.Tuple = this; } }
        }

        private void RightHandSideCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null) { foreach (Use use in e.NewItems) { use.Tuple = this; } }
        }

        #endregion
    }
}
