/// <summary>
/// How the names of a person are joined: a first and a last name make a full name with
/// <see cref="DatabaseUserSeparator"/> between them.
/// </summary>
static class SecurityContext
{
	public const string DatabaseUserSeparator = " ";
}
