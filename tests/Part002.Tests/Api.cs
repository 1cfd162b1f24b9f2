/*
 * Base for the library tests: its constructor fetches the shared manager, and its helpers scan,
 * create and connect adaptors while recording each one they make. State changes from every
 * connected adaptor go into one static States list through a single static callback, so a test's
 * list also holds transitions that its own Clear calls do not remove. Dispose deletes the recorded
 * adaptors before the manager, then restores a fresh programmer and the plugged state for the next
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Nibelung.CPD;
using NoahLink;

namespace Part002.Tests
{
    /// <summary>
    /// Calls the library as a caller does. Each test class gets the shared manager in its
    /// constructor, so the library's resolver has loaded the driver before a test body is compiled.
    /// </summary>
    public abstract unsafe class Api : IDisposable
    {
        public const string Left = "D0:5F:64:00:00:01";
        public const string Right = "D0:5F:64:00:00:02";
        public const string Service = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        public const string UserData = "6e400005-b5a3-f393-e0a9-e50e24dcca9e";

        /// <summary>
        /// Read from the assembly metadata entry named DriverPath. If that entry is absent, First
        /// throws and the type cannot initialise.
        /// </summary>
        public static readonly string DriverPath = typeof(Api).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "DriverPath").Value;

        public static readonly List<BleCommunicationAdaptorState> States = new List<BleCommunicationAdaptorState>();
        /// <summary>
        /// Held in a static field so the delegate stays reachable while native code keeps the
        /// function pointer made from it.
        /// </summary>
        static readonly BleStateChangedCallback Callback = (context, state) => States.Add(state);
        static BleCommunicationAdaptorDelegate callbacks = new BleCommunicationAdaptorDelegate { stateChanged = Marshal.GetFunctionPointerForDelegate(Callback) };

        protected void* manager;
        readonly List<IntPtr> adaptors = new List<IntPtr>();

        protected Api()
        {
            manager = GetManager();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void* GetManager()
        {
            return BleNoahLinkCi.BleNoahLinkManager_GetSharedInstance(Text(DriverPath));
        }

        public static sbyte* Text(string s)
        {
            // Converts to ANSI text in unmanaged memory and passes the pointer on.
            return (sbyte*)Marshal.StringToHGlobalAnsi(s);
        }

        public static string Output(Action action)
        {
            var output = new StringWriter();
            TextWriter saved = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a failing assert inside action still puts the console
                // back.
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        public void* Scanned(string address)
        {
            // Starting and then stopping a scan fills the list of found devices that Create looks
            // addresses up in.
            BleNoahLinkCi.BleNoahLinkManager_StartScan(manager);
            BleNoahLinkCi.BleNoahLinkManager_StopScan(manager);
            BleError error;
            // Create gives null for an address the scan did not find; error is not checked here.
            void* adaptor = BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Create(Text(address), Text(DriverPath), &error);
            adaptors.Add(new IntPtr(adaptor));
            return adaptor;
        }

        public void* Connected(string address)
        {
            void* adaptor = Scanned(address);
            // The static struct is pinned only for the registration call.
            fixed (BleCommunicationAdaptorDelegate* d = &callbacks)
            {
                BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_RegisterDelegate(adaptor, d);
            }
            // Cleared after registering and before Connect, so States holds only the transitions
            // from this connect onward.
            States.Clear();
            BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Connect(adaptor);
            return adaptor;
        }

        public static byte[] Bytes(byte* data, uint n)
        {
            byte[] bytes = new byte[n];
            Marshal.Copy(new IntPtr(data), bytes, 0, (int)n);
            return bytes;
        }

        public void Deleted(void* adaptor)
        {
            BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Delete(adaptor);
            // Removed from the list so that Dispose does not delete the same adaptor a second
            // time.
            adaptors.Remove(new IntPtr(adaptor));
        }

        public void Dispose()
        {
            foreach (IntPtr adaptor in adaptors)
            {
                BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Delete(adaptor.ToPointer());
            }
            // A new programmer is put in place so that no state set by one test reaches the next
            // one.
            Simulation.Programmer = new SimulatedProgrammer();
            // GetManager returns the existing instance, or makes a new one if a test already
            // deleted it, and that instance is then deleted.
            BleNoahLinkCi.BleNoahLinkManager_DeleteSharedInstance(GetManager());
            // Set back last, after the manager is gone, so the next constructor finds a
            // programmer.
            Simulation.Plugged = true;
        }
    }
}
