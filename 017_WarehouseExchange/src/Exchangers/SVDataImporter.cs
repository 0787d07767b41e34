using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Data;

namespace Warehouse.Exchange.Exchangers
{
	abstract class SVDataImporter : ExchangerBase, IDataImporter
	{
		protected SVDataImporter()
		{
		}

		#region IDataExchanger implementation

		public override bool UsesEmail
		{
			get
			{
				return false;
			}
		}

		public override bool UsesEmailMessage
		{
			get
			{
				return false;
			}
		}

		#endregion

		#region IDataImporter implementation

		public bool UsesPropertyMap
		{
			get
			{
				return true;
			}
		}
		public string[] GetDataHeaders(ImportSettings settings)
		{
			if (settings == null ||
				settings.FileName == null)
			{
				throw new ArgumentNullException("file");
			}
			if (!File.Exists(settings.FileName))
			{
				throw new ArgumentException("No document name has been provided to Export.");
			}
			string[] headers = null;
			using (StreamReader sr = new StreamReader(File.Open(settings.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), settings.Encoding ?? Encoding.UTF8))
			{
				headers = GetDataHeaders(sr);
			}
			return headers;
		}

		internal string[] GetDataHeaders(StreamReader sr)
		{
			return ReadLine(sr);
		}

		public bool UsesEncoding { get { return true; } }
		/// <summary>
		/// Returns every data row as its tokens. Header mapping to properties is done by the caller
		/// using GetDataHeaders.
		/// </summary>
		public void ImportWithPropertyMap(ImportSettings settings, out string[][] data)
		{
			if (settings.FileName == null)
				throw new ArgumentNullException("No document name has been provided to Import.");
			if (!File.Exists(settings.FileName))
				throw new ArgumentException("No document name has been provided to Import.");
			DisplayLicenseLimitationWarning();

			bool limitationReached;
			using (StreamReader sr = new StreamReader(File.Open(settings.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), settings.Encoding ?? Encoding.UTF8))
			{
				data = Import(sr, out limitationReached);
			}
			if (limitationReached)
				throw new Warehouse.Business.Licensing.LicenseLimitationException(
						string.Format(Translator.GetString("Maximum record count limitation has been applied since {0} is registered as demo version. Purchase the full version to get rid of limit"), DataHelper.ProductName) +
						Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());
		}

		public void Import(ImportSettings settings, out object[] data)
		{
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// The first record is treated as the header and skipped. Records whose tokens are all
		/// blank are skipped and not counted. When unregistered, at most ten rows are returned.
		/// </summary>
		internal string[][] Import(StreamReader sr, out bool limitationReached)
		{
			List<string[]> lines = new List<string[]>();
			ReadLine(sr); // Reading out first line
			limitationReached = false;
			string[] tokens;
			while ((tokens = ReadLine(sr)) != null)
			{
				if (tokens.All(string.IsNullOrWhiteSpace)) continue;
				if ((LicenseConsumer.Current?.Status ?? LicenseConsumerStatus.Invalid) != LicenseConsumerStatus.Valid
					&& lines.Count >= 10)
				{
					limitationReached = true;
					break; // TEMP limitation for unregistered
				}
				lines.Add(tokens);
			}
			return lines.ToArray();
		}

		/// <summary>
		/// Reads one logical record, which may span several physical lines when a quoted field
		/// holds a line break. Fields are trimmed, and the separator falls back to a comma when
		/// Separator is null or empty. A trailing empty field is dropped, and an empty physical
		/// line yields an empty array. Null is returned only at end of data.
		/// </summary>
		private string[] ReadLine(StreamReader sr)
		{
			StringBuilder sb;
			char c;
			States state = States.Normal;

			sb = new StringBuilder();
			List<string> parts = new List<string>();
			string str;
			char separator = Separator?.FirstOrDefault() ?? ',';
			while ((str = sr.ReadLine()) != null)
			{
				var line = str;

				for (int i = 0; i < line.Length; i++)
				{
					c = line[i];
					switch (state)
					{
						case States.Normal:
							if (c == separator)
							{
								// Example: a<TAB>"b""c" yields "a" and b"c.
								parts.Add(sb.ToString().Trim());
								sb = new StringBuilder();
							}
							else if (c == '\"')
							{
								state = States.Quoted;
							}
							else
							{
								sb.Append(c);
							}
							break;
						case States.Quoted:
							if (c == '\"')
							{
								state = States.Quoted_Pending;
							}
							else
							{
								sb.Append(c);
							}
							break;
						case States.Quoted_Pending:

							// 
							// NOTE: States.Quoted_Pending is not needed really, it only provides additional error detection here in this implementation of state machine
							// 
							if (c == '\"')
							{
								sb.Append(c);
								state = States.Quoted;
							}
							else
							{
								// The character after a closing quote is consumed here. Normally
								// it is the separator, so no extra field is started.
								parts.Add(sb.ToString().Trim());
								sb = new StringBuilder();
								state = States.Normal;
							}
							break;
					}
				}

				// NOTE: Require for reestablishing a correct State.
				//       As this State accounts for reading line by line:
				//       If a New Line is found while parsing a Quoted section that needs to be preserved
				if (state == States.Quoted)
				{
					// This keeps the line break inside the quoted value, since ReadLine strips it.
					sb.AppendLine(); // NOTE: Required For CrLf Or New Line...
				}
				else break; // NOTE: terminate loop execution when state is anything other than Quoted. 
			}

			if (sb.Length > 0)
			{
				parts.Add(sb.ToString().Trim());
			}
			return parts.Count > 0 || str != null ? parts.ToArray() : null; // When new line causes error this is crucial for termination. 
		}

		#region Nested type: States

		// NOTE: Am Lucky That The Excel CSV File Format Is Rigidly Structured
		// NOTE: State Machine - Explicit To Outline The Problem & Expected Resolution
		// NOTE: Added Quoted_Pending For Proper Error Detection
		private enum States
		{
			Normal,
			Quoted,
			Quoted_Pending
		}

		#endregion
	}
}
