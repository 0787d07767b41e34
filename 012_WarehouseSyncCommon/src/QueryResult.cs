using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Easy and small class for sending datatable between clients and server.
    /// </summary>
    public class QueryResult
    {
        #region Private members
        /// <summary>
        /// Only set by the producer; it is not checked against the number of rows in Data.
        /// </summary>
        private int recordsAffected;
        private string[] columnNames;
        /// <summary>
        /// Read alongside columnNames by position, so index i in both arrays describes the same
        /// column.
        /// </summary>
        private string[] columnTypeNames;
        /// <summary>
        /// Each array is one row whose values line up with ColumnNames by index.
        /// </summary>
        private List<object[]> data;
        #endregion

        #region Constructor
        public QueryResult() { }
        #endregion

        #region Properties
        /// <summary>
        /// How many records were returned
        /// </summary>
        public int RecordsAffected 
        { 
            get => this.recordsAffected; 
            set => this.recordsAffected = value; 
        }

        /// <summary>
        /// Column names
        /// </summary>
        public string[] ColumnNames 
        { 
            get => this.columnNames; 
            set => this.columnNames = value; 
        }

        /// <summary>
        /// Column types
        /// </summary>
        public string[] ColumnTypeNames 
        { 
            get => this.columnTypeNames; 
            set => this.columnTypeNames = value; 
        }

        /// <summary>
        /// All data. Each object array is a table row
        /// </summary>
        public List<object[]> Data 
        { 
            get => this.data; 
            set => this.data = value; 
        }

        /// <summary>
        /// Returns all the data as string
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // The header line is written even when no columns or data are set, e.g. "Rows: 0".
            result.AppendLine("Rows: " + this.RecordsAffected);
            if (columnNames != null)
            {
                result.AppendLine(string.Join("\t", columnNames));
            }
            if (this.Data != null)
            {
                foreach (object[] line in this.Data)
                {
                    // Null cells print as "<NULL>" so they stay distinct from empty strings in the
                    // tab-separated output; a null row array would throw here.
                    result.AppendLine(string.Join("\t", line.Select(a => a == null ? "<NULL>" : a.ToString())));
                }
            }
            return result.ToString();
        }
        #endregion
    }
}
