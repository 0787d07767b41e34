/*
 * Models a printable document whose body is a list of free-text lines. Callers fill the list
 * returned by FreeText, which is exposed to the form under the "FreeText" mapping, and printing
 * goes ahead without asking the user first.
 */
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;

internal sealed class FreeTextDocument : DocumentBase
{
	/// <summary>
	/// The only content state; it is created once and never replaced, so the list returned by
	/// FreeText is the one callers fill.
	/// </summary>
	readonly System.Collections.Generic.List<string> text = new System.Collections.Generic.List<string>();


	#region DocumentBase members
		
	public override string Name
	{
		get
		{
			return Translator.GetString(Translator.GetString("ДНЕВЕН Z ОТЧЕТ"));
		}
	}
	
	
	public override string FormName
	{
		get
		{
			return "Warehouse.Forms.Z.cs";
		}
	}
	
	
	public override bool CanAskUserBeforePrint
	{
		get { return false; }
	}
	
	#endregion	// DocumentBase members


	#region Document form mapping
	
	[FormMemberMapping("FreeText")]
	public System.Collections.Generic.List<string> FreeText
	{
		get
		{
			return text;
		}
	}

	#endregion	// Document form mapping


	#region Files
	
	public override string DefaultFileFormat
	{
		get
		{
			// Escaped braces survive this first formatting, so the result is itself a format
			// string; for a Name of "Report" it yields "Report_{0:yyyy-MM-dd}.{2}".
			return string.Format("{0}_{{0:yyyy-MM-dd}}.{{2}}", Name);
		}
	}
	#endregion	// Files
	

	#region ICloneable members
	
	public override object Clone()
	{
		// MemberwiseClone copies the reference to the text list, so a clone and its source share
		// and change the same lines.
		return MemberwiseClone();
	}
	#endregion	// ICloneable members
}
