/*
 * Holds a set of explicit members and typed members. Both lists start empty and stay mutable, but
 * they cannot be replaced.
 */
namespace XBRLCoreService.Providers.Model
{
    using XBRLCoreDomain.Report;

    public record MembersUnion
    {
        private readonly List<Member> members;
        private readonly List<TMember> tMembers;

        public List<Member> Members => members;

        public List<TMember> TMembers => tMembers;

        public MembersUnion()
        {
            members = new List<Member>();
            tMembers = new List<TMember>();
        }
    }
}
