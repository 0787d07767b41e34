/*
 * Maps file names, one executable and a set of libraries, to fixed byte arrays that the SUPTO
 * entry point passes to PresentationDomain.Run as its forExecutables argument.
 */
using System.Collections.Generic;

namespace MineLor
{
	internal static class FileSignatures
	{
		/// <summary>
		/// Keys are compared with the default ordinal, case-sensitive string comparer, and a
		/// duplicate key throws when the class initialises. Readonly only fixes the reference, so
		/// the entries themselves can still be changed at runtime.
		/// </summary>
		public static readonly Dictionary<string, byte[]> AllSignatures = new Dictionary<string, byte[]> {
			{ "Feedback.exe", new byte[] { 52, 118, 12, 65, 150, 169, 131, 113, 196, 183, 220, 102, 213, 186, 84, 246, 45, 101, 59, 124, 115, 110, 185, 203, 145, 222, 89, 189, 102, 112, 201, 110, } },
			{ "MineLor.Resources.dll", new byte[] { 37, 244, 184, 97, 136, 37, 4, 226, 114, 5, 23, 120, 120, 11, 185, 169, 200, 12, 25, 233, 142, 12, 158, 161, 145, 128, 252, 235, 7, 134, 200, 134, } },
			{ "Warehouse.AdvancedOperations.Business.dll", new byte[] { 143, 50, 175, 84, 114, 177, 231, 126, 93, 61, 137, 218, 85, 50, 151, 70, 238, 244, 117, 232, 208, 129, 26, 47, 32, 68, 157, 34, 138, 108, 223, 133, } },
			{ "Warehouse.AdvancedOperations.dll", new byte[] { 144, 167, 169, 36, 151, 240, 78, 125, 207, 51, 170, 5, 219, 168, 133, 136, 247, 17, 130, 241, 70, 83, 27, 222, 76, 220, 193, 109, 182, 33, 225, 153, } },
			{ "Warehouse.BarcodePrinter.dll", new byte[] { 245, 114, 143, 163, 242, 207, 171, 73, 108, 130, 100, 37, 206, 0, 170, 92, 255, 64, 111, 41, 191, 251, 124, 205, 85, 189, 115, 76, 63, 23, 28, 9, } },
			{ "Warehouse.Business.dll", new byte[] { 59, 202, 26, 210, 238, 58, 52, 160, 127, 151, 97, 142, 183, 211, 44, 41, 4, 181, 107, 56, 90, 250, 133, 32, 17, 57, 110, 243, 155, 73, 31, 254, } },
			{ "Warehouse.Component.dll", new byte[] { 173, 222, 126, 190, 95, 106, 33, 172, 74, 216, 113, 125, 121, 101, 209, 177, 115, 20, 167, 248, 216, 118, 207, 192, 131, 200, 130, 55, 149, 101, 107, 126, } },
			{ "Warehouse.Dashboard.dll", new byte[] { 132, 224, 55, 215, 86, 17, 193, 53, 194, 239, 179, 33, 98, 124, 39, 155, 19, 188, 249, 157, 46, 205, 155, 152, 55, 11, 18, 222, 149, 97, 227, 86, } },
			{ "Warehouse.DocumentDesigner.dll", new byte[] { 128, 141, 213, 133, 110, 78, 92, 75, 116, 41, 126, 255, 44, 214, 100, 215, 170, 104, 109, 231, 210, 100, 65, 119, 66, 60, 23, 52, 195, 201, 43, 176, } },
			{ "Warehouse.Exchange.dll", new byte[] { 114, 220, 16, 111, 126, 22, 236, 217, 171, 51, 1, 192, 147, 51, 142, 37, 194, 133, 11, 79, 86, 10, 26, 40, 68, 121, 202, 107, 174, 41, 204, 82, } },
			{ "Warehouse.FiscalManager.dll", new byte[] { 101, 218, 173, 13, 83, 96, 14, 146, 232, 210, 13, 43, 165, 120, 245, 101, 143, 100, 16, 237, 214, 147, 99, 104, 181, 223, 245, 169, 199, 18, 110, 230, } },
			{ "Warehouse.Hardware.dll", new byte[] { 180, 93, 210, 100, 15, 59, 105, 240, 83, 161, 23, 180, 37, 108, 77, 167, 112, 197, 184, 76, 84, 124, 126, 177, 184, 170, 247, 190, 45, 228, 150, 94, } },
			{ "Warehouse.Hardware.Obrarix.dll", new byte[] { 244, 44, 122, 100, 160, 75, 32, 27, 243, 157, 20, 243, 107, 99, 56, 40, 115, 182, 32, 64, 151, 87, 134, 219, 239, 203, 66, 134, 12, 188, 219, 50, } },
			{ "Warehouse.Licensing.dll", new byte[] { 13, 172, 28, 109, 114, 122, 133, 163, 60, 105, 103, 114, 84, 91, 134, 45, 65, 234, 157, 181, 89, 176, 67, 16, 100, 86, 210, 97, 10, 91, 10, 87, } },
			{ "Warehouse.Payments.dll", new byte[] { 89, 197, 73, 106, 54, 110, 11, 181, 38, 103, 160, 46, 34, 202, 166, 240, 218, 191, 247, 3, 37, 190, 188, 207, 208, 199, 101, 240, 71, 138, 109, 254, } },
			{ "Warehouse.Presentation.dll", new byte[] { 181, 71, 18, 164, 41, 176, 48, 20, 194, 126, 252, 183, 225, 213, 240, 93, 24, 98, 224, 82, 23, 150, 6, 202, 153, 202, 209, 145, 233, 199, 18, 152, } },
			{ "Warehouse.ReportDesigner.dll", new byte[] { 46, 152, 162, 160, 233, 151, 128, 132, 8, 81, 55, 19, 245, 244, 53, 81, 242, 23, 54, 111, 1, 35, 163, 226, 172, 151, 170, 199, 187, 80, 134, 134, } },
			{ "Warehouse.Server.dll", new byte[] { 47, 11, 5, 77, 124, 61, 248, 234, 253, 252, 221, 197, 70, 185, 39, 150, 14, 121, 5, 200, 152, 6, 177, 158, 24, 91, 128, 22, 35, 246, 60, 165, } },
			{ "Warehouse.Sync.Common.dll", new byte[] { 253, 64, 142, 249, 240, 219, 115, 103, 57, 195, 155, 155, 93, 99, 222, 233, 153, 34, 107, 204, 29, 84, 199, 139, 176, 99, 113, 217, 218, 46, 192, 77, } },
			{ "Warehouse.Sync.dll", new byte[] { 237, 167, 95, 15, 29, 200, 12, 200, 184, 98, 161, 148, 151, 242, 166, 239, 43, 20, 164, 105, 60, 214, 215, 162, 39, 185, 15, 212, 234, 119, 235, 24, } },
			{ "Warehouse.TouchScreen.dll", new byte[] { 86, 55, 247, 114, 1, 157, 146, 150, 252, 93, 40, 116, 150, 32, 125, 152, 78, 49, 106, 37, 173, 32, 136, 202, 232, 204, 242, 61, 96, 24, 84, 230, } },
			{ "Warehouse.Updates.dll", new byte[] { 253, 210, 111, 37, 142, 46, 129, 73, 34, 163, 183, 148, 208, 29, 70, 108, 7, 145, 188, 248, 33, 207, 203, 53, 247, 41, 248, 72, 64, 131, 37, 1, } },
			{ "Warehouse.Widgets.dll", new byte[] { 92, 206, 174, 1, 13, 177, 17, 212, 178, 133, 215, 197, 175, 193, 80, 203, 8, 24, 214, 240, 119, 17, 237, 153, 102, 92, 113, 108, 0, 244, 96, 176, } },
		};
	}
}
