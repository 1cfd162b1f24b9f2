/*
 * Extends the shared contract with operations whose request types differ from the same-named ones
 * in IApiServiceNewDelegate, plus a raw image download.
 */
using GalnoZo.Entity;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GalnoZo.Business
{
    /// <summary>
    /// The old service: devices through the device library (003). GetImage is a GET with the icon
    /// in the query.
    /// </summary>
    [ServiceContract]
    public interface IApiServiceDelegate : IApiServiceBase
    {
        /// <summary>
        /// The UriTemplate binds ProductIcon from the query string, and the Stream result is sent
        /// as raw bytes rather than JSON.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "GetImage?ProductIcon={ProductIcon}")]
        Stream GetImage(string ProductIcon);

        /// <summary>
        /// Takes a ProductEntity body, while the other contract's GetProductInfo takes a
        /// ConnectEntity.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetProductInfo(ProductEntity inProductEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity LoadProduct(ReturnProductEntity objReturnProductEntity);

        /// <summary>
        /// Close posts a CommonEntity here and a ConnectEntity in the other contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity Close(CommonEntity objCommonEntity);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity WriteParamAll();
    }
}
