/*
 * Extends the shared contract with scanning, connection status, USB removal notice, statistics
 * board, trial period, volume, mute and Bluetooth list operations, most of them parameterless GETs
 * routed by method name.
 */
using GalnoZo.Entity;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GalnoZo.Business
{
    /// <summary>
    /// The new service: earbuds through the Bluetooth dongle.
    /// </summary>
    [ServiceContract]
    public interface IApiServiceNewDelegate : IApiServiceBase
    {
        /// <summary>
        /// GetProductInfo and LoadProduct take a ConnectEntity here, while IApiServiceDelegate
        /// declares them with ProductEntity and ReturnProductEntity. A client must therefore send
        /// the body type of the contract its endpoint exposes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetProductInfo(ConnectEntity objConnectEntity);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity LoadProduct(ConnectEntity objConnectEntity);

        /// <summary>
        /// StartScan, GetBluetoothList, EndScan and ReScan are parameterless GETs, so no request
        /// carries a device or scan option.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity StartScan();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetBluetoothList();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity EndScan();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ReScan();

        /// <summary>
        /// Close posts a ConnectEntity, as does ColseAndClearBluetoothList.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity Close(ConnectEntity objConnectEntity);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetConnectStatus();

        /// <summary>
        /// GetUsbRemoveNotice and GetConnectStatus take no input; each call only reads back a
        /// ResultEntity.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetUsbRemoveNotice();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity OpenStatisticsBoard();

        /// <summary>
        /// Among the statistics board operations, only ReadStatisticsBoard takes a body, a
        /// CommonEntity; Open, Close and Clear are GETs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ReadStatisticsBoard(CommonEntity objCommonEntity);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity CloseStatisticsBoard();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ClearStatisticsBoard();

        /// <summary>
        /// ApplyTrialPeriod posts a TrialPeriodEntity, while ReadTrialPeriod and ClearTrialPeriod
        /// take no input.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ApplyTrialPeriod(TrialPeriodEntity objTrialPeriodEntity);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ReadTrialPeriod();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ClearTrialPeriod();

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity GetFeedbackInfo(CommonEntity objCommonEntity);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity OpenHearingAidVolume();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity CloseHearingAidVolume();

        /// <summary>
        /// The mute operations select both sides, right or left by route rather than by a body
        /// field.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity DeviceMute_ALL();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity DeviceMute_R();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity DeviceMute_L();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity DeviceUnMute_ALL();

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ClearBluetoothList();

        /// <summary>
        /// The route is the method name spelled as declared, ColseAndClearBluetoothList, so clients
        /// must use that exact spelling.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ResultEntity ColseAndClearBluetoothList(ConnectEntity objConnectEntity);
    }
}
