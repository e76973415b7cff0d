/*
 * Defines a fixed set of message roles as TaxonomyEnumItem instances built by the static
 * constructor, each with a number, a role URI and a display name. Roles are looked up through the
 * base Parse by taxonomy name, can be converted explicitly from a string, and compare equal by
 * their number alone.
 */
using System;
using System.Linq;

namespace XBRLConverter.Assertion.Utilities
{
    public sealed class MessageRole : TaxonomyEnumItem
    {
        private MessageRole(int value, String taxonomyName, String displayName) :
            base(value, taxonomyName, displayName)
        {
        }

        private MessageRole()
        {
        }

        public static explicit operator MessageRole(string taxonomyName) {
            return Parse(taxonomyName);
        }

        public static MessageRole Parse(string taxonomyName) {
            // The as cast yields null when the base returns an item that is not a MessageRole, and
            // the explicit string conversion shares this result.
            return TaxonomyEnumItem.Parse(taxonomyName) as MessageRole;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            MessageRole role = obj as MessageRole;
            if (role == null)
                return false;
            else
                return value.Equals(role.value);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static MessageRole[] GetValues() {
            // Every entry of the base's shared instance collection is mapped, and an entry holding
            // another item type becomes a null element.
            return TaxonomyEnumItem.instance.Select(item => item.Value as MessageRole).ToArray();
        }

        public static readonly MessageRole ROLE_TECH;
        public static readonly MessageRole ROLE_ERROR;
        public static readonly MessageRole ROLE_VERBOSE;
        public static readonly MessageRole DEFAULT_DISPLAY_ROLE;

        static MessageRole()
        {
            ROLE_TECH = new MessageRole(0, "http://www.xbrl.org/2010/role/message", "Сообщения об ошибке");
            ROLE_ERROR = new MessageRole(1, "http://www.xbrl.org/2010/role/terseMessage", "Технические сообщения");
            ROLE_VERBOSE = new MessageRole(2, "http://www.xbrl.org/2010/role/verboseMessage", "Полные сообщения");
            // The default is the same object as ROLE_TECH, not a separate role.
            DEFAULT_DISPLAY_ROLE = MessageRole.ROLE_TECH;
        }
    }
}
