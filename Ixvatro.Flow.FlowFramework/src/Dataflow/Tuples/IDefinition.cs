/*
 * Models an SSA definition and tracks which uses read it. Each Definition gets a new Guid and an
 * Index from a static counter shared by all instances; the Index and the identifier's name form
 * its UniqueName. A Definition keeps a set of DefinitionReference objects, each pairing one Use
 * with this definition. Use's Definition setter calls Reference and Unreference, so the set
 * mirrors which uses currently point here, and TupleSequence walks that set to rebind readers when
 * definitions change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class Definition
    {
        #region Uniqueness

        /// <summary>
        /// Each read returns the current value and then advances it, so indexes start at 0 and rise
        /// by one per constructed definition.
        /// </summary>
        private static int _indexFactory;
        private static int IndexFactory { get { return _indexFactory++; } }

        public int Index { get; private set; }
        public Guid Guid { get; private set; }

        #endregion
        #region Variable Attributes

        public bool IsExternal { get; set; }
        public bool IsReadBarrier { get; set; }
        public bool IsWriteBarrier { get; set; }

        #endregion
        #region Variable Scoping/Backreferences

        /// <summary>
        /// Back-reference to the tuple whose left-hand side holds this definition; TupleSequence
        /// reads it to find that tuple's position when the definition is added or removed.
        /// </summary>
        public Tuple Tuple { get; set; }

        #endregion
        #region References

        public Identifier Identifier { get; set; }
        /// <summary>
        /// One entry per Use currently bound to this definition, kept in step by Use's Definition
        /// setter.
        /// </summary>
        public ObservableHashSet<DefinitionReference> DefinitionReferences { get; private set; }

        #endregion
        #region Constructor(s)

        public Definition(Identifier identifier)
        {
            DefinitionReferences = new ObservableHashSet<DefinitionReference>();
            Guid = Guid.NewGuid();
            Index = IndexFactory;
            this.Identifier = identifier;
        }

        #endregion
        #region Properties
        /// <summary>
        /// Returns the SSA identifier for this 'define'.
        /// </summary>
        public string UniqueName
        {
            get
            {
                // Example: identifier x with Index 7 gives ___ssa_x_7. The namespace is not
                // included, so only the Index tells apart same-named identifiers from different
                // namespaces.
                return string.Format(CultureInfo.InvariantCulture, "___ssa_{0}_{1}", Identifier.Name, Index);
            }
        }

        #endregion
        #region BackingFields

        #endregion
        #region Methods

        public override string ToString()
        {
            return UniqueName;
        }

        /// <summary>
        /// Returns false when this use is already recorded, since references compare equal by use
        /// and definition.
        /// </summary>
        public bool Reference(Use use)
        {
            return DefinitionReferences.Add(new DefinitionReference(use, this));
        }

        public bool Unreference(Use use)
        {
            // A null use yields false without touching the set; otherwise removal matches by the
            // same use-and-definition equality.
            return use != null && DefinitionReferences.Remove(new DefinitionReference(use, this));
        }
 
        #endregion
    }

    /// <summary>
    /// Pairs a use with the definition it reads; two references are equal when they hold the same
    /// Use and Definition objects, compared by reference.
    /// </summary>
    public class DefinitionReference : INotifyPropertyChanged
    {
        #region Private Variables

        private Definition _definition;

        #endregion
        #region Properties

        public Use Use { get; private set; }
        public Definition Definition
        {
            get { return _definition; }
            private set
            {
                if (_definition != value)
                {
                    _definition = value;
                    OnPropertyChanged("Definition");
                }
            }
        }

        #endregion
        #region Constructor(s)

        public DefinitionReference(Use use, Definition definition)
        {
            Use = use;
            Definition = definition;
        }

        #endregion
        #region Methods

        public override bool Equals(object obj)
        {
            DefinitionReference reference = obj as DefinitionReference;
            return reference != null && Equals(reference);
        }

        public bool Equals(DefinitionReference reference)
        {
            bool equals = (Use == reference.Use);
            equals = equals && (Definition == reference.Definition);

            return equals;
        }

        public override int GetHashCode()
        {
            // Sums the two hash codes, consistent with Equals comparing both members.
            int hashCode = Use.GetHashCode();
            hashCode += Definition.GetHashCode();

            return hashCode;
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
