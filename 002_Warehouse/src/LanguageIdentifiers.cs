/// <summary>
/// The texts the server settings panel shows, as keys for the translator (an untranslated key is
/// shown as it is).
/// </summary>
static class LanguageIdentifiers
{
	public const string EnabledLabel = "Enabled";
	public const string NameLabel = "Name:";
	public const string DataTypeLabel = "Type:";
	public const string ServerPort = "Port:";
	public const string ServerBasePath = "Base path:";
	public const string UsernameLabel = "User name:";
	public const string PasswordLabel = "Password:";
	public const string AdminPasswordLabel = "Administrator password:";
	public const string ServerInputFolder = "Input folder:";
	public const string ServerOutputFolder = "Output folder:";
	public const string ServerErrorFolder = "Error folder:";
	public const string ServerFilePattern = "File mask:";
	public const string ChooseAlvavikFolder = "Choose the input folder";
	public const string ChooseExportFolder = "Choose the output folder";
	public const string ChooseServerErrorFolder = "Choose the error folder";
	public const string ServerFtpHost = "FTP host:";
	public const string FtpServerUsername = "FTP user name:";
	public const string FtpServerPassword = "FTP password:";
	public const string FtpServerPath = "FTP folder:";
	public const string LogicalAddress = "Logical address:";
	public const string LicenseRequired = "Requires the licence \"{0}\"";
}
