/// <summary>The texts of the server settings that only the Tanzanian servers use.</summary>
static class ServerConstants
{
	public const string BureauLicenseNumber = "Bureau licence number:";
	public const string UseHttpsLabel = "Use HTTPS";
	public const string CertificateLabel = "Certificate:";
}
