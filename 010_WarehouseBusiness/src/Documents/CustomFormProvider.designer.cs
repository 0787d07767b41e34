using Mono.Addins;
using Warehouse.Business.Documents;

// The forms the parts add are read at this path (ComponentHelper.GetFormXmlRoot), where their
// CustomFormProvider classes register.
[assembly: ExtensionPoint ("/Warehouse/Business/Documenting/FormTemplate", ObjectType = typeof (CustomFormProvider))]
