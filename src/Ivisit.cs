/*
 * Declares the visit service's contract, shaped like Iretailerapp: each operation is a JSON POST
 * whose wrapped body carries one string member, requestData, and whose bare reply is one JSON
 * string. Program.Open hosts it at visit.svc with SynoLia.visit as the implementing class, so each
 * operation's address is visit.svc/ followed by its method name.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace SynoLia {
    /// <summary>
    /// The contract's name defaults to Ivisit, the type Program.Open registers. The address
    /// Program.Open gives it, visit.svc, is what decides where clients call, not this name.
    /// </summary>
    [ServiceContract]
    public interface Ivisit {

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Visit_Detail_POB_Photos_Save(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Visit_Detail_Product_Showcase_Save(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Visit_Detail_Product_Wishlist_Save(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Visit_Detail_Product_Wishlist_Get_By_BusinessPartnerId(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Visit_Detail_Product_Wishlist_Delete(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Visit_Detail_Meeting_With_Save(string requestData);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Master_Stockist_Of_BM_By_Parent(string requestData);

        /// <summary>
        /// The digits are part of the address, with the name as it stands: POST
        /// .../visit.svc/Get_10_Days_TourVisit_Statistics.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string Get_10_Days_TourVisit_Statistics(string requestData);

    }

}
