/*
 * Groups the three header axes as DTO trees with lookup tables for enums, namespaces and
 * templates. The constructor creates the dictionaries empty, while RoleLabel and the axis
 * collections stay null until they are assigned.
 */
using XBRLCoreDomain.Template;

namespace XBRLCoreDomain.Table
{
    public record TableStructure
    {
        public string RoleLabel { get; set; }
        public IEnumerable<HeaderItemUtDto> Columns { get; set; }
        public IEnumerable<HeaderItemUtDto> Rows { get; set; }
        public IEnumerable<HeaderItemUtDto> ZAxies { get; set; }
        public Dictionary<string, IList<EnumItem>> Enums { get; set; }
        public Dictionary<string, string> Namespaces { get; set; }

        public Dictionary<string, UniDataTemplate> UniDataTemplates { get; set; }
        public TableStructure()
        {
            Enums = new Dictionary<string, IList<EnumItem>>();
            Namespaces = new Dictionary<string, string>();
            UniDataTemplates = new Dictionary<string, UniDataTemplate>();
        }
    }
}
