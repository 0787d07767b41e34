namespace Warehouse.Business.Restaurant
{
    /// <summary>
    /// Заказ как его видят на кухне: все позиции одного чека фастфуда или одного стола
    /// в ресторане (<see cref="KdsBoard"/>).
    /// </summary>
    public sealed class KdsTicket
    {
        public string Key { get; set; } = String.Empty;

        public int OperType { get; set; }

        public long Acct { get; set; }

        public long LocationId { get; set; }

        public string LocationName { get; set; } = String.Empty;

        public long PartnerId { get; set; }

        public string PartnerName { get; set; } = String.Empty;

        public long OperatorId { get; set; }

        public string OperatorName { get; set; } = String.Empty;

        public string OrderId { get; set; } = String.Empty;

        public DateTime OpenedAt { get; set; }

        /// <summary>
        /// This is the oldest pending line's age in seconds, or 0 when all lines are prepared.
        /// </summary>
        public int AgeSeconds { get; set; }

        /// <summary>Сколько позиций заказа еще не готово.</summary>
        public int PendingCount { get; set; }

        /// <summary>Партии заказа: позиции, сохраненные почти одновременно.</summary>
        public List<KdsCourse> Courses { get; } = new List<KdsCourse>();
    }

    /// <summary>
    /// Партия: позиции заказа, сохраненные в пределах <see cref="KdsBoard.CourseTolerance"/>.
    /// </summary>
    public sealed class KdsCourse
    {
        /// <summary>
        /// Courses are numbered from 1 in save order within the ticket.
        /// </summary>
        public int Number { get; set; }

        public DateTime StartedAt { get; set; }

        public int AgeSeconds { get; set; }

        public List<KdsLine> Lines { get; } = new List<KdsLine>();
    }
}
