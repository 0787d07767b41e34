/*
 * Edits one ServerEntity in a Gtk form loaded from a Glade description. The constructor copies the
 * entity's values into the widgets and wires the handlers. CboServerTypeChanged then shows, hides,
 * relabels and prefills rows according to the ServerDomain entry whose TypeName matches the combo
 * selection. CollectEntity writes the widget values back into the same entity, and Validate2
 * collects and then validates, with ValidationCallback moving focus to the widget behind each
 * reported code. The certificate thumbprint and friendly name have no entry widget, so they are
 * carried in fields shared by the constructor, the certificate dialog and CollectEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Glade;
using Gtk;
using HBox = Gtk.HBox;
using Table = Gtk.Table;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Server;


/// <summary>
/// EventBox that hosts the loaded root table; the parent places it and later calls Validate2 or
/// CollectEntity to read the result.
/// </summary>
internal sealed class ServerSettingsPanel : EventBox
{
	
	/// <summary>
	/// Widget fields are bound by name when LoadLocalGlade runs in the constructor, so none of them
	/// can be used before that call.
	/// </summary>
	[Widget]
	private Table tblPanelRoot;
	
	[Widget]
	private CheckButton chkEnabled;
	
	[Widget]
	private Label lblName;
	
	[Widget]
	private Entry txtName;
	
	[Widget]
	private Label lblServerType;
	
	[Widget]
	private ComboBox cboServerType;
	
	[Widget]
	private Label lblPort;
	
	[Widget]
	private SpinButton spbPort;
	
	[Widget]
	private Label lblBasePath;
	
	[Widget]
	private Entry txtBasePath;
	
	[Widget]
	private Label lblUsername;
	
	[Widget]
	private Entry txtUsername;
	
	[Widget]
	private Label lblPassword;
	
	[Widget]
	private Entry txtPassword;
	
	[Widget]
	private Label lblInputFolder;
	
	[Widget]
	private HBox hboInputFolder;
	
	[Widget]
	private Entry txtInputFolder;
	
	[Widget]
	private Button btnInputFolder;
	
	[Widget]
	private Label lblOutputFolder;
	
	[Widget]
	private HBox hboOutputFolder;
	
	[Widget]
	private Entry txtOutputFolder;
	
	[Widget]
	private Button btnOutputFolder;
	
	[Widget]
	private Label lblFilePattern;
	
	[Widget]
	private Entry txtFilePattern;
	
	[Widget]
	private Label lblErrorFolder;
	
	[Widget]
	private HBox hboErrorFolder;
	
	[Widget]
	private Entry txtErrorFolder;
	
	[Widget]
	private Button btnErrorFolder;
	
	[Widget]
	private Label lblFtpHost;
	
	[Widget]
	private Entry txtFtpHost;
	
	[Widget]
	private HBox hboxFtpHostPort;
	
	[Widget]
	private Label lblFtpHostPortSeparator;
	
	[Widget]
	private Entry txtFtpPort;
	
	[Widget]
	private Label lblFtpUsername;
	
	[Widget]
	private Entry txtFtpUsername;
	
	[Widget]
	private Label lblFtpPassword;
	
	[Widget]
	private Entry txtFtpPassword;
	
	[Widget]
	private Label lblFtpPath;
	
	[Widget]
	private Entry txtFtpPath;

    [Widget]
    private Label lblBureauLicenseNumber;

    [Widget]
    private Entry txtBureauLicenseNumber;

    [Widget]
	private Label lblAdminPassword;
	
	[Widget]
	private Entry txtAdminPassword;
	
	[Widget]
	private CheckButton chkUseHttps;
	
	[Widget]
	private Label lblCertificate;
	
	[Widget]
	private Button btnCertificate;
	
	[Widget]
	private Label lblCertificateValue;
	
	[Widget]
	private Alignment algDescription;
	
	[Widget]
	private Label lblLicenseRequired;
	
	[Widget]
	private Label lblLogicalAddress;
	
	[Widget]
	private Entry txtLogicalAddress;

    /// <summary>
    /// The entity being edited. The reference is readonly, but CollectEntity overwrites its
    /// properties in place, so whoever passed it in sees every collected value.
    /// </summary>
    private readonly ServerEntity serverEntity;

    /// <summary>
    /// Certificate identity kept outside the widgets; it is set from the entity, replaced only by a
    /// confirmed dialog choice, and written back by CollectEntity.
    /// </summary>
    private string thumbprint;

    private string friendlyName;


    public ServerSettingsPanel(ServerEntity serverEntity)
    {
        // A null argument becomes a new enabled entity, so every later member can use serverEntity
        // without null checks.
        if (serverEntity == null)
        {
            serverEntity = new ServerEntity { Enabled = true };
        }
        this.serverEntity = serverEntity;
        // Must run before any widget access below, because it fills the Widget fields.
        ComponentHelper.LoadLocalGlade(this, StringResolver.Lookup(-1335721028), ComponentConstants.ServerEditorPanelWidgetName);
        Add(tblPanelRoot);
        chkEnabled.Label = Translator.GetString(LanguageIdentifiers.EnabledLabel);
        chkEnabled.Active = serverEntity.Enabled;
        lblName.SetText(Translator.GetString(LanguageIdentifiers.NameLabel));
        txtName.Text = serverEntity.Name;
        lblServerType.SetText(Translator.GetString(LanguageIdentifiers.DataTypeLabel));
        // The combo items are sorted by display name, keyed by TypeName, and preselect the
        // entity's TypeName; CboServerTypeChanged reads the key back through GetSelectedValue.
        cboServerType.Load(ServerDomain.AllServers.OrderBy(i => i.DisplayTypeName).Select(i => new KeyValuePair<string, string>(i.TypeName, i.DisplayTypeName)), StringResolver.Lookup(-1335693912), StringResolver.Lookup(-1335693730), serverEntity.TypeName);
        // The handler is attached after Load, so no Changed raised while loading reaches it; the
        // constructor calls it explicitly at the end instead.
        cboServerType.Changed += CboServerTypeChanged;
        spbPort.Value = serverEntity.Port;
        lblBasePath.SetText(Translator.GetString(LanguageIdentifiers.ServerBasePath));
        txtBasePath.Text = serverEntity.BasePath;
        lblUsername.SetText(Translator.GetString(LanguageIdentifiers.UsernameLabel));
        txtUsername.Text = serverEntity.Username;
        lblPassword.SetText(Translator.GetString(LanguageIdentifiers.PasswordLabel));
        txtPassword.Text = serverEntity.Password;
        lblAdminPassword.SetText(Translator.GetString(LanguageIdentifiers.AdminPasswordLabel));
        txtAdminPassword.Text = serverEntity.AdminPassword;
        lblInputFolder.SetText(Translator.GetString(LanguageIdentifiers.ServerInputFolder));
        txtInputFolder.Text = serverEntity.InputFolder;
        // A cancelled or empty chooser result leaves the current input folder text untouched.
        btnInputFolder.Clicked += (_, _) =>
        {
            string folder = ChooseFolder(Translator.GetString(LanguageIdentifiers.ChooseAlvavikFolder), txtInputFolder.Text);
            if (!string.IsNullOrEmpty(folder))
            {
                txtInputFolder.Text = folder;
            }
        };
        lblOutputFolder.SetText(Translator.GetString(LanguageIdentifiers.ServerOutputFolder));
        txtOutputFolder.Text = serverEntity.OutputFolder;
        btnOutputFolder.Clicked += OutputFolderButtonClicked;
        lblFilePattern.SetText(Translator.GetString(LanguageIdentifiers.ServerFilePattern));
        txtFilePattern.Text = serverEntity.FilePattern;
        lblErrorFolder.SetText(Translator.GetString(LanguageIdentifiers.ServerErrorFolder));
        txtErrorFolder.Text = serverEntity.ErrorFolder;
        btnErrorFolder.Clicked += ErrorFolderButtonClicked;
        txtFtpHost.Text = serverEntity.FtpHost;
        // A stored FTP port of zero or less is shown as 21, matching the fallback CollectEntity
        // uses when the text does not parse.
        txtFtpPort.Text = serverEntity.FtpPort > 0 ? serverEntity.FtpPort.ToString() : "21";
        lblFtpUsername.SetText(Translator.GetString(LanguageIdentifiers.FtpServerUsername));
        txtFtpUsername.Text = serverEntity.FtpUsername;
        lblFtpPassword.SetText(Translator.GetString(LanguageIdentifiers.FtpServerPassword));
        txtFtpPassword.Text = serverEntity.FtpPassword;
        lblFtpPath.SetText(Translator.GetString(LanguageIdentifiers.FtpServerPath));
        txtFtpPath.Text = serverEntity.FtpPath;
        lblBureauLicenseNumber.SetText(ServerConstants.BureauLicenseNumber);
        txtBureauLicenseNumber.Text = serverEntity.BureauLicenseNumber;
        lblLogicalAddress.SetText(Translator.GetString(LanguageIdentifiers.LogicalAddress));
        txtLogicalAddress.Text = serverEntity.LogicalAddress;
        chkUseHttps.Label = Translator.GetString(ServerConstants.UseHttpsLabel);
        chkUseHttps.Active = serverEntity.UseHttps;
        // Toggling only shows or hides the certificate row; the chosen thumbprint is kept either
        // way.
        chkUseHttps.Toggled += (_, _) => ToggleHttpsCheckedChanged(chkUseHttps.Active);
        lblCertificate.SetText(Translator.GetString(ServerConstants.CertificateLabel));
        thumbprint = serverEntity.CertificateThumbprint;
        friendlyName = serverEntity.CertificateFriendlyName;
        // Without a stored friendly name, a translated placeholder is shown instead of an empty
        // label.
        lblCertificateValue.SetText(string.IsNullOrEmpty(friendlyName) ? Translator.GetString(StringResolver.Lookup(-1335720620), StringResolver.Lookup(-1335720639)) : friendlyName);
        btnCertificate.Clicked += CertificateButtonClicked;
        // The sender argument acts as a flag. When Id is below zero, a non-null sender applies the
        // selected type's defaults as if the user had picked it. Otherwise a null sender keeps
        // stored values and only fills a blank name from the entity's DisplayTypeName.
        CboServerTypeChanged(serverEntity.Id < 0 ? new object() : null, null);
    }

    /// <summary>
    /// Hides or shows both the name label and entry together; CollectEntity still copies txtName
    /// either way.
    /// </summary>
    public void SetNameRowVisible(bool visible)
    {
        lblName.Visible = visible;
        txtName.Visible = visible;
    }

    /// <summary>
    /// Lays out the form for the selected type. A non-null sender also overwrites fields with the
    /// type's defaults. If no ServerDomain entry matches the selection, serverInfo is null and
    /// every optional row is hidden.
    /// </summary>
    private void CboServerTypeChanged(object sender, EventArgs e)
    {
        var serverInfo = ServerDomain.AllServers
            .FirstOrDefault(x => x.TypeName == (string)cboServerType.GetSelectedValue());
        if (sender != null && serverInfo != null)
        {
            // Only a blank name is replaced, so a name the user typed survives a type change.
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                txtName.Text = serverInfo.DisplayTypeName ?? string.Empty;
            }
            // Defaults that are present overwrite the current values unconditionally; for example,
            // switching to a type with DefaultPort 8080 replaces a typed 9000.
            if (serverInfo.DefaultPort.HasValue)
            {
                spbPort.Value = serverInfo.DefaultPort.Value;
            }
            if (serverInfo.DefaultBasePath != null)
            {
                txtBasePath.Text = serverInfo.DefaultBasePath;
            }
            if (serverInfo.DefaultFilePattern != null)
            {
                txtFilePattern.Text = serverInfo.DefaultFilePattern;
            }
            if (serverInfo.DefaultFtpPort.HasValue)
            {
                txtFtpPort.Text = serverInfo.DefaultFtpPort.Value.ToString();
            }
        }
        else if (sender == null && serverEntity != null && string.IsNullOrWhiteSpace(txtName.Text))
        {
            txtName.Text = serverEntity.DisplayTypeName ?? string.Empty;
        }
        // Each uses flag is false when serverInfo is null, which is what hides all rows when
        // nothing matches.
        bool usesPort = serverInfo != null && serverInfo.UsesPort;
        lblPort.Visible = usesPort;
        spbPort.Visible = usesPort;
        if (usesPort)
        {
            // A type-specific label wins; otherwise the generic translated port label is used.
            lblPort.SetText(serverInfo.PortLabel ?? Translator.GetString(LanguageIdentifiers.ServerPort));
        }
        bool usesBasePath = serverInfo != null && serverInfo.UsesBasePath;
        lblBasePath.Visible = usesBasePath;
        txtBasePath.Visible = usesBasePath;
        bool usesAuth = serverInfo != null && serverInfo.UsesAuthentication;
        lblUsername.Visible = usesAuth;
        txtUsername.Visible = usesAuth;
        lblPassword.Visible = usesAuth;
        txtPassword.Visible = usesAuth;
        bool usesAdminPassword = serverInfo != null && serverInfo.UsesAdminPassword;
        lblAdminPassword.Visible = usesAdminPassword;
        txtAdminPassword.Visible = usesAdminPassword;
        bool usesInputFolder = serverInfo != null && serverInfo.UsesInputFolder;
        lblInputFolder.Visible = usesInputFolder;
        hboInputFolder.Visible = usesInputFolder;
        bool usesOutputFolder = serverInfo != null && serverInfo.UsesOutputFolder;
        lblOutputFolder.Visible = usesOutputFolder;
        hboOutputFolder.Visible = usesOutputFolder;
        bool usesFilePattern = serverInfo != null && serverInfo.UsesFilePattern;
        lblFilePattern.Visible = usesFilePattern;
        txtFilePattern.Visible = usesFilePattern;
        bool usesErrorFolder = serverInfo != null && serverInfo.UsesErrorFolder;
        lblErrorFolder.Visible = usesErrorFolder;
        hboErrorFolder.Visible = usesErrorFolder;
        bool usesFtpHost = serverInfo != null && serverInfo.UsesFtpHost;
        lblFtpHost.Visible = usesFtpHost;
        hboxFtpHostPort.Visible = usesFtpHost;
        if (usesFtpHost)
        {
            lblFtpHost.SetText(serverInfo.FtpHostLabel ?? Translator.GetString(LanguageIdentifiers.ServerFtpHost));
            // With Visibility false, the Gtk entry shows mask characters instead of the host text;
            // the typed value is unchanged.
            txtFtpHost.Visibility = !serverInfo.MaskFtpHost;
        }
        // The FTP port shares hboxFtpHostPort with the host, so it can only show when the host row
        // shows.
        bool usesFtpPort = usesFtpHost && serverInfo.UsesFtpPort;
        txtFtpPort.Visible = usesFtpPort;
        lblFtpHostPortSeparator.Visible = usesFtpPort;
        if (usesFtpPort) {
            txtFtpPort.Visibility = !serverInfo.MaskFtpPort;
        }
        bool usesFtpAuth = serverInfo != null && serverInfo.UsesFtpCredentials;
        lblFtpUsername.Visible = usesFtpAuth;
        txtFtpUsername.Visible = usesFtpAuth;
        lblFtpPassword.Visible = usesFtpAuth;
        txtFtpPassword.Visible = usesFtpAuth;
        bool usesFtpPath = serverInfo != null && serverInfo.UsesFtpPath;
        lblFtpPath.Visible = usesFtpPath;
        txtFtpPath.Visible = usesFtpPath;
        if (usesFtpPath)
        {
            txtFtpPath.Visibility = !serverInfo.MaskFtpPath;
        }
        bool usesBureauLicenseNumber = serverInfo != null && serverInfo.UsesBureauLicenseNumber;
        lblBureauLicenseNumber.Visible = usesBureauLicenseNumber;
        txtBureauLicenseNumber.Visible = usesBureauLicenseNumber;
        bool usesLogicalAddress = serverInfo != null && serverInfo.UsesLogicalAddress;
        lblLogicalAddress.Visible = usesLogicalAddress;
        txtLogicalAddress.Visible = usesLogicalAddress;
        if (usesLogicalAddress)
        {
            lblLogicalAddress.SetText(serverInfo.LogicalAddressLabel ?? Translator.GetString(LanguageIdentifiers.LogicalAddress));
            // The default logical address fills only an empty entry, and only on the defaults path
            // with a non-null sender.
            if (sender != null && string.IsNullOrWhiteSpace(txtLogicalAddress.Text) && serverInfo.DefaultLogicalAddress != null)
            {
                txtLogicalAddress.Text = serverInfo.DefaultLogicalAddress;
            }
        }
        bool usesHttps = serverInfo != null && serverInfo.UsesHttps;
        chkUseHttps.Visible = usesHttps;
        // The certificate row needs both HTTPS support and a checked box. chkUseHttps.Active
        // itself is not cleared here, so CollectEntity stores whatever it holds.
        ToggleHttpsCheckedChanged(usesHttps && chkUseHttps.Active);
        if (sender != null && serverEntity?.ServerInfo is { UsesFtpHost: true } && !usesFtpHost)
        {
            // clear FTP settings if switching away from FTP-capable types
            txtFtpHost.Text = string.Empty;
            txtFtpPort.Text = string.Empty;
            txtFtpPath.Text = string.Empty;
            txtFtpUsername.Text = string.Empty;
            txtFtpPassword.Text = string.Empty;
        }
        // An Alignment holds a single child, so the previous description label is destroyed before
        // a new one may be added.
        algDescription.DestroyChild();
        if (serverInfo != null && serverInfo.UsesDescription)
        {
            algDescription.Add(new WrapLabel { Text = serverInfo.Description, HorizontalAlignment = HorizontalAlignment.Left });
            algDescription.ShowAll();
        }
        if (serverInfo != null && !string.IsNullOrEmpty(serverInfo.LicenseType))
        {
            // The label is bold dark green when GetLicenseStatus reports Valid and dark red for
            // any other status; its text is formatted with the license type.
            bool licenseFound = serverInfo.GetLicenseStatus() == LicenseConsumerStatus.Valid;
            lblLicenseRequired.SetMarkup(new PangoStyle
            {
                Bold = true,
                Color = licenseFound ? Colors.DarkGreen : Colors.DarkRed,
                Text = string.Format(Translator.GetString(LanguageIdentifiers.LicenseRequired), serverInfo.LicenseType),
            });
            lblLicenseRequired.Visible = true;
        }
        else
        {
            lblLicenseRequired.Visible = false;
        }
    }

    private void OutputFolderButtonClicked(object sender, EventArgs e)
    {
        // Same pattern as the input folder: a cancelled or empty choice keeps the current text.
        string folder = ChooseFolder(Translator.GetString(LanguageIdentifiers.ChooseExportFolder), txtOutputFolder.Text);
        if (!string.IsNullOrEmpty(folder))
        {
            txtOutputFolder.Text = folder;
        }
    }

    private void ErrorFolderButtonClicked(object sender, EventArgs e)
    {
        // A cancelled or empty choice leaves the error folder text as it was.
        string folder = ChooseFolder(Translator.GetString(LanguageIdentifiers.ChooseServerErrorFolder), txtErrorFolder.Text);
        if (!string.IsNullOrEmpty(folder))
        {
            txtErrorFolder.Text = folder;
        }
    }

    /// <summary>
    /// Changes visibility only; it neither clears nor checks the stored certificate.
    /// </summary>
    private void ToggleHttpsCheckedChanged(bool useHttps)
    {
        lblCertificate.Visible = useHttps;
        btnCertificate.Visible = useHttps;
    }

    private void CertificateButtonClicked(object sender, EventArgs e)
    {
        // The dialog is disposed by the using block on every path. Any response other than Ok
        // returns early and keeps the previous certificate.
        using (var dialog = new ChooseX509Certificate())
        {
            if (dialog.Run() != ResponseType.Ok)
            {
                return;
            }
            X509CertificateDescription certificate = dialog.SelectedItem;
            thumbprint = certificate.Thumbprint;
            friendlyName = certificate.FriendlyName;
            // Shows the new friendly name; thumbprint and name are written to the entity only when
            // CollectEntity runs.
            lblCertificateValue.SetText(friendlyName);
        }
    }

    /// <summary>
    /// Returns the folder filled through the ref argument, or null when the OS dialog reports no
    /// choice, so callers only need a null-or-empty check.
    /// </summary>
    private static string ChooseFolder(string windowTitle, string currentFolder)
    {
        string folder = null;
        if (!PresentationDomain.OSIntegration.ChooseFolder(windowTitle, currentFolder, ref folder))
        {
            return null;
        }
        return folder;
    }

    public bool Validate2()
    {
        // Collecting happens first and mutates serverEntity, so form values are in the entity even
        // when validation fails. Validate reports problems through ValidationCallback.
        return this.CollectEntity().Validate(ValidationCallback, null);
    }

    public ServerEntity CollectEntity()
    {
        // Every field is copied whether its row is visible or not, so hidden rows contribute their
        // loaded, defaulted or cleared values.
        serverEntity.Enabled = chkEnabled.Active;
        serverEntity.Name = txtName.Text;
        // Reads the key stored by Load in the constructor; it is the TypeName that
        // CboServerTypeChanged matches against ServerDomain.
        serverEntity.TypeName = (string)cboServerType.GetSelectedValue();
        serverEntity.DisplayTypeName = cboServerType.GetSelectedText();
        serverEntity.Port = (int)spbPort.Value;
        serverEntity.BasePath = txtBasePath.Text;
        serverEntity.Username = txtUsername.Text;
        serverEntity.Password = txtPassword.Text;
        serverEntity.AdminPassword = txtAdminPassword.Text;
        serverEntity.InputFolder = txtInputFolder.Text;
        serverEntity.OutputFolder = txtOutputFolder.Text;
        serverEntity.FilePattern = txtFilePattern.Text;
        serverEntity.ErrorFolder = txtErrorFolder.Text;
        serverEntity.FtpHost = txtFtpHost.Text;
        // Text that does not parse becomes 21. For example, "2121" gives 2121, while "abc" or the
        // empty text left by the FTP clearing step gives 21.
        serverEntity.FtpPort = int.TryParse(txtFtpPort.Text, out int port) ? port : 21;
        serverEntity.FtpUsername = txtFtpUsername.Text;
        serverEntity.FtpPassword = txtFtpPassword.Text;
        serverEntity.FtpPath = txtFtpPath.Text;
        serverEntity.BureauLicenseNumber = txtBureauLicenseNumber.Text;
        serverEntity.UseHttps = chkUseHttps.Active;
        // Taken from the fields, not from widgets, so a cancelled certificate dialog leaves the
        // previously stored values in place.
        serverEntity.CertificateThumbprint = thumbprint;
        serverEntity.CertificateFriendlyName = friendlyName;
        serverEntity.LogicalAddress = txtLogicalAddress.Text;
        return serverEntity;
    }

    private bool ValidationCallback(ValidationErrorArgs e)
    {
        // The result of the shared FormHelper callback is returned unchanged; the switch below
        // only moves keyboard focus.
        bool result = FormHelper.SimpleValidationCallback(e);
        // FieldIndex is read as a ServerEntity.ValidationCodes value; codes not listed here leave
        // focus where it is.
        switch ((ServerEntity.ValidationCodes)e.FieldIndex)
        {
            case ServerEntity.ValidationCodes.NameEmpty:
            case ServerEntity.ValidationCodes.NameInUse:
                txtName.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.PortInvalid:
            case ServerEntity.ValidationCodes.PortInUse:
                spbPort.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.UsernameEmpty:
                txtUsername.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.PasswordEmpty:
                txtPassword.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.InputFolderEmpty:
                txtInputFolder.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.OutputFolderEmpty:
                txtOutputFolder.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.FtpHostEmpty:
                txtFtpHost.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.FtpPortInvalid:
                txtFtpPort.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.FtpUsernameEmpty:
                txtFtpUsername.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.FtpPasswordEmpty:
                txtFtpPassword.GrabFocus();
                break;
            case ServerEntity.ValidationCodes.BureauLicenseNumberEmpty:
                txtBureauLicenseNumber.GrabFocus();
                break;
            // The certificate has no entry, so focus goes to the button that opens the chooser.
            case ServerEntity.ValidationCodes.CertificateNotSelected:
                btnCertificate.GrabFocus();
                break;
            // Both the empty and the in-use logical address codes point to the same entry.
            case ServerEntity.ValidationCodes.LogicalAddressEmpty:
            case ServerEntity.ValidationCodes.LogicalAddressInUse:
                txtLogicalAddress.GrabFocus();
                break;
        }
        return result;
    }
}
