/*
 * Import plug-in that turns a document file into operation rows by sending it to an online
 * document-reading service. The host is told, through fixed property answers, that it reads one
 * file and uses no folder, e-mail, property map or encoding. Import stops early, returning an
 * empty array, when the license is missing, the service is off or not configured, the container is
 * not an Operation, or the file cannot be read. Otherwise it posts the file as Base64 through
 * SharedDocumentExchange2.SyncWithRetries with SendRequest as the transport, while a progress
 * dialog pulses. The JSON reply is parsed, and each detail line becomes one
 * OperationImportDescription.
 */
using Gtk;
using Mono.Addins;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Warehouse.Business;
using Warehouse.Business.Exchange;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Exchange;

[Extension("/Warehouse/Business/Exchange")]
internal sealed class SharedDocumentExchange : IDataImporter, IDataExchanger
{
	public string ExchangeId
	{
		get
		{
			return StringResources.GetString(-1678067088);
		}
	}

	public string ExchangeType
	{
		get
		{
			return Translator.GetString(StringResources.GetString(-1678067088), null);
		}
	}

	public string[] FileMasks
	{
		get
		{
			return new string[]
			{
				StringResources.GetString(-1678067115),
				StringResources.GetString(-1678067111),
				StringResources.GetString(-1678067123),
				StringResources.GetString(-1678067151),
				StringResources.GetString(-1678067164),
				StringResources.GetString(-1678067160),
				StringResources.GetString(-1678067169)
			};
		}
	}

	public string DefaultFileExtension
	{
		get
		{
			return StringResources.GetString(-1678067197);
		}
	}

	public string DefaultFileName
	{
		get
		{
			return null;
		}
	}

	public bool IsAvailable
	{
		get
		{
			// Offered only once SharedDocumentExchange2 reports a replica id.
			return SharedDocumentExchange2.HasReplicaId();
		}
	}

	public bool UsesFile
	{
		get
		{
			return true;
		}
	}

	public bool AllowExportedFileOpen
	{
		get
		{
			return false;
		}
	}

	public bool AllowFileFormat
	{
		get
		{
			return false;
		}
	}

	public bool UsesFolder
	{
		get
		{
			return false;
		}
	}

	public bool UsesEmail
	{
		get
		{
			return false;
		}
	}

	public bool UsesEmailMessage
	{
		get
		{
			return false;
		}
	}

	public string Separator
	{
		get
		{
			return null;
		}
	}

	public object GetCustomWidget(DataExchangeSet settings)
	{
		return null;
	}

	public bool SupportsType(Type containerType)
	{
		// Accepts OperationImportDescription and its subclasses, the type Import produces.
		return typeof(OperationImportDescription).IsAssignableFrom(containerType);
	}

	public bool UsesPropertyMap
	{
		get
		{
			return false;
		}
	}

	public bool UsesEncoding
	{
		get
		{
			return false;
		}
	}

	public string[] GetDataHeaders(ImportSettings settings)
	{
		return null;
	}

	public void ImportWithPropertyMap(ImportSettings settings, out string[][] data)
	{
		// Property-map import is unsupported, in line with UsesPropertyMap returning false.
		throw new NotSupportedException();
	}

