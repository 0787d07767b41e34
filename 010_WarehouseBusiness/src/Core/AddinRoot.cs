using Mono.Addins;

// Warehouse.dll is the one add-in root of the program: the parts' [Extension] classes are read
// from it, at the extension points declared here and by the parts' [TypeExtensionPoint]s.
[assembly: AddinRoot ("Warehouse", "1.0")]
