namespace Warehouse.Business.Restaurant
{
    /// <summary>Строка для отображения: ресторан и фастфуд уже не различимы.</summary>
    public sealed class KdsLine
    {
        public long DetailId { get; set; }

        public int OperType { get; set; }

        public long ItemId { get; set; }

        public string ItemName { get; set; } = String.Empty;

        public double Quantity { get; set; }

        /// <summary>Модификаторы из первой части заметки.</summary>
        public IReadOnlyList<string> Modifiers { get; set; } = Array.Empty<string>();

        /// <summary>Свободная заметка к позиции — вторая часть заметки.</summary>
        public string Note { get; set; } = String.Empty;

        /// <summary>Причина возврата — третья часть заметки.</summary>
        public string ChangeNote { get; set; } = String.Empty;

        public long GroupId { get; set; }

        public string GroupCode { get; set; } = String.Empty;

        public bool Prepared { get; set; }

        /// <summary>
        /// Cleared for header-only combo parents so they have no ready button.
        /// </summary>
        public bool CanMark { get; set; } = true;

        public DateTime SavedAt { get; set; }

        /// <summary>
        /// This is set from the row here; ticket and course ages are built from the pending lines'
        /// values.
        /// </summary>
        public int AgeSeconds { get; set; }

        /// <summary>Ингредиент комбо, а не самостоятельная позиция.</summary>
        public bool IsComponent => ParentDetailId != 0;

        /// <summary>
        /// 0 means a standalone item; any other value is the DetailId of the combo parent.
        /// </summary>
        public long ParentDetailId { get; set; }

        /// <summary>Родитель комбо, показанный только заголовком своих ингредиентов.</summary>
        public bool HeaderOnly { get; set; }

        /// <summary>Id ингредиентов, поставленных за этой строкой.</summary>
        public List<long> ComponentIds { get; } = new List<long>();
    }
}
