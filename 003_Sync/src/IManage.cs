using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
[ServiceContract(Namespace = "http://cloud.example/", ConfigurationName = "ManageService.IManage", Name = "IManage")]
internal interface IManage
{
	[OperationContract(Action = "http://cloud.example/IManage/CreateRegistration", ReplyAction = "*", Name = "CreateRegistration")]
	CreateRegistrationResponseMessage CreateRegistration(CreateRegistrationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/CreateRegistration", ReplyAction = "*", Name = "CreateRegistrationAsync")]
	Task<CreateRegistrationResponseMessage> CreateRegistrationAsync(CreateRegistrationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditRegistration", ReplyAction = "*", Name = "EditRegistration")]
	EditRegistrationResponseMessage EditRegistration(EditRegistrationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditRegistration", ReplyAction = "*", Name = "EditRegistrationAsync")]
	Task<EditRegistrationResponseMessage> EditRegistrationAsync(EditRegistrationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/ResetRegistrationPassword", ReplyAction = "*", Name = "ResetRegistrationPassword")]
	ResetRegistrationPasswordResponseMessage ResetRegistrationPassword(ResetRegistrationPasswordMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/ResetRegistrationPassword", ReplyAction = "*", Name = "ResetRegistrationPasswordAsync")]
	Task<ResetRegistrationPasswordResponseMessage> ResetRegistrationPasswordAsync(ResetRegistrationPasswordMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/ReqestAccessToken", ReplyAction = "*", Name = "ReqestAccessToken")]
	RequestAccessTokenResponse ReqestAccessToken(AccessTokenMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/ReqestAccessToken", ReplyAction = "*", Name = "ReqestAccessTokenAsync")]
	Task<RequestAccessTokenResponse> ReqestAccessTokenAsync(AccessTokenMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/CheckAccessToken", ReplyAction = "*", Name = "CheckAccessToken")]
	CheckAccessTokenResponse CheckAccessToken(CheckAccessTokenRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/CheckAccessToken", ReplyAction = "*", Name = "CheckAccessTokenAsync")]
	Task<CheckAccessTokenResponse> CheckAccessTokenAsync(CheckAccessTokenRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteAccessToken", ReplyAction = "*", Name = "DeleteAccessToken")]
	DeleteAccessTokenResponse DeleteAccessToken(DeleteAccessTokenMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteAccessToken", ReplyAction = "*", Name = "DeleteAccessTokenAsync")]
	Task<DeleteAccessTokenResponse> DeleteAccessTokenAsync(DeleteAccessTokenMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAccessTokenTimeStamp", ReplyAction = "*", Name = "GetAccessTokenTimeStamp")]
	GetAccessTokenTimeStampResponse GetAccessTokenTimeStamp(GetAccessTokenTimeStampRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAccessTokenTimeStamp", ReplyAction = "*", Name = "GetAccessTokenTimeStampAsync")]
	Task<GetAccessTokenTimeStampResponse> GetAccessTokenTimeStampAsync(GetAccessTokenTimeStampRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAllAvailableLocales", ReplyAction = "*", Name = "GetAllAvailableLocales")]
	GetAllAvailableLocalesResponse GetAllAvailableLocales(GetAllAvailableLocalesRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAllAvailableLocales", ReplyAction = "*", Name = "GetAllAvailableLocalesAsync")]
	Task<GetAllAvailableLocalesResponse> GetAllAvailableLocalesAsync(GetAllAvailableLocalesRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/CreateGroupAndReplica", ReplyAction = "*", Name = "CreateGroupAndReplica")]
	CreateGroupAndReplicaResponseMessage CreateGroupAndReplica(CreateGroupAndReplicaRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/CreateGroupAndReplica", ReplyAction = "*", Name = "CreateGroupAndReplicaAsync")]
	Task<CreateGroupAndReplicaResponseMessage> CreateGroupAndReplicaAsync(CreateGroupAndReplicaRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AddReplica", ReplyAction = "*", Name = "AddReplica")]
	AddReplicaResponse AddReplica(AddReplicaMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/AddReplica", ReplyAction = "*", Name = "AddReplicaAsync")]
	Task<AddReplicaResponse> AddReplicaAsync(AddReplicaMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/EditReplica", ReplyAction = "*", Name = "EditReplica")]
	EditReplicaResponse EditReplica(EditReplicaRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditReplica", ReplyAction = "*", Name = "EditReplicaAsync")]
	Task<EditReplicaResponse> EditReplicaAsync(EditReplicaRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteReplica", ReplyAction = "*", Name = "DeleteReplica")]
	DeleteReplicaMessage DeleteReplica(DeleteReplicaRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteReplica", ReplyAction = "*", Name = "DeleteReplicaAsync")]
	Task<DeleteReplicaMessage> DeleteReplicaAsync(DeleteReplicaRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/WipeReplica", ReplyAction = "*", Name = "WipeReplica")]
	WipeReplicaMessage WipeReplica(WipeReplicaRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/WipeReplica", ReplyAction = "*", Name = "WipeReplicaAsync")]
	Task<WipeReplicaMessage> WipeReplicaAsync(WipeReplicaRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/RequestGroupsInfo", ReplyAction = "*", Name = "RequestGroupsInfo")]
	RequestGroupsInfoResponse RequestGroupsInfo(RequestGroupsInfoRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/RequestGroupsInfo", ReplyAction = "*", Name = "RequestGroupsInfoAsync")]
	Task<RequestGroupsInfoResponse> RequestGroupsInfoAsync(RequestGroupsInfoRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/RequestUserProfile", ReplyAction = "*", Name = "RequestUserProfile")]
	RequestUserProfileMessage RequestUserProfile(RequestUserProfileRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/RequestUserProfile", ReplyAction = "*", Name = "RequestUserProfileAsync")]
	Task<RequestUserProfileMessage> RequestUserProfileAsync(RequestUserProfileRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditGroupInfo", ReplyAction = "*", Name = "EditGroupInfo")]
	EditGroupInfoResponse EditGroupInfo(EditGroupInfoRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditGroupInfo", ReplyAction = "*", Name = "EditGroupInfoAsync")]
	Task<EditGroupInfoResponse> EditGroupInfoAsync(EditGroupInfoRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteGroup", ReplyAction = "*", Name = "DeleteGroup")]
	DeleteGroupResponseMessage DeleteGroup(DeleteGroupRequestMessage2 request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteGroup", ReplyAction = "*", Name = "DeleteGroupAsync")]
	Task<DeleteGroupResponseMessage> DeleteGroupAsync(DeleteGroupRequestMessage2 request);

	[OperationContract(Action = "http://cloud.example/IManage/AddGroupUser", ReplyAction = "*", Name = "AddGroupUser")]
	AddGroupUserRequest AddGroupUser(AddGroupUserRequest2 request);

	[OperationContract(Action = "http://cloud.example/IManage/AddGroupUser", ReplyAction = "*", Name = "AddGroupUserAsync")]
	Task<AddGroupUserRequest> AddGroupUserAsync(AddGroupUserRequest2 request);

	[OperationContract(Action = "http://cloud.example/IManage/EditGroupUser", ReplyAction = "*", Name = "EditGroupUser")]
	EditGroupUserResponseWrapper EditGroupUser(EditGroupUserMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/EditGroupUser", ReplyAction = "*", Name = "EditGroupUserAsync")]
	Task<EditGroupUserResponseWrapper> EditGroupUserAsync(EditGroupUserMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteGroupUser", ReplyAction = "*", Name = "DeleteGroupUser")]
	DeleteGroupUserResponse DeleteGroupUser(DeleteGroupRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteGroupUser", ReplyAction = "*", Name = "DeleteGroupUserAsync")]
	Task<DeleteGroupUserResponse> DeleteGroupUserAsync(DeleteGroupRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/EditGroupOwner", ReplyAction = "*", Name = "EditGroupOwner")]
	EditGroupOwnerResponse EditGroupOwner(EditGroupOwnerMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/EditGroupOwner", ReplyAction = "*", Name = "EditGroupOwnerAsync")]
	Task<EditGroupOwnerResponse> EditGroupOwnerAsync(EditGroupOwnerMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/ChangeServiceState", ReplyAction = "*", Name = "ChangeServiceState")]
	ChangeServiceStateResponse ChangeServiceState(ChangeServiceStateMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/ChangeServiceState", ReplyAction = "*", Name = "ChangeServiceStateAsync")]
	Task<ChangeServiceStateResponse> ChangeServiceStateAsync(ChangeServiceStateMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/GetVendingConnectorSettings", ReplyAction = "*", Name = "GetVendingConnectorSettings")]
	GetVendingConnectorSettingsRequestMessage GetVendingConnectorSettings(GetVendingConnectorSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetVendingConnectorSettings", ReplyAction = "*", Name = "GetVendingConnectorSettingsAsync")]
	Task<GetVendingConnectorSettingsRequestMessage> GetVendingConnectorSettingsAsync(GetVendingConnectorSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditVendingConnectorSettings", ReplyAction = "*", Name = "EditVendingConnectorSettings")]
	EditVendingConnectorSettingsMessage EditVendingConnectorSettings(EditVendingConnectorSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditVendingConnectorSettings", ReplyAction = "*", Name = "EditVendingConnectorSettingsAsync")]
	Task<EditVendingConnectorSettingsMessage> EditVendingConnectorSettingsAsync(EditVendingConnectorSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AddVendingMachine", ReplyAction = "*", Name = "AddVendingMachine")]
	AddVendingMachineResponseMessage AddVendingMachine(AddVendingMachineRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AddVendingMachine", ReplyAction = "*", Name = "AddVendingMachineAsync")]
	Task<AddVendingMachineResponseMessage> AddVendingMachineAsync(AddVendingMachineRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditVendingMachine", ReplyAction = "*", Name = "EditVendingMachine")]
	EditVendingMachineResponse EditVendingMachine(EditVendingMachineMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/EditVendingMachine", ReplyAction = "*", Name = "EditVendingMachineAsync")]
	Task<EditVendingMachineResponse> EditVendingMachineAsync(EditVendingMachineMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteVendingMachine", ReplyAction = "*", Name = "DeleteVendingMachine")]
	DeleteVendingMachineResponse DeleteVendingMachine(DeleteVendingMachineRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/DeleteVendingMachine", ReplyAction = "*", Name = "DeleteVendingMachineAsync")]
	Task<DeleteVendingMachineResponse> DeleteVendingMachineAsync(DeleteVendingMachineRequestMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeConnectorSettings", ReplyAction = "*", Name = "GetRsGeConnectorSettings")]
	GetRsGeConnectorSettingsResponse GetRsGeConnectorSettings(GetRsGeConnectorSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeConnectorSettings", ReplyAction = "*", Name = "GetRsGeConnectorSettingsAsync")]
	Task<GetRsGeConnectorSettingsResponse> GetRsGeConnectorSettingsAsync(GetRsGeConnectorSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/EditRsGeConnectorSettings", ReplyAction = "*", Name = "EditRsGeConnectorSettings")]
	EditRsGeConnectorSettingsResponse EditRsGeConnectorSettings(EditRsGeConnectorSettingsMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/EditRsGeConnectorSettings", ReplyAction = "*", Name = "EditRsGeConnectorSettingsAsync")]
	Task<EditRsGeConnectorSettingsResponse> EditRsGeConnectorSettingsAsync(EditRsGeConnectorSettingsMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeWaybillSettings", ReplyAction = "*", Name = "GetRsGeWaybillSettings")]
	GetRsGeWaybillSettingsResponse GetRsGeWaybillSettings(GetRsGeWaybillSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeWaybillSettings", ReplyAction = "*", Name = "GetRsGeWaybillSettingsAsync")]
	Task<GetRsGeWaybillSettingsResponse> GetRsGeWaybillSettingsAsync(GetRsGeWaybillSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAllRsGeWaybills", ReplyAction = "*", Name = "GetAllRsGeWaybills")]
	GetAllRsGeWaybillsResponse GetAllRsGeWaybills(GetAllRsGeWaybillsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAllRsGeWaybills", ReplyAction = "*", Name = "GetAllRsGeWaybillsAsync")]
	Task<GetAllRsGeWaybillsResponse> GetAllRsGeWaybillsAsync(GetAllRsGeWaybillsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeWaybillById", ReplyAction = "*", Name = "GetRsGeWaybillById")]
	GetRsGeWaybillByIdResponse GetRsGeWaybillById(GetRsGeWaybillByIdRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeWaybillById", ReplyAction = "*", Name = "GetRsGeWaybillByIdAsync")]
	Task<GetRsGeWaybillByIdResponse> GetRsGeWaybillByIdAsync(GetRsGeWaybillByIdRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeWaybillByNumber", ReplyAction = "*", Name = "GetRsGeWaybillByNumber")]
	GetRsGeWaybillByNumberMessage GetRsGeWaybillByNumber(GetRsGeWaybillByNumberRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetRsGeWaybillByNumber", ReplyAction = "*", Name = "GetRsGeWaybillByNumberAsync")]
	Task<GetRsGeWaybillByNumberMessage> GetRsGeWaybillByNumberAsync(GetRsGeWaybillByNumberRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/SendRsGeWaybill", ReplyAction = "*", Name = "SendRsGeWaybill")]
	SendRsGeWaybillMessage SendRsGeWaybill(SendRsGeWaybillRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/SendRsGeWaybill", ReplyAction = "*", Name = "SendRsGeWaybillAsync")]
	Task<SendRsGeWaybillMessage> SendRsGeWaybillAsync(SendRsGeWaybillRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetWebAccessSettings", ReplyAction = "*", Name = "GetWebAccessSettings")]
	GetWebAccessSettingsResponseMessage GetWebAccessSettings(GetWebAccessSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetWebAccessSettings", ReplyAction = "*", Name = "GetWebAccessSettingsAsync")]
	Task<GetWebAccessSettingsResponseMessage> GetWebAccessSettingsAsync(GetWebAccessSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetGDPRSettings", ReplyAction = "*", Name = "GetGDPRSettings")]
	GetGDPRSettingsResponse GetGDPRSettings(GetGdprSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetGDPRSettings", ReplyAction = "*", Name = "GetGDPRSettingsAsync")]
	Task<GetGDPRSettingsResponse> GetGDPRSettingsAsync(GetGdprSettingsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/ChangeUserForOperation", ReplyAction = "*", Name = "ChangeUserForOperation")]
	ChangeUserForOperationResponse ChangeUserForOperation(ChangeUserForOperationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/ChangeUserForOperation", ReplyAction = "*", Name = "ChangeUserForOperationAsync")]
	Task<ChangeUserForOperationResponse> ChangeUserForOperationAsync(ChangeUserForOperationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AddStockTakingForPortalLocation", ReplyAction = "*", Name = "AddStockTakingForPortalLocation")]
	AddStockTakingForPortalLocationResponse AddStockTakingForPortalLocation(AddStockTakingForPortalLocationMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/AddStockTakingForPortalLocation", ReplyAction = "*", Name = "AddStockTakingForPortalLocationAsync")]
	Task<AddStockTakingForPortalLocationResponse> AddStockTakingForPortalLocationAsync(AddStockTakingForPortalLocationMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/AnnullStockTakingForPortalLocation", ReplyAction = "*", Name = "AnnullStockTakingForPortalLocation")]
	AnnullStockTakingForPortalLocationResponseMessage AnnullStockTakingForPortalLocation(AnnullStockTakingRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AnnullStockTakingForPortalLocation", ReplyAction = "*", Name = "AnnullStockTakingForPortalLocationAsync")]
	Task<AnnullStockTakingForPortalLocationResponseMessage> AnnullStockTakingForPortalLocationAsync(AnnullStockTakingRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AnnullTransferForPortalLocation", ReplyAction = "*", Name = "AnnullTransferForPortalLocation")]
	AnnullTransferForPortalLocationResponse AnnullTransferForPortalLocation(AnnullTransferForPortalLocationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AnnullTransferForPortalLocation", ReplyAction = "*", Name = "AnnullTransferForPortalLocationAsync")]
	Task<AnnullTransferForPortalLocationResponse> AnnullTransferForPortalLocationAsync(AnnullTransferForPortalLocationRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AnnullSaleForPortalLocation", ReplyAction = "*", Name = "AnnullSaleForPortalLocation")]
	AnnulSaleResponseMessage AnnullSaleForPortalLocation(AnnullSaleForPortalLocationMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/AnnullSaleForPortalLocation", ReplyAction = "*", Name = "AnnullSaleForPortalLocationAsync")]
	Task<AnnulSaleResponseMessage> AnnullSaleForPortalLocationAsync(AnnullSaleForPortalLocationMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/AddLicenseCode", ReplyAction = "*", Name = "AddLicenseCode")]
	AddLicenseCodeResponse AddLicenseCode(AddLicenseCodeRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/AddLicenseCode", ReplyAction = "*", Name = "AddLicenseCodeAsync")]
	Task<AddLicenseCodeResponse> AddLicenseCodeAsync(AddLicenseCodeRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/ActivateLicenseByCode", ReplyAction = "*", Name = "ActivateLicenseByCode")]
	ActivateLicenseByCodeResponse ActivateLicenseByCode(ActivateLicenseByCodeRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/ActivateLicenseByCode", ReplyAction = "*", Name = "ActivateLicenseByCodeAsync")]
	Task<ActivateLicenseByCodeResponse> ActivateLicenseByCodeAsync(ActivateLicenseByCodeRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/SendSharedDocument", ReplyAction = "*", Name = "SendSharedDocument")]
	SendSharedDocumentResponseMessage SendSharedDocument(SendSharedDocumentRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/SendSharedDocument", ReplyAction = "*", Name = "SendSharedDocumentAsync")]
	Task<SendSharedDocumentResponseMessage> SendSharedDocumentAsync(SendSharedDocumentRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAllSharedDocuments", ReplyAction = "*", Name = "GetAllSharedDocuments")]
	GetAllSharedDocumentsResponse GetAllSharedDocuments(GetAllSharedDocumentsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetAllSharedDocuments", ReplyAction = "*", Name = "GetAllSharedDocumentsAsync")]
	Task<GetAllSharedDocumentsResponse> GetAllSharedDocumentsAsync(GetAllSharedDocumentsRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetSharedDocument", ReplyAction = "*", Name = "GetSharedDocument")]
	GetSharedDocumentResponse GetSharedDocument(GetSharedDocumentRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetSharedDocument", ReplyAction = "*", Name = "GetSharedDocumentAsync")]
	Task<GetSharedDocumentResponse> GetSharedDocumentAsync(GetSharedDocumentRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetServiceStatus", ReplyAction = "*", Name = "GetServiceStatus")]
	GetServiceStatusResponse GetServiceStatus(GetServiceStatusMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/GetServiceStatus", ReplyAction = "*", Name = "GetServiceStatusAsync")]
	Task<GetServiceStatusResponse> GetServiceStatusAsync(GetServiceStatusMessage request);

	[OperationContract(Action = "http://cloud.example/IManage/ExchangeMessage", ReplyAction = "*", Name = "ExchangeMessage")]
	ExchangeMessageResponse ExchangeMessage(ExchangeMessageRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/ChangeGroupReplicas", ReplyAction = "*", Name = "ChangeGroupReplicas")]
	ChangeGroupReplicasResponse ChangeGroupReplicas(ChangeGroupReplicasRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/GetProvisionInfo", ReplyAction = "*", Name = "GetProvisionInfo")]
	GetProvisionInfoResponse GetProvisionInfo(GetProvisionInfoRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/RemoveProvisioning", ReplyAction = "*", Name = "RemoveProvisioning")]
	RemoveProvisioningResponse RemoveProvisioning(RemoveProvisioningRequest request);

	[OperationContract(Action = "http://cloud.example/IManage/StartTrial", ReplyAction = "*", Name = "StartTrial")]
	StartTrialResponse StartTrial(StartTrialRequest request);
}
