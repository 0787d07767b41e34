/*
 * Signs the client in to the sync service and loads its GDPR settings, leaving the dialogs and the
 * request lifecycle to subclasses through the abstract members. Authenticate checks the stored
 * access token with the service and returns true as soon as the check succeeds. If the service
 * answers with either of two particular statuses, it asks for credentials or a PIN and repeats
 * while the prompt asks for a retry. HandleStatusMessage turns known status codes into translated
 * messages for ShowMessage. LoadGdprSettings fetches the settings as JSON, keeps them in
 * GdprSettings and registers them with GdprHooks; ResetGdprState unregisters them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.GDPR;

abstract class AuthenticationFlowBase
{
	#region Private data members


	/// <summary>
	/// Backs GetLastSyncTime and SetLastSyncTime; until something sets it, it holds
	/// default(DateTime), which is DateTime.MinValue.
	/// </summary>
	DateTime m_ActivationDate;

	/// <summary>
	/// Set only by LoadGdprSettings; stays null when the GDPR service is disabled or loading ends
	/// early.
	/// </summary>
	protected GDPRSettingsDescription GdprSettings;

	#endregion//Private data members


	#region Public interface

	public abstract bool ConfirmConsent( bool consentRequired, bool consentChanged );

	public abstract void ShowWelcome();

	/// <summary>
	/// The retry output becomes the loop condition in Authenticate, and message is sent with the
	/// next token check; a false return makes Authenticate return false.
	/// </summary>
	public abstract bool PromptCredentials( out string message, out bool retry );

	public abstract bool PromptPin( out string message, out bool retry );

	public abstract void ResetSession();

	/// <summary>
	/// Its result goes to CreateCompletionHandler and then to ReleaseRequest.
	/// </summary>
	public abstract object BeginTokenRequest();

	protected abstract EventHandler CreateCompletionHandler( object request );

	public abstract object GetCurrentContext();

	/// <summary>
	/// Authenticate calls this from a finally block, so it can receive null when BeginTokenRequest
	/// threw before returning.
	/// </summary>
	public abstract void ReleaseRequest( object request );

	public abstract void OnLoggedIn( object sender );

	public abstract void OnLoginFailed( object sender );

	public abstract void OnTokenExpired( object sender );

	public abstract void OnRequestCancelled( object sender );

	public abstract void ShowMessage( string message );

	public abstract void SetBusy( bool busy );

	public DateTime GetLastSyncTime()
	{
		return this.m_ActivationDate;
	}

	public void SetLastSyncTime( DateTime value )
	{
		this.m_ActivationDate = value;
	}

	internal bool Authenticate()
	{
		// The welcome shows only when the sync configuration enables it and the client flag is
		// still false; setting the flag afterwards stops it showing again.
		if( SyncConfiguration.GetInstance().ICDisplayWelcome && ClientConfiguration.WelcomeDisplayed == false )
		{
			this.ShowWelcome();
			ClientConfiguration.WelcomeDisplayed = true;		
		}

		// One response object and one client serve every pass of the loop below.
		ServiceResponse wsCommunicator = new ServiceResponse();
        ManageServiceClient security = wsCommunicator.CreateClient();

        // Only PromptCredentials and PromptPin set this; the loop repeats only while it is true.
        bool isReReAuthenticated = false;

        // Holds the message a prompt returned, so the next token check can send it to the service
        // as an extra parameter.
        string errorMessage = null;

        do
        {
            string authValidationMessage = null;

            if( !string.IsNullOrWhiteSpace( SyncConfiguration.GetInstance().ICAccessToken ) )
            {
                object xmlRequest = null;

                try
                {
                    xmlRequest = this.BeginTokenRequest();
                    EventHandler errorFunction = this.CreateCompletionHandler( xmlRequest );
                    // The completion handler is attached for the duration of Execute so progress
                    // reports reach the request, and it is detached right after.
                    wsCommunicator.AddProgressHandler( errorFunction );

                    Dictionary<string, string> parameters = new Dictionary<string, string>();

                    if( errorMessage != null )
                    {
                        parameters.Add( StringResources.GetString( -1678066123 ), errorMessage );
                    }

                    wsCommunicator.Execute( security.CheckAccessToken, parameters, true );

                    wsCommunicator.RemoveProgressHandler( errorFunction );
                }
                finally
                {
                    this.ReleaseRequest( xmlRequest );
                }

                // Read after the finally block, so it reflects the outcome of the Execute call
                // above.
                authValidationMessage = wsCommunicator.ExtractErrorMessage();

                // Success needs both a call that did not fail and no error message. The logged-in
                // user is then loaded from the response headers, and the method returns without
                // prompting.
                if( !wsCommunicator.HasFailed() && authValidationMessage == null )
                {
                    ClientConfiguration.LoadLoggedInUser( wsCommunicator.GetHeaders() );
                    return true;				
                }
            }
            else
            {
                // A missing token is turned into a status string, so the branches below handle it
                // the same way as a message from the server.
                authValidationMessage = StringResources.GetString( -1678072885 );
            }

            // Each prompt either aborts sign-in by returning false, or sets errorMessage and the
            // retry flag for the next pass.
            if( authValidationMessage == StringResources.GetString( -1678066142 ) )
            {
                if( !this.PromptCredentials( out errorMessage, out isReReAuthenticated ) )
                {
                    return false;
                }
            }
            else if( authValidationMessage == StringResources.GetString( -1678066173 ) )
            {
                if( !this.PromptPin( out errorMessage, out isReReAuthenticated ) )
                {
                    return false;
                }
            }
            else
            {
                // Any other status clears the stored token and resets the session
                // (SyncSettingsHandler shows the sign-in dialog, which stores a new token); the
                // loop then ends unless an earlier prompt set retry, and the result is whether a
                // token is stored.
                SyncConfiguration.GetInstance().ICAccessToken = string.Empty;
                this.ResetSession();
            }
        }
        while( isReReAuthenticated );

		// Reached when a prompt succeeded without asking for a retry, or after the reset branch;
		// the result depends only on whether a token is now stored.
		return !string.IsNullOrWhiteSpace( SyncConfiguration.GetInstance().ICAccessToken );
	}

	/// <summary>
	/// Keeps a request begun with BeginTokenRequest going through a long call: each report of the
	/// call's progress does what the request's completion handler does.
	/// </summary>
	public void RenewLock( object request )
	{
		// A fresh handler is built on each call and invoked directly with this instance and
		// EventArgs.Empty.
		this.CreateCompletionHandler( request )( this, EventArgs.Empty );
	}

	public bool HandleStatusMessage( string statusCode )
	{
		string message;

		// Two of the codes map to the same message resource. An unrecognised code, including null,
		// returns false and shows nothing.
		if( statusCode == StringResources.GetString( -1678068051 ) )
		{
			message = Translator.GetString( StringResources.GetString( -1678089592 ) );
		}
		else if( statusCode == StringResources.GetString( -1678069088 ) )
		{
			message = Translator.GetString( StringResources.GetString( -1678089893 ) );
		}
		else if( statusCode == StringResources.GetString( -1678068044 ) )
		{
			message = Translator.GetString( StringResources.GetString( -1678089592 ) );
		}
		else if( statusCode == StringResources.GetString( -1678066142 ) )
		{
			message = Translator.GetString( StringResources.GetString( -1678089944 ) );
		}
		else if( statusCode == StringResources.GetString( -1678072885 ) )
		{
            message = Translator.GetString( StringResources.GetString( -1678089790 ) );
        }
        else if( statusCode == StringResources.GetString( -1678089584 ) )
		{
			message = Translator.GetString( StringResources.GetString( -1678089828 ) );
		}
		else
		{
			return false;
		}

		this.ShowMessage( message );
		return true;
	}

	/// <summary>
	/// Returns the adapter unchanged by default; an override can substitute or wrap it.
	/// </summary>
	public virtual IClientManagingAdapter GetClientManagingAdapter( IClientManagingAdapter adapter )
	{
		return adapter;
	}

	public virtual bool LoadGdprSettings()
	{
		// When the service is disabled, this reports success without fetching anything, and
		// GdprSettings keeps its current value.
		if( GdprHooks.IsServiceEnabled() == false )
		{
			return true;
		}


		ServiceResponse gdprProxy = new ServiceResponse();
        // SyncWithRetries is given an empty parameter set and returns an error string, or null on
        // success.
        string errors = SharedDocumentExchange2.SyncWithRetries( gdprProxy, gdprProxy.CreateClient().GetGDPRSettings, new Dictionary<string, string>() );

		// This one result counts as success even though no settings are read or registered.
		if( errors == StringResources.GetString( -1678090185 ) )
		{
			return true;
		}

		if( errors != null )
		{
			ErrorHandling.LogError( errors, ErrorSeverity.Error );
			return false;
		}

		// The response body holds the settings as JSON.
		string description = gdprProxy.GetText();

		if( description == null )
		{
			ErrorHandling.LogError( StringResources.GetString( -1678090206 ), ErrorSeverity.Error );
			return false;
		}
        
		// Newtonsoft throws on malformed JSON, and that exception is not caught here.
		this.GdprSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<GDPRSettingsDescription>( description );
		
		// Registration makes the loaded settings take effect through GdprHooks; ResetGdprState
		// undoes it.
		GdprHooks.Register( this.GdprSettings );
		
		return true;
	}
	
	public virtual void ResetGdprState()
	{
		GdprHooks.Unregister();
	}
	

	#endregion//Public interface
}
