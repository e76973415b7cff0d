/*
 * Holds the result of editing one report role: the role name, nested string maps of updated open
 * values, and a list of cell/value pairs. It is a record with mutable properties. Its equality,
 * hashing and copying treat the dictionary and the list by reference rather than by content. The
 * parameterless constructor initialises only CellValues.
 */
using System.Collections.Generic;
using System.Linq;
using XBRLCoreDomain.Table;
using XBRLCoreDomain.Table.CellItem;

namespace XBRLCoreDomain.Report
{
    public record UpdatedReport
    {
        private string _roleName;
        /// <summary>
        /// Two levels of string keys mapping to string values, null until assigned.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _updatedOpenValues;
        /// <summary>
        /// Kept as a list of pairs, not a dictionary, so the same Cell may appear more than once.
        /// </summary>
        private List<KeyValuePair<Cell, CellValue>> _cellValues;

        public string RoleName
        {
            get
            {
                return _roleName;
            }

            set
            {
                _roleName = value;
            }
        }

        public Dictionary<string, Dictionary<string, string>> UpdatedOpenValues
        {
            get
            {
                return _updatedOpenValues;
            }

            set
            {
                _updatedOpenValues = value;
            }
        }

        public List<KeyValuePair<Cell, CellValue>> CellValues
        {
            get
            {
                return _cellValues;
            }

            set
            {
                _cellValues = value;
            }
        }

        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("UpdatedReport");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Dictionary and List do not override ToString, so their type names are printed, not their
        /// contents.
        /// </summary>
        protected virtual bool PrintMembers(System.Text.StringBuilder builder)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("RoleName = ");
            builder.Append((object?)RoleName);
            builder.Append(", UpdatedOpenValues = ");
            builder.Append((object?)UpdatedOpenValues);
            builder.Append(", CellValues = ");
            builder.Append((object?)CellValues);
            return true;
        }

        public override int GetHashCode()
        {
            // Multiply-and-add over the runtime type and each field, with a null field
            // contributing 0. The collections give reference-based hashes, so separate instances
            // with equal contents usually hash differently.
            return (((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(_roleName)) * -1521134295 + EqualityComparer<Dictionary<string, Dictionary<string, string>>>.Default.GetHashCode(_updatedOpenValues)) * -1521134295 + EqualityComparer<List<KeyValuePair<Cell, CellValue>>>.Default.GetHashCode(_cellValues);
        }

        /// <summary>
        /// A derived record reports its own type here, which keeps it unequal to a base instance.
        /// </summary>
        protected virtual Type EqualityContract => typeof(UpdatedReport);

        public virtual bool Equals(UpdatedReport other)
        {
            // The collections compare by reference, so two reports are equal only when they share
            // the same dictionary and list instances.
            return ((object)this == other) || (((object)other != null) && EqualityContract == other.EqualityContract && EqualityComparer<string>.Default.Equals(_roleName, other._roleName) && EqualityComparer<Dictionary<string, Dictionary<string, string>>>.Default.Equals(_updatedOpenValues, other._updatedOpenValues) && EqualityComparer<List<KeyValuePair<Cell, CellValue>>>.Default.Equals(_cellValues, other._cellValues));
        }

        /// <summary>
        /// Shallow: a `with` copy shares the dictionary and the list, so mutating them through the
        /// copy also changes the original.
        /// </summary>
        protected UpdatedReport(UpdatedReport original)
        {
            _roleName = original._roleName;
            _updatedOpenValues = original._updatedOpenValues;
            _cellValues = original._cellValues;
        }

        /// <summary>
        /// RoleName and UpdatedOpenValues stay null here.
        /// </summary>
        public UpdatedReport() =>
            _cellValues = new List<KeyValuePair<Cell, CellValue>>();

    }
}
