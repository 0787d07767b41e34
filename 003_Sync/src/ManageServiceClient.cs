using System;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
internal sealed class ManageServiceClient : System.ServiceModel.ClientBase<IManage>, IManage {
    
    public ManageServiceClient() : base(ManageServiceClient.GetDefaultBinding(), ManageServiceClient.GetDefaultEndpointAddress()) {
        this.Endpoint.Name = EndpointConfiguration.BasicHttpBinding_IManage_soap.ToString();
    }
    
    public ManageServiceClient(EndpointConfiguration endpointConfiguration) : base(ManageServiceClient.GetBindingForEndpoint(endpointConfiguration), ManageServiceClient.GetEndpointAddress(endpointConfiguration)) {
        this.Endpoint.Name = endpointConfiguration.ToString();
    }
    
    public ManageServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : base(ManageServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
        this.Endpoint.Name = endpointConfiguration.ToString();
    }
    
    public ManageServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : base(ManageServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
        this.Endpoint.Name = endpointConfiguration.ToString();
    }
    
    public ManageServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) {
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    CreateRegistrationResponseMessage IManage.CreateRegistration(CreateRegistrationRequest request) {
        return base.Channel.CreateRegistration(request);
    }
    
    public byte[] CreateRegistration(byte[] encIV, byte[] encKey, byte[] encPars) {
        CreateRegistrationRequest inValue = new CreateRegistrationRequest();
        inValue.Body = new ManageService.CreateRegistrationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        CreateRegistrationResponseMessage retVal = ((IManage)(this)).CreateRegistration(inValue);
        return retVal.Body.CreateRegistrationResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<CreateRegistrationResponseMessage> IManage.CreateRegistrationAsync(CreateRegistrationRequest request) {
        return base.Channel.CreateRegistrationAsync(request);
    }
    
    public System.Threading.Tasks.Task<CreateRegistrationResponseMessage> CreateRegistrationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        CreateRegistrationRequest inValue = new CreateRegistrationRequest();
        inValue.Body = new ManageService.CreateRegistrationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).CreateRegistrationAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditRegistrationResponseMessage IManage.EditRegistration(EditRegistrationRequest request) {
        return base.Channel.EditRegistration(request);
    }
    
    public byte[] EditRegistration(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditRegistrationRequest inValue = new EditRegistrationRequest();
        inValue.Body = new ManageService.EditRegistrationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        EditRegistrationResponseMessage retVal = ((IManage)(this)).EditRegistration(inValue);
        return retVal.Body.EditRegistrationResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditRegistrationResponseMessage> IManage.EditRegistrationAsync(EditRegistrationRequest request) {
        return base.Channel.EditRegistrationAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditRegistrationResponseMessage> EditRegistrationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditRegistrationRequest inValue = new EditRegistrationRequest();
        inValue.Body = new ManageService.EditRegistrationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).EditRegistrationAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    ResetRegistrationPasswordResponseMessage IManage.ResetRegistrationPassword(ResetRegistrationPasswordMessage request) {
        return base.Channel.ResetRegistrationPassword(request);
    }
    
    public byte[] ResetRegistrationPassword(byte[] encIV, byte[] encKey, byte[] encPars) {
        ResetRegistrationPasswordMessage inValue = new ResetRegistrationPasswordMessage();
        inValue.Body = new ManageService.ResetRegistrationPasswordRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        ResetRegistrationPasswordResponseMessage retVal = ((IManage)(this)).ResetRegistrationPassword(inValue);
        return retVal.Body.ResetRegistrationPasswordResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<ResetRegistrationPasswordResponseMessage> IManage.ResetRegistrationPasswordAsync(ResetRegistrationPasswordMessage request) {
        return base.Channel.ResetRegistrationPasswordAsync(request);
    }
    
    public System.Threading.Tasks.Task<ResetRegistrationPasswordResponseMessage> ResetRegistrationPasswordAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        ResetRegistrationPasswordMessage inValue = new ResetRegistrationPasswordMessage();
        inValue.Body = new ManageService.ResetRegistrationPasswordRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).ResetRegistrationPasswordAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    RequestAccessTokenResponse IManage.ReqestAccessToken(AccessTokenMessage request) {
        return base.Channel.ReqestAccessToken(request);
    }
    
    public byte[] RequestAccessToken(byte[] encIV, byte[] encKey, byte[] encPars) {
        AccessTokenMessage inValue = new AccessTokenMessage();
        inValue.AccessTokenBody = new ManageService.ReqestAccessTokenRequestBody();
        inValue.AccessTokenBody.encIV = encIV;
        inValue.AccessTokenBody.encKey = encKey;
        inValue.AccessTokenBody.encPars = encPars;
        RequestAccessTokenResponse retVal = ((IManage)(this)).ReqestAccessToken(inValue);
        return retVal.Body.ReqestAccessTokenResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<RequestAccessTokenResponse> IManage.ReqestAccessTokenAsync(AccessTokenMessage request) {
        return base.Channel.ReqestAccessTokenAsync(request);
    }
    
    public System.Threading.Tasks.Task<RequestAccessTokenResponse> RequestAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AccessTokenMessage inValue = new AccessTokenMessage();
        inValue.AccessTokenBody = new ManageService.ReqestAccessTokenRequestBody();
        inValue.AccessTokenBody.encIV = encIV;
        inValue.AccessTokenBody.encKey = encKey;
        inValue.AccessTokenBody.encPars = encPars;
        return ((IManage)(this)).ReqestAccessTokenAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    CheckAccessTokenResponse IManage.CheckAccessToken(CheckAccessTokenRequest request) {
        return base.Channel.CheckAccessToken(request);
    }
    
    public byte[] CheckAccessToken(byte[] encIV, byte[] encKey, byte[] encPars) {
        CheckAccessTokenRequest inValue = new CheckAccessTokenRequest();
        inValue.Body = new ManageService.CheckAccessTokenRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        CheckAccessTokenResponse retVal = ((IManage)(this)).CheckAccessToken(inValue);
        return retVal.Body.CheckAccessTokenResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<CheckAccessTokenResponse> IManage.CheckAccessTokenAsync(CheckAccessTokenRequest request) {
        return base.Channel.CheckAccessTokenAsync(request);
    }
    
    public System.Threading.Tasks.Task<CheckAccessTokenResponse> CheckAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        CheckAccessTokenRequest inValue = new CheckAccessTokenRequest();
        inValue.Body = new ManageService.CheckAccessTokenRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).CheckAccessTokenAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    DeleteAccessTokenResponse IManage.DeleteAccessToken(DeleteAccessTokenMessage request) {
        return base.Channel.DeleteAccessToken(request);
    }
    
    public byte[] DeleteAccessToken(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteAccessTokenMessage inValue = new DeleteAccessTokenMessage();
        inValue.Body = new ManageService.DeleteAccessTokenRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        DeleteAccessTokenResponse retVal = ((IManage)(this)).DeleteAccessToken(inValue);
        return retVal.Body.DeleteAccessTokenResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<DeleteAccessTokenResponse> IManage.DeleteAccessTokenAsync(DeleteAccessTokenMessage request) {
        return base.Channel.DeleteAccessTokenAsync(request);
    }
    
    public System.Threading.Tasks.Task<DeleteAccessTokenResponse> DeleteAccessTokenAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteAccessTokenMessage inValue = new DeleteAccessTokenMessage();
        inValue.Body = new ManageService.DeleteAccessTokenRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).DeleteAccessTokenAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAccessTokenTimeStampResponse IManage.GetAccessTokenTimeStamp(GetAccessTokenTimeStampRequestMessage request) {
        return base.Channel.GetAccessTokenTimeStamp(request);
    }
    
    public byte[] GetAccessTokenTimeStamp(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAccessTokenTimeStampRequestMessage inValue = new GetAccessTokenTimeStampRequestMessage();
        inValue.Body = new ManageService.GetAccessTokenTimeStampRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetAccessTokenTimeStampResponse retVal = ((IManage)(this)).GetAccessTokenTimeStamp(inValue);
        return retVal.Body.GetAccessTokenTimeStampResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAccessTokenTimeStampResponse> IManage.GetAccessTokenTimeStampAsync(GetAccessTokenTimeStampRequestMessage request) {
        return base.Channel.GetAccessTokenTimeStampAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAccessTokenTimeStampResponse> GetAccessTokenTimeStampAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAccessTokenTimeStampRequestMessage inValue = new GetAccessTokenTimeStampRequestMessage();
        inValue.Body = new ManageService.GetAccessTokenTimeStampRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetAccessTokenTimeStampAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAllAvailableLocalesResponse IManage.GetAllAvailableLocales(GetAllAvailableLocalesRequest request) {
        return base.Channel.GetAllAvailableLocales(request);
    }
    
    public byte[] GetAllAvailableLocales(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAllAvailableLocalesRequest inValue = new GetAllAvailableLocalesRequest();
        inValue.Body = new ManageService.GetAllAvailableLocalesRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetAllAvailableLocalesResponse retVal = ((IManage)(this)).GetAllAvailableLocales(inValue);
        return retVal.Body.GetAllAvailableLocalesResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAllAvailableLocalesResponse> IManage.GetAllAvailableLocalesAsync(GetAllAvailableLocalesRequest request) {
        return base.Channel.GetAllAvailableLocalesAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAllAvailableLocalesResponse> GetAllAvailableLocalesAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAllAvailableLocalesRequest inValue = new GetAllAvailableLocalesRequest();
        inValue.Body = new ManageService.GetAllAvailableLocalesRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetAllAvailableLocalesAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    CreateGroupAndReplicaResponseMessage IManage.CreateGroupAndReplica(CreateGroupAndReplicaRequest request) {
        return base.Channel.CreateGroupAndReplica(request);
    }
    
    public byte[] CreateGroupAndReplica(byte[] encIV, byte[] encKey, byte[] encPars) {
        CreateGroupAndReplicaRequest inValue = new CreateGroupAndReplicaRequest();
        inValue.Body = new ManageService.CreateGroupAndReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        CreateGroupAndReplicaResponseMessage retVal = ((IManage)(this)).CreateGroupAndReplica(inValue);
        return retVal.Body.CreateGroupAndReplicaResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<CreateGroupAndReplicaResponseMessage> IManage.CreateGroupAndReplicaAsync(CreateGroupAndReplicaRequest request) {
        return base.Channel.CreateGroupAndReplicaAsync(request);
    }
    
    public System.Threading.Tasks.Task<CreateGroupAndReplicaResponseMessage> CreateGroupAndReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        CreateGroupAndReplicaRequest inValue = new CreateGroupAndReplicaRequest();
        inValue.Body = new ManageService.CreateGroupAndReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).CreateGroupAndReplicaAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AddReplicaResponse IManage.AddReplica(AddReplicaMessage request) {
        return base.Channel.AddReplica(request);
    }
    
    public byte[] AddReplica(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddReplicaMessage inValue = new AddReplicaMessage();
        inValue.Body = new ManageService.AddReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        AddReplicaResponse retVal = ((IManage)(this)).AddReplica(inValue);
        return retVal.Body.AddReplicaResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AddReplicaResponse> IManage.AddReplicaAsync(AddReplicaMessage request) {
        return base.Channel.AddReplicaAsync(request);
    }
    
    public System.Threading.Tasks.Task<AddReplicaResponse> AddReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddReplicaMessage inValue = new AddReplicaMessage();
        inValue.Body = new ManageService.AddReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).AddReplicaAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditReplicaResponse IManage.EditReplica(EditReplicaRequest request) {
        return base.Channel.EditReplica(request);
    }
    
    public byte[] EditReplica(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditReplicaRequest inValue = new EditReplicaRequest();
        inValue.Body = new ManageService.EditReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        EditReplicaResponse retVal = ((IManage)(this)).EditReplica(inValue);
        return retVal.Body.EditReplicaResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditReplicaResponse> IManage.EditReplicaAsync(EditReplicaRequest request) {
        return base.Channel.EditReplicaAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditReplicaResponse> EditReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditReplicaRequest inValue = new EditReplicaRequest();
        inValue.Body = new ManageService.EditReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).EditReplicaAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    DeleteReplicaMessage IManage.DeleteReplica(DeleteReplicaRequestMessage request) {
        return base.Channel.DeleteReplica(request);
    }
    
    public byte[] DeleteReplica(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteReplicaRequestMessage inValue = new DeleteReplicaRequestMessage();
        inValue.Body = new ManageService.DeleteReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        DeleteReplicaMessage retVal = ((IManage)(this)).DeleteReplica(inValue);
        return retVal.DeleteReplicaBody.DeleteReplicaResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<DeleteReplicaMessage> IManage.DeleteReplicaAsync(DeleteReplicaRequestMessage request) {
        return base.Channel.DeleteReplicaAsync(request);
    }
    
    public System.Threading.Tasks.Task<DeleteReplicaMessage> DeleteReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteReplicaRequestMessage inValue = new DeleteReplicaRequestMessage();
        inValue.Body = new ManageService.DeleteReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).DeleteReplicaAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    WipeReplicaMessage IManage.WipeReplica(WipeReplicaRequest request) {
        return base.Channel.WipeReplica(request);
    }
    
    public byte[] WipeReplica(byte[] encIV, byte[] encKey, byte[] encPars) {
        WipeReplicaRequest inValue = new WipeReplicaRequest();
        inValue.Body = new ManageService.WipeReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        WipeReplicaMessage retVal = ((IManage)(this)).WipeReplica(inValue);
        return retVal.WipeReplicaBody.WipeReplicaResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<WipeReplicaMessage> IManage.WipeReplicaAsync(WipeReplicaRequest request) {
        return base.Channel.WipeReplicaAsync(request);
    }
    
    public System.Threading.Tasks.Task<WipeReplicaMessage> WipeReplicaAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        WipeReplicaRequest inValue = new WipeReplicaRequest();
        inValue.Body = new ManageService.WipeReplicaRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).WipeReplicaAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    RequestGroupsInfoResponse IManage.RequestGroupsInfo(RequestGroupsInfoRequest request) {
        return base.Channel.RequestGroupsInfo(request);
    }
    
    public byte[] RequestGroupsInfo(byte[] encIV, byte[] encKey, byte[] encPars) {
        RequestGroupsInfoRequest inValue = new RequestGroupsInfoRequest();
        inValue.Body = new ManageService.RequestGroupsInfoRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        RequestGroupsInfoResponse retVal = ((IManage)(this)).RequestGroupsInfo(inValue);
        return retVal.Body.RequestGroupsInfoResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<RequestGroupsInfoResponse> IManage.RequestGroupsInfoAsync(RequestGroupsInfoRequest request) {
        return base.Channel.RequestGroupsInfoAsync(request);
    }
    
    public System.Threading.Tasks.Task<RequestGroupsInfoResponse> RequestGroupsInfoAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        RequestGroupsInfoRequest inValue = new RequestGroupsInfoRequest();
        inValue.Body = new ManageService.RequestGroupsInfoRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).RequestGroupsInfoAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    RequestUserProfileMessage IManage.RequestUserProfile(RequestUserProfileRequest request) {
        return base.Channel.RequestUserProfile(request);
    }
    
    public byte[] RequestUserProfile(byte[] encIV, byte[] encKey, byte[] encPars) {
        RequestUserProfileRequest inValue = new RequestUserProfileRequest();
        inValue.Body = new ManageService.RequestUserProfileRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        RequestUserProfileMessage retVal = ((IManage)(this)).RequestUserProfile(inValue);
        return retVal.Body.RequestUserProfileResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<RequestUserProfileMessage> IManage.RequestUserProfileAsync(RequestUserProfileRequest request) {
        return base.Channel.RequestUserProfileAsync(request);
    }
    
    public System.Threading.Tasks.Task<RequestUserProfileMessage> RequestUserProfileAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        RequestUserProfileRequest inValue = new RequestUserProfileRequest();
        inValue.Body = new ManageService.RequestUserProfileRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).RequestUserProfileAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditGroupInfoResponse IManage.EditGroupInfo(EditGroupInfoRequest request) {
        return base.Channel.EditGroupInfo(request);
    }
    
    public byte[] EditGroupInfo(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditGroupInfoRequest inValue = new EditGroupInfoRequest();
        inValue.Body = new ManageService.EditGroupInfoRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        EditGroupInfoResponse retVal = ((IManage)(this)).EditGroupInfo(inValue);
        return retVal.Body.EditGroupInfoResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditGroupInfoResponse> IManage.EditGroupInfoAsync(EditGroupInfoRequest request) {
        return base.Channel.EditGroupInfoAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditGroupInfoResponse> EditGroupInfoAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditGroupInfoRequest inValue = new EditGroupInfoRequest();
        inValue.Body = new ManageService.EditGroupInfoRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).EditGroupInfoAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    DeleteGroupResponseMessage IManage.DeleteGroup(DeleteGroupRequestMessage2 request) {
        return base.Channel.DeleteGroup(request);
    }
    
    public byte[] DeleteGroup(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteGroupRequestMessage2 inValue = new DeleteGroupRequestMessage2();
        inValue.Body = new ManageService.DeleteGroupRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        DeleteGroupResponseMessage retVal = ((IManage)(this)).DeleteGroup(inValue);
        return retVal.DeleteGroupResponseBody.DeleteGroupResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<DeleteGroupResponseMessage> IManage.DeleteGroupAsync(DeleteGroupRequestMessage2 request) {
        return base.Channel.DeleteGroupAsync(request);
    }
    
    public System.Threading.Tasks.Task<DeleteGroupResponseMessage> DeleteGroupAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteGroupRequestMessage2 inValue = new DeleteGroupRequestMessage2();
        inValue.Body = new ManageService.DeleteGroupRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).DeleteGroupAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AddGroupUserRequest IManage.AddGroupUser(AddGroupUserRequest2 request) {
        return base.Channel.AddGroupUser(request);
    }
    
    public byte[] AddGroupUser(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddGroupUserRequest2 inValue = new AddGroupUserRequest2();
        inValue.Body = new ManageService.AddGroupUserRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        AddGroupUserRequest retVal = ((IManage)(this)).AddGroupUser(inValue);
        return retVal.Body.AddGroupUserResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AddGroupUserRequest> IManage.AddGroupUserAsync(AddGroupUserRequest2 request) {
        return base.Channel.AddGroupUserAsync(request);
    }
    
    public System.Threading.Tasks.Task<AddGroupUserRequest> AddGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddGroupUserRequest2 inValue = new AddGroupUserRequest2();
        inValue.Body = new ManageService.AddGroupUserRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).AddGroupUserAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditGroupUserResponseWrapper IManage.EditGroupUser(EditGroupUserMessage request) {
        return base.Channel.EditGroupUser(request);
    }
    
    public byte[] EditGroupUser(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditGroupUserMessage inValue = new EditGroupUserMessage();
        inValue.Body = new ManageService.EditGroupUserRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        EditGroupUserResponseWrapper retVal = ((IManage)(this)).EditGroupUser(inValue);
        return retVal.Body.EditGroupUserResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditGroupUserResponseWrapper> IManage.EditGroupUserAsync(EditGroupUserMessage request) {
        return base.Channel.EditGroupUserAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditGroupUserResponseWrapper> EditGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditGroupUserMessage inValue = new EditGroupUserMessage();
        inValue.Body = new ManageService.EditGroupUserRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).EditGroupUserAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    DeleteGroupUserResponse IManage.DeleteGroupUser(DeleteGroupRequestMessage request) {
        return base.Channel.DeleteGroupUser(request);
    }
    
    public byte[] DeleteGroupUser(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteGroupRequestMessage inValue = new DeleteGroupRequestMessage();
        inValue.DeleteGroupUserBody = new ManageService.DeleteGroupUserRequestBody();
        inValue.DeleteGroupUserBody.encIV = encIV;
        inValue.DeleteGroupUserBody.encKey = encKey;
        inValue.DeleteGroupUserBody.encPars = encPars;
        DeleteGroupUserResponse retVal = ((IManage)(this)).DeleteGroupUser(inValue);
        return retVal.Body.DeleteGroupUserResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<DeleteGroupUserResponse> IManage.DeleteGroupUserAsync(DeleteGroupRequestMessage request) {
        return base.Channel.DeleteGroupUserAsync(request);
    }
    
    public System.Threading.Tasks.Task<DeleteGroupUserResponse> DeleteGroupUserAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteGroupRequestMessage inValue = new DeleteGroupRequestMessage();
        inValue.DeleteGroupUserBody = new ManageService.DeleteGroupUserRequestBody();
        inValue.DeleteGroupUserBody.encIV = encIV;
        inValue.DeleteGroupUserBody.encKey = encKey;
        inValue.DeleteGroupUserBody.encPars = encPars;
        return ((IManage)(this)).DeleteGroupUserAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditGroupOwnerResponse IManage.EditGroupOwner(EditGroupOwnerMessage request) {
        return base.Channel.EditGroupOwner(request);
    }
    
    public byte[] EditGroupOwner(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditGroupOwnerMessage inValue = new EditGroupOwnerMessage();
        inValue.Body = new ManageService.EditGroupOwnerRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        EditGroupOwnerResponse retVal = ((IManage)(this)).EditGroupOwner(inValue);
        return retVal.Body.EditGroupOwnerResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditGroupOwnerResponse> IManage.EditGroupOwnerAsync(EditGroupOwnerMessage request) {
        return base.Channel.EditGroupOwnerAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditGroupOwnerResponse> EditGroupOwnerAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditGroupOwnerMessage inValue = new EditGroupOwnerMessage();
        inValue.Body = new ManageService.EditGroupOwnerRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).EditGroupOwnerAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    ChangeServiceStateResponse IManage.ChangeServiceState(ChangeServiceStateMessage request) {
        return base.Channel.ChangeServiceState(request);
    }
    
    public byte[] ChangeServiceState(byte[] encIV, byte[] encKey, byte[] encPars) {
        ChangeServiceStateMessage inValue = new ChangeServiceStateMessage();
        inValue.ChangeServiceStateBody = new ManageService.ChangeServiceStateRequestBody();
        inValue.ChangeServiceStateBody.encIV = encIV;
        inValue.ChangeServiceStateBody.encKey = encKey;
        inValue.ChangeServiceStateBody.encPars = encPars;
        ChangeServiceStateResponse retVal = ((IManage)(this)).ChangeServiceState(inValue);
        return retVal.Body.ChangeServiceStateResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<ChangeServiceStateResponse> IManage.ChangeServiceStateAsync(ChangeServiceStateMessage request) {
        return base.Channel.ChangeServiceStateAsync(request);
    }
    
    public System.Threading.Tasks.Task<ChangeServiceStateResponse> ChangeServiceStateAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        ChangeServiceStateMessage inValue = new ChangeServiceStateMessage();
        inValue.ChangeServiceStateBody = new ManageService.ChangeServiceStateRequestBody();
        inValue.ChangeServiceStateBody.encIV = encIV;
        inValue.ChangeServiceStateBody.encKey = encKey;
        inValue.ChangeServiceStateBody.encPars = encPars;
        return ((IManage)(this)).ChangeServiceStateAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetVendingConnectorSettingsRequestMessage IManage.GetVendingConnectorSettings(GetVendingConnectorSettingsRequest request) {
        return base.Channel.GetVendingConnectorSettings(request);
    }
    
    public byte[] GetVendingConnectorSettings(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetVendingConnectorSettingsRequest inValue = new GetVendingConnectorSettingsRequest();
        inValue.Body = new ManageService.GetVendingConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetVendingConnectorSettingsRequestMessage retVal = ((IManage)(this)).GetVendingConnectorSettings(inValue);
        return retVal.Body.GetVendingConnectorSettingsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetVendingConnectorSettingsRequestMessage> IManage.GetVendingConnectorSettingsAsync(GetVendingConnectorSettingsRequest request) {
        return base.Channel.GetVendingConnectorSettingsAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetVendingConnectorSettingsRequestMessage> GetVendingConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetVendingConnectorSettingsRequest inValue = new GetVendingConnectorSettingsRequest();
        inValue.Body = new ManageService.GetVendingConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetVendingConnectorSettingsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditVendingConnectorSettingsMessage IManage.EditVendingConnectorSettings(EditVendingConnectorSettingsRequest request) {
        return base.Channel.EditVendingConnectorSettings(request);
    }
    
    public byte[] EditVendingConnectorSettings(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditVendingConnectorSettingsRequest inValue = new EditVendingConnectorSettingsRequest();
        inValue.Body = new ManageService.EditVendingConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        EditVendingConnectorSettingsMessage retVal = ((IManage)(this)).EditVendingConnectorSettings(inValue);
        return retVal.Body.EditVendingConnectorSettingsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditVendingConnectorSettingsMessage> IManage.EditVendingConnectorSettingsAsync(EditVendingConnectorSettingsRequest request) {
        return base.Channel.EditVendingConnectorSettingsAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditVendingConnectorSettingsMessage> EditVendingConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditVendingConnectorSettingsRequest inValue = new EditVendingConnectorSettingsRequest();
        inValue.Body = new ManageService.EditVendingConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).EditVendingConnectorSettingsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AddVendingMachineResponseMessage IManage.AddVendingMachine(AddVendingMachineRequest request) {
        return base.Channel.AddVendingMachine(request);
    }
    
    public byte[] AddVendingMachine(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddVendingMachineRequest inValue = new AddVendingMachineRequest();
        inValue.Body = new ManageService.AddVendingMachineRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        AddVendingMachineResponseMessage retVal = ((IManage)(this)).AddVendingMachine(inValue);
        return retVal.Body.AddVendingMachineResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AddVendingMachineResponseMessage> IManage.AddVendingMachineAsync(AddVendingMachineRequest request) {
        return base.Channel.AddVendingMachineAsync(request);
    }
    
    public System.Threading.Tasks.Task<AddVendingMachineResponseMessage> AddVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddVendingMachineRequest inValue = new AddVendingMachineRequest();
        inValue.Body = new ManageService.AddVendingMachineRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).AddVendingMachineAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditVendingMachineResponse IManage.EditVendingMachine(EditVendingMachineMessage request) {
        return base.Channel.EditVendingMachine(request);
    }
    
    public byte[] EditVendingMachine(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditVendingMachineMessage inValue = new EditVendingMachineMessage();
        inValue.EditVendingMachineBody = new ManageService.EditVendingMachineRequestBody();
        inValue.EditVendingMachineBody.encIV = encIV;
        inValue.EditVendingMachineBody.encKey = encKey;
        inValue.EditVendingMachineBody.encPars = encPars;
        EditVendingMachineResponse retVal = ((IManage)(this)).EditVendingMachine(inValue);
        return retVal.Body.EditVendingMachineResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditVendingMachineResponse> IManage.EditVendingMachineAsync(EditVendingMachineMessage request) {
        return base.Channel.EditVendingMachineAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditVendingMachineResponse> EditVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditVendingMachineMessage inValue = new EditVendingMachineMessage();
        inValue.EditVendingMachineBody = new ManageService.EditVendingMachineRequestBody();
        inValue.EditVendingMachineBody.encIV = encIV;
        inValue.EditVendingMachineBody.encKey = encKey;
        inValue.EditVendingMachineBody.encPars = encPars;
        return ((IManage)(this)).EditVendingMachineAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    DeleteVendingMachineResponse IManage.DeleteVendingMachine(DeleteVendingMachineRequestMessage request) {
        return base.Channel.DeleteVendingMachine(request);
    }
    
    public byte[] DeleteVendingMachine(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteVendingMachineRequestMessage inValue = new DeleteVendingMachineRequestMessage();
        inValue.DeleteVendingMachineBody = new ManageService.DeleteVendingMachineRequestBody();
        inValue.DeleteVendingMachineBody.encIV = encIV;
        inValue.DeleteVendingMachineBody.encKey = encKey;
        inValue.DeleteVendingMachineBody.encPars = encPars;
        DeleteVendingMachineResponse retVal = ((IManage)(this)).DeleteVendingMachine(inValue);
        return retVal.Body.DeleteVendingMachineResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<DeleteVendingMachineResponse> IManage.DeleteVendingMachineAsync(DeleteVendingMachineRequestMessage request) {
        return base.Channel.DeleteVendingMachineAsync(request);
    }
    
    public System.Threading.Tasks.Task<DeleteVendingMachineResponse> DeleteVendingMachineAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        DeleteVendingMachineRequestMessage inValue = new DeleteVendingMachineRequestMessage();
        inValue.DeleteVendingMachineBody = new ManageService.DeleteVendingMachineRequestBody();
        inValue.DeleteVendingMachineBody.encIV = encIV;
        inValue.DeleteVendingMachineBody.encKey = encKey;
        inValue.DeleteVendingMachineBody.encPars = encPars;
        return ((IManage)(this)).DeleteVendingMachineAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetRsGeConnectorSettingsResponse IManage.GetRsGeConnectorSettings(GetRsGeConnectorSettingsRequest request) {
        return base.Channel.GetRsGeConnectorSettings(request);
    }
    
    public byte[] GetRsGeConnectorSettings(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeConnectorSettingsRequest inValue = new GetRsGeConnectorSettingsRequest();
        inValue.Body = new ManageService.GetRsGeConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetRsGeConnectorSettingsResponse retVal = ((IManage)(this)).GetRsGeConnectorSettings(inValue);
        return retVal.Body.GetRsGeConnectorSettingsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetRsGeConnectorSettingsResponse> IManage.GetRsGeConnectorSettingsAsync(GetRsGeConnectorSettingsRequest request) {
        return base.Channel.GetRsGeConnectorSettingsAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetRsGeConnectorSettingsResponse> GetRsGeConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeConnectorSettingsRequest inValue = new GetRsGeConnectorSettingsRequest();
        inValue.Body = new ManageService.GetRsGeConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetRsGeConnectorSettingsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    EditRsGeConnectorSettingsResponse IManage.EditRsGeConnectorSettings(EditRsGeConnectorSettingsMessage request) {
        return base.Channel.EditRsGeConnectorSettings(request);
    }
    
    public byte[] EditRsGeConnectorSettings(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditRsGeConnectorSettingsMessage inValue = new EditRsGeConnectorSettingsMessage();
        inValue.Body = new ManageService.EditRsGeConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        EditRsGeConnectorSettingsResponse retVal = ((IManage)(this)).EditRsGeConnectorSettings(inValue);
        return retVal.Body.EditRsGeConnectorSettingsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<EditRsGeConnectorSettingsResponse> IManage.EditRsGeConnectorSettingsAsync(EditRsGeConnectorSettingsMessage request) {
        return base.Channel.EditRsGeConnectorSettingsAsync(request);
    }
    
    public System.Threading.Tasks.Task<EditRsGeConnectorSettingsResponse> EditRsGeConnectorSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        EditRsGeConnectorSettingsMessage inValue = new EditRsGeConnectorSettingsMessage();
        inValue.Body = new ManageService.EditRsGeConnectorSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).EditRsGeConnectorSettingsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetRsGeWaybillSettingsResponse IManage.GetRsGeWaybillSettings(GetRsGeWaybillSettingsRequest request) {
        return base.Channel.GetRsGeWaybillSettings(request);
    }
    
    public byte[] GetRsGeWaybillSettings(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeWaybillSettingsRequest inValue = new GetRsGeWaybillSettingsRequest();
        inValue.Body = new ManageService.GetRsGeWaybillSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetRsGeWaybillSettingsResponse retVal = ((IManage)(this)).GetRsGeWaybillSettings(inValue);
        return retVal.Body.GetRsGeWaybillSettingsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetRsGeWaybillSettingsResponse> IManage.GetRsGeWaybillSettingsAsync(GetRsGeWaybillSettingsRequest request) {
        return base.Channel.GetRsGeWaybillSettingsAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetRsGeWaybillSettingsResponse> GetRsGeWaybillSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeWaybillSettingsRequest inValue = new GetRsGeWaybillSettingsRequest();
        inValue.Body = new ManageService.GetRsGeWaybillSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetRsGeWaybillSettingsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAllRsGeWaybillsResponse IManage.GetAllRsGeWaybills(GetAllRsGeWaybillsRequest request) {
        return base.Channel.GetAllRsGeWaybills(request);
    }
    
    public byte[] GetAllRsGeWaybills(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAllRsGeWaybillsRequest inValue = new GetAllRsGeWaybillsRequest();
        inValue.Body = new ManageService.GetAllRsGeWaybillsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetAllRsGeWaybillsResponse retVal = ((IManage)(this)).GetAllRsGeWaybills(inValue);
        return retVal.Body.GetAllRsGeWaybillsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAllRsGeWaybillsResponse> IManage.GetAllRsGeWaybillsAsync(GetAllRsGeWaybillsRequest request) {
        return base.Channel.GetAllRsGeWaybillsAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAllRsGeWaybillsResponse> GetAllRsGeWaybillsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAllRsGeWaybillsRequest inValue = new GetAllRsGeWaybillsRequest();
        inValue.Body = new ManageService.GetAllRsGeWaybillsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetAllRsGeWaybillsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetRsGeWaybillByIdResponse IManage.GetRsGeWaybillById(GetRsGeWaybillByIdRequest request) {
        return base.Channel.GetRsGeWaybillById(request);
    }
    
    public byte[] GetRsGeWaybillById(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeWaybillByIdRequest inValue = new GetRsGeWaybillByIdRequest();
        inValue.Body = new ManageService.GetRsGeWaybillByIdRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetRsGeWaybillByIdResponse retVal = ((IManage)(this)).GetRsGeWaybillById(inValue);
        return retVal.Body.GetRsGeWaybillByIdResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetRsGeWaybillByIdResponse> IManage.GetRsGeWaybillByIdAsync(GetRsGeWaybillByIdRequest request) {
        return base.Channel.GetRsGeWaybillByIdAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetRsGeWaybillByIdResponse> GetRsGeWaybillByIdAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeWaybillByIdRequest inValue = new GetRsGeWaybillByIdRequest();
        inValue.Body = new ManageService.GetRsGeWaybillByIdRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetRsGeWaybillByIdAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetRsGeWaybillByNumberMessage IManage.GetRsGeWaybillByNumber(GetRsGeWaybillByNumberRequest request) {
        return base.Channel.GetRsGeWaybillByNumber(request);
    }
    
    public byte[] GetRsGeWaybillByNumber(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeWaybillByNumberRequest inValue = new GetRsGeWaybillByNumberRequest();
        inValue.Body = new ManageService.GetRsGeWaybillByNumberRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetRsGeWaybillByNumberMessage retVal = ((IManage)(this)).GetRsGeWaybillByNumber(inValue);
        return retVal.Body.GetRsGeWaybillByNumberResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetRsGeWaybillByNumberMessage> IManage.GetRsGeWaybillByNumberAsync(GetRsGeWaybillByNumberRequest request) {
        return base.Channel.GetRsGeWaybillByNumberAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetRsGeWaybillByNumberMessage> GetRsGeWaybillByNumberAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetRsGeWaybillByNumberRequest inValue = new GetRsGeWaybillByNumberRequest();
        inValue.Body = new ManageService.GetRsGeWaybillByNumberRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetRsGeWaybillByNumberAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    SendRsGeWaybillMessage IManage.SendRsGeWaybill(SendRsGeWaybillRequest request) {
        return base.Channel.SendRsGeWaybill(request);
    }
    
    public byte[] SendRsGeWaybill(byte[] encIV, byte[] encKey, byte[] encPars) {
        SendRsGeWaybillRequest inValue = new SendRsGeWaybillRequest();
        inValue.Body = new ManageService.SendRsGeWaybillRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        SendRsGeWaybillMessage retVal = ((IManage)(this)).SendRsGeWaybill(inValue);
        return retVal.Body.SendRsGeWaybillResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<SendRsGeWaybillMessage> IManage.SendRsGeWaybillAsync(SendRsGeWaybillRequest request) {
        return base.Channel.SendRsGeWaybillAsync(request);
    }
    
    public System.Threading.Tasks.Task<SendRsGeWaybillMessage> SendRsGeWaybillAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        SendRsGeWaybillRequest inValue = new SendRsGeWaybillRequest();
        inValue.Body = new ManageService.SendRsGeWaybillRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).SendRsGeWaybillAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetWebAccessSettingsResponseMessage IManage.GetWebAccessSettings(GetWebAccessSettingsRequest request) {
        return base.Channel.GetWebAccessSettings(request);
    }
    
    public byte[] GetWebAccessSettings(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetWebAccessSettingsRequest inValue = new GetWebAccessSettingsRequest();
        inValue.Body = new ManageService.GetWebAccessSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetWebAccessSettingsResponseMessage retVal = ((IManage)(this)).GetWebAccessSettings(inValue);
        return retVal.GetWebAccessSettingsResponseBody.GetWebAccessSettingsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetWebAccessSettingsResponseMessage> IManage.GetWebAccessSettingsAsync(GetWebAccessSettingsRequest request) {
        return base.Channel.GetWebAccessSettingsAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetWebAccessSettingsResponseMessage> GetWebAccessSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetWebAccessSettingsRequest inValue = new GetWebAccessSettingsRequest();
        inValue.Body = new ManageService.GetWebAccessSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetWebAccessSettingsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetGDPRSettingsResponse IManage.GetGDPRSettings(GetGdprSettingsRequest request) {
        return base.Channel.GetGDPRSettings(request);
    }
    
    public byte[] GetGDPRSettings(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetGdprSettingsRequest inValue = new GetGdprSettingsRequest();
        inValue.Body = new ManageService.GetGDPRSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetGDPRSettingsResponse retVal = ((IManage)(this)).GetGDPRSettings(inValue);
        return retVal.Body.GetGDPRSettingsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetGDPRSettingsResponse> IManage.GetGDPRSettingsAsync(GetGdprSettingsRequest request) {
        return base.Channel.GetGDPRSettingsAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetGDPRSettingsResponse> GetGDPRSettingsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetGdprSettingsRequest inValue = new GetGdprSettingsRequest();
        inValue.Body = new ManageService.GetGDPRSettingsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetGDPRSettingsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    ChangeUserForOperationResponse IManage.ChangeUserForOperation(ChangeUserForOperationRequest request) {
        return base.Channel.ChangeUserForOperation(request);
    }
    
    public byte[] ChangeUserForOperation(byte[] encIV, byte[] encKey, byte[] encPars) {
        ChangeUserForOperationRequest inValue = new ChangeUserForOperationRequest();
        inValue.Body = new ManageService.ChangeUserForOperationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        ChangeUserForOperationResponse retVal = ((IManage)(this)).ChangeUserForOperation(inValue);
        return retVal.Body.ChangeUserForOperationResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<ChangeUserForOperationResponse> IManage.ChangeUserForOperationAsync(ChangeUserForOperationRequest request) {
        return base.Channel.ChangeUserForOperationAsync(request);
    }
    
    public System.Threading.Tasks.Task<ChangeUserForOperationResponse> ChangeUserForOperationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        ChangeUserForOperationRequest inValue = new ChangeUserForOperationRequest();
        inValue.Body = new ManageService.ChangeUserForOperationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).ChangeUserForOperationAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AddStockTakingForPortalLocationResponse IManage.AddStockTakingForPortalLocation(AddStockTakingForPortalLocationMessage request) {
        return base.Channel.AddStockTakingForPortalLocation(request);
    }
    
    public byte[] AddStockTakingForPortalLocation(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddStockTakingForPortalLocationMessage inValue = new AddStockTakingForPortalLocationMessage();
        inValue.Body = new ManageService.AddStockTakingForPortalLocationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        AddStockTakingForPortalLocationResponse retVal = ((IManage)(this)).AddStockTakingForPortalLocation(inValue);
        return retVal.Body.AddStockTakingForPortalLocationResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AddStockTakingForPortalLocationResponse> IManage.AddStockTakingForPortalLocationAsync(AddStockTakingForPortalLocationMessage request) {
        return base.Channel.AddStockTakingForPortalLocationAsync(request);
    }
    
    public System.Threading.Tasks.Task<AddStockTakingForPortalLocationResponse> AddStockTakingForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddStockTakingForPortalLocationMessage inValue = new AddStockTakingForPortalLocationMessage();
        inValue.Body = new ManageService.AddStockTakingForPortalLocationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).AddStockTakingForPortalLocationAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AnnullStockTakingForPortalLocationResponseMessage IManage.AnnullStockTakingForPortalLocation(AnnullStockTakingRequest request) {
        return base.Channel.AnnullStockTakingForPortalLocation(request);
    }
    
    public byte[] AnnullStockTakingForPortalLocation(byte[] encIV, byte[] encKey, byte[] encPars) {
        AnnullStockTakingRequest inValue = new AnnullStockTakingRequest();
        inValue.Body = new ManageService.AnnullStockTakingForPortalLocationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        AnnullStockTakingForPortalLocationResponseMessage retVal = ((IManage)(this)).AnnullStockTakingForPortalLocation(inValue);
        return retVal.Body.AnnullStockTakingForPortalLocationResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AnnullStockTakingForPortalLocationResponseMessage> IManage.AnnullStockTakingForPortalLocationAsync(AnnullStockTakingRequest request) {
        return base.Channel.AnnullStockTakingForPortalLocationAsync(request);
    }
    
    public System.Threading.Tasks.Task<AnnullStockTakingForPortalLocationResponseMessage> AnnullStockTakingForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AnnullStockTakingRequest inValue = new AnnullStockTakingRequest();
        inValue.Body = new ManageService.AnnullStockTakingForPortalLocationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).AnnullStockTakingForPortalLocationAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AnnullTransferForPortalLocationResponse IManage.AnnullTransferForPortalLocation(AnnullTransferForPortalLocationRequest request) {
        return base.Channel.AnnullTransferForPortalLocation(request);
    }
    
    public byte[] AnnullTransferForPortalLocation(byte[] encIV, byte[] encKey, byte[] encPars) {
        AnnullTransferForPortalLocationRequest inValue = new AnnullTransferForPortalLocationRequest();
        inValue.Body = new ManageService.AnnullTransferForPortalLocationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        AnnullTransferForPortalLocationResponse retVal = ((IManage)(this)).AnnullTransferForPortalLocation(inValue);
        return retVal.Body.AnnullTransferForPortalLocationResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AnnullTransferForPortalLocationResponse> IManage.AnnullTransferForPortalLocationAsync(AnnullTransferForPortalLocationRequest request) {
        return base.Channel.AnnullTransferForPortalLocationAsync(request);
    }
    
    public System.Threading.Tasks.Task<AnnullTransferForPortalLocationResponse> AnnullTransferForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AnnullTransferForPortalLocationRequest inValue = new AnnullTransferForPortalLocationRequest();
        inValue.Body = new ManageService.AnnullTransferForPortalLocationRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).AnnullTransferForPortalLocationAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AnnulSaleResponseMessage IManage.AnnullSaleForPortalLocation(AnnullSaleForPortalLocationMessage request) {
        return base.Channel.AnnullSaleForPortalLocation(request);
    }
    
    public byte[] AnnullSaleForPortalLocation(byte[] encIV, byte[] encKey, byte[] encPars) {
        AnnullSaleForPortalLocationMessage inValue = new AnnullSaleForPortalLocationMessage();
        inValue.annulSaleBody = new ManageService.AnnullSaleForPortalLocationRequestBody();
        inValue.annulSaleBody.encIV = encIV;
        inValue.annulSaleBody.encKey = encKey;
        inValue.annulSaleBody.encPars = encPars;
        AnnulSaleResponseMessage retVal = ((IManage)(this)).AnnullSaleForPortalLocation(inValue);
        return retVal.BodyContent.AnnullSaleForPortalLocationResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AnnulSaleResponseMessage> IManage.AnnullSaleForPortalLocationAsync(AnnullSaleForPortalLocationMessage request) {
        return base.Channel.AnnullSaleForPortalLocationAsync(request);
    }
    
    public System.Threading.Tasks.Task<AnnulSaleResponseMessage> AnnullSaleForPortalLocationAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AnnullSaleForPortalLocationMessage inValue = new AnnullSaleForPortalLocationMessage();
        inValue.annulSaleBody = new ManageService.AnnullSaleForPortalLocationRequestBody();
        inValue.annulSaleBody.encIV = encIV;
        inValue.annulSaleBody.encKey = encKey;
        inValue.annulSaleBody.encPars = encPars;
        return ((IManage)(this)).AnnullSaleForPortalLocationAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    AddLicenseCodeResponse IManage.AddLicenseCode(AddLicenseCodeRequest request) {
        return base.Channel.AddLicenseCode(request);
    }
    
    public byte[] AddLicenseCode(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddLicenseCodeRequest inValue = new AddLicenseCodeRequest();
        inValue.Body = new ManageService.AddLicenseCodeRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        AddLicenseCodeResponse retVal = ((IManage)(this)).AddLicenseCode(inValue);
        return retVal.Body.AddLicenseCodeResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<AddLicenseCodeResponse> IManage.AddLicenseCodeAsync(AddLicenseCodeRequest request) {
        return base.Channel.AddLicenseCodeAsync(request);
    }
    
    public System.Threading.Tasks.Task<AddLicenseCodeResponse> AddLicenseCodeAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        AddLicenseCodeRequest inValue = new AddLicenseCodeRequest();
        inValue.Body = new ManageService.AddLicenseCodeRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).AddLicenseCodeAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    ActivateLicenseByCodeResponse IManage.ActivateLicenseByCode(ActivateLicenseByCodeRequest request) {
        return base.Channel.ActivateLicenseByCode(request);
    }
    
    public byte[] ActivateLicenseByCode(byte[] encIV, byte[] encKey, byte[] encPars) {
        ActivateLicenseByCodeRequest inValue = new ActivateLicenseByCodeRequest();
        inValue.Body = new ManageService.ActivateLicenseByCodeRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        ActivateLicenseByCodeResponse retVal = ((IManage)(this)).ActivateLicenseByCode(inValue);
        return retVal.Body.ActivateLicenseByCodeResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<ActivateLicenseByCodeResponse> IManage.ActivateLicenseByCodeAsync(ActivateLicenseByCodeRequest request) {
        return base.Channel.ActivateLicenseByCodeAsync(request);
    }
    
    public System.Threading.Tasks.Task<ActivateLicenseByCodeResponse> ActivateLicenseByCodeAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        ActivateLicenseByCodeRequest inValue = new ActivateLicenseByCodeRequest();
        inValue.Body = new ManageService.ActivateLicenseByCodeRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).ActivateLicenseByCodeAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    SendSharedDocumentResponseMessage IManage.SendSharedDocument(SendSharedDocumentRequest request) {
        return base.Channel.SendSharedDocument(request);
    }
    
    public byte[] SendSharedDocument(byte[] encIV, byte[] encKey, byte[] encPars) {
        SendSharedDocumentRequest inValue = new SendSharedDocumentRequest();
        inValue.Body = new ManageService.SendSharedDocumentRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        SendSharedDocumentResponseMessage retVal = ((IManage)(this)).SendSharedDocument(inValue);
        return retVal.Body.SendSharedDocumentResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<SendSharedDocumentResponseMessage> IManage.SendSharedDocumentAsync(SendSharedDocumentRequest request) {
        return base.Channel.SendSharedDocumentAsync(request);
    }
    
    public System.Threading.Tasks.Task<SendSharedDocumentResponseMessage> SendSharedDocumentAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        SendSharedDocumentRequest inValue = new SendSharedDocumentRequest();
        inValue.Body = new ManageService.SendSharedDocumentRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).SendSharedDocumentAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAllSharedDocumentsResponse IManage.GetAllSharedDocuments(GetAllSharedDocumentsRequest request) {
        return base.Channel.GetAllSharedDocuments(request);
    }
    
    public byte[] GetAllSharedDocuments(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAllSharedDocumentsRequest inValue = new GetAllSharedDocumentsRequest();
        inValue.Body = new ManageService.GetAllSharedDocumentsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetAllSharedDocumentsResponse retVal = ((IManage)(this)).GetAllSharedDocuments(inValue);
        return retVal.Body.GetAllSharedDocumentsResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAllSharedDocumentsResponse> IManage.GetAllSharedDocumentsAsync(GetAllSharedDocumentsRequest request) {
        return base.Channel.GetAllSharedDocumentsAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAllSharedDocumentsResponse> GetAllSharedDocumentsAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetAllSharedDocumentsRequest inValue = new GetAllSharedDocumentsRequest();
        inValue.Body = new ManageService.GetAllSharedDocumentsRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetAllSharedDocumentsAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetSharedDocumentResponse IManage.GetSharedDocument(GetSharedDocumentRequest request) {
        return base.Channel.GetSharedDocument(request);
    }
    
    public byte[] GetSharedDocument(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetSharedDocumentRequest inValue = new GetSharedDocumentRequest();
        inValue.Body = new ManageService.GetSharedDocumentRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetSharedDocumentResponse retVal = ((IManage)(this)).GetSharedDocument(inValue);
        return retVal.Body.GetSharedDocumentResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetSharedDocumentResponse> IManage.GetSharedDocumentAsync(GetSharedDocumentRequest request) {
        return base.Channel.GetSharedDocumentAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetSharedDocumentResponse> GetSharedDocumentAsync(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetSharedDocumentRequest inValue = new GetSharedDocumentRequest();
        inValue.Body = new ManageService.GetSharedDocumentRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        return ((IManage)(this)).GetSharedDocumentAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetServiceStatusResponse IManage.GetServiceStatus(GetServiceStatusMessage request) {
        return base.Channel.GetServiceStatus(request);
    }
    
    public string GetServiceStatus() {
        GetServiceStatusMessage inValue = new GetServiceStatusMessage();
        inValue.Body = new ManageService.GetServiceStatusRequestBody();
        GetServiceStatusResponse retVal = ((IManage)(this)).GetServiceStatus(inValue);
        return retVal.Body.GetServiceStatusResult;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetServiceStatusResponse> IManage.GetServiceStatusAsync(GetServiceStatusMessage request) {
        return base.Channel.GetServiceStatusAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetServiceStatusResponse> GetServiceStatusAsync() {
        GetServiceStatusMessage inValue = new GetServiceStatusMessage();
        inValue.Body = new ManageService.GetServiceStatusRequestBody();
        return ((IManage)(this)).GetServiceStatusAsync(inValue);
    }
    
    ExchangeMessageResponse IManage.ExchangeMessage(ExchangeMessageRequest request) {
        return base.Channel.ExchangeMessage(request);
    }
    
    public byte[] ExchangeMessage(byte[] encIV, byte[] encKey, byte[] encPars) {
        ExchangeMessageRequest inValue = new ExchangeMessageRequest();
        inValue.Body = new ManageService.ExchangeMessageRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        ExchangeMessageResponse retVal = ((IManage)(this)).ExchangeMessage(inValue);
        return retVal.Body.ExchangeMessageResult;
    }
    
    ChangeGroupReplicasResponse IManage.ChangeGroupReplicas(ChangeGroupReplicasRequest request) {
        return base.Channel.ChangeGroupReplicas(request);
    }
    
    public byte[] ChangeGroupReplicas(byte[] encIV, byte[] encKey, byte[] encPars) {
        ChangeGroupReplicasRequest inValue = new ChangeGroupReplicasRequest();
        inValue.Body = new ManageService.ChangeGroupReplicasRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        ChangeGroupReplicasResponse retVal = ((IManage)(this)).ChangeGroupReplicas(inValue);
        return retVal.Body.ChangeGroupReplicasResult;
    }
    
    GetProvisionInfoResponse IManage.GetProvisionInfo(GetProvisionInfoRequest request) {
        return base.Channel.GetProvisionInfo(request);
    }
    
    public byte[] GetProvisionInfo(byte[] encIV, byte[] encKey, byte[] encPars) {
        GetProvisionInfoRequest inValue = new GetProvisionInfoRequest();
        inValue.Body = new ManageService.GetProvisionInfoRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        GetProvisionInfoResponse retVal = ((IManage)(this)).GetProvisionInfo(inValue);
        return retVal.Body.GetProvisionInfoResult;
    }
    
    RemoveProvisioningResponse IManage.RemoveProvisioning(RemoveProvisioningRequest request) {
        return base.Channel.RemoveProvisioning(request);
    }
    
    public byte[] RemoveProvisioning(byte[] encIV, byte[] encKey, byte[] encPars) {
        RemoveProvisioningRequest inValue = new RemoveProvisioningRequest();
        inValue.Body = new ManageService.RemoveProvisioningRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        RemoveProvisioningResponse retVal = ((IManage)(this)).RemoveProvisioning(inValue);
        return retVal.Body.RemoveProvisioningResult;
    }
    
    StartTrialResponse IManage.StartTrial(StartTrialRequest request) {
        return base.Channel.StartTrial(request);
    }
    
    public byte[] StartTrial(byte[] encIV, byte[] encKey, byte[] encPars) {
        StartTrialRequest inValue = new StartTrialRequest();
        inValue.Body = new ManageService.StartTrialRequestBody();
        inValue.Body.encIV = encIV;
        inValue.Body.encKey = encKey;
        inValue.Body.encPars = encPars;
        StartTrialResponse retVal = ((IManage)(this)).StartTrial(inValue);
        return retVal.Body.StartTrialResult;
    }
    
    public System.Threading.Tasks.Task OpenAsync() {
        return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
    }
    
    public System.Threading.Tasks.Task CloseAsync() {
        return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
    }
    
    private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
        if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IManage_soap)) {
            System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
            result.MaxBufferSize = int.MaxValue;
            result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            result.MaxReceivedMessageSize = int.MaxValue;
            result.AllowCookies = true;
            return result;
        }
        throw new System.InvalidOperationException(string.Format(StringResources.GetString(-1678064031), endpointConfiguration));
    }
    
    private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
        if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IManage_soap)) {
            return new System.ServiceModel.EndpointAddress(StringResources.GetString(-1678064074));
        }
        throw new System.InvalidOperationException(string.Format(StringResources.GetString(-1678064031), endpointConfiguration));
    }
    
    private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
        return ManageServiceClient.GetBindingForEndpoint(EndpointConfiguration.BasicHttpBinding_IManage_soap);
    }
    
    private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
        return ManageServiceClient.GetEndpointAddress(EndpointConfiguration.BasicHttpBinding_IManage_soap);
    }
    
    public enum EndpointConfiguration {
        
        BasicHttpBinding_IManage_soap,
    }
}
