/*
 * Loads a native library from an embedded resource into memory, creates a handle through its
 * exported create function, and then passes requests and replies through that handle. The
 * constructor runs Init, which reads the resource, maps it with MemoryModule, calls voxctrl_create
 * to get m_handle, and then runs voxctrl_init through InitLibrary. Call sends a function type and
 * payload and returns the native result and outgoing bytes in a CallEntity. The two Rsp overloads
 * pass received bytes back in and check that the decoded function type is the expected one. Every
 * method shares m_MemoryModule and m_handle, so FreeLibrary belongs after all other calls.
 */
using GalnoZo.Entity;
using GalnoZo.MemoryModules;
using System;
using System.IO;
using System.Reflection;

namespace GalnoZo.Com
{
    public class ComputeDockingManager
    {
        /// <summary>
        /// Set on the first read of Instance and returned on every later read; it is public, so
        /// other code can also read or replace it directly.
        /// </summary>
        public static ComputeDockingManager instance;
        /// <summary>
        /// Handle from voxctrl_create; every other export takes it, and voxctrl_release receives it
        /// by reference so the native side can change it.
        /// </summary>
        private IntPtr m_handle = IntPtr.Zero;

        /// <summary>
        /// 创建算法通信接口
        /// </summary>
        private delegate IntPtr voxctrl_create();

        /// <summary>
        /// 初始化算法通信接口
        /// </summary>
        private delegate int voxctrl_init(IntPtr handler);

        /// <summary>
        /// 释放算法通信接口
        /// </summary>
        private delegate int voxctrl_release(ref IntPtr handler);

        /// <summary>
        /// 通信接口
        /// </summary>
        private delegate V_CALL_RET_T voxctrl_call(IntPtr handler, int func_type, byte[] func_data, ref byte result_data, ref byte bytesend_data, ref int send_bytes);

        /// <summary>
        /// 通信接口
        /// </summary>
        private delegate V_RSP_RET_T voxctrl_rsp(IntPtr handler, byte[] recv_data, int recv_bytes, ref int func_type, ref byte func_data);

        /// <summary>
        /// In-memory copy of the library; it stays null until Init maps it, and each method looks
        /// up its export through it on every use.
        /// </summary>
        private MemoryModule m_MemoryModule = null;

        public ComputeDockingManager()
        {
            // If Init throws, the constructor throws too, so Instance never assigns the field and
            // the next read of Instance tries again.
            Init();
        }

