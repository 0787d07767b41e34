using System.Globalization;
using System.IO;
using NGettext;
using Warehouse.Business;
using Warehouse.Business.Localization;
using Warehouse.Business.MOTranslator;
using Warehouse.Data;
using Xunit;

/// <summary>A translation catalog as the editor saves it compiles to a .mo that gettext reads back.</summary>
public class LocalizationTests
{
    [Fact]
    public void EditedCatalogCompilesToMoThatGettextReads()
    {
        PoFile po = PoFile.Parse(new StringReader(@"msgid """"
msgstr ""Content-Type: text/plain; charset=UTF-8\n""

msgid ""Save""
msgstr ""Speichern""

msgctxt ""Menu""
msgid ""File""
msgstr ""Datei""

#, fuzzy
msgid ""Close""
msgstr ""Schließen""

msgid ""Line\nbreak""
msgstr ""Zeilen\numbruch""
"));
        po.GetOrAdd(null, "Open").MsgStr = "Öffnen";

        var mo = new MemoryStream();
        MoWriter.Write(mo, po.Entries);
        mo.Position = 0;
        var catalog = new Catalog(mo, new CultureInfo("de-DE"));

        Assert.Equal("Speichern", catalog.GetString("Save"));
        Assert.Equal("Öffnen", catalog.GetString("Open"));
        Assert.Equal("Datei", catalog.GetParticularString("Menu", "File"));
        Assert.Equal("Zeilen\numbruch", catalog.GetString("Line\nbreak"));
        // A fuzzy entry is not used at runtime.
        Assert.Equal("Close", catalog.GetString("Close"));
    }

    [Fact]
    public void AHeadersCommentsAreWrittenOnceAfterALoadAndSave()
    {
        const string text = "# German translation\n#, fuzzy\nmsgid \"\"\nmsgstr \"\"\n\"Language: de\\n\"\n\nmsgid \"Save\"\nmsgstr \"Speichern\"\n";
        var written = new StringWriter();
        PoFile.Parse(new StringReader(text)).Write(written);

        Assert.Equal(text, written.ToString());
    }

    [Fact]
    public void ATranslationContextTranslatesIntoItsLanguageUntilItIsDisposed()
    {
        ITranslationProvider previous = Translator.GetHelper();
        // the program's own language is English here, whatever an earlier test configured
        BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder { Localization = "en" };
        string package = BusinessDomain.AppConfiguration?.LocalePackageFileName ?? DataHelper.ProductName;
        string folder = Path.Combine(StoragePaths.LocaleFolder, "de", "LC_MESSAGES");
        Directory.CreateDirectory(folder);
        var po = new PoFile();
        po.GetOrAdd(null, "Cancel").MsgStr = "Abbrechen";
        MoWriter.Write(Path.Combine(folder, package + ".mo"), po.Entries);
        try {
            Translator.Init(new MOTranslationProvider());
            using (new TranslationContext("de")) {
                Assert.Equal("Abbrechen", Translator.GetString(TranslationContext.Cancel));
                // a language with no catalog keeps the texts as they are
                using (new TranslationContext("fr"))
                    Assert.Equal("Cancel", Translator.GetString("Cancel"));
                Assert.Equal("Abbrechen", Translator.GetString("Cancel"));
            }
            Assert.Equal("Cancel", Translator.GetString("Cancel"));
        } finally {
            Directory.Delete(Path.Combine(StoragePaths.LocaleFolder, "de"), true);
            Translator.Init(previous);
        }
    }
}
