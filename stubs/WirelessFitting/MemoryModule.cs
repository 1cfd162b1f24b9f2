// Stand-in for the in-memory loader of the fitting library (GalnoZo.MemoryModules.MemoryModule).
// It is not the vendor's code. Issue 6 gives it the fitting library's voxctrl_* functions; until
// then only what the service needs to build is declared.
using System;

namespace GalnoZo.MemoryModules
{
    public class MemoryModule
    {
        public static MemoryModule Create(byte[] data)
        {
            throw new NotImplementedException("The fitting library stand-in comes with the new device path (issue 6).");
        }

        public T GetProcDelegate<T>(string name) where T : class
        {
            throw new NotImplementedException("The fitting library stand-in comes with the new device path (issue 6).");
        }

        public void FreeLibrary()
        {
        }
    }
}
