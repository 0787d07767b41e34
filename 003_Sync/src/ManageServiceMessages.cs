// The Manage service's request and response messages of the calls ManageServiceClient makes
// that the other message files do not hold: each request body carries the call's arguments
// in order and each response body its result (the same form as the messages beside them).
using System.Runtime.Serialization;
using System.ServiceModel;

[MessageContract(IsWrapped = false)]
internal sealed class CreateRegistrationRequest
{
	[MessageBodyMember(Name = "CreateRegistration", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.CreateRegistrationRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditRegistrationRequest
{
	[MessageBodyMember(Name = "EditRegistration", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditRegistrationRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class CheckAccessTokenRequest
{
	[MessageBodyMember(Name = "CheckAccessToken", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.CheckAccessTokenRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class DeleteAccessTokenMessage
{
	[MessageBodyMember(Name = "DeleteAccessToken", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.DeleteAccessTokenRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetAllAvailableLocalesRequest
{
	[MessageBodyMember(Name = "GetAllAvailableLocales", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetAllAvailableLocalesRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class WipeReplicaRequest
{
	[MessageBodyMember(Name = "WipeReplica", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.WipeReplicaRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class RequestGroupsInfoRequest
{
	[MessageBodyMember(Name = "RequestGroupsInfo", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.RequestGroupsInfoRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class RequestUserProfileRequest
{
	[MessageBodyMember(Name = "RequestUserProfile", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.RequestUserProfileRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditGroupInfoRequest
{
	[MessageBodyMember(Name = "EditGroupInfo", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditGroupInfoRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditVendingConnectorSettingsRequest
{
	[MessageBodyMember(Name = "EditVendingConnectorSettings", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditVendingConnectorSettingsRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class AddVendingMachineRequest
{
	[MessageBodyMember(Name = "AddVendingMachine", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AddVendingMachineRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetRsGeConnectorSettingsRequest
{
	[MessageBodyMember(Name = "GetRsGeConnectorSettings", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetRsGeConnectorSettingsRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetRsGeWaybillSettingsRequest
{
	[MessageBodyMember(Name = "GetRsGeWaybillSettings", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetRsGeWaybillSettingsRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetAllRsGeWaybillsRequest
{
	[MessageBodyMember(Name = "GetAllRsGeWaybills", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetAllRsGeWaybillsRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class SendRsGeWaybillRequest
{
	[MessageBodyMember(Name = "SendRsGeWaybill", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.SendRsGeWaybillRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetWebAccessSettingsRequest
{
	[MessageBodyMember(Name = "GetWebAccessSettings", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetWebAccessSettingsRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class AnnullSaleForPortalLocationMessage
{
	[MessageBodyMember(Name = "AnnullSaleForPortalLocation", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AnnullSaleForPortalLocationRequestBody annulSaleBody;
}

[MessageContract(IsWrapped = false)]
internal sealed class AddLicenseCodeRequest
{
	[MessageBodyMember(Name = "AddLicenseCode", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AddLicenseCodeRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class ActivateLicenseByCodeRequest
{
	[MessageBodyMember(Name = "ActivateLicenseByCode", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ActivateLicenseByCodeRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class SendSharedDocumentRequest
{
	[MessageBodyMember(Name = "SendSharedDocument", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.SendSharedDocumentRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetAllSharedDocumentsRequest
{
	[MessageBodyMember(Name = "GetAllSharedDocuments", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetAllSharedDocumentsRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class RequestAccessTokenResponse
{
	[MessageBodyMember(Name = "ReqestAccessTokenResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ReqestAccessTokenResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class CheckAccessTokenResponse
{
	[MessageBodyMember(Name = "CheckAccessTokenResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.CheckAccessTokenResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class DeleteAccessTokenResponse
{
	[MessageBodyMember(Name = "DeleteAccessTokenResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.DeleteAccessTokenResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetAccessTokenTimeStampResponse
{
	[MessageBodyMember(Name = "GetAccessTokenTimeStampResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetAccessTokenTimeStampResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetAllAvailableLocalesResponse
{
	[MessageBodyMember(Name = "GetAllAvailableLocalesResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetAllAvailableLocalesResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class AddReplicaResponse
{
	[MessageBodyMember(Name = "AddReplicaResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AddReplicaResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditReplicaResponse
{
	[MessageBodyMember(Name = "EditReplicaResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditReplicaResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class RequestGroupsInfoResponse
{
	[MessageBodyMember(Name = "RequestGroupsInfoResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.RequestGroupsInfoResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditGroupInfoResponse
{
	[MessageBodyMember(Name = "EditGroupInfoResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditGroupInfoResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class AddGroupUserRequest
{
	[MessageBodyMember(Name = "AddGroupUserResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AddGroupUserResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class DeleteGroupUserResponse
{
	[MessageBodyMember(Name = "DeleteGroupUserResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.DeleteGroupUserResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditGroupOwnerResponse
{
	[MessageBodyMember(Name = "EditGroupOwnerResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditGroupOwnerResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class ChangeServiceStateResponse
{
	[MessageBodyMember(Name = "ChangeServiceStateResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ChangeServiceStateResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditVendingMachineResponse
{
	[MessageBodyMember(Name = "EditVendingMachineResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditVendingMachineResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class DeleteVendingMachineResponse
{
	[MessageBodyMember(Name = "DeleteVendingMachineResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.DeleteVendingMachineResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetRsGeConnectorSettingsResponse
{
	[MessageBodyMember(Name = "GetRsGeConnectorSettingsResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetRsGeConnectorSettingsResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class EditRsGeConnectorSettingsResponse
{
	[MessageBodyMember(Name = "EditRsGeConnectorSettingsResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.EditRsGeConnectorSettingsResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetRsGeWaybillSettingsResponse
{
	[MessageBodyMember(Name = "GetRsGeWaybillSettingsResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetRsGeWaybillSettingsResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetAllRsGeWaybillsResponse
{
	[MessageBodyMember(Name = "GetAllRsGeWaybillsResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetAllRsGeWaybillsResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetRsGeWaybillByIdResponse
{
	[MessageBodyMember(Name = "GetRsGeWaybillByIdResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetRsGeWaybillByIdResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class SendRsGeWaybillMessage
{
	[MessageBodyMember(Name = "SendRsGeWaybillResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.SendRsGeWaybillResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetGDPRSettingsResponse
{
	[MessageBodyMember(Name = "GetGDPRSettingsResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetGDPRSettingsResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class AddStockTakingForPortalLocationResponse
{
	[MessageBodyMember(Name = "AddStockTakingForPortalLocationResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AddStockTakingForPortalLocationResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class AnnullTransferForPortalLocationResponse
{
	[MessageBodyMember(Name = "AnnullTransferForPortalLocationResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AnnullTransferForPortalLocationResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class AddLicenseCodeResponse
{
	[MessageBodyMember(Name = "AddLicenseCodeResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.AddLicenseCodeResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class ActivateLicenseByCodeResponse
{
	[MessageBodyMember(Name = "ActivateLicenseByCodeResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ActivateLicenseByCodeResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetAllSharedDocumentsResponse
{
	[MessageBodyMember(Name = "GetAllSharedDocumentsResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetAllSharedDocumentsResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetSharedDocumentResponse
{
	[MessageBodyMember(Name = "GetSharedDocumentResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetSharedDocumentResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetServiceStatusResponse
{
	[MessageBodyMember(Name = "GetServiceStatusResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetServiceStatusResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class ExchangeMessageRequest
{
	[MessageBodyMember(Name = "ExchangeMessage", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ExchangeMessageRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class ExchangeMessageResponse
{
	[MessageBodyMember(Name = "ExchangeMessageResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ExchangeMessageResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class ChangeGroupReplicasRequest
{
	[MessageBodyMember(Name = "ChangeGroupReplicas", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ChangeGroupReplicasRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class ChangeGroupReplicasResponse
{
	[MessageBodyMember(Name = "ChangeGroupReplicasResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.ChangeGroupReplicasResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetProvisionInfoRequest
{
	[MessageBodyMember(Name = "GetProvisionInfo", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetProvisionInfoRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class GetProvisionInfoResponse
{
	[MessageBodyMember(Name = "GetProvisionInfoResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.GetProvisionInfoResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class RemoveProvisioningRequest
{
	[MessageBodyMember(Name = "RemoveProvisioning", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.RemoveProvisioningRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class RemoveProvisioningResponse
{
	[MessageBodyMember(Name = "RemoveProvisioningResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.RemoveProvisioningResponseBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class StartTrialRequest
{
	[MessageBodyMember(Name = "StartTrial", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.StartTrialRequestBody Body;
}

[MessageContract(IsWrapped = false)]
internal sealed class StartTrialResponse
{
	[MessageBodyMember(Name = "StartTrialResponse", Namespace = "http://cloud.example/", Order = 0)]
	public ManageService.StartTrialResponseBody Body;
}

namespace ManageService
{
	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ActivateLicenseByCodeRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ActivateLicenseByCodeResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] ActivateLicenseByCodeResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddGroupUserRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddGroupUserResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AddGroupUserResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddLicenseCodeRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddLicenseCodeResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AddLicenseCodeResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddReplicaRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddReplicaResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AddReplicaResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddStockTakingForPortalLocationRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddStockTakingForPortalLocationResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AddStockTakingForPortalLocationResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddVendingMachineRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AddVendingMachineResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AddVendingMachineResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AnnullSaleForPortalLocationRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AnnullSaleForPortalLocationResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AnnullSaleForPortalLocationResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AnnullStockTakingForPortalLocationRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AnnullStockTakingForPortalLocationResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AnnullStockTakingForPortalLocationResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AnnullTransferForPortalLocationRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class AnnullTransferForPortalLocationResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] AnnullTransferForPortalLocationResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ChangeServiceStateRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ChangeServiceStateResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] ChangeServiceStateResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ChangeUserForOperationRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ChangeUserForOperationResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] ChangeUserForOperationResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class CheckAccessTokenRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class CheckAccessTokenResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] CheckAccessTokenResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class CreateGroupAndReplicaRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class CreateGroupAndReplicaResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] CreateGroupAndReplicaResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class CreateRegistrationRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class CreateRegistrationResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] CreateRegistrationResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteAccessTokenRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteAccessTokenResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] DeleteAccessTokenResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteGroupRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteGroupResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] DeleteGroupResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteGroupUserRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteGroupUserResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] DeleteGroupUserResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteReplicaRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteReplicaResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] DeleteReplicaResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteVendingMachineRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class DeleteVendingMachineResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] DeleteVendingMachineResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditGroupInfoRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditGroupInfoResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditGroupInfoResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditGroupOwnerRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditGroupOwnerResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditGroupOwnerResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditGroupUserRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditGroupUserResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditGroupUserResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditRegistrationRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditRegistrationResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditRegistrationResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditReplicaRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditReplicaResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditReplicaResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditRsGeConnectorSettingsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditRsGeConnectorSettingsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditRsGeConnectorSettingsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditVendingConnectorSettingsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditVendingConnectorSettingsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditVendingConnectorSettingsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditVendingMachineRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class EditVendingMachineResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] EditVendingMachineResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAccessTokenTimeStampRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAccessTokenTimeStampResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetAccessTokenTimeStampResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAllAvailableLocalesRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAllAvailableLocalesResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetAllAvailableLocalesResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAllRsGeWaybillsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAllRsGeWaybillsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetAllRsGeWaybillsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAllSharedDocumentsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetAllSharedDocumentsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetAllSharedDocumentsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetGDPRSettingsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetGDPRSettingsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetGDPRSettingsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeConnectorSettingsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeConnectorSettingsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetRsGeConnectorSettingsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeWaybillByIdRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeWaybillByIdResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetRsGeWaybillByIdResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeWaybillByNumberRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeWaybillByNumberResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetRsGeWaybillByNumberResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeWaybillSettingsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetRsGeWaybillSettingsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetRsGeWaybillSettingsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetServiceStatusRequestBody
	{
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetServiceStatusResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public string GetServiceStatusResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetSharedDocumentRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetSharedDocumentResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetSharedDocumentResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetVendingConnectorSettingsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetVendingConnectorSettingsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetVendingConnectorSettingsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetWebAccessSettingsRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetWebAccessSettingsResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetWebAccessSettingsResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ReqestAccessTokenRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ReqestAccessTokenResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] ReqestAccessTokenResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class RequestGroupsInfoRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class RequestGroupsInfoResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] RequestGroupsInfoResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class RequestUserProfileRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class RequestUserProfileResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] RequestUserProfileResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ResetRegistrationPasswordRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ResetRegistrationPasswordResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] ResetRegistrationPasswordResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class SendRsGeWaybillRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class SendRsGeWaybillResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] SendRsGeWaybillResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class SendSharedDocumentRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class SendSharedDocumentResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] SendSharedDocumentResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class WipeReplicaRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class WipeReplicaResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] WipeReplicaResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ExchangeMessageRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ExchangeMessageResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] ExchangeMessageResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ChangeGroupReplicasRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class ChangeGroupReplicasResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] ChangeGroupReplicasResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetProvisionInfoRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class GetProvisionInfoResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] GetProvisionInfoResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class RemoveProvisioningRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class RemoveProvisioningResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] RemoveProvisioningResult;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class StartTrialRequestBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] encIV;

		[DataMember(EmitDefaultValue = false, Order = 1)]
		public byte[] encKey;

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public byte[] encPars;
	}

	[DataContract(Namespace = "http://cloud.example/")]
	internal sealed class StartTrialResponseBody
	{
		[DataMember(EmitDefaultValue = false, Order = 0)]
		public byte[] StartTrialResult;
	}
}
