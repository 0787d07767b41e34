namespace Warehouse.Data;

/// <summary>
/// Where the program keeps its files: the configuration, the user's and the machine's data
/// folders, locales and document templates. The folders follow the product name until a start
/// sets them.
/// </summary>
public static class StoragePaths
{
    private static string userAppDataFolder;
    private static string commonAppDataFolder;

    /// <summary>File name of the configuration, in the user's data folder.</summary>
    public static string ConfigFile { get; set; } = "Warehouse.exe.config";

    /// <summary>Added to the names of the user's settings files.</summary>
    public static string ConfigFileSufix { get; set; } = string.Empty;

    public static string UserAppDataFolder
    {
        get => userAppDataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DataHelper.ProductName ?? string.Empty);
        set => userAppDataFolder = value;
    }

    public static string CommonAppDataFolder
    {
        get => commonAppDataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DataHelper.ProductName ?? string.Empty);
        set => commonAppDataFolder = value;
    }

    /// <summary>The folder the program runs from.</summary>
    public static string AppFolder => AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>The program's start file.</summary>
    public static string AppEntryFile => Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? string.Empty);

    public static string LocaleFolder => Path.Combine(AppFolder, "locale");
    public static string UserLocaleFolder => Path.Combine(UserAppDataFolder, "locale");
    public static string UpdatesFolder => Path.Combine(UserAppDataFolder, "Updates");
    public static string DocumentTemplatesFolder => Path.Combine(AppFolder, "DocumentTemplates");
    public static string CustomDocumentsFolder => Path.Combine(UserAppDataFolder, "Documents");

    /// <summary>The template folders that ship with the program (those under DocumentTemplatesFolder), each by its full path, with its name.</summary>
    public static Dictionary<string, string> BuiltInDocumentTemplatesDirectories =>
        (Directory.Exists(DocumentTemplatesFolder) ? Directory.GetDirectories(DocumentTemplatesFolder) : new string[0])
            .ToDictionary(folder => folder, folder => Path.GetFileName(folder));

    /// <summary>The first key that holds <paramref name="value"/>; false, with a null key, when none does.</summary>
    public static bool TryGetKey(this Dictionary<string, string> dictionary, string value, out string key)
    {
        key = dictionary.FirstOrDefault(pair => pair.Value == value).Key;
        return key != null;
    }
}
