/*
 * Holds a role type's URI and its definition text.
 */
namespace XBRLTaxonomy.Taxonomy
{
    public class SchemaRoleType
    {
        public string RoleURI { get; set; }
        public string Definition { get; set; }
    }
}
