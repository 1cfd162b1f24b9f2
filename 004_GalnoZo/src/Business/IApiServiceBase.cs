/*
 * Declares the web operations both derived service contracts inherit, so any change here changes
 * both. The operations cover customer, listening and personalize records, product lookup, file
 * import and export, device connection and parameter transfer, test listening, feedback and
 * downloads. No operation sets a UriTemplate, so each route is its method name, and renaming a
 * method moves its route.
 */
using GalnoZo.Entity;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GalnoZo.Business
{
    /// <summary>
    /// The operations both services offer alike. Every operation answers JSON. An operation with a
    /// parameter takes it as a bare JSON body by POST; one without is a GET.
    /// </summary>
    [ServiceContract]
    public interface IApiServiceBase
    {
        /// <summary>
        /// GET operations take no parameters; clients call them by path alone and read back a
        /// ResultEntity as JSON.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetVersion();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetLegalNotice();

        /// <summary>
        /// With a bare body style, the request body is the Customer_Info object itself, not an
        /// object wrapping it under the parameter name. Add and Update take the same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity AddCustomer_Info(Customer_Info info);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity UpdateCustomer_Info(Customer_Info info);

        /// <summary>
        /// Listening_Info and Personalize_Info have only update operations here, and
        /// Personalize_Info is also the body for GetPersonalize_Info.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity UpdateListening_Info(Listening_Info info);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity UpdatePersonalize_Info(Personalize_Info info);

        /// <summary>
        /// These take a JSON array as the whole body, so several Customer_Info records travel in
        /// one request.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity DeleteCustomer_Info(List<Customer_Info> infoList);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity CopyCustomer_Info(List<Customer_Info> infoList);

        /// <summary>
        /// GetCustomer_Info and GetCustomer_InfoCount take the same SelectParm body, as do
        /// GetListening_Info and GetProduct.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetCustomer_Info(SelectParm objSelectParm);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetCustomer_InfoCount(SelectParm objSelectParm);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetListening_Info(SelectParm objSelectParm);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetPersonalize_Info(Personalize_Info objPersonalize_Info);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetProduct(SelectParm objSelectParm);

        /// <summary>
        /// Import, ImportOld, Export, ExportAll and ValidationIntegrity all post a FileEntity body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity Import(FileEntity objFileEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ImportOld(FileEntity objFileEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity Export(FileEntity objFileEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ExportAll(FileEntity objFileEntity);

        /// <summary>
        /// GetProductList is a GET with no filter, unlike GetProduct, which posts a SelectParm.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetProductList();

        /// <summary>
        /// GetPicture answers with JSON through ResultEntity, whereas GetImage in
        /// IApiServiceDelegate returns a raw Stream.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetPicture(ReturnProductEntity objReturnProductEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ScanData(ScanEntiey objScanEntiey);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetCommunicationInterfaceList();

        /// <summary>
        /// Connect, WriteParm, ValidationDeviceData, ReadDeviceData and InitProductData all post a
        /// ConnectEntity.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity Connect(ConnectEntity objConnectEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity WriteParm(ConnectEntity objConnectEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ValidationDeviceData(ConnectEntity objConnectEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ReadDeviceData(ConnectEntity objConnectEntity);

        /// <summary>
        /// StartTestListening and EndTestListening are parameterless GETs, while OnPlay posts a
        /// CommonEntity.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity StartTestListening();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity OnPlay(CommonEntity objCommonEntity);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity EndTestListening();

        /// <summary>
        /// The feedback and FastDownLoad operations post a CommonEntity, while GetDownloadSchedule
        /// is a GET.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity InitFeedback(CommonEntity objCommonEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity StartFeedback(CommonEntity objCommonEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity EndFeedback(CommonEntity objCommonEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity FastDownLoad(CommonEntity objCommonEntity);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetDownloadSchedule();

        /// <summary>
        /// CloseService returns void, so despite the JSON response format it sends no result body.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void CloseService();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ValidationIntegrity(FileEntity objFileEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity InitProductData(ConnectEntity objConnectEntity);
    }
}