	public void Import(ImportSettings settings, out object[] data)
	{
		if (WarehouseLicenseConsumer.GetInstance().Status == LicenseConsumerStatus.NoLicense)
		{
			// With no license, the method throws before anything is read or sent.
			throw new LicenseLimitationException(string.Format(Translator.GetString(StringResources.GetString(-1678066956), null), DataHelper.ProductName) + Warehouse.Licensing.LicenseHelper.GetLicenseLimitationWarningAddon());
		}
		// Set first so every early return below hands back an empty array rather than null.
		data = Array.Empty<object>();
		if (!ServiceHelper.CheckServiceEnabled(ServiceType.AiDocumentImporter) || !ServiceHelper.CheckServiceConfigured(ServiceType.AiDocumentImporter))
		{
			// If the service is off or unconfigured, OK opens management through
			// TryManagerOperation and Cancel just returns. Either way nothing is imported.
			using (MessageOkCancel messageOkCancel = new MessageOkCancel(Translator.GetString(StringResources.GetString(-1678067088), null), StringResources.GetString(-1678074680), Translator.GetString(StringResources.GetString(-1678067042), null), StringResources.GetString(-1678077371)))
			{
				if (messageOkCancel.Run() != ResponseType.Ok)
				{
					return;
				}
			}
			ClientSessionHelper.TryManagerOperation(true, false);
			return;
		}
		if (!(settings.Container is Operation))
		{
			return;
		}
		// A missing or unreadable file ends the import quietly with no rows.
		if (string.IsNullOrWhiteSpace(settings.FileName) || !File.Exists(settings.FileName))
		{
			return;
		}
		byte[] fileData;
		try
		{
			fileData = File.ReadAllBytes(settings.FileName);
		}
		catch
		{
			return;
		}
		string errorCode = null;
		string text = null;
		Exception requestException = null;
		using (MessageProgress messageProgress = new MessageProgress(Translator.GetString(StringResources.GetString(-1678067415), null), Translator.GetString(StringResources.GetString(-1678066800), null), StringResources.GetString(-1678074680), false))
		{
			messageProgress.Show();
			// After 10 seconds the dialog text is replaced once with a longer message.
			// messageChanged stops later pulse ticks from setting it again.
			DateTime retryWaitThreshold = DateTime.Now.AddSeconds(10.0);
			bool messageChanged = false;
			ComponentHelper.RunBackgroundAction(delegate
			{
				try
				{
					ServiceResponse response = new ServiceResponse();
					response.SetTimeout(300);
					Dictionary<string, string> requestParams = new Dictionary<string, string>();
					requestParams.Add(StringResources.GetString(-1678066866), Convert.ToBase64String(fileData));
					requestParams.Add(StringResources.GetString(-1678066888), StringResources.GetString(-1678060431));
					requestParams.Add(StringResources.GetString(-1678066903), StringResources.GetString(-1678066918));
					// SyncWithRetries receives SendRequest as its transport and returns an error
					// code. The reply body is then read from response.
					errorCode = SharedDocumentExchange2.SyncWithRetries(response, new Func<byte[], byte[], byte[], byte[]>(SharedDocumentExchange.SendRequest), requestParams);
					text = response.GetText();
				}
				catch (Exception exception)
				{
					// The exception is kept and shown after the progress dialog closes, on the
					// calling thread.
					requestException = exception;
				}
			}, delegate
			{
				messageProgress.PulseCallback();
				if (messageChanged || DateTime.Now < retryWaitThreshold)
				{
					return;
				}
				messageChanged = true;
				messageProgress.MessageWrapping = true;
				messageProgress.Message = Translator.GetString(StringResources.GetString(-1678066712), null);
				messageProgress.CustomProgressText = true;
				messageProgress.ProgressText = Translator.GetString(StringResources.GetString(-1678066800), null);
			}, 100);
		}
		// When an exception was caught, errorCode and text stay null, so the checks below still
		// run after this dialog.
		if (requestException != null)
		{
			MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678066936), null), ErrorSeverity.Error, requestException, MessageButtons.Ok);
		}
		if (!string.IsNullOrWhiteSpace(errorCode))
		{
			ErrorHandling.LogError(StringResources.GetString(-1678067456) + errorCode, ErrorSeverity.Fatal);
			// Every error code is logged as fatal. One specific code gets its own message, and all
			// others get the generic failure message.
			if (errorCode == StringResources.GetString(-1678067219))
			{
				MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678067259), null), ErrorSeverity.Error, null, MessageButtons.Ok);
				return;
			}
			MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678066936), null), ErrorSeverity.Error, null, MessageButtons.Ok);
			return;
		}
		else
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				ErrorHandling.LogError(StringResources.GetString(-1678067593), ErrorSeverity.Fatal);
				MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678066936), null), ErrorSeverity.Error, null, MessageButtons.Ok);
				return;
			}
			SharedDocumentDescription sharedDocumentDescription = JsonConvert.DeserializeObject<SharedDocumentDescription>(text);
			// A reply with no description or no detail lines returns an empty array without a
			// message.
			if (((sharedDocumentDescription != null) ? sharedDocumentDescription.Details : null) == null || sharedDocumentDescription.Details.Count == 0)
			{
				return;
			}
			BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678067648), sharedDocumentDescription.Title, null);
			data = (from detail in sharedDocumentDescription.Details
			select new OperationImportDescription
			{
				Code = detail.ItemCode,
				Barcode = detail.ItemBarcode,
				ItemName = detail.ItemName,
				MUnit = detail.MUnit,
				Price = new double?(BusinessDomain.AppConfiguration.VATIncluded ? detail.PriceWithTax : detail.PriceWithoutTax),
				Quantity = detail.Quantity,
				Discount = detail.Discount,
				Lot = detail.LotNumber,
				ExpirationDate = (detail.ExpirationDate ?? DateTime.MinValue)
			}).Cast<object>().ToArray<object>();
			return;
		}
	}

	private static byte[] SendRequest(byte[] serviceType, byte[] operation, byte[] data)
	{
		// Packs the three arrays with EncodeRestParameters into one POST body, blocks on .Result
		// for the reply, and returns the body bytes without checking the status code.
		byte[] result;
		using (HttpClient httpClient = new HttpClient())
		{
			httpClient.Timeout = TimeSpan.FromMinutes(5.0);
			// Turning off Expect: 100-continue sends the body at once instead of waiting for an
			// interim server reply.
			httpClient.DefaultRequestHeaders.ExpectContinue = new bool?(false);
			httpClient.DefaultRequestHeaders.Add(StringResources.GetString(-1678067673), DataHelper.ProductName + StringResources.GetString(-1678067690));
			HttpContent content = new ByteArrayContent(ArrayExtensions.EncodeRestParameters(new byte[][]
			{
				serviceType,
				operation,
				data
			}));
			// The relative path is resolved against the endpoint base by the standard Uri rules,
			// so a base without a trailing slash has its last segment replaced.
			HttpRequestMessage request = new HttpRequestMessage
			{
				Method = HttpMethod.Post,
				RequestUri = new Uri(new Uri(ClientConfiguration.GetEndpointBase()), StringResources.GetString(-1678067711)),
				Content = content
			};
			request.Content.Headers.ContentType = new MediaTypeHeaderValue(StringResources.GetString(-1678067486));
			result = httpClient.SendAsync(request).Result.Content.ReadAsByteArrayAsync().Result;
		}
		return result;
	}
}
