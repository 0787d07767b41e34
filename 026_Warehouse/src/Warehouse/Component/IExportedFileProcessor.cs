using System;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business.Exchange;
using Warehouse.Component.Documenting;

namespace Warehouse.Component
{
	/// <summary>
	/// An add-in that works on the files an export has written (shares them, adds to the e-mail
	/// they are sent with ...), for the exported types it is available for.
	/// </summary>
	[TypeExtensionPoint ("/Warehouse/Component/ExportedFileProcessor")]
	public interface IExportedFileProcessor
	{
		string TypeName { get; }
		bool IsAvailableForType (Type type);
		void ProcessExportedFile (ExportSettings settings, string [] resultFileNames, IList<Form> forms);
	}
}
