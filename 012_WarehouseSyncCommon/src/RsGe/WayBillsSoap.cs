namespace Warehouse.Sync.Common.RsGe {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Warehouse.Sync.Common.RsGe.WayBillsSoap")]
    public interface WayBillsSoap {
        
        // CODEGEN: Generating message contract since the wrapper name (what_is_my_ip) of message 
        // what_is_my_ipRequest does not match the default value (what_is_my_ip_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/what_is_my_ip", ReplyAction="*")]
        what_is_my_ipResponse what_is_my_ip(what_is_my_ipRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/what_is_my_ip", ReplyAction="*")]
        System.Threading.Tasks.Task<what_is_my_ipResponse> what_is_my_ipAsync(what_is_my_ipRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_server_time) of message 
        // get_server_timeRequest does not match the default value (get_server_time_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_server_time", ReplyAction="*")]
        get_server_timeResponse get_server_time(get_server_timeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_server_time", ReplyAction="*")]
        System.Threading.Tasks.Task<get_server_timeResponse> get_server_timeAsync(get_server_timeRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (create_service_user) of message 
        // create_service_userRequest does not match the default value (create_service_user_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/create_service_user", ReplyAction="*")]
        create_service_userResponse create_service_user(create_service_userRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/create_service_user", ReplyAction="*")]
        System.Threading.Tasks.Task<create_service_userResponse> create_service_userAsync(create_service_userRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (update_service_user) of message 
        // update_service_userRequest does not match the default value (update_service_user_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/update_service_user", ReplyAction="*")]
        update_service_userResponse update_service_user(update_service_userRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/update_service_user", ReplyAction="*")]
        System.Threading.Tasks.Task<update_service_userResponse> update_service_userAsync(update_service_userRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_service_users) of message 
        // get_service_usersRequest does not match the default value (get_service_users_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_service_users", ReplyAction="*")]
        get_service_usersResponse get_service_users(get_service_usersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_service_users", ReplyAction="*")]
        System.Threading.Tasks.Task<get_service_usersResponse> get_service_usersAsync(get_service_usersRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (chek_service_user) of message 
        // chek_service_userRequest does not match the default value (chek_service_user_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/chek_service_user", ReplyAction="*")]
        chek_service_userResponse chek_service_user(chek_service_userRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/chek_service_user", ReplyAction="*")]
        System.Threading.Tasks.Task<chek_service_userResponse> chek_service_userAsync(chek_service_userRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_akciz_codes) of message 
        // get_akciz_codesRequest does not match the default value (get_akciz_codes_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_akciz_codes", ReplyAction="*")]
        get_akciz_codesResponse get_akciz_codes(get_akciz_codesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_akciz_codes", ReplyAction="*")]
        System.Threading.Tasks.Task<get_akciz_codesResponse> get_akciz_codesAsync(get_akciz_codesRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybill_types) of message 
        // get_waybill_typesRequest does not match the default value (get_waybill_types_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_types", ReplyAction="*")]
        get_waybill_typesResponse get_waybill_types(get_waybill_typesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_types", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybill_typesResponse> get_waybill_typesAsync(get_waybill_typesRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybill_units) of message 
        // get_waybill_unitsRequest does not match the default value (get_waybill_units_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_units", ReplyAction="*")]
        get_waybill_unitsResponse get_waybill_units(get_waybill_unitsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_units", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybill_unitsResponse> get_waybill_unitsAsync(get_waybill_unitsRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_trans_types) of message 
        // get_trans_typesRequest does not match the default value (get_trans_types_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_trans_types", ReplyAction="*")]
        get_trans_typesResponse get_trans_types(get_trans_typesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_trans_types", ReplyAction="*")]
        System.Threading.Tasks.Task<get_trans_typesResponse> get_trans_typesAsync(get_trans_typesRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_wood_types) of message 
        // get_wood_typesRequest does not match the default value (get_wood_types_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_wood_types", ReplyAction="*")]
        get_wood_typesResponse get_wood_types(get_wood_typesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_wood_types", ReplyAction="*")]
        System.Threading.Tasks.Task<get_wood_typesResponse> get_wood_typesAsync(get_wood_typesRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (save_waybill) of message 
        // save_waybillRequest does not match the default value (save_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_waybill", ReplyAction="*")]
        save_waybillResponse save_waybill(save_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<save_waybillResponse> save_waybillAsync(save_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybill) of message 
        // get_waybillRequest does not match the default value (get_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill", ReplyAction="*")]
        get_waybillResponse get_waybill(get_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybillResponse> get_waybillAsync(get_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybill_by_number) of message 
        // get_waybill_by_numberRequest does not match the default value (get_waybill_by_number_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_by_number", ReplyAction="*")]
        get_waybill_by_numberResponse get_waybill_by_number(get_waybill_by_numberRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_by_number", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybill_by_numberResponse> get_waybill_by_numberAsync(get_waybill_by_numberRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybills) of message 
        // get_waybillsRequest does not match the default value (get_waybills_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybills", ReplyAction="*")]
        get_waybillsResponse get_waybills(get_waybillsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybills", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybillsResponse> get_waybillsAsync(get_waybillsRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_buyer_waybills) of message 
        // get_buyer_waybillsRequest does not match the default value (get_buyer_waybills_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_buyer_waybills", ReplyAction="*")]
        get_buyer_waybillsResponse get_buyer_waybills(get_buyer_waybillsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_buyer_waybills", ReplyAction="*")]
        System.Threading.Tasks.Task<get_buyer_waybillsResponse> get_buyer_waybillsAsync(get_buyer_waybillsRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybills_ex) of message 
        // get_waybills_exRequest does not match the default value (get_waybills_ex_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybills_ex", ReplyAction="*")]
        get_waybills_exResponse get_waybills_ex(get_waybills_exRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybills_ex", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybills_exResponse> get_waybills_exAsync(get_waybills_exRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_buyer_waybills_ex) of message 
        // get_buyer_waybills_exRequest does not match the default value (get_buyer_waybills_ex_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_buyer_waybills_ex", ReplyAction="*")]
        get_buyer_waybills_exResponse get_buyer_waybills_ex(get_buyer_waybills_exRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_buyer_waybills_ex", ReplyAction="*")]
        System.Threading.Tasks.Task<get_buyer_waybills_exResponse> get_buyer_waybills_exAsync(get_buyer_waybills_exRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_transporter_waybills) of message 
        // get_transporter_waybillsRequest does not match the default value (get_transporter_waybills_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_transporter_waybills", ReplyAction="*")]
        get_transporter_waybillsResponse get_transporter_waybills(get_transporter_waybillsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_transporter_waybills", ReplyAction="*")]
        System.Threading.Tasks.Task<get_transporter_waybillsResponse> get_transporter_waybillsAsync(get_transporter_waybillsRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (send_waybill) of message 
        // send_waybillRequest does not match the default value (send_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/send_waybill", ReplyAction="*")]
        send_waybillResponse send_waybill(send_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/send_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<send_waybillResponse> send_waybillAsync(send_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (send_waybil_vd) of message 
        // send_waybil_vdRequest does not match the default value (send_waybil_vd_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/send_waybil_vd", ReplyAction="*")]
        send_waybil_vdResponse send_waybil_vd(send_waybil_vdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/send_waybil_vd", ReplyAction="*")]
        System.Threading.Tasks.Task<send_waybil_vdResponse> send_waybil_vdAsync(send_waybil_vdRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (close_waybill) of message 
        // close_waybillRequest does not match the default value (close_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/close_waybill", ReplyAction="*")]
        close_waybillResponse close_waybill(close_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/close_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<close_waybillResponse> close_waybillAsync(close_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (close_waybill_vd) of message 
        // close_waybill_vdRequest does not match the default value (close_waybill_vd_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/close_waybill_vd", ReplyAction="*")]
        close_waybill_vdResponse close_waybill_vd(close_waybill_vdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/close_waybill_vd", ReplyAction="*")]
        System.Threading.Tasks.Task<close_waybill_vdResponse> close_waybill_vdAsync(close_waybill_vdRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (ref_waybill) of message 
        // ref_waybillRequest does not match the default value (ref_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ref_waybill", ReplyAction="*")]
        ref_waybillResponse ref_waybill(ref_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ref_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<ref_waybillResponse> ref_waybillAsync(ref_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (ref_waybill_vd) of message 
        // ref_waybill_vdRequest does not match the default value (ref_waybill_vd_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ref_waybill_vd", ReplyAction="*")]
        ref_waybill_vdResponse ref_waybill_vd(ref_waybill_vdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ref_waybill_vd", ReplyAction="*")]
        System.Threading.Tasks.Task<ref_waybill_vdResponse> ref_waybill_vdAsync(ref_waybill_vdRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (del_waybill) of message 
        // del_waybillRequest does not match the default value (del_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/del_waybill", ReplyAction="*")]
        del_waybillResponse del_waybill(del_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/del_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<del_waybillResponse> del_waybillAsync(del_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (confirm_waybill) of message 
        // confirm_waybillRequest does not match the default value (confirm_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/confirm_waybill", ReplyAction="*")]
        confirm_waybillResponse confirm_waybill(confirm_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/confirm_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<confirm_waybillResponse> confirm_waybillAsync(confirm_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (reject_waybill) of message 
        // reject_waybillRequest does not match the default value (reject_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/reject_waybill", ReplyAction="*")]
        reject_waybillResponse reject_waybill(reject_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/reject_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<reject_waybillResponse> reject_waybillAsync(reject_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (save_waybill_transporter) of message 
        // save_waybill_transporterRequest does not match the default value (save_waybill_transporter_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_waybill_transporter", ReplyAction="*")]
        save_waybill_transporterResponse save_waybill_transporter(save_waybill_transporterRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_waybill_transporter", ReplyAction="*")]
        System.Threading.Tasks.Task<save_waybill_transporterResponse> save_waybill_transporterAsync(save_waybill_transporterRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (send_waybill_transporter) of message 
        // send_waybill_transporterRequest does not match the default value (send_waybill_transporter_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/send_waybill_transporter", ReplyAction="*")]
        send_waybill_transporterResponse send_waybill_transporter(send_waybill_transporterRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/send_waybill_transporter", ReplyAction="*")]
        System.Threading.Tasks.Task<send_waybill_transporterResponse> send_waybill_transporterAsync(send_waybill_transporterRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (close_waybill_transporter) of message 
        // close_waybill_transporterRequest does not match the default value (close_waybill_transporter_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/close_waybill_transporter", ReplyAction="*")]
        close_waybill_transporterResponse close_waybill_transporter(close_waybill_transporterRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/close_waybill_transporter", ReplyAction="*")]
        System.Threading.Tasks.Task<close_waybill_transporterResponse> close_waybill_transporterAsync(close_waybill_transporterRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (save_invoice) of message 
        // save_invoiceRequest does not match the default value (save_invoice_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_invoice", ReplyAction="*")]
        save_invoiceResponse save_invoice(save_invoiceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_invoice", ReplyAction="*")]
        System.Threading.Tasks.Task<save_invoiceResponse> save_invoiceAsync(save_invoiceRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (save_waybill_tamplate) of message 
        // save_waybill_tamplateRequest does not match the default value (save_waybill_tamplate_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_waybill_tamplate", ReplyAction="*")]
        save_waybill_tamplateResponse save_waybill_tamplate(save_waybill_tamplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_waybill_tamplate", ReplyAction="*")]
        System.Threading.Tasks.Task<save_waybill_tamplateResponse> save_waybill_tamplateAsync(save_waybill_tamplateRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybill_tamplates) of message 
        // get_waybill_tamplatesRequest does not match the default value (get_waybill_tamplates_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_tamplates", ReplyAction="*")]
        get_waybill_tamplatesResponse get_waybill_tamplates(get_waybill_tamplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_tamplates", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybill_tamplatesResponse> get_waybill_tamplatesAsync(get_waybill_tamplatesRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_c_waybill) of message 
        // get_c_waybillRequest does not match the default value (get_c_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_c_waybill", ReplyAction="*")]
        get_c_waybillResponse get_c_waybill(get_c_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_c_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<get_c_waybillResponse> get_c_waybillAsync(get_c_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybill_tamplate) of message 
        // get_waybill_tamplateRequest does not match the default value (get_waybill_tamplate_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_tamplate", ReplyAction="*")]
        get_waybill_tamplateResponse get_waybill_tamplate(get_waybill_tamplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_tamplate", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybill_tamplateResponse> get_waybill_tamplateAsync(get_waybill_tamplateRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (delete_waybill_tamplate) of message 
        // delete_waybill_tamplateRequest does not match the default value (delete_waybill_tamplate_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/delete_waybill_tamplate", ReplyAction="*")]
        delete_waybill_tamplateResponse delete_waybill_tamplate(delete_waybill_tamplateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/delete_waybill_tamplate", ReplyAction="*")]
        System.Threading.Tasks.Task<delete_waybill_tamplateResponse> delete_waybill_tamplateAsync(delete_waybill_tamplateRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (save_bar_code) of message 
        // save_bar_codeRequest does not match the default value (save_bar_code_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_bar_code", ReplyAction="*")]
        save_bar_codeResponse save_bar_code(save_bar_codeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_bar_code", ReplyAction="*")]
        System.Threading.Tasks.Task<save_bar_codeResponse> save_bar_codeAsync(save_bar_codeRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (delete_bar_code) of message 
        // delete_bar_codeRequest does not match the default value (delete_bar_code_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/delete_bar_code", ReplyAction="*")]
        delete_bar_codeResponse delete_bar_code(delete_bar_codeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/delete_bar_code", ReplyAction="*")]
        System.Threading.Tasks.Task<delete_bar_codeResponse> delete_bar_codeAsync(delete_bar_codeRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_bar_codes) of message 
        // get_bar_codesRequest does not match the default value (get_bar_codes_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_bar_codes", ReplyAction="*")]
        get_bar_codesResponse get_bar_codes(get_bar_codesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_bar_codes", ReplyAction="*")]
        System.Threading.Tasks.Task<get_bar_codesResponse> get_bar_codesAsync(get_bar_codesRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (save_car_numbers) of message 
        // save_car_numbersRequest does not match the default value (save_car_numbers_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_car_numbers", ReplyAction="*")]
        save_car_numbersResponse save_car_numbers(save_car_numbersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/save_car_numbers", ReplyAction="*")]
        System.Threading.Tasks.Task<save_car_numbersResponse> save_car_numbersAsync(save_car_numbersRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (delete_car_numbers) of message 
        // delete_car_numbersRequest does not match the default value (delete_car_numbers_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/delete_car_numbers", ReplyAction="*")]
        delete_car_numbersResponse delete_car_numbers(delete_car_numbersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/delete_car_numbers", ReplyAction="*")]
        System.Threading.Tasks.Task<delete_car_numbersResponse> delete_car_numbersAsync(delete_car_numbersRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_car_numbers) of message 
        // get_car_numbersRequest does not match the default value (get_car_numbers_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_car_numbers", ReplyAction="*")]
        get_car_numbersResponse get_car_numbers(get_car_numbersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_car_numbers", ReplyAction="*")]
        System.Threading.Tasks.Task<get_car_numbersResponse> get_car_numbersAsync(get_car_numbersRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_name_from_tin) of message 
        // get_name_from_tinRequest does not match the default value (get_name_from_tin_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_name_from_tin", ReplyAction="*")]
        get_name_from_tinResponse get_name_from_tin(get_name_from_tinRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_name_from_tin", ReplyAction="*")]
        System.Threading.Tasks.Task<get_name_from_tinResponse> get_name_from_tinAsync(get_name_from_tinRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_error_codes) of message 
        // get_error_codesRequest does not match the default value (get_error_codes_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_error_codes", ReplyAction="*")]
        get_error_codesResponse get_error_codes(get_error_codesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_error_codes", ReplyAction="*")]
        System.Threading.Tasks.Task<get_error_codesResponse> get_error_codesAsync(get_error_codesRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_tin_from_un_id) of message 
        // get_tin_from_un_idRequest does not match the default value (get_tin_from_un_id_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_tin_from_un_id", ReplyAction="*")]
        get_tin_from_un_idResponse get_tin_from_un_id(get_tin_from_un_idRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_tin_from_un_id", ReplyAction="*")]
        System.Threading.Tasks.Task<get_tin_from_un_idResponse> get_tin_from_un_idAsync(get_tin_from_un_idRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_payer_type_from_un_id) of message 
        // get_payer_type_from_un_idRequest does not match the default value (get_payer_type_from_un_id_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_payer_type_from_un_id", ReplyAction="*")]
        get_payer_type_from_un_idResponse get_payer_type_from_un_id(get_payer_type_from_un_idRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_payer_type_from_un_id", ReplyAction="*")]
        System.Threading.Tasks.Task<get_payer_type_from_un_idResponse> get_payer_type_from_un_idAsync(get_payer_type_from_un_idRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (is_vat_payer) of message 
        // is_vat_payerRequest does not match the default value (is_vat_payer_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/is_vat_payer", ReplyAction="*")]
        is_vat_payerResponse is_vat_payer(is_vat_payerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/is_vat_payer", ReplyAction="*")]
        System.Threading.Tasks.Task<is_vat_payerResponse> is_vat_payerAsync(is_vat_payerRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (is_vat_payer_tin) of message 
        // is_vat_payer_tinRequest does not match the default value (is_vat_payer_tin_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/is_vat_payer_tin", ReplyAction="*")]
        is_vat_payer_tinResponse is_vat_payer_tin(is_vat_payer_tinRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/is_vat_payer_tin", ReplyAction="*")]
        System.Threading.Tasks.Task<is_vat_payer_tinResponse> is_vat_payer_tinAsync(is_vat_payer_tinRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_adjusted_waybills) of message 
        // get_adjusted_waybillsRequest does not match the default value (get_adjusted_waybills_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_adjusted_waybills", ReplyAction="*")]
        get_adjusted_waybillsResponse get_adjusted_waybills(get_adjusted_waybillsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_adjusted_waybills", ReplyAction="*")]
        System.Threading.Tasks.Task<get_adjusted_waybillsResponse> get_adjusted_waybillsAsync(get_adjusted_waybillsRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_adjusted_waybill) of message 
        // get_adjusted_waybillRequest does not match the default value (get_adjusted_waybill_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_adjusted_waybill", ReplyAction="*")]
        get_adjusted_waybillResponse get_adjusted_waybill(get_adjusted_waybillRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_adjusted_waybill", ReplyAction="*")]
        System.Threading.Tasks.Task<get_adjusted_waybillResponse> get_adjusted_waybillAsync(get_adjusted_waybillRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_print_pdf) of message 
        // get_print_pdfRequest does not match the default value (get_print_pdf_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_print_pdf", ReplyAction="*")]
        get_print_pdfResponse get_print_pdf(get_print_pdfRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_print_pdf", ReplyAction="*")]
        System.Threading.Tasks.Task<get_print_pdfResponse> get_print_pdfAsync(get_print_pdfRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_waybill_goods_list) of message 
        // get_waybill_goods_listRequest does not match the default value (get_waybill_goods_list_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_goods_list", ReplyAction="*")]
        get_waybill_goods_listResponse get_waybill_goods_list(get_waybill_goods_listRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_waybill_goods_list", ReplyAction="*")]
        System.Threading.Tasks.Task<get_waybill_goods_listResponse> get_waybill_goods_listAsync(get_waybill_goods_listRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (get_buyer_waybilll_goods_list) of message 
        // get_buyer_waybilll_goods_listRequest does not match the default value (get_buyer_waybilll_goods_list_)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_buyer_waybilll_goods_list", ReplyAction="*")]
        get_buyer_waybilll_goods_listResponse get_buyer_waybilll_goods_list(get_buyer_waybilll_goods_listRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/get_buyer_waybilll_goods_list", ReplyAction="*")]
        System.Threading.Tasks.Task<get_buyer_waybilll_goods_listResponse> get_buyer_waybilll_goods_listAsync(get_buyer_waybilll_goods_listRequest request);
    }
}
