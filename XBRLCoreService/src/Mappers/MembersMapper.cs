/*
 * Converts instance-document dimension members into storage members. Explicit members keep their
 * value as a prefixed name plus namespace. Typed members keep their raw value along with their
 * dimension and domain names.
 */
namespace XBRLCoreService.Mappers
{
    using XBRLCoreDomain.Report;
    using XBRLCoreDomain.Storage;
    using XBRLCoreService.Utilities;

    internal static class MembersMapper
    {
        internal static Member Explicit(XBRLInstance.ExplicitMember explicitMember)
        {
            return new Member
            {
                Value = new StorageXmlQualifiedName(explicitMember.Value.GetNameWithPrefix(false), explicitMember.Value.Namespace),
                Dimension = new StorageXmlQualifiedName(explicitMember.Dimension)
            };
        }

        internal static TMember Typed(XBRLInstance.TypedMember typedMember)
        {
            return new TMember
            {
                Value = typedMember.Value,
                Dimension = new StorageXmlQualifiedName(typedMember.Dimension),
                Domain = new StorageXmlQualifiedName(typedMember.Domain)
            };
        }
    }
}
