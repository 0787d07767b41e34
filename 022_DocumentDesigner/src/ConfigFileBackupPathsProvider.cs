/*
 * Gathers file paths for configuration backups: one per-user backup path, plus every file at any
 * depth under the custom documents folder whose extension matches one of a fixed set of decoded
 * suffixes. Two static helpers map a file name onto the custom documents area, redirecting
 * built-in template names and empty names under a decoded prefix.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Addins;
using Warehouse.Data;
using Warehouse.Presentation;

[Extension("/Warehouse/Data/ConfigFileBackupPaths")]
internal sealed class DocumentDesignerConfigFileBackupPathsProvider : IConfigFileBackupPathsProvider
{
    public static string GetUserBackupPath() => Path.Combine(StoragePaths.UserAppDataFolder, StringDecoder.Decode(-653584261));
    public IEnumerable<string> GetAll()
    {            
        var fi = new List<string>(); fi.Add(GetUserBackupPath());
        // Entries are compared case-insensitively against each file's extension after a shared
        // decoded string is prepended to each one.
        var supported = new[] { StringDecoder.Decode(-653587012), StringDecoder.Decode(-653584354), StringDecoder.Decode(-653584344), StringDecoder.Decode(-653584350), StringDecoder.Decode(-653584324), StringDecoder.Decode(-653584439), StringDecoder.Decode(-653584445) };
        // Without this check, Directory.GetFiles would throw DirectoryNotFoundException when the
        // folder is absent.
        if(Directory.Exists(StoragePaths.CustomDocumentsFolder))
        fi.AddRange(
            Directory.GetFiles(StoragePaths.CustomDocumentsFolder, StringDecoder.Decode(-653584420), SearchOption.AllDirectories)
            .Where(x => supported.Any(sx => Path.GetExtension(x).Equals(StringDecoder.Decode(-653584285) + sx, System.StringComparison.InvariantCultureIgnoreCase))));
        return fi;
    }

    public static string ResolveCustomDocumentPath(string fileName)
    {
        string file = Path.GetFileName(fileName);
        // Names that are not built-in templates come back unchanged, and a null fileName becomes
        // an empty string; empty file names, such as a path ending in a separator, fall through.
        if (file == null || (file != string.Empty && !StoragePaths.BuiltInDocumentTemplatesDirectories.ContainsValue(file))) { return fileName ?? string.Empty; }
        // An empty fileName gets a decoded default name in place of the file part.
        return Path.Combine(StoragePaths.CustomDocumentsFolder, StringDecoder.Decode(-653584426) + (string.IsNullOrEmpty(fileName) ? StringDecoder.Decode(-653587423) : file));
    }

    public static string GetCustomDocumentFileName(string fileName)
    {
        string file = Path.GetFileName(fileName);
        // Uses the same test as ResolveCustomDocumentPath but returns no folder, and a null
        // fileName yields null here rather than empty.
        if (file == null || (file != string.Empty && !StoragePaths.BuiltInDocumentTemplatesDirectories.ContainsValue(file))) { return file; }
        return StringDecoder.Decode(-653584426) + (string.IsNullOrEmpty(fileName) ? StringDecoder.Decode(-653587423) : file);
    }

}
