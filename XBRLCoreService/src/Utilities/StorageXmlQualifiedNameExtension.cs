/*
 * Builds prefixed and local names for storage qualified names, using the last path segment of the
 * namespace as the prefix.
 */
using System;
using XBRLCoreDomain.Storage;

namespace XBRLCoreService.Utilities
{
    public static class StorageXmlQualifiedNameExtension
    {
        public static string GetNameWithPrefix(this StorageXmlQualifiedName xmlQualifiedName)
        {
            var lastIndex = xmlQualifiedName.Namespace.LastIndexOf('/');
            if (lastIndex != -1)
            {
                return xmlQualifiedName.Namespace.Substring(lastIndex + 1, xmlQualifiedName.Namespace.Length - lastIndex - 1) + ":" + xmlQualifiedName.Name;
            }

            return xmlQualifiedName.Name;
        }

        public static string LocalName(this StorageXmlQualifiedName xmlQualifiedName)
        {
            var result = string.Empty;
            if (!String.IsNullOrEmpty(xmlQualifiedName.Name))
            {
                // With no colon, IndexOf gives -1, so the whole name is returned; "dic:Axis" gives
                // "Axis". A null or empty name gives an empty string.
                result = xmlQualifiedName.Name.Substring(xmlQualifiedName.Name.IndexOf(':') + 1, xmlQualifiedName.Name.Length - (xmlQualifiedName.Name.IndexOf(':') + 1));
            }

            return result;
        }
    }
}
