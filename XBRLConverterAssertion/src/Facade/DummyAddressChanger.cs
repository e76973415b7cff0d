/*
 * An address changer that returns each given address unchanged.
 */
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion.Facade
{
    public class DummyAddressChanger : IAddressChanger
    {
        public string ChangeHttpAddressToLocal(string httpAddress)
        {
            return httpAddress;
        }
    }
}
