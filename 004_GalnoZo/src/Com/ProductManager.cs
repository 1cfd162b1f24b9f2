using GalnoZo.Entity;
using System;
using System.Collections.Generic;

namespace GalnoZo.Com
{
    /// <summary>
    /// The old service's device path: the product's library through 003's interfaces, the
    /// devices through ConnectionManager.
    /// </summary>
    public class ProductManager
    {
        private static ProductManager instance = null;

        private const string Pending = "The old service's device path is not there yet (issue 5).";

        public static ProductManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProductManager();
                }
                return instance;
            }
        }

        public void Initialize(ProductEntity objProductEntity, string libraryFile, int communicationPort, string interfaceOptions, string programmer)
        {
            throw new NotImplementedException(Pending);
        }

        public List<string> GetCommunicationInterface()
        {
            throw new NotImplementedException(Pending);
        }

        public bool Connect(int communicationPort, string programmer)
        {
            throw new NotImplementedException(Pending);
        }

        public void Close(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }

        public FittingCalculationListEntity FittingCalculation(Personalize_Info info, int memoryId)
        {
            throw new NotImplementedException(Pending);
        }

        public void WriteParam(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }

        public void WriteParamAll()
        {
            throw new NotImplementedException(Pending);
        }

        public void FastDownLoad(int communicationPort, int memory)
        {
            throw new NotImplementedException(Pending);
        }

        public int GetDownloadSchedule()
        {
            throw new NotImplementedException(Pending);
        }

        public void ReadDeviceData(int communicationPort, string customerID)
        {
            throw new NotImplementedException(Pending);
        }

        public bool ValidationDeviceData(int communicationPort, ref string message)
        {
            throw new NotImplementedException(Pending);
        }

        public void StartTestListening()
        {
            throw new NotImplementedException(Pending);
        }

        public void OnPlay(int communicationPort, int frequency, int amplitude)
        {
            throw new NotImplementedException(Pending);
        }

        public void EndTestListening()
        {
            throw new NotImplementedException(Pending);
        }

        public void InitFeedback(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }

        public string StartFeedback(int communicationPort, string customerID)
        {
            throw new NotImplementedException(Pending);
        }

        public void EndFeedback(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }
    }
}
