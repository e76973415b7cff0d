/*
 * Gathers the state of one table: its role, the column, row and Z-axis header sequences, enum
 * lists, templates, controls, namespaces, external references, cell values, nested tables and
 * per-cell hints. Each member is a backing field behind a plain get/set property; collections
 * start empty, while the role, entry point and axis headers start null. Some members are hidden
 * only from Newtonsoft.Json and others only from System.Text.Json. Equality is hand-written and
 * compares just namespaces, axes, role, templates and enum values.
 */
using System.Text.Json.Serialization;
using XBRLCoreDomain.Comparers;
using XBRLCoreDomain.Controls;
using XBRLCoreDomain.ExternalReference;
using XBRLCoreDomain.MultiKey;
using XBRLCoreDomain.Table.CellItem;
using XBRLCoreDomain.Template;

namespace XBRLCoreDomain.Table
{
    public record TreeBasedTable
    {
        #region Private fields
        private string _entryPoint;

        private Dictionary<string, string> _reportParameters = new(); // report_id, oim_id
        private Dictionary<string, string> _reportMetaData = new(); // report_id, oim_id

        private Role _role;
        private RoleConstraint _constraint = new();

        /// <summary>
        /// Neither constructor sets the three axis sequences, so they stay null until assigned, yet
        /// Equals needs all three on both tables.
        /// </summary>
        private IEnumerable<HeaderItem> _columns;
        private IEnumerable<HeaderItem> _rows;
        private IEnumerable<HeaderItem> _zAxies;

        private Dictionary<string, IList<EnumItem>> _enums = []; // rs_code_uuid - [value, label]
        private Dictionary<string, string> _headerIdsWithOpenMembers = [];
        private MultiKeyDictionary _uniDataTemplates = new();
        private List<UnionControl> _unionControls = [];

        // Namespace - Dimention - Name
        private Dictionary<string, Dictionary<string, string>> _openDimensions = [];
        private Dictionary<string, string> _namespaces = [];
        private Dictionary<string, ExternalReferenceDTO> _externalReferences = [];

        /// <summary>
        /// A list of pairs rather than a dictionary, so entries keep insertion order, the same Cell
        /// may appear more than once, and lookups must scan the list.
        /// </summary>
        private List<KeyValuePair<Cell, CellValue>> _cellValues = [];
        /// <summary>
        /// Nested tables of this same type keyed by string; Equals does not compare them.
        /// </summary>
        private Dictionary<string, TreeBasedTable> _reestrTables = [];
        private Dictionary<string, List<HintItem>> _cellHints = [];
        #endregion

        #region Public and private properties
        /// <summary>
        /// Only Newtonsoft.Json skips this; System.Text.Json still serializes it, since each
        /// library reads only its own JsonIgnore attribute.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string EntryPoint { get => _entryPoint; set => _entryPoint = value; }

        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, string> ReportParameters
        {
            get => _reportParameters;
            set => _reportParameters = value;
        }

        public Dictionary<string, string> ReportMetaData
        {
            get => _reportMetaData;
            set => _reportMetaData = value;
        }

        public Role Role { get => _role; set => _role = value; }

        /// <summary>
        /// This JsonIgnore resolves to System.Text.Json through the using directive, so
        /// Newtonsoft.Json still writes Constraint out.
        /// </summary>
        [JsonIgnore]
        public RoleConstraint Constraint { get => _constraint; set => _constraint = value; }

        public IEnumerable<HeaderItem> Columns { get => _columns; set => _columns = value; }
        public IEnumerable<HeaderItem> Rows { get => _rows; set => _rows = value; }
        public IEnumerable<HeaderItem> ZAxies { get => _zAxies; set => _zAxies = value; }

        /// <summary>
        /// - Ключ - idRsCode
        /// </summary>
        public Dictionary<string, IList<EnumItem>> Enums { get => _enums; set => _enums = value; }

        /// <summary>
        /// - Ключ - Id заголовка, значение - Id border
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> HeaderIdsWithOpenMembers { get => _headerIdsWithOpenMembers; set => _headerIdsWithOpenMembers = value; }

