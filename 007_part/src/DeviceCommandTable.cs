/*
 * Builds a two-column Gtk table with Settings, Result and Error sections and runs one device
 * command against the active driver. Subclasses pass the command to the constructor and register
 * inputs with AddSetting and outputs with AddValueItem. ExecuteCommand gathers their values in
 * registration order into the argument array. CallObjectHandler then uses reflection to find the
 * driver method tagged with a matching DeviceCommandAttribute and invokes it. Afterwards the error
 * panel shows the device's last error state, and each result item receives the value left in its
 * slot.
 */
using System;
using Warehouse.Data;
using Warehouse.Business;
using System.Collections.Generic;
using System.Reflection;
using Warehouse.Business.Devices;
using Warehouse.Component;
using Gtk;
using Warehouse.Presentation.Dialogs;

internal class DeviceCommandTable : Table
{
	/// <summary>
	/// Параметры, необходимые для запуска команды.
	/// </summary>
	private readonly ParameterTable settings = new ParameterTable();

	/// <summary>
	/// Результат выполнения команды.
	/// </summary>
	private readonly OptionsTable result = new OptionsTable();

	/// <summary>
	/// Ошибка выполнения команды.
	/// </summary>
	private readonly ErrorStatePanel error = new ErrorStatePanel();

	/// <summary>
	/// Список элементов, описывающих параметры команды и результаты её выполнения.
	/// </summary>
	private readonly List<LabelledRow> parameterList = new List<LabelledRow>();

	/// <summary>
	/// Команда.
	/// </summary>
	private readonly DeviceCommands command;

	/// <summary>
	/// Exists only while ExecuteCommand runs and is null between executions; OnPollCallback reads
	/// it.
	/// </summary>
	private MessageProgress progressDialog;

