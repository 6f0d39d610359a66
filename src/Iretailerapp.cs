/*
 * Declares the retailer app's JSON-over-HTTP contract. Every operation is a POST that takes one
 * string, requestData, and answers one string. Program.Open hosts the contract with a
 * WebServiceHost at retailerapp.svc and binds it to SynoLia.retailerapp, which must implement each
 * method declared here. No operation sets a UriTemplate, so each one is reached at the service
 * address plus '/' and its method name. The shape of every request and reply comes entirely from
 * the shared WebInvoke settings.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace SynoLia {
    /// <summary>
    /// With no Name or Namespace set, WCF names the contract after the interface, Iretailerapp.
    /// That is the contract type Program.Open passes to AddServiceEndpoint, so renaming the
    /// interface means changing it there too.
    /// </summary>
    [ServiceContract]
    public interface Iretailerapp {

        /// <summary>
        /// WrappedRequest means the body is a JSON object with a member named after the parameter.
        /// Because that parameter is a string, its value is JSON text rather than an object, for
        /// example {"requestData":"{\"a\":1}"}. The reply is not wrapped, so the returned string is
        /// written as a bare JSON string literal, quoted and escaped. A client that receives JSON
        /// text inside it must parse it a second time.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Validate_BusinessPartner_Login(string requestData);

        /// <summary>
        /// Only methods that carry OperationContract are exposed. A method added to this interface
        /// without it is still part of the C# interface but gets no HTTP endpoint.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Create_BusinessPartner_Password_For_FirstTime(string requestData);

        /// <summary>
        /// The method name is both the operation name and the last URL segment, exactly as written:
        /// POST .../retailerapp.svc/ValidateLogin_Check_BusinessPartner_FirstTime_Login. Renaming a
        /// method here therefore moves its address for every client.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string ValidateLogin_Check_BusinessPartner_FirstTime_Login(string requestData);

        /// <summary>
        /// Method = "POST" restricts matching to that verb, so a GET to the same address does not
        /// reach the operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_Category(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_SubCategory_By_categoryId(string requestData);

        /// <summary>
        /// Under WrappedRequest, the parameter name requestData is part of the wire format.
        /// Renaming it changes the JSON member every client must send, even though C# callers would
        /// not notice.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_Brand(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string ProductDetailGetByBrand(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string getProductDivision(string requestData);

        /// <summary>
        /// Operation names must be unique within the contract. A second overload of any of these
        /// methods would need a distinct Name in its OperationContract before the host could open.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_ProductDetail_By_categoty_subcategory_and_brand_Id(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Stockist_Get(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Scheme_Get_Details_By_Value(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Order_Placed_Via_APP(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Scheme_Get_Details_By_Value_Probability(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Scheme_List(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Order_Get_Via_APP(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Order_Product_Get_Via_APP(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_CustomerType(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Get_By_BusinessPartnerId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_State(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_City_By_StateId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Master_CityArea_By_CityId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_UpdateProfile_Via_App(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Product_Category_SubCategory_Brand_Filter(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string ForgotPassword_By_Retailer_Send_Email(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string BP_Scheme_Product_Details_Via_App(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Product_Wishlist_Save(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Product_Wishlist_Get_By_BusinessPartnerId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Product_Wishlist_Delete(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Dashboard_Statistics(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Dashboard_Banner(string requestData);

        /// <summary>
        /// WCF does not care about the order of these declarations. Clients reach each operation by
        /// its name in the URL, not by its position here.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Get_BP_Statictics(string requestData);

    }

}
