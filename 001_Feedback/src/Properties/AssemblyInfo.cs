using System.Runtime.CompilerServices;

// Feedback.exe's start (Program.cs) calls the part's internal classes, which build into Warehouse.dll.
[assembly: InternalsVisibleTo("Feedback")]
