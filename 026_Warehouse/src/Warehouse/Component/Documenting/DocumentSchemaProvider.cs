using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;

[assembly: ExtensionPoint ("/Warehouse/Component/Documenting/DocumentSchema", ObjectType = typeof (Warehouse.Component.Documenting.DocumentSchemaProvider))]

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// Document schemas (sets of form templates) that a part keeps beside the built-in template
	/// folders, registered at /Warehouse/Component/Documenting/DocumentSchema: each loaded form is
	/// handed to them (LoadForm), so that they can add what the schema keeps for it.
	/// </summary>
	public abstract class DocumentSchemaProvider
	{
		/// <summary>The registered providers; none before the add-ins are started.</summary>
		public static IEnumerable<DocumentSchemaProvider> All =>
			AddinManager.IsInitialized ? AddinManager.GetExtensionObjects<DocumentSchemaProvider> ("/Warehouse/Component/Documenting/DocumentSchema") : new DocumentSchemaProvider [0];

		/// <summary>The schemas by their folder, each named.</summary>
		public abstract Dictionary<string, string> GetAllDocumentSchemas ();

		/// <summary>The built-in templates folder that a schema's document starts from, or an empty string.</summary>
		public abstract string GetDefaultTemplatesFolder (string document);

		/// <summary>Called with each form loaded from the templates of <paramref name="templatesPath"/>.</summary>
		public abstract void OnFormLoaded (Form form, string templatesPath);

		/// <summary>Checks every form of every schema; false when one is not valid.</summary>
		public abstract bool ValidateAllForms (WorkflowManagerBase inspector, ValidateCallback errorHandlingCallback);
	}
}
