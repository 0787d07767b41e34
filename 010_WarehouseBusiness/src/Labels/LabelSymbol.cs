using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Labels
{
    /// <summary>
    /// A picture symbol for labels, read fresh from the data provider rather than cached.
    /// </summary>
    public class LabelSymbol
    {
        /// <summary>
        /// -1 marks a symbol that has not been saved yet.
        /// </summary>
        private long id = -1;

        /// <summary>
        /// Key — the identity the symbol is known by.
        /// </summary>
        [DbColumn(DataField.LabelSymbol__Id)]
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Description — the name shown in the symbol library window.
        /// </summary>
        [DbColumn(DataField.LabelSymbol__Name, 255)]
        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// The base name of the picture, without its extension.
        /// </summary>
        [DbColumn(DataField.LabelSymbol__FileName, 255)]
        public string FileName { get; set; } = String.Empty;

        /// <summary>
        /// The format the picture was saved in.
        /// </summary>
        [DbColumn(DataField.LabelSymbol__Format, 50)]
        public string Format { get; set; } = String.Empty;

        /// <summary>
        /// The picture itself, when it has one.
        /// </summary>
        [DbColumn(DataField.LabelSymbol__Data)]
        public byte[] Data { get; set; }

        /// <summary>
        /// Timestamp — stamped on every save.
        /// </summary>
        [DbColumn(DataField.LabelSymbol__UpdatedAt)]
        public DateTime UpdatedAt { get; set; } = DateTime.Now;

        /// <summary>
        /// The user that authored the record.
        /// </summary>
        [DbColumn(DataField.LabelSymbol__UserId)]
        public long UserId { get; set; }

        /// <summary>
        /// Saves the symbol through the data provider.
        /// </summary>
        public LabelSymbol CommitChanges()
        {
            // The timestamp is set before the save so the stored row carries it.
            UpdatedAt = DateTime.Now;
            BusinessDomain.DataAccessProvider.AddUpdateLabelSymbol(this);
            return this;
        }

        /// <summary>
        /// The full catalogue of symbols.
        /// </summary>
        public static LazyListModel<LabelSymbol> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllLabelSymbols<LabelSymbol>();
        }

        /// <summary>
        /// The symbol is read from the data provider on every call.
        /// </summary>
        public static LabelSymbol GetById(long symbolId)
        {
            return BusinessDomain.DataAccessProvider.GetLabelSymbol<LabelSymbol>(symbolId);
        }

        public static void Delete(long symbolId)
        {
            // Deletion is by id only; any in-memory instance is left as it is.
            BusinessDomain.DataAccessProvider.DeleteLabelSymbol(symbolId);
        }
    }
}
