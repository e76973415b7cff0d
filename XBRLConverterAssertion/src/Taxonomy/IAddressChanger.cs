namespace XBRLConverter.Assertion.Taxonomy
{
    /// <summary>
    /// A default Address Changer
    /// </summary>
    public interface IAddressChanger
    {
        /// <summary>
        /// Changes the HTTP address to local.
        /// </summary>
        /// <param name="httpAddress">The HTTP address.</param>
        /// <returns></returns>
        string? ChangeHttpAddressToLocal(string httpAddress);
    }
}
