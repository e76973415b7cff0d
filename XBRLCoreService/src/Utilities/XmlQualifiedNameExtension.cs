/*
 * Formats a qualified name in one of two ways. The default is prefix:name, with the prefix taken
 * from the last path segment of the namespace; when isEnum2 is set, the result is namespace#name.
 */
using System.Xml;

namespace XBRLCoreService.Utilities
{
    public static class XmlQualifiedNameExtension
    {
        public static string GetNameWithPrefix(this XmlQualifiedName xmlQualifiedName, bool isEnum2 = false)
        {
            var lastIndex = xmlQualifiedName.Namespace.LastIndexOf('/');
            if (lastIndex != -1)
            {
                // isEnum2 applies only when the namespace contains '/'; otherwise the bare name is
                // returned.
                if(isEnum2)
                    return xmlQualifiedName.Namespace + "#" + xmlQualifiedName.Name;

                return xmlQualifiedName.Namespace.Substring(lastIndex + 1, xmlQualifiedName.Namespace.Length - lastIndex - 1) + ":" + xmlQualifiedName.Name;
            }

            return xmlQualifiedName.Name;
        }
    }
}