        /// <summary>
        /// 创算法通信管理对象
        /// </summary>
        public static ComputeDockingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ComputeDockingManager();
                }
                return ComputeDockingManager.instance;
            }
        }

        /// <summary>
        /// 初始化通讯对象
        /// </summary>
        public void Init()
        {
            try
            {
                GC.Collect();

                // The resource name "GalnoZo.ComputeDll." plus this file name must match the
                // embedded resource, or Init throws.
                string strDllName = "shokzhear.fit.dll";
                voxctrl_create m_voxctrl_create;

                using (Stream resFilestream = Assembly.GetExecutingAssembly()
                                                      .GetManifestResourceStream("GalnoZo.ComputeDll." + strDllName)
                                                     )
                {
                    if (resFilestream == null)
                    {
                        throw new Exception("DLL resource not found.");
                    }
                    // The whole resource is read into one array sized from the stream length, and
                    // that array is then mapped by MemoryModule.Create.
                    byte[] bytes = new byte[(int)resFilestream.Length];
                    resFilestream.Read(bytes, 0, bytes.Length);

                    // Load the DLL into memory
                    m_MemoryModule = MemoryModule.Create(bytes);

                    // Handle memory
                    bytes = null;
                }

                // Get function delegates
                m_voxctrl_create = m_MemoryModule.GetProcDelegate<voxctrl_create>("voxctrl_create");
                // The handle is stored before InitLibrary runs, because voxctrl_init receives
                // m_handle.
                m_handle = m_voxctrl_create();
                InitLibrary();
            }
            catch (Exception ex)
            {
                // Free memory if an exception occurs
                if (m_MemoryModule != null)
                {
                    // Any failure after mapping frees the module, then rethrows a new Exception
                    // that carries only the original message.
                    m_MemoryModule.FreeLibrary();
                }
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// 初始化dll
        /// </summary>
        public void InitLibrary()
        {
            // Does nothing if no library is mapped; lookup or init errors are swallowed, and the
            // int returned by voxctrl_init is not checked.
            if (m_MemoryModule != null)
            {
                try
                {
                    voxctrl_init m_voxctrl_init = m_MemoryModule.GetProcDelegate<voxctrl_init>("voxctrl_init");
                    m_voxctrl_init(m_handle);
                }
                catch { }
            }
        }

        /// <summary>
        /// 释放申请的所有资源
        /// </summary>
        public void FreeLibrary()
        {
            if (m_MemoryModule != null)
            {
                try
                {
                    voxctrl_release m_voxctrl_release = m_MemoryModule.GetProcDelegate<voxctrl_release>("voxctrl_release");
                    // Release runs before the module is freed, because the release export lives
                    // inside that module.
                    m_voxctrl_release(ref m_handle);
                }
                catch { }

                // Free the DLL resources
                m_MemoryModule.FreeLibrary();
            }
        }

        /// <summary>
        /// 调用接口
        /// func_type: 功能类型
        /// func_data: 功能数据
        /// </summary>
        public CallEntity Call(int func_type, byte[] func_data)
        {
            CallEntity callEntity = null;
            byte[] byte_result_data = null;
            byte[] byte_bytesend_data = null;
            try
            {
                voxctrl_call m_voxctrl_call = m_MemoryModule.GetProcDelegate<voxctrl_call>("voxctrl_call");
                // The native call writes into fixed buffers of 32 KB for results and 4096 bytes
                // for outgoing data; passing element 0 by ref gives it the start of each array.
                byte_result_data = new byte[32 * 1024];
                byte_bytesend_data = new byte[4096];

                int send_bytes = 0;
                if (func_data == null)
                {
                    // When no payload is given, a zeroed 32 KB buffer is sent instead.
                    func_data = new byte[32 * 1024];
                }
                V_CALL_RET_T result = m_voxctrl_call(m_handle, func_type, func_data, ref byte_result_data[0], ref
                    byte_bytesend_data[0], ref send_bytes);
                if (result == V_CALL_RET_T.V_CALL_RET_SUCCEED)
                {
                    byte[] bytesend_data = null;
                    // Only the first send_bytes bytes are copied, so send_bytes 10 gives a 10-byte
                    // array and zero leaves bytesend_data null; result_data stays the full 32 KB
                    // buffer.
                    if (send_bytes > 0)
                    {
                        bytesend_data = new byte[send_bytes];
                        for (int i = 0; i < send_bytes; i++)
                        {
                            bytesend_data[i] = byte_bytesend_data[i];
                        }
                    }

                    callEntity = new CallEntity();
                    callEntity.result_data = byte_result_data;
                    callEntity.bytesend_data = bytesend_data;
                    callEntity.send_bytes = send_bytes;
                }
                else
                {
                    // Any code other than success becomes an exception whose message is the enum
                    // value's name.
                    throw new Exception(result.ToString());
                }
                return callEntity;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // Clearing these locals does not affect the returned CallEntity, which still holds
                // the result array.
                byte_result_data = null;
                byte_bytesend_data = null;
            }

        }

        /// <summary>
        /// 接收算法处理后返回的数据
        ///  func_type:功能类型
        /// </summary>
        public T Rsp<T>(byte[] recv_data, int func_type)
        {
            byte[] byte_function_result = null;
            try
            {
                voxctrl_rsp m_voxctrl_rsp = m_MemoryModule.GetProcDelegate<voxctrl_rsp>("voxctrl_rsp");
                byte_function_result = new byte[32 * 1024];
                int obj_func_type = 0;
                // recv_data must not be null, since its Length is read for the byte count.
                V_RSP_RET_T result = m_voxctrl_rsp(m_handle, recv_data, recv_data.Length, ref obj_func_type,
                    ref byte_function_result[0]);
                if (result != V_RSP_RET_T.V_RSP_RET_SUCCEED)
                {
                    throw new Exception(result.ToString());
                }

                // For example, calling Rsp with func_type 3 while the reply decodes as type 5
                // throws, even though the native call succeeded.
                if (obj_func_type != func_type)
                {
                    throw new Exception("Returned type does not match the invoked type.");
                }

                // The whole 32 KB buffer is converted to T by Tool.BytesToStruct, whatever the
                // length of the reply.
                var obj = Convert.ChangeType(Tool.BytesToStruct(byte_function_result, typeof(T)), typeof(T));
                return (T)obj;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                byte_function_result = null;
            }

        }

        /// <summary>
        /// Same steps as Rsp&lt;T&gt;, but it returns the raw 32 KB buffer with no conversion.
        /// </summary>
        public byte[] Rsp(byte[] recv_data, int func_type)
        {
            byte[] byte_function_result = null;
            try
            {
                voxctrl_rsp m_voxctrl_rsp = m_MemoryModule.GetProcDelegate<voxctrl_rsp>("voxctrl_rsp");
                byte_function_result = new byte[32 * 1024];
                int obj_func_type = 0;
                V_RSP_RET_T result = m_voxctrl_rsp(m_handle, recv_data, recv_data.Length, ref obj_func_type,
                    ref byte_function_result[0]);
                if (result != V_RSP_RET_T.V_RSP_RET_SUCCEED)
                {
                    throw new Exception(result.ToString());
                }

                if (obj_func_type != func_type)
                {
                    throw new Exception("Returned type does not match the invoked type.");
                }

                return byte_function_result;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                byte_function_result = null;
            }
        }
    }
}
