/*
 * Declares a product type: its library and product ids, description, number of memories and
 * manufacturer data area length. It states whether a firmware update is available and which
 * versions that update carries. It checks compatibility and runs updates on a device through an
 * adaptor, and CreateProduct yields an IProduct for it.
 */
using System;

namespace SDLib
{
    public interface IProductDefinition : ISDObject
    {
        int LibraryId { get; }
        int ProductId { get; }
        string Description { get; }
        int NumberOfMemories { get; }
        int ManufacturerDataAreaLength { get; }
        bool HasUpdate { get; }
        string UpdateFirmwareId { get; }
        string UpdateFirmwareVersion { get; }
        string UpdateRadioApplicationVersion { get; }

        DeviceCompatibility GetDeviceCompatibility(ICommunicationAdaptor adaptor);
        string UpdateDevice(ICommunicationAdaptor adaptor);
        IAsyncResult BeginUpdateDevice(ICommunicationAdaptor adaptor);
        string EndUpdateDevice(IAsyncResult async);
        IProduct CreateProduct();
        string UpdateMFiInfoOnDevice(string path, int index, ICommunicationAdaptor adaptor);
        IAsyncResult BeginUpdateMFiInfoOnDevice(string path, int index, ICommunicationAdaptor adaptor);
    }
}
