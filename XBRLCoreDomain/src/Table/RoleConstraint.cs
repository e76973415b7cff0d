namespace XBRLCoreDomain.Table
{
    /// <summary>
    /// Flags describing a role's table. Open columns or rows make the table open. The remaining
    /// flags depend on a particular axis or member.
    /// </summary>
    public record RoleConstraint
    {
        /// <summary>
        /// -Абсолютные ограничения, влияющие на открытость таблицы
        /// </summary>
        public bool HasOpenColumns { get; set; }
        public bool HasOpenRows { get; set; }

        /// <summary>
        /// -Условные ограничения зависящие от определённого оси или элемента
        /// </summary>
        public bool HasRowRcCode { get; set; }
        public bool Hidden { get; set; }
        public bool HasCalculated { get; set; }
    }
}