        [JsonIgnore]
        public MultiKeyDictionary UniDataTemplates { get => _uniDataTemplates; set => _uniDataTemplates = value; }
        [JsonIgnore]
        public List<UnionControl> UnionControls { get => _unionControls; set => _unionControls = value; }

        /// <summary>
        /// +- Открытые таксономии
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, Dictionary<string, string>> OpenDimensions { get => _openDimensions; set => _openDimensions = value; }
        /// <summary>
        /// +- Словарь пространств имён
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> Namespaces { get => _namespaces; set => _namespaces = value; }

        public Dictionary<string, ExternalReferenceDTO> ExternalReferences { get => _externalReferences; set => _externalReferences = value; }

        [Newtonsoft.Json.JsonIgnore]
        public List<KeyValuePair<Cell, CellValue>> CellValues { get => _cellValues; set => _cellValues = value; }

        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, TreeBasedTable> ReestrTables { get => _reestrTables; set => _reestrTables = value; }

        public Dictionary<string, List<HintItem>> CellHints { get => _cellHints; set => _cellHints = value; }

        #endregion

        #region Constructors
        public TreeBasedTable()
        {
        }

        /// <summary>
        /// Sets only Role; the axis headers and entry point remain null.
        /// </summary>
        public TreeBasedTable(Role role)
        {
            Role = role;
        }
        #endregion

        #region Record methods

        /// <summary>
        /// Сравнение шаблонов проверки для загруженных отчетов
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public virtual bool Equals(TreeBasedTable? other)
        {
            // Replaces the record's generated member-by-member equality; a null argument is never
            // equal, and the record's == and != operators route through this method.
            if (other == null)
            {
                return false;
            }

            // Обобщенный список шаблонов
            if (!UniDataTemplates
                .Values
                .Values
                .SequenceEqual(other.UniDataTemplates.Values.Values))
            {
                List<UniDataTemplate> thisUniData = [.. UniDataTemplates.Values.Values];
                List<UniDataTemplate> otherUniData = [.. other.UniDataTemplates.Values.Values];

                int maxLenght = Math.Max(thisUniData.Count, otherUniData.Count);

                for (int i = 0; i < maxLenght; i++)
                {
                    UniDataTemplate? udt1 = thisUniData.ElementAtOrDefault(i);
                    UniDataTemplate? udt2 = otherUniData.ElementAtOrDefault(i);

                    Equals(udt1, udt2);
                }
            }

            // Conditions short-circuit in order, so Columns, Rows, ZAxies and Role must be
            // non-null here and the three sequences non-null on the other table, or the call
            // throws; header items and template values are compared pairwise in order.
            if (DictionaryComparer.AreDictionariesEqual(Namespaces, other.Namespaces)
                && Columns.SequenceEqual(other.Columns)
                && Rows.SequenceEqual(other.Rows)
                && ZAxies.SequenceEqual(other.ZAxies)
                && Role.Equals(other.Role)
                && UniDataTemplates.Values.Count == other.UniDataTemplates.Values.Count
                && UniDataTemplates.Values.Values.SequenceEqual(other.UniDataTemplates.Values.Values)
                && Enums.Count == other.Enums.Count)
            {

                // Enum lists from all keys are flattened into one set of item Values, ignoring
                // keys, labels, order and duplicates; e.g. {a:[1,2]} and {b:[2,1,1]} both have one
                // key and the set {1,2}, so they match.
                var values1 = Enums.Values
                                  .SelectMany(list => list)
                                  .Select(item => item.Value)
                                  .ToHashSet();

                var values2 = other.Enums.Values
                                  .SelectMany(list => list)
                                  .Select(item => item.Value)
                                  .ToHashSet();

                return (values1.SetEquals(values2));
            }



            // Reached when any namespace, axis, role, template or enum-count check fails.
            return false;
        }

        /// <summary>
        /// Defers to the base object implementation, so the hash is not built from the members that
        /// Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
