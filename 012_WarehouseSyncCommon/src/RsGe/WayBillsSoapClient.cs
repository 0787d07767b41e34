namespace Warehouse.Sync.Common.RsGe
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System.Xml;

    /// <summary>
    /// Represents an auto-generated proxy client for the <see cref="WayBillsSoap"/> service.
    /// </summary>
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public class WayBillsSoapClient : ClientBase<WayBillsSoap>, WayBillsSoap
    {
        /// <summary>
        /// Initializes a new instance of the WayBillsSoapClient class.
        /// </summary>
        /// <param name="endpointConfiguration">The endpoint configuration.</param>
        public WayBillsSoapClient(EndpointConfiguration endpointConfiguration) : base(GetBindingForEndpoint(endpointConfiguration), GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the WayBillsSoapClient class.
        /// </summary>
        /// <param name="endpointConfiguration">The endpoint configuration.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public WayBillsSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : base(GetBindingForEndpoint(endpointConfiguration), new EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the WayBillsSoapClient class.
        /// </summary>
        /// <param name="endpointConfiguration">The endpoint configuration.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public WayBillsSoapClient(EndpointConfiguration endpointConfiguration, EndpointAddress remoteAddress) : base(GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the WayBillsSoapClient class.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <param name="remoteAddress">The remote address.</param>
        public WayBillsSoapClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        what_is_my_ipResponse WayBillsSoap.what_is_my_ip(what_is_my_ipRequest request)
        {
            return base.Channel.what_is_my_ip(request);
        }

        public string what_is_my_ip()
        {
            what_is_my_ipRequest inValue = new what_is_my_ipRequest {Body = new what_is_my_ipRequestBody()};
            return ((WayBillsSoap)(this)).what_is_my_ip(inValue).Body.what_is_my_ipResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<what_is_my_ipResponse> WayBillsSoap.what_is_my_ipAsync(what_is_my_ipRequest request)
        {
            return base.Channel.what_is_my_ipAsync(request);
        }

        public Task<what_is_my_ipResponse> what_is_my_ipAsync()
        {
            what_is_my_ipRequest inValue = new what_is_my_ipRequest {Body = new what_is_my_ipRequestBody()};
            return ((WayBillsSoap)(this)).what_is_my_ipAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_server_timeResponse WayBillsSoap.get_server_time(get_server_timeRequest request)
        {
            return base.Channel.get_server_time(request);
        }

        public string get_server_time()
        {
            get_server_timeRequest inValue = new get_server_timeRequest {Body = new get_server_timeRequestBody()};
            return ((WayBillsSoap)(this)).get_server_time(inValue).Body.get_server_timeResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_server_timeResponse> WayBillsSoap.get_server_timeAsync(get_server_timeRequest request)
        {
            return base.Channel.get_server_timeAsync(request);
        }

        public Task<get_server_timeResponse> get_server_timeAsync()
        {
            get_server_timeRequest inValue = new get_server_timeRequest {Body = new get_server_timeRequestBody()};
            return ((WayBillsSoap)(this)).get_server_timeAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        create_service_userResponse WayBillsSoap.create_service_user(create_service_userRequest request)
        {
            return base.Channel.create_service_user(request);
        }

        public bool create_service_user(string user_name, string user_password, string ip, string name, string su, string sp)
        {
            create_service_userRequest inValue = new create_service_userRequest
                                                     {
                                                         Body = new create_service_userRequestBody
                                                                    {
                                                                        user_name = user_name, user_password = user_password, ip = ip, name = name, su = su, sp = sp
                                                                    }
                                                     };
            return ((WayBillsSoap)(this)).create_service_user(inValue).Body.create_service_userResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<create_service_userResponse> WayBillsSoap.create_service_userAsync(create_service_userRequest request)
        {
            return base.Channel.create_service_userAsync(request);
        }

        public Task<create_service_userResponse> create_service_userAsync(string user_name, string user_password, string ip, string name, string su, string sp)
        {
            create_service_userRequest inValue = new create_service_userRequest
                                                     {
                                                         Body = new create_service_userRequestBody
                                                                    {
                                                                        user_name = user_name, user_password = user_password, ip = ip, name = name, su = su, sp = sp
                                                                    }
                                                     };
            return ((WayBillsSoap)(this)).create_service_userAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        update_service_userResponse WayBillsSoap.update_service_user(update_service_userRequest request)
        {
            return base.Channel.update_service_user(request);
        }

        public bool update_service_user(string user_name, string user_password, string ip, string name, string su, string sp)
        {
            update_service_userRequest inValue = new update_service_userRequest
                                                     {
                                                         Body = new update_service_userRequestBody
                                                                    {
                                                                        user_name = user_name, user_password = user_password, ip = ip, name = name, su = su, sp = sp
                                                                    }
                                                     };
            return ((WayBillsSoap)(this)).update_service_user(inValue).Body.update_service_userResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<update_service_userResponse> WayBillsSoap.update_service_userAsync(update_service_userRequest request)
        {
            return base.Channel.update_service_userAsync(request);
        }

        public Task<update_service_userResponse> update_service_userAsync(string user_name, string user_password, string ip, string name, string su, string sp)
        {
            update_service_userRequest inValue = new update_service_userRequest
                                                     {
                                                         Body = new update_service_userRequestBody
                                                                    {
                                                                        user_name = user_name, user_password = user_password, ip = ip, name = name, su = su, sp = sp
                                                                    }
                                                     };
            return ((WayBillsSoap)(this)).update_service_userAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_service_usersResponse WayBillsSoap.get_service_users(get_service_usersRequest request)
        {
            return base.Channel.get_service_users(request);
        }

        public System.Xml.XmlElement get_service_users(string user_name, string user_password)
        {
            get_service_usersRequest inValue = new get_service_usersRequest {Body = new get_service_usersRequestBody {user_name = user_name, user_password = user_password}};
            return ((WayBillsSoap)(this)).get_service_users(inValue).Body.get_service_usersResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_service_usersResponse> WayBillsSoap.get_service_usersAsync(get_service_usersRequest request)
        {
            return base.Channel.get_service_usersAsync(request);
        }

        public Task<get_service_usersResponse> get_service_usersAsync(string user_name, string user_password)
        {
            get_service_usersRequest inValue = new get_service_usersRequest {Body = new get_service_usersRequestBody {user_name = user_name, user_password = user_password}};
            return ((WayBillsSoap)(this)).get_service_usersAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        chek_service_userResponse WayBillsSoap.chek_service_user(chek_service_userRequest request)
        {
            return base.Channel.chek_service_user(request);
        }

        public bool chek_service_user(string su, string sp, out int un_id, out int s_user_id)
        {
            chek_service_userRequest inValue = new chek_service_userRequest {Body = new chek_service_userRequestBody {su = su, sp = sp}};
            chek_service_userResponse retVal = ((WayBillsSoap)(this)).chek_service_user(inValue);
            un_id = retVal.Body.un_id;
            s_user_id = retVal.Body.s_user_id;
            return retVal.Body.chek_service_userResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<chek_service_userResponse> WayBillsSoap.chek_service_userAsync(chek_service_userRequest request)
        {
            return base.Channel.chek_service_userAsync(request);
        }

        public Task<chek_service_userResponse> chek_service_userAsync(string su, string sp)
        {
            chek_service_userRequest inValue = new chek_service_userRequest {Body = new chek_service_userRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).chek_service_userAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_akciz_codesResponse WayBillsSoap.get_akciz_codes(get_akciz_codesRequest request)
        {
            return base.Channel.get_akciz_codes(request);
        }

        public System.Xml.XmlElement get_akciz_codes(string su, string sp, string s_text)
        {
            get_akciz_codesRequest inValue = new get_akciz_codesRequest {Body = new get_akciz_codesRequestBody {su = su, sp = sp, s_text = s_text}};
            return ((WayBillsSoap)(this)).get_akciz_codes(inValue).Body.get_akciz_codesResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_akciz_codesResponse> WayBillsSoap.get_akciz_codesAsync(get_akciz_codesRequest request)
        {
            return base.Channel.get_akciz_codesAsync(request);
        }

        public Task<get_akciz_codesResponse> get_akciz_codesAsync(string su, string sp, string s_text)
        {
            get_akciz_codesRequest inValue = new get_akciz_codesRequest {Body = new get_akciz_codesRequestBody {su = su, sp = sp, s_text = s_text}};
            return ((WayBillsSoap)(this)).get_akciz_codesAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybill_typesResponse WayBillsSoap.get_waybill_types(get_waybill_typesRequest request)
        {
            return base.Channel.get_waybill_types(request);
        }

        public System.Xml.XmlElement get_waybill_types(string su, string sp)
        {
            get_waybill_typesRequest inValue = new get_waybill_typesRequest {Body = new get_waybill_typesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_waybill_types(inValue).Body.get_waybill_typesResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybill_typesResponse> WayBillsSoap.get_waybill_typesAsync(get_waybill_typesRequest request)
        {
            return base.Channel.get_waybill_typesAsync(request);
        }

        public Task<get_waybill_typesResponse> get_waybill_typesAsync(string su, string sp)
        {
            get_waybill_typesRequest inValue = new get_waybill_typesRequest {Body = new get_waybill_typesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_waybill_typesAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybill_unitsResponse WayBillsSoap.get_waybill_units(get_waybill_unitsRequest request)
        {
            return base.Channel.get_waybill_units(request);
        }

        public System.Xml.XmlElement get_waybill_units(string su, string sp)
        {
            get_waybill_unitsRequest inValue = new get_waybill_unitsRequest {Body = new get_waybill_unitsRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_waybill_units(inValue).Body.get_waybill_unitsResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybill_unitsResponse> WayBillsSoap.get_waybill_unitsAsync(get_waybill_unitsRequest request)
        {
            return base.Channel.get_waybill_unitsAsync(request);
        }

        public Task<get_waybill_unitsResponse> get_waybill_unitsAsync(string su, string sp)
        {
            get_waybill_unitsRequest inValue = new get_waybill_unitsRequest {Body = new get_waybill_unitsRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_waybill_unitsAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_trans_typesResponse WayBillsSoap.get_trans_types(get_trans_typesRequest request)
        {
            return base.Channel.get_trans_types(request);
        }

        public System.Xml.XmlElement get_trans_types(string su, string sp)
        {
            get_trans_typesRequest inValue = new get_trans_typesRequest {Body = new get_trans_typesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_trans_types(inValue).Body.get_trans_typesResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_trans_typesResponse> WayBillsSoap.get_trans_typesAsync(get_trans_typesRequest request)
        {
            return base.Channel.get_trans_typesAsync(request);
        }

        public Task<get_trans_typesResponse> get_trans_typesAsync(string su, string sp)
        {
            get_trans_typesRequest inValue = new get_trans_typesRequest {Body = new get_trans_typesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_trans_typesAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_wood_typesResponse WayBillsSoap.get_wood_types(get_wood_typesRequest request)
        {
            return base.Channel.get_wood_types(request);
        }

        public System.Xml.XmlElement get_wood_types(string su, string sp)
        {
            get_wood_typesRequest inValue = new get_wood_typesRequest {Body = new get_wood_typesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_wood_types(inValue).Body.get_wood_typesResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_wood_typesResponse> WayBillsSoap.get_wood_typesAsync(get_wood_typesRequest request)
        {
            return base.Channel.get_wood_typesAsync(request);
        }

        public Task<get_wood_typesResponse> get_wood_typesAsync(string su, string sp)
        {
            get_wood_typesRequest inValue = new get_wood_typesRequest {Body = new get_wood_typesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_wood_typesAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        save_waybillResponse WayBillsSoap.save_waybill(save_waybillRequest request)
        {
            return base.Channel.save_waybill(request);
        }

        public System.Xml.XmlElement save_waybill(string su, string sp, System.Xml.XmlElement waybill)
        {
            save_waybillRequest inValue = new save_waybillRequest {Body = new save_waybillRequestBody {su = su, sp = sp, waybill = waybill}};
            return ((WayBillsSoap)(this)).save_waybill(inValue).Body.save_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<save_waybillResponse> WayBillsSoap.save_waybillAsync(save_waybillRequest request)
        {
            return base.Channel.save_waybillAsync(request);
        }

        public Task<save_waybillResponse> save_waybillAsync(string su, string sp, System.Xml.XmlElement waybill)
        {
            save_waybillRequest inValue = new save_waybillRequest {Body = new save_waybillRequestBody {su = su, sp = sp, waybill = waybill}};
            return ((WayBillsSoap)(this)).save_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybillResponse WayBillsSoap.get_waybill(get_waybillRequest request)
        {
            return base.Channel.get_waybill(request);
        }

        public System.Xml.XmlElement get_waybill(string su, string sp, int waybill_id)
        {
            get_waybillRequest inValue = new get_waybillRequest {Body = new get_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).get_waybill(inValue).Body.get_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybillResponse> WayBillsSoap.get_waybillAsync(get_waybillRequest request)
        {
            return base.Channel.get_waybillAsync(request);
        }

        public Task<get_waybillResponse> get_waybillAsync(string su, string sp, int waybill_id)
        {
            get_waybillRequest inValue = new get_waybillRequest {Body = new get_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).get_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybill_by_numberResponse WayBillsSoap.get_waybill_by_number(get_waybill_by_numberRequest request)
        {
            return base.Channel.get_waybill_by_number(request);
        }

        public System.Xml.XmlElement get_waybill_by_number(string su, string sp, string waybill_number)
        {
            get_waybill_by_numberRequest inValue = new get_waybill_by_numberRequest {Body = new get_waybill_by_numberRequestBody {su = su, sp = sp, waybill_number = waybill_number}};
            return ((WayBillsSoap)(this)).get_waybill_by_number(inValue).Body.get_waybill_by_numberResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybill_by_numberResponse> WayBillsSoap.get_waybill_by_numberAsync(get_waybill_by_numberRequest request)
        {
            return base.Channel.get_waybill_by_numberAsync(request);
        }

        public Task<get_waybill_by_numberResponse> get_waybill_by_numberAsync(string su, string sp, string waybill_number)
        {
            get_waybill_by_numberRequest inValue = new get_waybill_by_numberRequest {Body = new get_waybill_by_numberRequestBody {su = su, sp = sp, waybill_number = waybill_number}};
            return ((WayBillsSoap)(this)).get_waybill_by_numberAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybillsResponse WayBillsSoap.get_waybills(get_waybillsRequest request)
        {
            return base.Channel.get_waybills(request);
        }

        public System.Xml.XmlElement get_waybills(string su, string sp, string itypes, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_waybillsRequest inValue = new get_waybillsRequest
                                              {
                                                  Body = new get_waybillsRequestBody
                                                             {
                                                                 su = su,
                                                                 sp = sp,
                                                                 itypes = itypes,
                                                                 buyer_tin = buyer_tin,
                                                                 statuses = statuses,
                                                                 car_number = car_number,
                                                                 begin_date_s = begin_date_s,
                                                                 begin_date_e = begin_date_e,
                                                                 create_date_s = create_date_s,
                                                                 create_date_e = create_date_e,
                                                                 driver_tin = driver_tin,
                                                                 delivery_date_s = delivery_date_s,
                                                                 delivery_date_e = delivery_date_e,
                                                                 full_amount = full_amount,
                                                                 waybill_number = waybill_number,
                                                                 close_date_s = close_date_s,
                                                                 close_date_e = close_date_e,
                                                                 s_user_ids = s_user_ids,
                                                                 comment = comment
                                                             }
                                              };
            return ((WayBillsSoap)(this)).get_waybills(inValue).Body.get_waybillsResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybillsResponse> WayBillsSoap.get_waybillsAsync(get_waybillsRequest request)
        {
            return base.Channel.get_waybillsAsync(request);
        }

        public Task<get_waybillsResponse> get_waybillsAsync(string su, string sp, string itypes, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_waybillsRequest inValue = new get_waybillsRequest
                                              {
                                                  Body = new get_waybillsRequestBody
                                                             {
                                                                 su = su,
                                                                 sp = sp,
                                                                 itypes = itypes,
                                                                 buyer_tin = buyer_tin,
                                                                 statuses = statuses,
                                                                 car_number = car_number,
                                                                 begin_date_s = begin_date_s,
                                                                 begin_date_e = begin_date_e,
                                                                 create_date_s = create_date_s,
                                                                 create_date_e = create_date_e,
                                                                 driver_tin = driver_tin,
                                                                 delivery_date_s = delivery_date_s,
                                                                 delivery_date_e = delivery_date_e,
                                                                 full_amount = full_amount,
                                                                 waybill_number = waybill_number,
                                                                 close_date_s = close_date_s,
                                                                 close_date_e = close_date_e,
                                                                 s_user_ids = s_user_ids,
                                                                 comment = comment
                                                             }
                                              };
            return ((WayBillsSoap)(this)).get_waybillsAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_buyer_waybillsResponse WayBillsSoap.get_buyer_waybills(get_buyer_waybillsRequest request)
        {
            return base.Channel.get_buyer_waybills(request);
        }

        public System.Xml.XmlElement get_buyer_waybills(string su, string sp, string itypes, string seller_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_buyer_waybillsRequest inValue = new get_buyer_waybillsRequest
                                                    {
                                                        Body = new get_buyer_waybillsRequestBody
                                                                   {
                                                                       su = su,
                                                                       sp = sp,
                                                                       itypes = itypes,
                                                                       seller_tin = seller_tin,
                                                                       statuses = statuses,
                                                                       car_number = car_number,
                                                                       begin_date_s = begin_date_s,
                                                                       begin_date_e = begin_date_e,
                                                                       create_date_s = create_date_s,
                                                                       create_date_e = create_date_e,
                                                                       driver_tin = driver_tin,
                                                                       delivery_date_s = delivery_date_s,
                                                                       delivery_date_e = delivery_date_e,
                                                                       full_amount = full_amount,
                                                                       waybill_number = waybill_number,
                                                                       close_date_s = close_date_s,
                                                                       close_date_e = close_date_e,
                                                                       s_user_ids = s_user_ids,
                                                                       comment = comment
                                                                   }
                                                    };
            return ((WayBillsSoap)(this)).get_buyer_waybills(inValue).Body.get_buyer_waybillsResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_buyer_waybillsResponse> WayBillsSoap.get_buyer_waybillsAsync(get_buyer_waybillsRequest request)
        {
            return base.Channel.get_buyer_waybillsAsync(request);
        }

        public Task<get_buyer_waybillsResponse> get_buyer_waybillsAsync(string su, string sp, string itypes, string seller_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_buyer_waybillsRequest inValue = new get_buyer_waybillsRequest
                                                    {
                                                        Body = new get_buyer_waybillsRequestBody
                                                                   {
                                                                       su = su,
                                                                       sp = sp,
                                                                       itypes = itypes,
                                                                       seller_tin = seller_tin,
                                                                       statuses = statuses,
                                                                       car_number = car_number,
                                                                       begin_date_s = begin_date_s,
                                                                       begin_date_e = begin_date_e,
                                                                       create_date_s = create_date_s,
                                                                       create_date_e = create_date_e,
                                                                       driver_tin = driver_tin,
                                                                       delivery_date_s = delivery_date_s,
                                                                       delivery_date_e = delivery_date_e,
                                                                       full_amount = full_amount,
                                                                       waybill_number = waybill_number,
                                                                       close_date_s = close_date_s,
                                                                       close_date_e = close_date_e,
                                                                       s_user_ids = s_user_ids,
                                                                       comment = comment
                                                                   }
                                                    };
            return ((WayBillsSoap)(this)).get_buyer_waybillsAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybills_exResponse WayBillsSoap.get_waybills_ex(get_waybills_exRequest request)
        {
            return base.Channel.get_waybills_ex(request);
        }

        public System.Xml.XmlElement get_waybills_ex(string su, string sp, string itypes, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment, System.Nullable<int> is_confirmed)
        {
            get_waybills_exRequest inValue = new get_waybills_exRequest
                                                 {
                                                     Body = new get_waybills_exRequestBody
                                                                {
                                                                    su = su,
                                                                    sp = sp,
                                                                    itypes = itypes,
                                                                    buyer_tin = buyer_tin,
                                                                    statuses = statuses,
                                                                    car_number = car_number,
                                                                    begin_date_s = begin_date_s,
                                                                    begin_date_e = begin_date_e,
                                                                    create_date_s = create_date_s,
                                                                    create_date_e = create_date_e,
                                                                    driver_tin = driver_tin,
                                                                    delivery_date_s = delivery_date_s,
                                                                    delivery_date_e = delivery_date_e,
                                                                    full_amount = full_amount,
                                                                    waybill_number = waybill_number,
                                                                    close_date_s = close_date_s,
                                                                    close_date_e = close_date_e,
                                                                    s_user_ids = s_user_ids,
                                                                    comment = comment,
                                                                    is_confirmed = is_confirmed
                                                                }
                                                 };
            return ((WayBillsSoap)(this)).get_waybills_ex(inValue).Body.get_waybills_exResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybills_exResponse> WayBillsSoap.get_waybills_exAsync(get_waybills_exRequest request)
        {
            return base.Channel.get_waybills_exAsync(request);
        }

        public Task<get_waybills_exResponse> get_waybills_exAsync(string su, string sp, string itypes, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment, System.Nullable<int> is_confirmed)
        {
            get_waybills_exRequest inValue = new get_waybills_exRequest
                                                 {
                                                     Body = new get_waybills_exRequestBody
                                                                {
                                                                    su = su,
                                                                    sp = sp,
                                                                    itypes = itypes,
                                                                    buyer_tin = buyer_tin,
                                                                    statuses = statuses,
                                                                    car_number = car_number,
                                                                    begin_date_s = begin_date_s,
                                                                    begin_date_e = begin_date_e,
                                                                    create_date_s = create_date_s,
                                                                    create_date_e = create_date_e,
                                                                    driver_tin = driver_tin,
                                                                    delivery_date_s = delivery_date_s,
                                                                    delivery_date_e = delivery_date_e,
                                                                    full_amount = full_amount,
                                                                    waybill_number = waybill_number,
                                                                    close_date_s = close_date_s,
                                                                    close_date_e = close_date_e,
                                                                    s_user_ids = s_user_ids,
                                                                    comment = comment,
                                                                    is_confirmed = is_confirmed
                                                                }
                                                 };
            return ((WayBillsSoap)(this)).get_waybills_exAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_buyer_waybills_exResponse WayBillsSoap.get_buyer_waybills_ex(get_buyer_waybills_exRequest request)
        {
            return base.Channel.get_buyer_waybills_ex(request);
        }

        public System.Xml.XmlElement get_buyer_waybills_ex(string su, string sp, string itypes, string seller_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment, System.Nullable<int> is_confirmed)
        {
            get_buyer_waybills_exRequest inValue = new get_buyer_waybills_exRequest
                                                       {
                                                           Body = new get_buyer_waybills_exRequestBody
                                                                      {
                                                                          su = su,
                                                                          sp = sp,
                                                                          itypes = itypes,
                                                                          seller_tin = seller_tin,
                                                                          statuses = statuses,
                                                                          car_number = car_number,
                                                                          begin_date_s = begin_date_s,
                                                                          begin_date_e = begin_date_e,
                                                                          create_date_s = create_date_s,
                                                                          create_date_e = create_date_e,
                                                                          driver_tin = driver_tin,
                                                                          delivery_date_s = delivery_date_s,
                                                                          delivery_date_e = delivery_date_e,
                                                                          full_amount = full_amount,
                                                                          waybill_number = waybill_number,
                                                                          close_date_s = close_date_s,
                                                                          close_date_e = close_date_e,
                                                                          s_user_ids = s_user_ids,
                                                                          comment = comment,
                                                                          is_confirmed = is_confirmed
                                                                      }
                                                       };
            return ((WayBillsSoap)(this)).get_buyer_waybills_ex(inValue).Body.get_buyer_waybills_exResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_buyer_waybills_exResponse> WayBillsSoap.get_buyer_waybills_exAsync(get_buyer_waybills_exRequest request)
        {
            return base.Channel.get_buyer_waybills_exAsync(request);
        }

        public Task<get_buyer_waybills_exResponse> get_buyer_waybills_exAsync(string su, string sp, string itypes, string seller_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment, System.Nullable<int> is_confirmed)
        {
            get_buyer_waybills_exRequest inValue = new get_buyer_waybills_exRequest
                                                       {
                                                           Body = new get_buyer_waybills_exRequestBody
                                                                      {
                                                                          su = su,
                                                                          sp = sp,
                                                                          itypes = itypes,
                                                                          seller_tin = seller_tin,
                                                                          statuses = statuses,
                                                                          car_number = car_number,
                                                                          begin_date_s = begin_date_s,
                                                                          begin_date_e = begin_date_e,
                                                                          create_date_s = create_date_s,
                                                                          create_date_e = create_date_e,
                                                                          driver_tin = driver_tin,
                                                                          delivery_date_s = delivery_date_s,
                                                                          delivery_date_e = delivery_date_e,
                                                                          full_amount = full_amount,
                                                                          waybill_number = waybill_number,
                                                                          close_date_s = close_date_s,
                                                                          close_date_e = close_date_e,
                                                                          s_user_ids = s_user_ids,
                                                                          comment = comment,
                                                                          is_confirmed = is_confirmed
                                                                      }
                                                       };
            return ((WayBillsSoap)(this)).get_buyer_waybills_exAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_transporter_waybillsResponse WayBillsSoap.get_transporter_waybills(get_transporter_waybillsRequest request)
        {
            return base.Channel.get_transporter_waybills(request);
        }

        public System.Xml.XmlElement get_transporter_waybills(string su, string sp, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment, System.Nullable<int> is_confirmed)
        {
            get_transporter_waybillsRequest inValue = new get_transporter_waybillsRequest
                                                          {
                                                              Body = new get_transporter_waybillsRequestBody
                                                                         {
                                                                             su = su,
                                                                             sp = sp,
                                                                             buyer_tin = buyer_tin,
                                                                             statuses = statuses,
                                                                             car_number = car_number,
                                                                             begin_date_s = begin_date_s,
                                                                             begin_date_e = begin_date_e,
                                                                             create_date_s = create_date_s,
                                                                             create_date_e = create_date_e,
                                                                             driver_tin = driver_tin,
                                                                             delivery_date_s = delivery_date_s,
                                                                             delivery_date_e = delivery_date_e,
                                                                             full_amount = full_amount,
                                                                             waybill_number = waybill_number,
                                                                             close_date_s = close_date_s,
                                                                             close_date_e = close_date_e,
                                                                             s_user_ids = s_user_ids,
                                                                             comment = comment,
                                                                             is_confirmed = is_confirmed
                                                                         }
                                                          };
            return ((WayBillsSoap)(this)).get_transporter_waybills(inValue).Body.get_transporter_waybillsResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_transporter_waybillsResponse> WayBillsSoap.get_transporter_waybillsAsync(get_transporter_waybillsRequest request)
        {
            return base.Channel.get_transporter_waybillsAsync(request);
        }

        public Task<get_transporter_waybillsResponse> get_transporter_waybillsAsync(string su, string sp, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment, System.Nullable<int> is_confirmed)
        {
            get_transporter_waybillsRequest inValue = new get_transporter_waybillsRequest
                                                          {
                                                              Body = new get_transporter_waybillsRequestBody
                                                                         {
                                                                             su = su,
                                                                             sp = sp,
                                                                             buyer_tin = buyer_tin,
                                                                             statuses = statuses,
                                                                             car_number = car_number,
                                                                             begin_date_s = begin_date_s,
                                                                             begin_date_e = begin_date_e,
                                                                             create_date_s = create_date_s,
                                                                             create_date_e = create_date_e,
                                                                             driver_tin = driver_tin,
                                                                             delivery_date_s = delivery_date_s,
                                                                             delivery_date_e = delivery_date_e,
                                                                             full_amount = full_amount,
                                                                             waybill_number = waybill_number,
                                                                             close_date_s = close_date_s,
                                                                             close_date_e = close_date_e,
                                                                             s_user_ids = s_user_ids,
                                                                             comment = comment,
                                                                             is_confirmed = is_confirmed
                                                                         }
                                                          };
            return ((WayBillsSoap)(this)).get_transporter_waybillsAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        send_waybillResponse WayBillsSoap.send_waybill(send_waybillRequest request)
        {
            return base.Channel.send_waybill(request);
        }

        public string send_waybill(string su, string sp, int waybill_id)
        {
            send_waybillRequest inValue = new send_waybillRequest {Body = new send_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).send_waybill(inValue).Body.send_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<send_waybillResponse> WayBillsSoap.send_waybillAsync(send_waybillRequest request)
        {
            return base.Channel.send_waybillAsync(request);
        }

        public Task<send_waybillResponse> send_waybillAsync(string su, string sp, int waybill_id)
        {
            send_waybillRequest inValue = new send_waybillRequest {Body = new send_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).send_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        send_waybil_vdResponse WayBillsSoap.send_waybil_vd(send_waybil_vdRequest request)
        {
            return base.Channel.send_waybil_vd(request);
        }

        public string send_waybil_vd(string su, string sp, System.DateTime begin_date, int waybill_id)
        {
            send_waybil_vdRequest inValue = new send_waybil_vdRequest {Body = new send_waybil_vdRequestBody {su = su, sp = sp, begin_date = begin_date, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).send_waybil_vd(inValue).Body.send_waybil_vdResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<send_waybil_vdResponse> WayBillsSoap.send_waybil_vdAsync(send_waybil_vdRequest request)
        {
            return base.Channel.send_waybil_vdAsync(request);
        }

        public Task<send_waybil_vdResponse> send_waybil_vdAsync(string su, string sp, System.DateTime begin_date, int waybill_id)
        {
            send_waybil_vdRequest inValue = new send_waybil_vdRequest {Body = new send_waybil_vdRequestBody {su = su, sp = sp, begin_date = begin_date, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).send_waybil_vdAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        close_waybillResponse WayBillsSoap.close_waybill(close_waybillRequest request)
        {
            return base.Channel.close_waybill(request);
        }

        public int close_waybill(string su, string sp, int waybill_id)
        {
            close_waybillRequest inValue = new close_waybillRequest {Body = new close_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).close_waybill(inValue).Body.close_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<close_waybillResponse> WayBillsSoap.close_waybillAsync(close_waybillRequest request)
        {
            return base.Channel.close_waybillAsync(request);
        }

        public Task<close_waybillResponse> close_waybillAsync(string su, string sp, int waybill_id)
        {
            close_waybillRequest inValue = new close_waybillRequest {Body = new close_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).close_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        close_waybill_vdResponse WayBillsSoap.close_waybill_vd(close_waybill_vdRequest request)
        {
            return base.Channel.close_waybill_vd(request);
        }

        public int close_waybill_vd(string su, string sp, System.DateTime delivery_date, int waybill_id)
        {
            close_waybill_vdRequest inValue = new close_waybill_vdRequest {Body = new close_waybill_vdRequestBody {su = su, sp = sp, delivery_date = delivery_date, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).close_waybill_vd(inValue).Body.close_waybill_vdResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<close_waybill_vdResponse> WayBillsSoap.close_waybill_vdAsync(close_waybill_vdRequest request)
        {
            return base.Channel.close_waybill_vdAsync(request);
        }

        public Task<close_waybill_vdResponse> close_waybill_vdAsync(string su, string sp, System.DateTime delivery_date, int waybill_id)
        {
            close_waybill_vdRequest inValue = new close_waybill_vdRequest {Body = new close_waybill_vdRequestBody {su = su, sp = sp, delivery_date = delivery_date, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).close_waybill_vdAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ref_waybillResponse WayBillsSoap.ref_waybill(ref_waybillRequest request)
        {
            return base.Channel.ref_waybill(request);
        }

        public int ref_waybill(string su, string sp, int waybill_id)
        {
            ref_waybillRequest inValue = new ref_waybillRequest {Body = new ref_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).ref_waybill(inValue).Body.ref_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<ref_waybillResponse> WayBillsSoap.ref_waybillAsync(ref_waybillRequest request)
        {
            return base.Channel.ref_waybillAsync(request);
        }

        public Task<ref_waybillResponse> ref_waybillAsync(string su, string sp, int waybill_id)
        {
            ref_waybillRequest inValue = new ref_waybillRequest {Body = new ref_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).ref_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        ref_waybill_vdResponse WayBillsSoap.ref_waybill_vd(ref_waybill_vdRequest request)
        {
            return base.Channel.ref_waybill_vd(request);
        }

        public int ref_waybill_vd(string su, string sp, int waybill_id, string comment)
        {
            ref_waybill_vdRequest inValue = new ref_waybill_vdRequest {Body = new ref_waybill_vdRequestBody {su = su, sp = sp, waybill_id = waybill_id, comment = comment}};
            return ((WayBillsSoap)(this)).ref_waybill_vd(inValue).Body.ref_waybill_vdResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<ref_waybill_vdResponse> WayBillsSoap.ref_waybill_vdAsync(ref_waybill_vdRequest request)
        {
            return base.Channel.ref_waybill_vdAsync(request);
        }

        public Task<ref_waybill_vdResponse> ref_waybill_vdAsync(string su, string sp, int waybill_id, string comment)
        {
            ref_waybill_vdRequest inValue = new ref_waybill_vdRequest {Body = new ref_waybill_vdRequestBody {su = su, sp = sp, waybill_id = waybill_id, comment = comment}};
            return ((WayBillsSoap)(this)).ref_waybill_vdAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        del_waybillResponse WayBillsSoap.del_waybill(del_waybillRequest request)
        {
            return base.Channel.del_waybill(request);
        }

        public int del_waybill(string su, string sp, int waybill_id)
        {
            del_waybillRequest inValue = new del_waybillRequest {Body = new del_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).del_waybill(inValue).Body.del_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<del_waybillResponse> WayBillsSoap.del_waybillAsync(del_waybillRequest request)
        {
            return base.Channel.del_waybillAsync(request);
        }

        public Task<del_waybillResponse> del_waybillAsync(string su, string sp, int waybill_id)
        {
            del_waybillRequest inValue = new del_waybillRequest {Body = new del_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).del_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        confirm_waybillResponse WayBillsSoap.confirm_waybill(confirm_waybillRequest request)
        {
            return base.Channel.confirm_waybill(request);
        }

        public bool confirm_waybill(string su, string sp, int waybill_id)
        {
            confirm_waybillRequest inValue = new confirm_waybillRequest {Body = new confirm_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).confirm_waybill(inValue).Body.confirm_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<confirm_waybillResponse> WayBillsSoap.confirm_waybillAsync(confirm_waybillRequest request)
        {
            return base.Channel.confirm_waybillAsync(request);
        }

        public Task<confirm_waybillResponse> confirm_waybillAsync(string su, string sp, int waybill_id)
        {
            confirm_waybillRequest inValue = new confirm_waybillRequest {Body = new confirm_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).confirm_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        reject_waybillResponse WayBillsSoap.reject_waybill(reject_waybillRequest request)
        {
            return base.Channel.reject_waybill(request);
        }

        public bool reject_waybill(string su, string sp, int waybill_id)
        {
            reject_waybillRequest inValue = new reject_waybillRequest {Body = new reject_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).reject_waybill(inValue).Body.reject_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<reject_waybillResponse> WayBillsSoap.reject_waybillAsync(reject_waybillRequest request)
        {
            return base.Channel.reject_waybillAsync(request);
        }

        public Task<reject_waybillResponse> reject_waybillAsync(string su, string sp, int waybill_id)
        {
            reject_waybillRequest inValue = new reject_waybillRequest {Body = new reject_waybillRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).reject_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        save_waybill_transporterResponse WayBillsSoap.save_waybill_transporter(save_waybill_transporterRequest request)
        {
            return base.Channel.save_waybill_transporter(request);
        }

        public int save_waybill_transporter(string su, string sp, int waybill_id, string car_number, string driver_tin, int chek_driver_tin, string driver_name, int trans_id, string trans_txt, string reception_info, string receiver_info)
        {
            save_waybill_transporterRequest inValue = new save_waybill_transporterRequest
                                                          {
                                                              Body = new save_waybill_transporterRequestBody
                                                                         {
                                                                             su = su,
                                                                             sp = sp,
                                                                             waybill_id = waybill_id,
                                                                             car_number = car_number,
                                                                             driver_tin = driver_tin,
                                                                             chek_driver_tin = chek_driver_tin,
                                                                             driver_name = driver_name,
                                                                             trans_id = trans_id,
                                                                             trans_txt = trans_txt,
                                                                             reception_info = reception_info,
                                                                             receiver_info = receiver_info
                                                                         }
                                                          };
            return ((WayBillsSoap)(this)).save_waybill_transporter(inValue).Body.save_waybill_transporterResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<save_waybill_transporterResponse> WayBillsSoap.save_waybill_transporterAsync(save_waybill_transporterRequest request)
        {
            return base.Channel.save_waybill_transporterAsync(request);
        }

        public Task<save_waybill_transporterResponse> save_waybill_transporterAsync(string su, string sp, int waybill_id, string car_number, string driver_tin, int chek_driver_tin, string driver_name, int trans_id, string trans_txt, string reception_info, string receiver_info)
        {
            save_waybill_transporterRequest inValue = new save_waybill_transporterRequest
                                                          {
                                                              Body = new save_waybill_transporterRequestBody
                                                                         {
                                                                             su = su,
                                                                             sp = sp,
                                                                             waybill_id = waybill_id,
                                                                             car_number = car_number,
                                                                             driver_tin = driver_tin,
                                                                             chek_driver_tin = chek_driver_tin,
                                                                             driver_name = driver_name,
                                                                             trans_id = trans_id,
                                                                             trans_txt = trans_txt,
                                                                             reception_info = reception_info,
                                                                             receiver_info = receiver_info
                                                                         }
                                                          };
            return ((WayBillsSoap)(this)).save_waybill_transporterAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        send_waybill_transporterResponse WayBillsSoap.send_waybill_transporter(send_waybill_transporterRequest request)
        {
            return base.Channel.send_waybill_transporter(request);
        }

        public int send_waybill_transporter(string su, string sp, int waybill_id, System.DateTime begin_date, out string waybill_number)
        {
            send_waybill_transporterRequest inValue = new send_waybill_transporterRequest {Body = new send_waybill_transporterRequestBody {su = su, sp = sp, waybill_id = waybill_id, begin_date = begin_date}};
            send_waybill_transporterResponse retVal = ((WayBillsSoap)(this)).send_waybill_transporter(inValue);
            waybill_number = retVal.Body.waybill_number;
            return retVal.Body.send_waybill_transporterResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<send_waybill_transporterResponse> WayBillsSoap.send_waybill_transporterAsync(send_waybill_transporterRequest request)
        {
            return base.Channel.send_waybill_transporterAsync(request);
        }

        public Task<send_waybill_transporterResponse> send_waybill_transporterAsync(string su, string sp, int waybill_id, System.DateTime begin_date)
        {
            send_waybill_transporterRequest inValue = new send_waybill_transporterRequest {Body = new send_waybill_transporterRequestBody {su = su, sp = sp, waybill_id = waybill_id, begin_date = begin_date}};
            return ((WayBillsSoap)(this)).send_waybill_transporterAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        close_waybill_transporterResponse WayBillsSoap.close_waybill_transporter(close_waybill_transporterRequest request)
        {
            return base.Channel.close_waybill_transporter(request);
        }

        public int close_waybill_transporter(string su, string sp, int waybill_id, string reception_info, string receiver_info, System.DateTime delivery_date)
        {
            close_waybill_transporterRequest inValue = new close_waybill_transporterRequest
                                                           {
                                                               Body = new close_waybill_transporterRequestBody
                                                                          {
                                                                              su = su, sp = sp, waybill_id = waybill_id, reception_info = reception_info, receiver_info = receiver_info, delivery_date = delivery_date
                                                                          }
                                                           };
            return ((WayBillsSoap)(this)).close_waybill_transporter(inValue).Body.close_waybill_transporterResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<close_waybill_transporterResponse> WayBillsSoap.close_waybill_transporterAsync(close_waybill_transporterRequest request)
        {
            return base.Channel.close_waybill_transporterAsync(request);
        }

        public Task<close_waybill_transporterResponse> close_waybill_transporterAsync(string su, string sp, int waybill_id, string reception_info, string receiver_info, System.DateTime delivery_date)
        {
            close_waybill_transporterRequest inValue = new close_waybill_transporterRequest
                                                           {
                                                               Body = new close_waybill_transporterRequestBody
                                                                          {
                                                                              su = su, sp = sp, waybill_id = waybill_id, reception_info = reception_info, receiver_info = receiver_info, delivery_date = delivery_date
                                                                          }
                                                           };
            return ((WayBillsSoap)(this)).close_waybill_transporterAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        save_invoiceResponse WayBillsSoap.save_invoice(save_invoiceRequest request)
        {
            return base.Channel.save_invoice(request);
        }

        public int save_invoice(string su, string sp, int waybill_id, int in_inv_id, out int out_inv_id)
        {
            save_invoiceRequest inValue = new save_invoiceRequest {Body = new save_invoiceRequestBody {su = su, sp = sp, waybill_id = waybill_id, in_inv_id = in_inv_id}};
            save_invoiceResponse retVal = ((WayBillsSoap)(this)).save_invoice(inValue);
            out_inv_id = retVal.Body.out_inv_id;
            return retVal.Body.save_invoiceResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<save_invoiceResponse> WayBillsSoap.save_invoiceAsync(save_invoiceRequest request)
        {
            return base.Channel.save_invoiceAsync(request);
        }

        public Task<save_invoiceResponse> save_invoiceAsync(string su, string sp, int waybill_id, int in_inv_id)
        {
            save_invoiceRequest inValue = new save_invoiceRequest {Body = new save_invoiceRequestBody {su = su, sp = sp, waybill_id = waybill_id, in_inv_id = in_inv_id}};
            return ((WayBillsSoap)(this)).save_invoiceAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        save_waybill_tamplateResponse WayBillsSoap.save_waybill_tamplate(save_waybill_tamplateRequest request)
        {
            return base.Channel.save_waybill_tamplate(request);
        }

        public int save_waybill_tamplate(string su, string sp, string v_name, System.Xml.XmlElement waybill)
        {
            save_waybill_tamplateRequest inValue = new save_waybill_tamplateRequest {Body = new save_waybill_tamplateRequestBody {su = su, sp = sp, v_name = v_name, waybill = waybill}};
            return ((WayBillsSoap)(this)).save_waybill_tamplate(inValue).Body.save_waybill_tamplateResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<save_waybill_tamplateResponse> WayBillsSoap.save_waybill_tamplateAsync(save_waybill_tamplateRequest request)
        {
            return base.Channel.save_waybill_tamplateAsync(request);
        }

        public Task<save_waybill_tamplateResponse> save_waybill_tamplateAsync(string su, string sp, string v_name, System.Xml.XmlElement waybill)
        {
            save_waybill_tamplateRequest inValue = new save_waybill_tamplateRequest {Body = new save_waybill_tamplateRequestBody {su = su, sp = sp, v_name = v_name, waybill = waybill}};
            return ((WayBillsSoap)(this)).save_waybill_tamplateAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybill_tamplatesResponse WayBillsSoap.get_waybill_tamplates(get_waybill_tamplatesRequest request)
        {
            return base.Channel.get_waybill_tamplates(request);
        }

        public int get_waybill_tamplates(string su, string sp, out System.Xml.XmlElement waybill_tamplates)
        {
            get_waybill_tamplatesRequest inValue = new get_waybill_tamplatesRequest {Body = new get_waybill_tamplatesRequestBody {su = su, sp = sp}};
            get_waybill_tamplatesResponse retVal = ((WayBillsSoap)(this)).get_waybill_tamplates(inValue);
            waybill_tamplates = retVal.Body.waybill_tamplates;
            return retVal.Body.get_waybill_tamplatesResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybill_tamplatesResponse> WayBillsSoap.get_waybill_tamplatesAsync(get_waybill_tamplatesRequest request)
        {
            return base.Channel.get_waybill_tamplatesAsync(request);
        }

        public Task<get_waybill_tamplatesResponse> get_waybill_tamplatesAsync(string su, string sp)
        {
            get_waybill_tamplatesRequest inValue = new get_waybill_tamplatesRequest {Body = new get_waybill_tamplatesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_waybill_tamplatesAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_c_waybillResponse WayBillsSoap.get_c_waybill(get_c_waybillRequest request)
        {
            return base.Channel.get_c_waybill(request);
        }

        public int get_c_waybill(string su, string sp, System.DateTime s_dt, System.DateTime e_dt, out System.Xml.XmlElement waybill_tamplates)
        {
            get_c_waybillRequest inValue = new get_c_waybillRequest {Body = new get_c_waybillRequestBody {su = su, sp = sp, s_dt = s_dt, e_dt = e_dt}};
            get_c_waybillResponse retVal = ((WayBillsSoap)(this)).get_c_waybill(inValue);
            waybill_tamplates = retVal.Body.waybill_tamplates;
            return retVal.Body.get_c_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_c_waybillResponse> WayBillsSoap.get_c_waybillAsync(get_c_waybillRequest request)
        {
            return base.Channel.get_c_waybillAsync(request);
        }

        public Task<get_c_waybillResponse> get_c_waybillAsync(string su, string sp, System.DateTime s_dt, System.DateTime e_dt)
        {
            get_c_waybillRequest inValue = new get_c_waybillRequest {Body = new get_c_waybillRequestBody {su = su, sp = sp, s_dt = s_dt, e_dt = e_dt}};
            return ((WayBillsSoap)(this)).get_c_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybill_tamplateResponse WayBillsSoap.get_waybill_tamplate(get_waybill_tamplateRequest request)
        {
            return base.Channel.get_waybill_tamplate(request);
        }

        public int get_waybill_tamplate(string su, string sp, int id, out System.Xml.XmlElement waybill_tamplate)
        {
            get_waybill_tamplateRequest inValue = new get_waybill_tamplateRequest {Body = new get_waybill_tamplateRequestBody {su = su, sp = sp, id = id}};
            get_waybill_tamplateResponse retVal = ((WayBillsSoap)(this)).get_waybill_tamplate(inValue);
            waybill_tamplate = retVal.Body.waybill_tamplate;
            return retVal.Body.get_waybill_tamplateResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybill_tamplateResponse> WayBillsSoap.get_waybill_tamplateAsync(get_waybill_tamplateRequest request)
        {
            return base.Channel.get_waybill_tamplateAsync(request);
        }

        public Task<get_waybill_tamplateResponse> get_waybill_tamplateAsync(string su, string sp, int id)
        {
            get_waybill_tamplateRequest inValue = new get_waybill_tamplateRequest {Body = new get_waybill_tamplateRequestBody {su = su, sp = sp, id = id}};
            return ((WayBillsSoap)(this)).get_waybill_tamplateAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        delete_waybill_tamplateResponse WayBillsSoap.delete_waybill_tamplate(delete_waybill_tamplateRequest request)
        {
            return base.Channel.delete_waybill_tamplate(request);
        }

        public int delete_waybill_tamplate(string su, string sp, int id)
        {
            delete_waybill_tamplateRequest inValue = new delete_waybill_tamplateRequest {Body = new delete_waybill_tamplateRequestBody {su = su, sp = sp, id = id}};
            return ((WayBillsSoap)(this)).delete_waybill_tamplate(inValue).Body.delete_waybill_tamplateResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<delete_waybill_tamplateResponse> WayBillsSoap.delete_waybill_tamplateAsync(delete_waybill_tamplateRequest request)
        {
            return base.Channel.delete_waybill_tamplateAsync(request);
        }

        public Task<delete_waybill_tamplateResponse> delete_waybill_tamplateAsync(string su, string sp, int id)
        {
            delete_waybill_tamplateRequest inValue = new delete_waybill_tamplateRequest {Body = new delete_waybill_tamplateRequestBody {su = su, sp = sp, id = id}};
            return ((WayBillsSoap)(this)).delete_waybill_tamplateAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        save_bar_codeResponse WayBillsSoap.save_bar_code(save_bar_codeRequest request)
        {
            return base.Channel.save_bar_code(request);
        }

        public int save_bar_code(string su, string sp, string bar_code, string goods_name, int unit_id, string unit_txt, int a_id)
        {
            save_bar_codeRequest inValue = new save_bar_codeRequest {Body = new save_bar_codeRequestBody {su = su, sp = sp, bar_code = bar_code, goods_name = goods_name, unit_id = unit_id, unit_txt = unit_txt, a_id = a_id}};
            return ((WayBillsSoap)(this)).save_bar_code(inValue).Body.save_bar_codeResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<save_bar_codeResponse> WayBillsSoap.save_bar_codeAsync(save_bar_codeRequest request)
        {
            return base.Channel.save_bar_codeAsync(request);
        }

        public Task<save_bar_codeResponse> save_bar_codeAsync(string su, string sp, string bar_code, string goods_name, int unit_id, string unit_txt, int a_id)
        {
            save_bar_codeRequest inValue = new save_bar_codeRequest {Body = new save_bar_codeRequestBody {su = su, sp = sp, bar_code = bar_code, goods_name = goods_name, unit_id = unit_id, unit_txt = unit_txt, a_id = a_id}};
            return ((WayBillsSoap)(this)).save_bar_codeAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        delete_bar_codeResponse WayBillsSoap.delete_bar_code(delete_bar_codeRequest request)
        {
            return base.Channel.delete_bar_code(request);
        }

        public int delete_bar_code(string su, string sp, string bar_code)
        {
            delete_bar_codeRequest inValue = new delete_bar_codeRequest {Body = new delete_bar_codeRequestBody {su = su, sp = sp, bar_code = bar_code}};
            return ((WayBillsSoap)(this)).delete_bar_code(inValue).Body.delete_bar_codeResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<delete_bar_codeResponse> WayBillsSoap.delete_bar_codeAsync(delete_bar_codeRequest request)
        {
            return base.Channel.delete_bar_codeAsync(request);
        }

        public Task<delete_bar_codeResponse> delete_bar_codeAsync(string su, string sp, string bar_code)
        {
            delete_bar_codeRequest inValue = new delete_bar_codeRequest {Body = new delete_bar_codeRequestBody {su = su, sp = sp, bar_code = bar_code}};
            return ((WayBillsSoap)(this)).delete_bar_codeAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_bar_codesResponse WayBillsSoap.get_bar_codes(get_bar_codesRequest request)
        {
            return base.Channel.get_bar_codes(request);
        }

        public int get_bar_codes(string su, string sp, string bar_code, out System.Xml.XmlElement bar_codes)
        {
            get_bar_codesRequest inValue = new get_bar_codesRequest {Body = new get_bar_codesRequestBody {su = su, sp = sp, bar_code = bar_code}};
            get_bar_codesResponse retVal = ((WayBillsSoap)(this)).get_bar_codes(inValue);
            bar_codes = retVal.Body.bar_codes;
            return retVal.Body.get_bar_codesResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_bar_codesResponse> WayBillsSoap.get_bar_codesAsync(get_bar_codesRequest request)
        {
            return base.Channel.get_bar_codesAsync(request);
        }

        public Task<get_bar_codesResponse> get_bar_codesAsync(string su, string sp, string bar_code)
        {
            get_bar_codesRequest inValue = new get_bar_codesRequest {Body = new get_bar_codesRequestBody {su = su, sp = sp, bar_code = bar_code}};
            return ((WayBillsSoap)(this)).get_bar_codesAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        save_car_numbersResponse WayBillsSoap.save_car_numbers(save_car_numbersRequest request)
        {
            return base.Channel.save_car_numbers(request);
        }

        public int save_car_numbers(string su, string sp, string car_number)
        {
            save_car_numbersRequest inValue = new save_car_numbersRequest {Body = new save_car_numbersRequestBody {su = su, sp = sp, car_number = car_number}};
            return ((WayBillsSoap)(this)).save_car_numbers(inValue).Body.save_car_numbersResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<save_car_numbersResponse> WayBillsSoap.save_car_numbersAsync(save_car_numbersRequest request)
        {
            return base.Channel.save_car_numbersAsync(request);
        }

        public Task<save_car_numbersResponse> save_car_numbersAsync(string su, string sp, string car_number)
        {
            save_car_numbersRequest inValue = new save_car_numbersRequest {Body = new save_car_numbersRequestBody {su = su, sp = sp, car_number = car_number}};
            return ((WayBillsSoap)(this)).save_car_numbersAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        delete_car_numbersResponse WayBillsSoap.delete_car_numbers(delete_car_numbersRequest request)
        {
            return base.Channel.delete_car_numbers(request);
        }

        public int delete_car_numbers(string su, string sp, string car_number)
        {
            delete_car_numbersRequest inValue = new delete_car_numbersRequest {Body = new delete_car_numbersRequestBody {su = su, sp = sp, car_number = car_number}};
            return ((WayBillsSoap)(this)).delete_car_numbers(inValue).Body.delete_car_numbersResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<delete_car_numbersResponse> WayBillsSoap.delete_car_numbersAsync(delete_car_numbersRequest request)
        {
            return base.Channel.delete_car_numbersAsync(request);
        }

        public Task<delete_car_numbersResponse> delete_car_numbersAsync(string su, string sp, string car_number)
        {
            delete_car_numbersRequest inValue = new delete_car_numbersRequest {Body = new delete_car_numbersRequestBody {su = su, sp = sp, car_number = car_number}};
            return ((WayBillsSoap)(this)).delete_car_numbersAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_car_numbersResponse WayBillsSoap.get_car_numbers(get_car_numbersRequest request)
        {
            return base.Channel.get_car_numbers(request);
        }

        public int get_car_numbers(string su, string sp, out System.Xml.XmlElement car_numbers)
        {
            get_car_numbersRequest inValue = new get_car_numbersRequest {Body = new get_car_numbersRequestBody {su = su, sp = sp}};
            get_car_numbersResponse retVal = ((WayBillsSoap)(this)).get_car_numbers(inValue);
            car_numbers = retVal.Body.car_numbers;
            return retVal.Body.get_car_numbersResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_car_numbersResponse> WayBillsSoap.get_car_numbersAsync(get_car_numbersRequest request)
        {
            return base.Channel.get_car_numbersAsync(request);
        }

        public Task<get_car_numbersResponse> get_car_numbersAsync(string su, string sp)
        {
            get_car_numbersRequest inValue = new get_car_numbersRequest {Body = new get_car_numbersRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_car_numbersAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_name_from_tinResponse WayBillsSoap.get_name_from_tin(get_name_from_tinRequest request)
        {
            return base.Channel.get_name_from_tin(request);
        }

        public string get_name_from_tin(string su, string sp, string tin)
        {
            get_name_from_tinRequest inValue = new get_name_from_tinRequest {Body = new get_name_from_tinRequestBody {su = su, sp = sp, tin = tin}};
            return ((WayBillsSoap)(this)).get_name_from_tin(inValue).Body.get_name_from_tinResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_name_from_tinResponse> WayBillsSoap.get_name_from_tinAsync(get_name_from_tinRequest request)
        {
            return base.Channel.get_name_from_tinAsync(request);
        }

        public Task<get_name_from_tinResponse> get_name_from_tinAsync(string su, string sp, string tin)
        {
            get_name_from_tinRequest inValue = new get_name_from_tinRequest {Body = new get_name_from_tinRequestBody {su = su, sp = sp, tin = tin}};
            return ((WayBillsSoap)(this)).get_name_from_tinAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_error_codesResponse WayBillsSoap.get_error_codes(get_error_codesRequest request)
        {
            return base.Channel.get_error_codes(request);
        }

        public System.Xml.XmlElement get_error_codes(string su, string sp)
        {
            get_error_codesRequest inValue = new get_error_codesRequest {Body = new get_error_codesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_error_codes(inValue).Body.get_error_codesResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_error_codesResponse> WayBillsSoap.get_error_codesAsync(get_error_codesRequest request)
        {
            return base.Channel.get_error_codesAsync(request);
        }

        public Task<get_error_codesResponse> get_error_codesAsync(string su, string sp)
        {
            get_error_codesRequest inValue = new get_error_codesRequest {Body = new get_error_codesRequestBody {su = su, sp = sp}};
            return ((WayBillsSoap)(this)).get_error_codesAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_tin_from_un_idResponse WayBillsSoap.get_tin_from_un_id(get_tin_from_un_idRequest request)
        {
            return base.Channel.get_tin_from_un_id(request);
        }

        public string get_tin_from_un_id(string su, string sp, int un_id, out string name)
        {
            get_tin_from_un_idRequest inValue = new get_tin_from_un_idRequest {Body = new get_tin_from_un_idRequestBody {su = su, sp = sp, un_id = un_id}};
            get_tin_from_un_idResponse retVal = ((WayBillsSoap)(this)).get_tin_from_un_id(inValue);
            name = retVal.Body.name;
            return retVal.Body.get_tin_from_un_idResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_tin_from_un_idResponse> WayBillsSoap.get_tin_from_un_idAsync(get_tin_from_un_idRequest request)
        {
            return base.Channel.get_tin_from_un_idAsync(request);
        }

        public Task<get_tin_from_un_idResponse> get_tin_from_un_idAsync(string su, string sp, int un_id)
        {
            get_tin_from_un_idRequest inValue = new get_tin_from_un_idRequest {Body = new get_tin_from_un_idRequestBody {su = su, sp = sp, un_id = un_id}};
            return ((WayBillsSoap)(this)).get_tin_from_un_idAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_payer_type_from_un_idResponse WayBillsSoap.get_payer_type_from_un_id(get_payer_type_from_un_idRequest request)
        {
            return base.Channel.get_payer_type_from_un_id(request);
        }

        public int get_payer_type_from_un_id(string su, string sp, int un_id)
        {
            get_payer_type_from_un_idRequest inValue = new get_payer_type_from_un_idRequest {Body = new get_payer_type_from_un_idRequestBody {su = su, sp = sp, un_id = un_id}};
            return ((WayBillsSoap)(this)).get_payer_type_from_un_id(inValue).Body.get_payer_type_from_un_idResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_payer_type_from_un_idResponse> WayBillsSoap.get_payer_type_from_un_idAsync(get_payer_type_from_un_idRequest request)
        {
            return base.Channel.get_payer_type_from_un_idAsync(request);
        }

        public Task<get_payer_type_from_un_idResponse> get_payer_type_from_un_idAsync(string su, string sp, int un_id)
        {
            get_payer_type_from_un_idRequest inValue = new get_payer_type_from_un_idRequest {Body = new get_payer_type_from_un_idRequestBody {su = su, sp = sp, un_id = un_id}};
            return ((WayBillsSoap)(this)).get_payer_type_from_un_idAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        is_vat_payerResponse WayBillsSoap.is_vat_payer(is_vat_payerRequest request)
        {
            return base.Channel.is_vat_payer(request);
        }

        public bool is_vat_payer(string su, string sp, int un_id)
        {
            is_vat_payerRequest inValue = new is_vat_payerRequest {Body = new is_vat_payerRequestBody {su = su, sp = sp, un_id = un_id}};
            return ((WayBillsSoap)(this)).is_vat_payer(inValue).Body.is_vat_payerResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<is_vat_payerResponse> WayBillsSoap.is_vat_payerAsync(is_vat_payerRequest request)
        {
            return base.Channel.is_vat_payerAsync(request);
        }

        public Task<is_vat_payerResponse> is_vat_payerAsync(string su, string sp, int un_id)
        {
            is_vat_payerRequest inValue = new is_vat_payerRequest {Body = new is_vat_payerRequestBody {su = su, sp = sp, un_id = un_id}};
            return ((WayBillsSoap)(this)).is_vat_payerAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        is_vat_payer_tinResponse WayBillsSoap.is_vat_payer_tin(is_vat_payer_tinRequest request)
        {
            return base.Channel.is_vat_payer_tin(request);
        }

        public bool is_vat_payer_tin(string su, string sp, string tin)
        {
            is_vat_payer_tinRequest inValue = new is_vat_payer_tinRequest {Body = new is_vat_payer_tinRequestBody {su = su, sp = sp, tin = tin}};
            return ((WayBillsSoap)(this)).is_vat_payer_tin(inValue).Body.is_vat_payer_tinResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<is_vat_payer_tinResponse> WayBillsSoap.is_vat_payer_tinAsync(is_vat_payer_tinRequest request)
        {
            return base.Channel.is_vat_payer_tinAsync(request);
        }

        public Task<is_vat_payer_tinResponse> is_vat_payer_tinAsync(string su, string sp, string tin)
        {
            is_vat_payer_tinRequest inValue = new is_vat_payer_tinRequest {Body = new is_vat_payer_tinRequestBody {su = su, sp = sp, tin = tin}};
            return ((WayBillsSoap)(this)).is_vat_payer_tinAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_adjusted_waybillsResponse WayBillsSoap.get_adjusted_waybills(get_adjusted_waybillsRequest request)
        {
            return base.Channel.get_adjusted_waybills(request);
        }

        public System.Xml.XmlElement get_adjusted_waybills(string su, string sp, int waybill_id)
        {
            get_adjusted_waybillsRequest inValue = new get_adjusted_waybillsRequest {Body = new get_adjusted_waybillsRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).get_adjusted_waybills(inValue).Body.get_adjusted_waybillsResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_adjusted_waybillsResponse> WayBillsSoap.get_adjusted_waybillsAsync(get_adjusted_waybillsRequest request)
        {
            return base.Channel.get_adjusted_waybillsAsync(request);
        }

        public Task<get_adjusted_waybillsResponse> get_adjusted_waybillsAsync(string su, string sp, int waybill_id)
        {
            get_adjusted_waybillsRequest inValue = new get_adjusted_waybillsRequest {Body = new get_adjusted_waybillsRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).get_adjusted_waybillsAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_adjusted_waybillResponse WayBillsSoap.get_adjusted_waybill(get_adjusted_waybillRequest request)
        {
            return base.Channel.get_adjusted_waybill(request);
        }

        public System.Xml.XmlElement get_adjusted_waybill(string su, string sp, int id)
        {
            get_adjusted_waybillRequest inValue = new get_adjusted_waybillRequest {Body = new get_adjusted_waybillRequestBody {su = su, sp = sp, id = id}};
            return ((WayBillsSoap)(this)).get_adjusted_waybill(inValue).Body.get_adjusted_waybillResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_adjusted_waybillResponse> WayBillsSoap.get_adjusted_waybillAsync(get_adjusted_waybillRequest request)
        {
            return base.Channel.get_adjusted_waybillAsync(request);
        }

        public Task<get_adjusted_waybillResponse> get_adjusted_waybillAsync(string su, string sp, int id)
        {
            get_adjusted_waybillRequest inValue = new get_adjusted_waybillRequest {Body = new get_adjusted_waybillRequestBody {su = su, sp = sp, id = id}};
            return ((WayBillsSoap)(this)).get_adjusted_waybillAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_print_pdfResponse WayBillsSoap.get_print_pdf(get_print_pdfRequest request)
        {
            return base.Channel.get_print_pdf(request);
        }

        public byte[] get_print_pdf(string su, string sp, int waybill_id)
        {
            get_print_pdfRequest inValue = new get_print_pdfRequest {Body = new get_print_pdfRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).get_print_pdf(inValue).Body.get_print_pdfResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_print_pdfResponse> WayBillsSoap.get_print_pdfAsync(get_print_pdfRequest request)
        {
            return base.Channel.get_print_pdfAsync(request);
        }

        public Task<get_print_pdfResponse> get_print_pdfAsync(string su, string sp, int waybill_id)
        {
            get_print_pdfRequest inValue = new get_print_pdfRequest {Body = new get_print_pdfRequestBody {su = su, sp = sp, waybill_id = waybill_id}};
            return ((WayBillsSoap)(this)).get_print_pdfAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_waybill_goods_listResponse WayBillsSoap.get_waybill_goods_list(get_waybill_goods_listRequest request)
        {
            return base.Channel.get_waybill_goods_list(request);
        }

        public System.Xml.XmlElement get_waybill_goods_list(string su, string sp, string itypes, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_waybill_goods_listRequest inValue = new get_waybill_goods_listRequest
                                                        {
                                                            Body = new get_waybill_goods_listRequestBody
                                                                       {
                                                                           su = su,
                                                                           sp = sp,
                                                                           itypes = itypes,
                                                                           buyer_tin = buyer_tin,
                                                                           statuses = statuses,
                                                                           car_number = car_number,
                                                                           begin_date_s = begin_date_s,
                                                                           begin_date_e = begin_date_e,
                                                                           create_date_s = create_date_s,
                                                                           create_date_e = create_date_e,
                                                                           driver_tin = driver_tin,
                                                                           delivery_date_s = delivery_date_s,
                                                                           delivery_date_e = delivery_date_e,
                                                                           full_amount = full_amount,
                                                                           waybill_number = waybill_number,
                                                                           close_date_s = close_date_s,
                                                                           close_date_e = close_date_e,
                                                                           s_user_ids = s_user_ids,
                                                                           comment = comment
                                                                       }
                                                        };
            return ((WayBillsSoap)(this)).get_waybill_goods_list(inValue).Body.get_waybill_goods_listResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_waybill_goods_listResponse> WayBillsSoap.get_waybill_goods_listAsync(get_waybill_goods_listRequest request)
        {
            return base.Channel.get_waybill_goods_listAsync(request);
        }

        public Task<get_waybill_goods_listResponse> get_waybill_goods_listAsync(string su, string sp, string itypes, string buyer_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_waybill_goods_listRequest inValue = new get_waybill_goods_listRequest
                                                        {
                                                            Body = new get_waybill_goods_listRequestBody
                                                                       {
                                                                           su = su,
                                                                           sp = sp,
                                                                           itypes = itypes,
                                                                           buyer_tin = buyer_tin,
                                                                           statuses = statuses,
                                                                           car_number = car_number,
                                                                           begin_date_s = begin_date_s,
                                                                           begin_date_e = begin_date_e,
                                                                           create_date_s = create_date_s,
                                                                           create_date_e = create_date_e,
                                                                           driver_tin = driver_tin,
                                                                           delivery_date_s = delivery_date_s,
                                                                           delivery_date_e = delivery_date_e,
                                                                           full_amount = full_amount,
                                                                           waybill_number = waybill_number,
                                                                           close_date_s = close_date_s,
                                                                           close_date_e = close_date_e,
                                                                           s_user_ids = s_user_ids,
                                                                           comment = comment
                                                                       }
                                                        };
            return ((WayBillsSoap)(this)).get_waybill_goods_listAsync(inValue);
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        get_buyer_waybilll_goods_listResponse WayBillsSoap.get_buyer_waybilll_goods_list(get_buyer_waybilll_goods_listRequest request)
        {
            return base.Channel.get_buyer_waybilll_goods_list(request);
        }

        public System.Xml.XmlElement get_buyer_waybilll_goods_list(string su, string sp, string itypes, string seller_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_buyer_waybilll_goods_listRequest inValue = new get_buyer_waybilll_goods_listRequest
                                                               {
                                                                   Body = new get_buyer_waybilll_goods_listRequestBody
                                                                              {
                                                                                  su = su,
                                                                                  sp = sp,
                                                                                  itypes = itypes,
                                                                                  seller_tin = seller_tin,
                                                                                  statuses = statuses,
                                                                                  car_number = car_number,
                                                                                  begin_date_s = begin_date_s,
                                                                                  begin_date_e = begin_date_e,
                                                                                  create_date_s = create_date_s,
                                                                                  create_date_e = create_date_e,
                                                                                  driver_tin = driver_tin,
                                                                                  delivery_date_s = delivery_date_s,
                                                                                  delivery_date_e = delivery_date_e,
                                                                                  full_amount = full_amount,
                                                                                  waybill_number = waybill_number,
                                                                                  close_date_s = close_date_s,
                                                                                  close_date_e = close_date_e,
                                                                                  s_user_ids = s_user_ids,
                                                                                  comment = comment
                                                                              }
                                                               };
            return ((WayBillsSoap)(this)).get_buyer_waybilll_goods_list(inValue).Body.get_buyer_waybilll_goods_listResult;
        }

        /// <inheritdoc/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<get_buyer_waybilll_goods_listResponse> WayBillsSoap.get_buyer_waybilll_goods_listAsync(get_buyer_waybilll_goods_listRequest request)
        {
            return base.Channel.get_buyer_waybilll_goods_listAsync(request);
        }

        public Task<get_buyer_waybilll_goods_listResponse> get_buyer_waybilll_goods_listAsync(string su, string sp, string itypes, string seller_tin, string statuses, string car_number, System.Nullable<System.DateTime> begin_date_s, System.Nullable<System.DateTime> begin_date_e, System.Nullable<System.DateTime> create_date_s, System.Nullable<System.DateTime> create_date_e, string driver_tin, System.Nullable<System.DateTime> delivery_date_s, System.Nullable<System.DateTime> delivery_date_e, System.Nullable<decimal> full_amount, string waybill_number, System.Nullable<System.DateTime> close_date_s, System.Nullable<System.DateTime> close_date_e, string s_user_ids, string comment)
        {
            get_buyer_waybilll_goods_listRequest inValue = new get_buyer_waybilll_goods_listRequest
                                                               {
                                                                   Body = new get_buyer_waybilll_goods_listRequestBody
                                                                              {
                                                                                  su = su,
                                                                                  sp = sp,
                                                                                  itypes = itypes,
                                                                                  seller_tin = seller_tin,
                                                                                  statuses = statuses,
                                                                                  car_number = car_number,
                                                                                  begin_date_s = begin_date_s,
                                                                                  begin_date_e = begin_date_e,
                                                                                  create_date_s = create_date_s,
                                                                                  create_date_e = create_date_e,
                                                                                  driver_tin = driver_tin,
                                                                                  delivery_date_s = delivery_date_s,
                                                                                  delivery_date_e = delivery_date_e,
                                                                                  full_amount = full_amount,
                                                                                  waybill_number = waybill_number,
                                                                                  close_date_s = close_date_s,
                                                                                  close_date_e = close_date_e,
                                                                                  s_user_ids = s_user_ids,
                                                                                  comment = comment
                                                                              }
                                                               };
            return ((WayBillsSoap)(this)).get_buyer_waybilll_goods_listAsync(inValue);
        }

        /// <summary>
        /// Возвращает задачу, которая представляет собой асинхронную операцию открытия связи с сервером.
        /// </summary>
        /// <returns>
        /// Задача, которая представляет асинхронную операцию открытия связи.
        /// </returns>
        public virtual Task OpenAsync()
        {
            return Task.Factory.FromAsync(((ICommunicationObject)(this)).BeginOpen(null, null), new Action<IAsyncResult>(((ICommunicationObject)(this)).EndOpen));
        }

        /// <summary>
        /// Возвращает задачу, которая представляет собой асинхронную операцию закрытия связи с сервером.
        /// </summary>
        /// <returns>
        /// Задача, которая представляет асинхронную операцию закрытия связи.
        /// </returns>
        public virtual Task CloseAsync()
        {
            return Task.Factory.FromAsync(((ICommunicationObject)(this)).BeginClose(null, null), new Action<IAsyncResult>(((ICommunicationObject)(this)).EndClose));
        }

        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.WayBillsSoap))
            {
                BasicHttpBinding result = new BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = BasicHttpSecurityMode.Transport;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.WayBillsSoap12))
            {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpsTransportBindingElement httpsBindingElement = new System.ServiceModel.Channels.HttpsTransportBindingElement();
                httpsBindingElement.AllowCookies = true;
                httpsBindingElement.MaxBufferSize = int.MaxValue;
                httpsBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpsBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        private static EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.WayBillsSoap))
            {
                return new EndpointAddress("https://services.rs.ge/WayBillService/WayBillService.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.WayBillsSoap12))
            {
                return new EndpointAddress("https://services.rs.ge/WayBillService/WayBillService.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        public enum EndpointConfiguration
        {
            
            WayBillsSoap,
            
            WayBillsSoap12,
        }
    }
}
