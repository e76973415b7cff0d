/*
 * Looks up localized strings by key in the XBRLAssertion resources of this assembly, through one
 * ResourceManager built once by the static constructor.
 */
using System;
using System.Resources;
using System.Text;

namespace XBRLConverter.Assertion
{
    internal class AssemblyResources
    {
        static readonly ResourceManager staticResourceManager;

        static AssemblyResources()
        {
            staticResourceManager = new System.Resources.ResourceManager("XBRLAssertion", typeof(AssemblyResources).Assembly);
        }

        public static string GetName(string Key)
        {
            return staticResourceManager.GetString(Key);
        }
    }
}
