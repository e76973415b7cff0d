/*
 * Holds the qname, qname expression, variable, link role, arc role and axis strings for one member
 * as settable properties, with no logic of its own.
 */
namespace XBRLConverter.Assertion.Formula.Filters
{
    public class MemberModel
    {
        public string QName { get; set; }
        public string QnameExpression { get; set; }
       
        public string Variable { get; set; }
        
        public string Linkrole { get; set; }
        
        public string Arcrole { get; set; }

        public string Axis { get; set; }

        public MemberModel()
        {
        }

    }
}