	/// <summary>
	/// Создает новый экземпляр класса.
	/// </summary>
	/// <param name="command">Команда.</param>
	protected DeviceCommandTable(DeviceCommands command)
		:base(1, 2, false)
	{
	    this.command = command;

		// Each piece is attached at NRows, one past the current last row, so every Attach adds a
		// row. Column 0 holds a 4-pixel indent and column 1 the content, while headers and
		// 12-pixel gaps span both columns.
		uint row = NRows;
		
		var smallText = new PangoStyle {Bold = true};

		Label settingsLabel = new Label
		{
			Xalign = 0f,
			Markup = smallText.GetMarkup(Translator.GetString("Settings:")),
		};

		Attach(settingsLabel, 0, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);

		row = NRows;
		Attach(new VBox { WidthRequest = 4 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		Attach(settings, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);

		row = NRows;
		Attach(new VBox { HeightRequest = 12 }, 0, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);

		Label resultLabel = new Label
		{
			Xalign = 0f,
			Markup = smallText.GetMarkup(Translator.GetString("Result:")),
		};

		row = NRows;
		Attach(resultLabel, 0, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);

		row = NRows;
		Attach(new VBox { WidthRequest = 4 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		Attach(this.result, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);

		row = NRows;
		Attach(new VBox { HeightRequest = 12 }, 0, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);

		Label errorLabel = new Label
		{
			Xalign = 0f,
			Markup = smallText.GetMarkup(Translator.GetString("Error:")),
		};

		row = NRows;
		Attach(errorLabel, 0, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 1);

		row = NRows;
		Attach(new VBox { WidthRequest = 4 }, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 1);
		Attach(this.error, 1, 2, row, row + 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Expand | AttachOptions.Fill, 0, 1);
	}

	/// <summary>
	/// Добавляет элемент, описывающий параметр команды.
	/// </summary>
	/// <param name="container">Элемент, описывающий необходимый параметр.</param>
	protected void AddSetting(ParameterEditor container)
	{
		settings.AddRow(container);
		// The shared list fixes each item's argument position, so items must be registered in the
		// order of the driver method's parameters.
		parameterList.Add(container);
	}

	/// <summary>
	/// Добавляет элемент, отображающий результат выполнения команды.
	/// </summary>
	/// <param name="container">Элемент, описывающий необходимый параметр.</param>
	protected void AddValueItem(ConfigurableOption container)
	{
		result.AddEntry(container);
		// A result item also takes an argument slot and gets back whatever value is left in that
		// slot after the call.
		parameterList.Add(container);
	}

	/// <summary>
	/// Выполняет команду, сформированную пользователем.
	/// </summary>
	public void ExecuteCommand()
	{
		object toExecuteParent;
		object[] parameters;

		// If any setting row fails validation, nothing is sent to the device.
		if (!settings.AllRowsValid()) return;

		var parameterDataList = new List<object>();
		// Adds one array entry per item: settings contribute their edited value and result items
		// their current value.
		foreach (var parameter in parameterList)
		{
			var editorParameter = parameter as ParameterEditor;
			if (editorParameter != null)
			{
				parameterDataList.Add(editorParameter.GetValue());
				continue;
			}
			
			var optionParameter = parameter as ConfigurableOption;
			if (optionParameter != null)
			{
				parameterDataList.Add(optionParameter.Read());
			}
		}

		// The sales data controller driver is preferred over the cash receipt printer driver. If
		// both are null, no interface matches and nothing is invoked.
		toExecuteParent = BusinessDomain.DeviceManager.SalesDataControllerDriver ?? BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
		parameters = parameterDataList.ToArray();

		try
		{
			progressDialog = new MessageProgress(Translator.GetString("Execution in progress"),
				Translator.GetString("Please wait while command is executing."), null, false);
			
			// Subscribed for this execution only and removed in the finally block, so repeated
			// executions do not stack handlers.
			BusinessDomain.DeviceManager.HardwareResponseWaitPoll += OnPollCallback;
			
			BusinessDomain.DeviceManager.TryDeviceCommand(() =>
			{
				try
				{
					CallObjectHandler(toExecuteParent, parameters);
				}
				finally
				{
					// Runs whether or not the call throws, so the panel shows the device's last
					// error state in both outcomes.
					IConnectableDevice device = toExecuteParent as IConnectableDevice;
					if (device != null)
					{
						error.SetErrorState(device.LastErrorState);
					}
				}
			}, false, true);
		}
		catch (HardwareErrorException ex)
		{
			error.SetErrorState(ex.Error);

			MessageError.ShowDialog(Translator.GetString("Command has failed!"), ErrorSeverity.Error, null, MessageButtons.Ok);
		}
		finally
		{
			BusinessDomain.DeviceManager.HardwareResponseWaitPoll -= OnPollCallback;
			progressDialog.Dispose();
			progressDialog = null;
		}

		// MethodInfo.Invoke writes ref and out results back into the argument array, so slot k
		// still pairs with parameterList[k]. This loop also runs after a caught hardware error.
		for (int k = 0; k < parameters.Length; k++)
		{
			var param = parameterList[k] as ConfigurableOption;
			if (param != null)
			{
				param.Apply(parameters[k]);
			}
		}
	}

	/// <summary>
	/// Tries interfaces in a fixed order and stops at the first one that declares a method tagged
	/// with this command. If none matches, nothing is invoked and no error is raised.
	/// </summary>
	protected virtual void CallObjectHandler(object toExecuteParent, object[] parameters)
	{
		if (toExecuteParent is ISalesDataController &&
		    CallObjectHandlerForAllInterfaces(typeof(ISalesDataController).GetMethods(), toExecuteParent, parameters))
		{
			return;
		}
		
		if (toExecuteParent is ICashReceiptPrinterController &&
		    CallObjectHandlerForAllInterfaces(typeof(ICashReceiptPrinterController).GetMethods(), toExecuteParent, parameters))
		{
			return;
		}
		
		if (toExecuteParent is IExternalDisplayController &&
		    CallObjectHandlerForAllInterfaces(typeof(IExternalDisplayController).GetMethods(), toExecuteParent, parameters))
		{
			return;
		}
		
		if (toExecuteParent is IConnectableDevice)
		{
			CallObjectHandlerForAllInterfaces(typeof(IConnectableDevice).GetMethods(), toExecuteParent, parameters);
		}
	}
	
	/// <summary>
	/// Returns true after invoking the first method whose DeviceCommandAttribute matches, or false
	/// if none does. Type.GetMethods on an interface returns only the members declared on that
	/// interface.
	/// </summary>
	private bool CallObjectHandlerForAllInterfaces(IEnumerable<MethodInfo> methodInfos, 
	                                               object toExecuteParent, object[] parameters)
	{
		foreach (MethodInfo methodInfo in methodInfos)
		{
			foreach (DeviceCommandAttribute attribute in methodInfo.GetCustomAttributes(typeof(DeviceCommandAttribute), true))
			{
				if (attribute.Command == command)
				{
					try
					{
						methodInfo.Invoke(toExecuteParent, parameters);
						return true;
					}
					catch (TargetInvocationException ex)
					{
						if (ex.InnerException != null)
						{
							// Unwraps the reflection wrapper so callers can catch the driver's own
							// exception type, such as HardwareErrorException.
							throw ex.InnerException;
						}
						throw;
					}
				}
			}
	
		}
		return false;
	}

	private void OnPollCallback(object sender, EventArgs e)
	{
		// The first poll makes the dialog visible and every poll pulses it; polls arriving while
		// the field is null are ignored.
		if (progressDialog != null)
		{
			progressDialog.Show();
			progressDialog.PulseCallback();
		}
	}
}
