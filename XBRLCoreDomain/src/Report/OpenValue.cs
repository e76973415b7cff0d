/*
 * Holds a value for an open dimension member together with a generated ID. Equality and hashing
 * use only Value and MemberDimension, so two instances with different IDs still compare equal.
 */
namespace XBRLCoreDomain.Report
{
    public record OpenValue 
    {
        public OpenValue(string memberDimension, string value) 
        {
            MemberDimension = memberDimension;
            Value = value;
            // Each instance built here gets a fresh ID. The parameterless constructor leaves all
            // three properties null.
            ID = Guid.NewGuid().ToString();
        }
        public OpenValue() { }

        public string MemberDimension { get; set; }
        public string ID { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Проверка двух <see cref="OpenValue">объектов</see> на эвивалентность
        /// </summary>
        /// <param name="openValue"></param>
        /// <returns></returns>
        public virtual bool Equals(OpenValue? openValue)
        {
            if(openValue != null)
            {
                return openValue.Value == this.Value && openValue.MemberDimension == this.MemberDimension;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Summing the two hashes gives equal objects equal codes, and a null part counts as
            // zero.
            return (this.Value?.GetHashCode() ?? 0) + (this.MemberDimension?.GetHashCode() ?? 0);
        }
    }
}
