/*
 * Entry point of the feedback program. It pre-initializes the presentation layer and parses
 * command-line settings. It may then switch the user data folder to where an error log exists,
 * initializes configuration, add-ins, error hooks, translation and form resources, and runs the
 * error report dialog. Any exception is logged as fatal. Deinitialization and Gtk quit run on
 * every exit path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Feedback;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;

public sealed partial class Program
{
	public static void Main(string[] args)
	{
		try
		{
			// Returning here still runs the finally block.
			if (!PresentationDomain.PreInit(args))
				return;

			ParseArguments(args);
			string oldPath;
			// The resource string tested here is the same one ParseArguments uses as the default
			// product name. The suffixed folder is kept only if the log file exists there;
			// otherwise the old folder is restored.
			if (!File.Exists(ErrorHandling.ErrLogFileName) && ErrorHandling.ErrLogFileName.Contains(ResourceStrings.GetString(-484464983)))
			{
				oldPath = StoragePaths.UserAppDataFolder;
				StoragePaths.UserAppDataFolder += ResourceStrings.GetString(-484464961);
				if (!File.Exists(ErrorHandling.ErrLogFileName))
					StoragePaths.UserAppDataFolder = oldPath;
			}

			// ParseArguments has already run, so the names and config path it sets are in place
			// for these calls.
			BusinessDomain.InitAppConfiguration();
			BusinessDomain.InitAddins(null);
			ErrorHandlingGlib.HookErrors(null);
			Translator.Init(new Warehouse.Business.MOTranslator.MOTranslationProvider());
			FormHelper.Init(new ResourceNameProvider());

			using (var app = new ErrorReportDialog())
				app.Run();
		}
		catch (Exception ex)
		{
			ErrorHandling.LogException(ex, ResourceStrings.GetString(-484464830), ErrorSeverity.Fatal);
		}
		finally
		{
			BusinessDomain.Deinitialize();
			Gtk.Application.Quit();
		}
	}

	/// <summary>
	/// Sets product and company names and the config file path from command line arguments.
	/// </summary>
	/// <param name="arguments">List of command line arguments.</param>
	static void ParseArguments(IEnumerable<string> arguments)
	{
		DataHelper.ProductName = ResourceStrings.GetString(-484464983);
		DataHelper.CompanyName = ResourceStrings.GetString(-484464806); // Company name
		string configPath = ResourceStrings.GetString(-484464789);

		ArgumentState cat = ArgumentState.None;
		foreach (string argument in arguments)
		{
			switch (cat)
			{
			case ArgumentState.None:
				if (argument == ResourceStrings.GetString(-484464894))
					cat = ArgumentState.Application;
				else if (argument == ResourceStrings.GetString(-484464875))
					cat = ArgumentState.Technical;
				else if (argument == ResourceStrings.GetString(-484464865))
					cat = ArgumentState.Company;
				else if (argument == ResourceStrings.GetString(-484464858))
					cat = ArgumentState.Config;
				break;
			case ArgumentState.Application:
				DataHelper.ProductName = argument;
				cat = ArgumentState.None;
				break;
			case ArgumentState.Technical:
				// This is the name GetLicenseStatus compares a license's Product against.
				DataHelper.ProductFullName = argument;
				cat = ArgumentState.None;
				break;
			case ArgumentState.Company:
				DataHelper.CompanyName = argument;
				cat = ArgumentState.None;
				break;
			case ArgumentState.Config:
				configPath = argument;
				cat = ArgumentState.None;
				break;
			}
		}

		// The config path is set after the loop, so it keeps the default unless a config flag was
		// followed by a value.
		StoragePaths.ConfigFile = configPath;
	}
}
