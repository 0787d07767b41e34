// The WayBillsSoap service's request and response messages of the calls WayBillsSoapClient makes
// that Reference.cs does not hold: each request body holds the operation's arguments in order, each
// response body its result and then its out values (the same form as the messages in Reference.cs).
namespace Warehouse.Sync.Common.RsGe
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [MessageContract(IsWrapped=false)]
    public partial class get_server_timeRequest
    {
        [MessageBodyMember(Name="get_server_time", Namespace="http://tempuri.org/", Order=0)]
        public get_server_timeRequestBody Body;
    }

    [DataContract]
    public partial class get_server_timeRequestBody
    {
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_server_timeResponse
    {
        [MessageBodyMember(Name="get_server_timeResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_server_timeResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_server_timeResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string get_server_timeResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class create_service_userRequest
    {
        [MessageBodyMember(Name="create_service_user", Namespace="http://tempuri.org/", Order=0)]
        public create_service_userRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class create_service_userRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string user_name;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string user_password;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string ip;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string name;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class create_service_userResponse
    {
        [MessageBodyMember(Name="create_service_userResponse", Namespace="http://tempuri.org/", Order=0)]
        public create_service_userResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class create_service_userResponseBody
    {
        [DataMember(Order=0)]
        public bool create_service_userResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_service_usersRequest
    {
        [MessageBodyMember(Name="get_service_users", Namespace="http://tempuri.org/", Order=0)]
        public get_service_usersRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_service_usersRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string user_name;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string user_password;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_service_usersResponse
    {
        [MessageBodyMember(Name="get_service_usersResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_service_usersResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_service_usersResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_service_usersResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class chek_service_userRequest
    {
        [MessageBodyMember(Name="chek_service_user", Namespace="http://tempuri.org/", Order=0)]
        public chek_service_userRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class chek_service_userRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class chek_service_userResponse
    {
        [MessageBodyMember(Name="chek_service_userResponse", Namespace="http://tempuri.org/", Order=0)]
        public chek_service_userResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class chek_service_userResponseBody
    {
        [DataMember(Order=0)]
        public bool chek_service_userResult;

        [DataMember(Order=1)]
        public int un_id;

        [DataMember(Order=2)]
        public int s_user_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_akciz_codesRequest
    {
        [MessageBodyMember(Name="get_akciz_codes", Namespace="http://tempuri.org/", Order=0)]
        public get_akciz_codesRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_akciz_codesRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string s_text;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_akciz_codesResponse
    {
        [MessageBodyMember(Name="get_akciz_codesResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_akciz_codesResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_akciz_codesResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_akciz_codesResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_typesRequest
    {
        [MessageBodyMember(Name="get_waybill_types", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_typesRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_typesRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_typesResponse
    {
        [MessageBodyMember(Name="get_waybill_typesResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_typesResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_typesResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_waybill_typesResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_unitsRequest
    {
        [MessageBodyMember(Name="get_waybill_units", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_unitsRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_unitsRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_unitsResponse
    {
        [MessageBodyMember(Name="get_waybill_unitsResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_unitsResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_unitsResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_waybill_unitsResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_trans_typesRequest
    {
        [MessageBodyMember(Name="get_trans_types", Namespace="http://tempuri.org/", Order=0)]
        public get_trans_typesRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_trans_typesRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_trans_typesResponse
    {
        [MessageBodyMember(Name="get_trans_typesResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_trans_typesResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_trans_typesResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_trans_typesResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_wood_typesRequest
    {
        [MessageBodyMember(Name="get_wood_types", Namespace="http://tempuri.org/", Order=0)]
        public get_wood_typesRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_wood_typesRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_wood_typesResponse
    {
        [MessageBodyMember(Name="get_wood_typesResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_wood_typesResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_wood_typesResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_wood_typesResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_waybillRequest
    {
        [MessageBodyMember(Name="save_waybill", Namespace="http://tempuri.org/", Order=0)]
        public save_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.Xml.XmlElement waybill;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_waybillResponse
    {
        [MessageBodyMember(Name="save_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public save_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_waybillResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement save_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybillRequest
    {
        [MessageBodyMember(Name="get_waybill", Namespace="http://tempuri.org/", Order=0)]
        public get_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybillResponse
    {
        [MessageBodyMember(Name="get_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybillResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_by_numberRequest
    {
        [MessageBodyMember(Name="get_waybill_by_number", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_by_numberRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_by_numberRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string waybill_number;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_by_numberResponse
    {
        [MessageBodyMember(Name="get_waybill_by_numberResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_by_numberResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_by_numberResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_waybill_by_numberResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybillsRequest
    {
        [MessageBodyMember(Name="get_waybills", Namespace="http://tempuri.org/", Order=0)]
        public get_waybillsRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybillsRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string itypes;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string buyer_tin;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string statuses;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string car_number;

        [DataMember(Order=6)]
        public System.DateTime? begin_date_s;

        [DataMember(Order=7)]
        public System.DateTime? begin_date_e;

        [DataMember(Order=8)]
        public System.DateTime? create_date_s;

        [DataMember(Order=9)]
        public System.DateTime? create_date_e;

        [DataMember(EmitDefaultValue=false, Order=10)]
        public string driver_tin;

        [DataMember(Order=11)]
        public System.DateTime? delivery_date_s;

        [DataMember(Order=12)]
        public System.DateTime? delivery_date_e;

        [DataMember(Order=13)]
        public decimal? full_amount;

        [DataMember(EmitDefaultValue=false, Order=14)]
        public string waybill_number;

        [DataMember(Order=15)]
        public System.DateTime? close_date_s;

        [DataMember(Order=16)]
        public System.DateTime? close_date_e;

        [DataMember(EmitDefaultValue=false, Order=17)]
        public string s_user_ids;

        [DataMember(EmitDefaultValue=false, Order=18)]
        public string comment;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybillsResponse
    {
        [MessageBodyMember(Name="get_waybillsResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybillsResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybillsResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_waybillsResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_buyer_waybillsRequest
    {
        [MessageBodyMember(Name="get_buyer_waybills", Namespace="http://tempuri.org/", Order=0)]
        public get_buyer_waybillsRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_buyer_waybillsRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string itypes;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string seller_tin;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string statuses;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string car_number;

        [DataMember(Order=6)]
        public System.DateTime? begin_date_s;

        [DataMember(Order=7)]
        public System.DateTime? begin_date_e;

        [DataMember(Order=8)]
        public System.DateTime? create_date_s;

        [DataMember(Order=9)]
        public System.DateTime? create_date_e;

        [DataMember(EmitDefaultValue=false, Order=10)]
        public string driver_tin;

        [DataMember(Order=11)]
        public System.DateTime? delivery_date_s;

        [DataMember(Order=12)]
        public System.DateTime? delivery_date_e;

        [DataMember(Order=13)]
        public decimal? full_amount;

        [DataMember(EmitDefaultValue=false, Order=14)]
        public string waybill_number;

        [DataMember(Order=15)]
        public System.DateTime? close_date_s;

        [DataMember(Order=16)]
        public System.DateTime? close_date_e;

        [DataMember(EmitDefaultValue=false, Order=17)]
        public string s_user_ids;

        [DataMember(EmitDefaultValue=false, Order=18)]
        public string comment;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_buyer_waybillsResponse
    {
        [MessageBodyMember(Name="get_buyer_waybillsResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_buyer_waybillsResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_buyer_waybillsResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_buyer_waybillsResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybills_exRequest
    {
        [MessageBodyMember(Name="get_waybills_ex", Namespace="http://tempuri.org/", Order=0)]
        public get_waybills_exRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybills_exRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string itypes;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string buyer_tin;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string statuses;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string car_number;

        [DataMember(Order=6)]
        public System.DateTime? begin_date_s;

        [DataMember(Order=7)]
        public System.DateTime? begin_date_e;

        [DataMember(Order=8)]
        public System.DateTime? create_date_s;

        [DataMember(Order=9)]
        public System.DateTime? create_date_e;

        [DataMember(EmitDefaultValue=false, Order=10)]
        public string driver_tin;

        [DataMember(Order=11)]
        public System.DateTime? delivery_date_s;

        [DataMember(Order=12)]
        public System.DateTime? delivery_date_e;

        [DataMember(Order=13)]
        public decimal? full_amount;

        [DataMember(EmitDefaultValue=false, Order=14)]
        public string waybill_number;

        [DataMember(Order=15)]
        public System.DateTime? close_date_s;

        [DataMember(Order=16)]
        public System.DateTime? close_date_e;

        [DataMember(EmitDefaultValue=false, Order=17)]
        public string s_user_ids;

        [DataMember(EmitDefaultValue=false, Order=18)]
        public string comment;

        [DataMember(Order=19)]
        public int? is_confirmed;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybills_exResponse
    {
        [MessageBodyMember(Name="get_waybills_exResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybills_exResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybills_exResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_waybills_exResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_buyer_waybills_exRequest
    {
        [MessageBodyMember(Name="get_buyer_waybills_ex", Namespace="http://tempuri.org/", Order=0)]
        public get_buyer_waybills_exRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_buyer_waybills_exRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string itypes;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string seller_tin;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string statuses;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string car_number;

        [DataMember(Order=6)]
        public System.DateTime? begin_date_s;

        [DataMember(Order=7)]
        public System.DateTime? begin_date_e;

        [DataMember(Order=8)]
        public System.DateTime? create_date_s;

        [DataMember(Order=9)]
        public System.DateTime? create_date_e;

        [DataMember(EmitDefaultValue=false, Order=10)]
        public string driver_tin;

        [DataMember(Order=11)]
        public System.DateTime? delivery_date_s;

        [DataMember(Order=12)]
        public System.DateTime? delivery_date_e;

        [DataMember(Order=13)]
        public decimal? full_amount;

        [DataMember(EmitDefaultValue=false, Order=14)]
        public string waybill_number;

        [DataMember(Order=15)]
        public System.DateTime? close_date_s;

        [DataMember(Order=16)]
        public System.DateTime? close_date_e;

        [DataMember(EmitDefaultValue=false, Order=17)]
        public string s_user_ids;

        [DataMember(EmitDefaultValue=false, Order=18)]
        public string comment;

        [DataMember(Order=19)]
        public int? is_confirmed;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_buyer_waybills_exResponse
    {
        [MessageBodyMember(Name="get_buyer_waybills_exResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_buyer_waybills_exResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_buyer_waybills_exResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_buyer_waybills_exResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_transporter_waybillsRequest
    {
        [MessageBodyMember(Name="get_transporter_waybills", Namespace="http://tempuri.org/", Order=0)]
        public get_transporter_waybillsRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_transporter_waybillsRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string buyer_tin;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string statuses;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string car_number;

        [DataMember(Order=5)]
        public System.DateTime? begin_date_s;

        [DataMember(Order=6)]
        public System.DateTime? begin_date_e;

        [DataMember(Order=7)]
        public System.DateTime? create_date_s;

        [DataMember(Order=8)]
        public System.DateTime? create_date_e;

        [DataMember(EmitDefaultValue=false, Order=9)]
        public string driver_tin;

        [DataMember(Order=10)]
        public System.DateTime? delivery_date_s;

        [DataMember(Order=11)]
        public System.DateTime? delivery_date_e;

        [DataMember(Order=12)]
        public decimal? full_amount;

        [DataMember(EmitDefaultValue=false, Order=13)]
        public string waybill_number;

        [DataMember(Order=14)]
        public System.DateTime? close_date_s;

        [DataMember(Order=15)]
        public System.DateTime? close_date_e;

        [DataMember(EmitDefaultValue=false, Order=16)]
        public string s_user_ids;

        [DataMember(EmitDefaultValue=false, Order=17)]
        public string comment;

        [DataMember(Order=18)]
        public int? is_confirmed;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_transporter_waybillsResponse
    {
        [MessageBodyMember(Name="get_transporter_waybillsResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_transporter_waybillsResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_transporter_waybillsResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_transporter_waybillsResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class send_waybil_vdRequest
    {
        [MessageBodyMember(Name="send_waybil_vd", Namespace="http://tempuri.org/", Order=0)]
        public send_waybil_vdRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class send_waybil_vdRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public System.DateTime begin_date;

        [DataMember(Order=3)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class send_waybil_vdResponse
    {
        [MessageBodyMember(Name="send_waybil_vdResponse", Namespace="http://tempuri.org/", Order=0)]
        public send_waybil_vdResponseBody Body;
    }

    [MessageContract(IsWrapped=false)]
    public partial class close_waybillRequest
    {
        [MessageBodyMember(Name="close_waybill", Namespace="http://tempuri.org/", Order=0)]
        public close_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class close_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class close_waybillResponse
    {
        [MessageBodyMember(Name="close_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public close_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class close_waybillResponseBody
    {
        [DataMember(Order=0)]
        public int close_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class close_waybill_vdRequest
    {
        [MessageBodyMember(Name="close_waybill_vd", Namespace="http://tempuri.org/", Order=0)]
        public close_waybill_vdRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class close_waybill_vdRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public System.DateTime delivery_date;

        [DataMember(Order=3)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class close_waybill_vdResponse
    {
        [MessageBodyMember(Name="close_waybill_vdResponse", Namespace="http://tempuri.org/", Order=0)]
        public close_waybill_vdResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class close_waybill_vdResponseBody
    {
        [DataMember(Order=0)]
        public int close_waybill_vdResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ref_waybillRequest
    {
        [MessageBodyMember(Name="ref_waybill", Namespace="http://tempuri.org/", Order=0)]
        public ref_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class ref_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ref_waybillResponse
    {
        [MessageBodyMember(Name="ref_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public ref_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class ref_waybillResponseBody
    {
        [DataMember(Order=0)]
        public int ref_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ref_waybill_vdRequest
    {
        [MessageBodyMember(Name="ref_waybill_vd", Namespace="http://tempuri.org/", Order=0)]
        public ref_waybill_vdRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class ref_waybill_vdRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string comment;
    }

    [MessageContract(IsWrapped=false)]
    public partial class ref_waybill_vdResponse
    {
        [MessageBodyMember(Name="ref_waybill_vdResponse", Namespace="http://tempuri.org/", Order=0)]
        public ref_waybill_vdResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class ref_waybill_vdResponseBody
    {
        [DataMember(Order=0)]
        public int ref_waybill_vdResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class del_waybillRequest
    {
        [MessageBodyMember(Name="del_waybill", Namespace="http://tempuri.org/", Order=0)]
        public del_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class del_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class del_waybillResponse
    {
        [MessageBodyMember(Name="del_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public del_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class del_waybillResponseBody
    {
        [DataMember(Order=0)]
        public int del_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class confirm_waybillRequest
    {
        [MessageBodyMember(Name="confirm_waybill", Namespace="http://tempuri.org/", Order=0)]
        public confirm_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class confirm_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class confirm_waybillResponse
    {
        [MessageBodyMember(Name="confirm_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public confirm_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class confirm_waybillResponseBody
    {
        [DataMember(Order=0)]
        public bool confirm_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class reject_waybillRequest
    {
        [MessageBodyMember(Name="reject_waybill", Namespace="http://tempuri.org/", Order=0)]
        public reject_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class reject_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class reject_waybillResponse
    {
        [MessageBodyMember(Name="reject_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public reject_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class reject_waybillResponseBody
    {
        [DataMember(Order=0)]
        public bool reject_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_waybill_transporterRequest
    {
        [MessageBodyMember(Name="save_waybill_transporter", Namespace="http://tempuri.org/", Order=0)]
        public save_waybill_transporterRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_waybill_transporterRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string car_number;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string driver_tin;

        [DataMember(Order=5)]
        public int chek_driver_tin;

        [DataMember(EmitDefaultValue=false, Order=6)]
        public string driver_name;

        [DataMember(Order=7)]
        public int trans_id;

        [DataMember(EmitDefaultValue=false, Order=8)]
        public string trans_txt;

        [DataMember(EmitDefaultValue=false, Order=9)]
        public string reception_info;

        [DataMember(EmitDefaultValue=false, Order=10)]
        public string receiver_info;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_waybill_transporterResponse
    {
        [MessageBodyMember(Name="save_waybill_transporterResponse", Namespace="http://tempuri.org/", Order=0)]
        public save_waybill_transporterResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_waybill_transporterResponseBody
    {
        [DataMember(Order=0)]
        public int save_waybill_transporterResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class close_waybill_transporterRequest
    {
        [MessageBodyMember(Name="close_waybill_transporter", Namespace="http://tempuri.org/", Order=0)]
        public close_waybill_transporterRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class close_waybill_transporterRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string reception_info;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string receiver_info;

        [DataMember(Order=5)]
        public System.DateTime delivery_date;
    }

    [MessageContract(IsWrapped=false)]
    public partial class close_waybill_transporterResponse
    {
        [MessageBodyMember(Name="close_waybill_transporterResponse", Namespace="http://tempuri.org/", Order=0)]
        public close_waybill_transporterResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class close_waybill_transporterResponseBody
    {
        [DataMember(Order=0)]
        public int close_waybill_transporterResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_invoiceRequest
    {
        [MessageBodyMember(Name="save_invoice", Namespace="http://tempuri.org/", Order=0)]
        public save_invoiceRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_invoiceRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;

        [DataMember(Order=3)]
        public int in_inv_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_invoiceResponse
    {
        [MessageBodyMember(Name="save_invoiceResponse", Namespace="http://tempuri.org/", Order=0)]
        public save_invoiceResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_invoiceResponseBody
    {
        [DataMember(Order=0)]
        public int save_invoiceResult;

        [DataMember(Order=1)]
        public int out_inv_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_waybill_tamplateRequest
    {
        [MessageBodyMember(Name="save_waybill_tamplate", Namespace="http://tempuri.org/", Order=0)]
        public save_waybill_tamplateRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_waybill_tamplateRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string v_name;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public System.Xml.XmlElement waybill;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_waybill_tamplateResponse
    {
        [MessageBodyMember(Name="save_waybill_tamplateResponse", Namespace="http://tempuri.org/", Order=0)]
        public save_waybill_tamplateResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_waybill_tamplateResponseBody
    {
        [DataMember(Order=0)]
        public int save_waybill_tamplateResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_tamplatesRequest
    {
        [MessageBodyMember(Name="get_waybill_tamplates", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_tamplatesRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_tamplatesRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_tamplatesResponse
    {
        [MessageBodyMember(Name="get_waybill_tamplatesResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_tamplatesResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_tamplatesResponseBody
    {
        [DataMember(Order=0)]
        public int get_waybill_tamplatesResult;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Xml.XmlElement waybill_tamplates;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_c_waybillRequest
    {
        [MessageBodyMember(Name="get_c_waybill", Namespace="http://tempuri.org/", Order=0)]
        public get_c_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_c_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public System.DateTime s_dt;

        [DataMember(Order=3)]
        public System.DateTime e_dt;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_c_waybillResponse
    {
        [MessageBodyMember(Name="get_c_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_c_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_c_waybillResponseBody
    {
        [DataMember(Order=0)]
        public int get_c_waybillResult;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Xml.XmlElement waybill_tamplates;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_tamplateRequest
    {
        [MessageBodyMember(Name="get_waybill_tamplate", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_tamplateRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_tamplateRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_tamplateResponse
    {
        [MessageBodyMember(Name="get_waybill_tamplateResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_tamplateResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_tamplateResponseBody
    {
        [DataMember(Order=0)]
        public int get_waybill_tamplateResult;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Xml.XmlElement waybill_tamplate;
    }

    [MessageContract(IsWrapped=false)]
    public partial class delete_waybill_tamplateRequest
    {
        [MessageBodyMember(Name="delete_waybill_tamplate", Namespace="http://tempuri.org/", Order=0)]
        public delete_waybill_tamplateRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class delete_waybill_tamplateRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class delete_waybill_tamplateResponse
    {
        [MessageBodyMember(Name="delete_waybill_tamplateResponse", Namespace="http://tempuri.org/", Order=0)]
        public delete_waybill_tamplateResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class delete_waybill_tamplateResponseBody
    {
        [DataMember(Order=0)]
        public int delete_waybill_tamplateResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_bar_codeRequest
    {
        [MessageBodyMember(Name="save_bar_code", Namespace="http://tempuri.org/", Order=0)]
        public save_bar_codeRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_bar_codeRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string bar_code;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string goods_name;

        [DataMember(Order=4)]
        public int unit_id;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string unit_txt;

        [DataMember(Order=6)]
        public int a_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_bar_codeResponse
    {
        [MessageBodyMember(Name="save_bar_codeResponse", Namespace="http://tempuri.org/", Order=0)]
        public save_bar_codeResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_bar_codeResponseBody
    {
        [DataMember(Order=0)]
        public int save_bar_codeResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class delete_bar_codeRequest
    {
        [MessageBodyMember(Name="delete_bar_code", Namespace="http://tempuri.org/", Order=0)]
        public delete_bar_codeRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class delete_bar_codeRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string bar_code;
    }

    [MessageContract(IsWrapped=false)]
    public partial class delete_bar_codeResponse
    {
        [MessageBodyMember(Name="delete_bar_codeResponse", Namespace="http://tempuri.org/", Order=0)]
        public delete_bar_codeResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class delete_bar_codeResponseBody
    {
        [DataMember(Order=0)]
        public int delete_bar_codeResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_bar_codesRequest
    {
        [MessageBodyMember(Name="get_bar_codes", Namespace="http://tempuri.org/", Order=0)]
        public get_bar_codesRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_bar_codesRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string bar_code;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_bar_codesResponse
    {
        [MessageBodyMember(Name="get_bar_codesResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_bar_codesResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_bar_codesResponseBody
    {
        [DataMember(Order=0)]
        public int get_bar_codesResult;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Xml.XmlElement bar_codes;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_car_numbersRequest
    {
        [MessageBodyMember(Name="save_car_numbers", Namespace="http://tempuri.org/", Order=0)]
        public save_car_numbersRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_car_numbersRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string car_number;
    }

    [MessageContract(IsWrapped=false)]
    public partial class save_car_numbersResponse
    {
        [MessageBodyMember(Name="save_car_numbersResponse", Namespace="http://tempuri.org/", Order=0)]
        public save_car_numbersResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class save_car_numbersResponseBody
    {
        [DataMember(Order=0)]
        public int save_car_numbersResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class delete_car_numbersRequest
    {
        [MessageBodyMember(Name="delete_car_numbers", Namespace="http://tempuri.org/", Order=0)]
        public delete_car_numbersRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class delete_car_numbersRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string car_number;
    }

    [MessageContract(IsWrapped=false)]
    public partial class delete_car_numbersResponse
    {
        [MessageBodyMember(Name="delete_car_numbersResponse", Namespace="http://tempuri.org/", Order=0)]
        public delete_car_numbersResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class delete_car_numbersResponseBody
    {
        [DataMember(Order=0)]
        public int delete_car_numbersResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_car_numbersRequest
    {
        [MessageBodyMember(Name="get_car_numbers", Namespace="http://tempuri.org/", Order=0)]
        public get_car_numbersRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_car_numbersRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_car_numbersResponse
    {
        [MessageBodyMember(Name="get_car_numbersResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_car_numbersResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_car_numbersResponseBody
    {
        [DataMember(Order=0)]
        public int get_car_numbersResult;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Xml.XmlElement car_numbers;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_name_from_tinRequest
    {
        [MessageBodyMember(Name="get_name_from_tin", Namespace="http://tempuri.org/", Order=0)]
        public get_name_from_tinRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_name_from_tinRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string tin;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_name_from_tinResponse
    {
        [MessageBodyMember(Name="get_name_from_tinResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_name_from_tinResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_name_from_tinResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string get_name_from_tinResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_error_codesRequest
    {
        [MessageBodyMember(Name="get_error_codes", Namespace="http://tempuri.org/", Order=0)]
        public get_error_codesRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_error_codesRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_error_codesResponse
    {
        [MessageBodyMember(Name="get_error_codesResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_error_codesResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_error_codesResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_error_codesResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_tin_from_un_idRequest
    {
        [MessageBodyMember(Name="get_tin_from_un_id", Namespace="http://tempuri.org/", Order=0)]
        public get_tin_from_un_idRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_tin_from_un_idRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int un_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_tin_from_un_idResponse
    {
        [MessageBodyMember(Name="get_tin_from_un_idResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_tin_from_un_idResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_tin_from_un_idResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string get_tin_from_un_idResult;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string name;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_payer_type_from_un_idRequest
    {
        [MessageBodyMember(Name="get_payer_type_from_un_id", Namespace="http://tempuri.org/", Order=0)]
        public get_payer_type_from_un_idRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_payer_type_from_un_idRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int un_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_payer_type_from_un_idResponse
    {
        [MessageBodyMember(Name="get_payer_type_from_un_idResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_payer_type_from_un_idResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_payer_type_from_un_idResponseBody
    {
        [DataMember(Order=0)]
        public int get_payer_type_from_un_idResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class is_vat_payerRequest
    {
        [MessageBodyMember(Name="is_vat_payer", Namespace="http://tempuri.org/", Order=0)]
        public is_vat_payerRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class is_vat_payerRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int un_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class is_vat_payerResponse
    {
        [MessageBodyMember(Name="is_vat_payerResponse", Namespace="http://tempuri.org/", Order=0)]
        public is_vat_payerResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class is_vat_payerResponseBody
    {
        [DataMember(Order=0)]
        public bool is_vat_payerResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class is_vat_payer_tinRequest
    {
        [MessageBodyMember(Name="is_vat_payer_tin", Namespace="http://tempuri.org/", Order=0)]
        public is_vat_payer_tinRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class is_vat_payer_tinRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string tin;
    }

    [MessageContract(IsWrapped=false)]
    public partial class is_vat_payer_tinResponse
    {
        [MessageBodyMember(Name="is_vat_payer_tinResponse", Namespace="http://tempuri.org/", Order=0)]
        public is_vat_payer_tinResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class is_vat_payer_tinResponseBody
    {
        [DataMember(Order=0)]
        public bool is_vat_payer_tinResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_adjusted_waybillsRequest
    {
        [MessageBodyMember(Name="get_adjusted_waybills", Namespace="http://tempuri.org/", Order=0)]
        public get_adjusted_waybillsRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_adjusted_waybillsRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_adjusted_waybillsResponse
    {
        [MessageBodyMember(Name="get_adjusted_waybillsResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_adjusted_waybillsResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_adjusted_waybillsResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_adjusted_waybillsResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_adjusted_waybillRequest
    {
        [MessageBodyMember(Name="get_adjusted_waybill", Namespace="http://tempuri.org/", Order=0)]
        public get_adjusted_waybillRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_adjusted_waybillRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_adjusted_waybillResponse
    {
        [MessageBodyMember(Name="get_adjusted_waybillResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_adjusted_waybillResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_adjusted_waybillResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_adjusted_waybillResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_print_pdfRequest
    {
        [MessageBodyMember(Name="get_print_pdf", Namespace="http://tempuri.org/", Order=0)]
        public get_print_pdfRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_print_pdfRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(Order=2)]
        public int waybill_id;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_print_pdfResponse
    {
        [MessageBodyMember(Name="get_print_pdfResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_print_pdfResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_print_pdfResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public byte[] get_print_pdfResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_goods_listRequest
    {
        [MessageBodyMember(Name="get_waybill_goods_list", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_goods_listRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_goods_listRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string itypes;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string buyer_tin;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string statuses;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string car_number;

        [DataMember(Order=6)]
        public System.DateTime? begin_date_s;

        [DataMember(Order=7)]
        public System.DateTime? begin_date_e;

        [DataMember(Order=8)]
        public System.DateTime? create_date_s;

        [DataMember(Order=9)]
        public System.DateTime? create_date_e;

        [DataMember(EmitDefaultValue=false, Order=10)]
        public string driver_tin;

        [DataMember(Order=11)]
        public System.DateTime? delivery_date_s;

        [DataMember(Order=12)]
        public System.DateTime? delivery_date_e;

        [DataMember(Order=13)]
        public decimal? full_amount;

        [DataMember(EmitDefaultValue=false, Order=14)]
        public string waybill_number;

        [DataMember(Order=15)]
        public System.DateTime? close_date_s;

        [DataMember(Order=16)]
        public System.DateTime? close_date_e;

        [DataMember(EmitDefaultValue=false, Order=17)]
        public string s_user_ids;

        [DataMember(EmitDefaultValue=false, Order=18)]
        public string comment;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_waybill_goods_listResponse
    {
        [MessageBodyMember(Name="get_waybill_goods_listResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_waybill_goods_listResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_waybill_goods_listResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_waybill_goods_listResult;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_buyer_waybilll_goods_listRequest
    {
        [MessageBodyMember(Name="get_buyer_waybilll_goods_list", Namespace="http://tempuri.org/", Order=0)]
        public get_buyer_waybilll_goods_listRequestBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_buyer_waybilll_goods_listRequestBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string su;

        [DataMember(EmitDefaultValue=false, Order=1)]
        public string sp;

        [DataMember(EmitDefaultValue=false, Order=2)]
        public string itypes;

        [DataMember(EmitDefaultValue=false, Order=3)]
        public string seller_tin;

        [DataMember(EmitDefaultValue=false, Order=4)]
        public string statuses;

        [DataMember(EmitDefaultValue=false, Order=5)]
        public string car_number;

        [DataMember(Order=6)]
        public System.DateTime? begin_date_s;

        [DataMember(Order=7)]
        public System.DateTime? begin_date_e;

        [DataMember(Order=8)]
        public System.DateTime? create_date_s;

        [DataMember(Order=9)]
        public System.DateTime? create_date_e;

        [DataMember(EmitDefaultValue=false, Order=10)]
        public string driver_tin;

        [DataMember(Order=11)]
        public System.DateTime? delivery_date_s;

        [DataMember(Order=12)]
        public System.DateTime? delivery_date_e;

        [DataMember(Order=13)]
        public decimal? full_amount;

        [DataMember(EmitDefaultValue=false, Order=14)]
        public string waybill_number;

        [DataMember(Order=15)]
        public System.DateTime? close_date_s;

        [DataMember(Order=16)]
        public System.DateTime? close_date_e;

        [DataMember(EmitDefaultValue=false, Order=17)]
        public string s_user_ids;

        [DataMember(EmitDefaultValue=false, Order=18)]
        public string comment;
    }

    [MessageContract(IsWrapped=false)]
    public partial class get_buyer_waybilll_goods_listResponse
    {
        [MessageBodyMember(Name="get_buyer_waybilll_goods_listResponse", Namespace="http://tempuri.org/", Order=0)]
        public get_buyer_waybilll_goods_listResponseBody Body;
    }

    [DataContract(Namespace="http://tempuri.org/")]
    public partial class get_buyer_waybilll_goods_listResponseBody
    {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement get_buyer_waybilll_goods_listResult;
    }
}
