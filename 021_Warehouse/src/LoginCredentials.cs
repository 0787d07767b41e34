/*
 * Check-data driver holding a user name and a password, which serialize to JSON as name and
 * password. The check data is preset with a 40-second init timeout.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix;

internal sealed class LoginCredentials : CheckDataDriverBase {
    private string userName;
    private string password;
    public LoginCredentials ( )
    {
        // The base CheckData is replaced by a dictionary whose only entry is
        // InitCheckDataTimeoutSeconds set to 40.
        base.CheckData = new System.Collections.Generic.Dictionary<string, object>() {
            {
                "InitCheckDataTimeoutSeconds", 40
            }
        };
    }
    [Newtonsoft.Json.JsonPropertyAttribute( "name" )]
    public string UserName
    {
        get {
            return this.userName;
        }
        set {
            this.userName = value;
        }
    }
    [Newtonsoft.Json.JsonPropertyAttribute( "password" )]
    public string Password
    {
        get {
            return this.password;
        }
        set {
            this.password = value;
        }
    }
}
