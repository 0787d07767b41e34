namespace Warehouse.Business
{
    /// <summary>
    /// Informação extra para o import de dados, passada a IExportImportService quando o import e manual
    /// e depende de informação que o utilizador tem de indicar, nao existe no ficheiro.
    /// </summary>
    public class ImportSettings
    {
        readonly object container;
        readonly bool usesLocation;

        /// <summary>Contentor (página/objeto) que pediu o import; null = sem contentor.</summary>
        public object Container { get { return this.container; } }

        /// <summary>Indica se o serviço que pede o import é orientado a Location.</summary>
        public bool UsesLocation { get { return this.usesLocation; } }

        /// <summary>Ficheiro escolhido pelo utilizador.</summary>
        public string FileName { get; set; }

        /// <summary>Location escolhido; null = nenhum.</summary>
        public long? LocationId { get; set; }

        /// <summary>Encoding of the chosen file; null reads it as UTF-8.</summary>
        public System.Text.Encoding Encoding { get; set; }

        /// <summary>The importer that brings the entity's data (a suggestion's automatic import); null = the one the user chooses.</summary>
        public Exchange.IDataImporter Importer { get; set; }

        /// <summary>The page that asks for the import (an operation's page, whose partner and date an importer may set); null = none.</summary>
        public object Sender { get; set; }

        /// <summary>The id, on the outside service, of the one document or entity to import; null = the user chooses.</summary>
        public object ImportEntityId { get; set; }

        /// <summary>What the imported entities' checks are handed (the type of the operations an import makes).</summary>
        public Entities.StateHolder State { get; set; }

        /// <summary>
        /// Sets only the Location flag. Container stays null.
        /// </summary>
        public ImportSettings(bool usesLocation)
        {
            this.usesLocation = usesLocation;
        }

        /// <summary>
        /// Sets only the container. UsesLocation stays false.
        /// </summary>
        public ImportSettings(object container)
        {
            this.container = container;
        }

        /// <summary>
        /// No container and not Location-oriented.
        /// </summary>
        public ImportSettings() { }
    }
}
