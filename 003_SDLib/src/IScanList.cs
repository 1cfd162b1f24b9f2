using System.Collections.Generic;

namespace SDLib
{
    /**
	 * Indexes a list of nearby discoverable devices retrieved from a ProductManager.BeginScanForWirelessDevices.
	 * 
	 * @see ProductManager::BeginScanForWirelessDevices
	 * @see ProductManager::EndScanForWirelessDevices
	 */
    public interface IScanList : ISDObject, System.Collections.IEnumerable
    {
        /// <summary>
        /// Number of devices found by the scan.
        /// </summary>
        int Count { get; }
    }
}
