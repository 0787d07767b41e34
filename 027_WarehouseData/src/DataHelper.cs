using System.IO.Compression;
using System.Reflection;

namespace Warehouse.Data;

/// <summary>
/// The product's names and links, which each program's start sets, and small helpers the
/// data layer shares.
/// </summary>
public static partial class DataHelper
{
    /// <summary>A stored field as this version names it: the fields had no other names before it, so it is the field itself.</summary>
    public static DbField GetMigratedDataField(DbField field) => field;

    /// <summary>Whether the exception or one of its inner exceptions is a <typeparamref name="T"/>.</summary>
    public static bool HasException<T>(Exception exception) where T : Exception
    {
        for (Exception current = exception; current != null; current = current.InnerException)
            if (current is T)
                return true;
        return false;
    }

    private static string productFullName;

    public static string ProductName { get; set; }

    /// <summary>The full name; the short name until a start sets one.</summary>
    public static string ProductFullName
    {
        get => productFullName ?? ProductName;
        set => productFullName = value;
    }

    public static string ProductSupportEmail { get; set; } = string.Empty;
    public static string CompanyName { get; set; } = string.Empty;
    public static string CompanyWebSite { get; set; } = string.Empty;
    public static string DownloadsPage { get; set; } = string.Empty;

    /// <summary>The assembly the product's images and layouts are embedded in.</summary>
    public static Assembly ResourcesAssembly { get; set; } = typeof(DataHelper).Assembly;

    /// <summary>The product's own name that its embedded resources start with (Warehouse.Images.add32.gif ...).</summary>
    public static string ProductNameAlternative { get; set; } = "Warehouse";

    /// <summary>The address of the online handbook.</summary>
    public static string HelpUrl { get; set; }

    /// <summary>Font family printed documents use when none is chosen.</summary>
    public static string DefaultDocumentsFont { get; set; } = "Arial";

    /// <summary>Raised for each [DbColumn] field value read from the database; a handler may replace it.</summary>
    public static event EventHandler<DbFieldEventArgs> GettingValueFromDb;
    /// <summary>Raised for each [DbColumn] field value before it is written; a handler may replace it.</summary>
    public static event EventHandler<DbFieldEventArgs> SettingValueToDb;
    /// <summary>Raised where a field's value is compared with the stored one.</summary>
    public static event EventHandler<DbFieldEventArgs> CheckingValueIsModified;

    internal static object OnGettingValueFromDb(DbColumnAttribute column, object value) => Raise(GettingValueFromDb, column, value);

    internal static object OnSettingValueToDb(DbColumnAttribute column, object value) => Raise(SettingValueToDb, column, value);

    private static object Raise(EventHandler<DbFieldEventArgs> handler, DbColumnAttribute column, object value)
    {
        if (handler == null || column == null || column.FieldName != null)
            return value;
        var args = new DbFieldEventArgs(column.DbField, value, column.MaxLength > 0 ? column.MaxLength : null);
        handler(null, args);
        return args.Value;
    }

    /// <summary>Runs long database commands one at a time off the caller's thread (the sync's saves).</summary>
    public static AsyncCommandRunner AsyncDataHelper { get; } = new AsyncCommandRunner();

    /// <summary>Whether the exception or one of its inner exceptions has the text in its message.</summary>
    public static bool ContainsInnerMessage(Exception ex, string text)
    {
        for (; ex != null; ex = ex.InnerException)
            if (ex.Message.Contains(text))
                return true;
        return false;
    }

    /// <summary>Runs the action on a pool thread and does not wait for it.</summary>
    public static void FireAndForget(Action action)
    {
        System.Threading.ThreadPool.QueueUserWorkItem(_ => action());
    }

    /// <summary>The same date and time marked as being of the kind (not converted).</summary>
    public static DateTime GetWithKind(DateTime value, DateTimeKind kind) => DateTime.SpecifyKind(value, kind);

    /// <summary>Unpacks gzip data.</summary>
    public static byte[] GUnZip(byte[] data)
    {
        using var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
        using var output = new MemoryStream();
        input.CopyTo(output);
        return output.ToArray();
    }

    /// <summary>The business works round the clock, so a document keeps the time it was made at.</summary>
    public static bool Is24HoursMode { get; set; }
}
