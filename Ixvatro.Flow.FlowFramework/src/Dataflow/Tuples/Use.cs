/*
 * Represents one read of an identifier inside a tuple, bound to at most one Definition. Its
 * Definition setter keeps the definition's reference set consistent with the binding and raises
 * PropertyChanged, so TupleSequence and PhiTupleProvider can rebind readers just by assigning this
 * property.
 */
using System.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class Use : INotifyPropertyChanged
    {
        #region Private Variables

        private Definition _definition;

        #endregion
        #region Variable Attributes

        public bool IsReadBarrier { get; set; }
        public bool IsWriteBarrier { get; set; }

        #endregion
        #region References

        public Definition Definition { 
            get { return _definition; }
            set 
            {
                // Assigning the same definition does nothing: no reference changes and no event.
                if (_definition != value)
                {
                    // The old definition is unreferenced before reassigning, so it no longer lists
                    // this use; a null on either side skips that step.
                    if (_definition != null)
                    {
                        _definition.Unreference(this);
                    }

                    _definition = value;

                    if (_definition != null)
                    {
                        _definition.Reference(this);
                    }

                    OnPropertyChanged("Definition");
                }
            }
        }
        public Identifier Identifier { get; set; }

        #endregion
        #region Variable Scoping/Backreferences

        /// <summary>
        /// Back-reference to the owning tuple; TupleSequence reads it to find the use's position
        /// and to check whether a reader lies in the same sequence.
        /// </summary>
        public Tuple Tuple { get; set; }

        #endregion
        #region Constructor(s)

        public Use(Identifier identifier)
        {
            Identifier = identifier;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Requires Definition to be set, since it reads the definition's name; ToString instead
        /// falls back to the identifier when the use is unbound.
        /// </summary>
        public string UniqueName
        {
            get
            {
                return Definition.UniqueName;
            }
        }

        #endregion
        #region Methods

        public override string ToString()
        {
            if (Definition != null)
            {
                return Definition.ToString();
            }

            return Identifier.ToString();
        }

        #endregion
        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
