/*
 * Supplies the SQL Server expressions for the current date-time and the current date to the shared
 * SqlHelper base.
 */
namespace Warehouse.Data.MSSQL;

public class MssqlHelper : SqlHelper
{
    internal MssqlHelper(FieldTranslationCollection fTrans) : base(fTrans)
    {

    }

    public override string CurrentDateTimeFunction
    {
        get
        {
            return "GETDATE()";
        }
    }

    public override string CurrentDateFunction
    {
        get
        {
            return "CONVERT(date, FORMAT(getdate(), 'yyyy-MM-dd'))";
        }
    }
}
