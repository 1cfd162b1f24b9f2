// Stand-in for the in-memory loader of the fitting library (GalnoZo.MemoryModules.MemoryModule)
// and for the fitting library itself. It is not the vendor's code: Create ignores the bytes, and
// GetProcDelegate hands out the library's voxctrl_* functions, written here in C#. The library
// takes and gives JSON text, calculates fittings, and encodes the earbuds' commands and decodes
// their answers (EarbudCommand).
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalnoZo.MemoryModules
{
    public class MemoryModule
    {
        public static MemoryModule Create(byte[] data)
        {
            // Nothing is loaded or checked here, so any bytes, even an empty array, give a working
            // module. A real in-memory loader maps the given library image and fails on an image
            // it cannot load.
            Console.WriteLine("Fitting library: loaded");
            return new MemoryModule();
        }

        /// <summary>
        /// The library function of that name as a delegate of the caller's type; its int result
        /// becomes the delegate's result type.
        /// </summary>
        public T GetProcDelegate<T>(string name) where T : class
        {
            // Names are looked up among the private C# methods of FittingLibrary by reflection
            // rather than among the exports of a loaded library.
            MethodInfo function = typeof(FittingLibrary).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
            if (function == null)
            {
                throw new EntryPointNotFoundException(name);
            }
            MethodInfo invoke = typeof(T).GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Call(function, parameters);
            if (invoke.ReturnType != function.ReturnType)
            {
                call = Expression.Convert(call, invoke.ReturnType);
            }
            return Expression.Lambda<T>(call, parameters).Compile();
        }

        public void FreeLibrary()
        {
            // This only prints and unloads nothing, unlike a real in-memory loader, whose
            // FreeLibrary releases the mapped module.
            Console.WriteLine("Fitting library: unloaded");
        }
    }

    /// <summary>
    /// The fitting library. Its results: 0 succeeded, 1 failed, 2 a wrong parameter.
    /// </summary>
    internal static unsafe class FittingLibrary
    {
        private class Instance
        {
            public int[] Frequency = { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };
        }

        private static IntPtr voxctrl_create()
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(new Instance()));
        }

        private static int voxctrl_init(IntPtr handler)
        {
            return handler == IntPtr.Zero ? 2 : 0;
        }

        private static int voxctrl_release(ref IntPtr handler)
        {
            GCHandle.FromIntPtr(handler).Free();
            handler = IntPtr.Zero;
            return 0;
        }

        private static void Put(string text, byte* target, int size)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
            if (bytes.Length > size)
            {
                throw new ArgumentException("Answer too long");
            }
            Marshal.Copy(bytes, 0, new IntPtr(target), bytes.Length);
        }

        private static int voxctrl_call(IntPtr handler, int func_type, byte[] func_data, ref byte result_data, ref byte bytesend_data, ref int send_bytes)
        {
            Instance instance = (Instance)GCHandle.FromIntPtr(handler).Target;
            int end = Array.IndexOf(func_data, (byte)0);
            JObject request = JObject.Parse(Encoding.UTF8.GetString(func_data, 0, end < 0 ? func_data.Length : end));
            string result = "{}";
            byte[] send = null;
            switch (func_type)
            {
                case EarbudCommand.PluginProduct:
                    instance.Frequency = request["Frequency"].ToObject<int[]>();
                    break;
                case EarbudCommand.FittingCalculation:
                    result = Calculation(instance, request);
                    break;
                case EarbudCommand.WriteParam:
                case EarbudCommand.FastDownload:
                    JObject command = new JObject { { "ear", request["ear"] }, { "memory", request["memory"] }, { "device", Device(request) } };
                    send = EarbudCommand.Command(func_type, command.ToString(Formatting.None));
                    break;
                case EarbudCommand.ReadParam:
                case EarbudCommand.ToneStart:
                case EarbudCommand.TonePlay:
                case EarbudCommand.ToneStop:
                case EarbudCommand.FeedbackInit:
                case EarbudCommand.FeedbackStart:
                case EarbudCommand.FeedbackEnd:
                case EarbudCommand.Statistics:
                case EarbudCommand.TrialPeriod:
                case EarbudCommand.VolumeControl:
                case EarbudCommand.Mute:
                    send = EarbudCommand.Command(func_type, request.ToString(Formatting.None));
                    break;
                default:
                    return 2;
            }
            if (send != null && send.Length > 4096)
            {
                return 1;
            }
            fixed (byte* target = &result_data)
            {
                Put(result, target, 32 * 1024);
            }
            send_bytes = send == null ? 0 : send.Length;
            fixed (byte* target = &bytesend_data)
            {
                if (send != null)
                {
                    Marshal.Copy(send, 0, new IntPtr(target), send.Length);
                }
            }
            return 0;
        }

        private static int voxctrl_rsp(IntPtr handler, byte[] recv_data, int recv_bytes, ref int func_type, ref byte func_data)
        {
            int function;
            byte status;
            string json;
            if (!EarbudCommand.TryRead(recv_data, recv_bytes, out function, out status, out json))
            {
                return 1;
            }
            func_type = function;
            fixed (byte* target = &func_data)
            {
                Put(json, target, 32 * 1024);
            }
            return status == 0 ? 0 : 1;
        }

        private static int[] Ints(JToken token, int count)
        {
            JArray array = token as JArray;
            return Enumerable.Range(0, count).Select(i => array != null && i < array.Count && array[i].Type == JTokenType.Integer ? (int)array[i] : 0).ToArray();
        }

        /// <summary>
        /// The gains of one ear and memory: half the loss for medium input, a fifth of the loss
        /// more for soft and less for loud input, maximum output 95 dB plus a third of the loss;
        /// then the fine tuning and the memory's volume.
        /// </summary>
        private static JObject Gains(JObject request, string ear, int memory)
        {
            int[] loss = Ints(request.SelectToken("audiogram.HearingData.HearingAir_" + ear), 8);
            JToken global = request.SelectToken("fitting.FittingGlobal") ?? new JObject();
            JArray modes = request.SelectToken("fitting.FittingMode") as JArray;
            int volume = modes != null && memory < modes.Count ? (int?)modes[memory]["Volume_" + ear] ?? 0 : 0;
            Func<string, int, int[]> tuned = (name, extra) => Ints(global[name + "_" + ear], 8).Select((t, band) => t + extra).ToArray();
            int[] mid = loss.Select(l => l / 2).ToArray();
            return new JObject
            {
                { "Low", new JArray(tuned("GLow", volume).Select((t, band) => t + mid[band] + loss[band] / 5)) },
                { "Mid", new JArray(tuned("GMid", volume).Select((t, band) => t + mid[band])) },
                { "High", new JArray(tuned("GHigh", volume).Select((t, band) => Math.Max(0, t + mid[band] - loss[band] / 5))) },
                { "Mpo", new JArray(tuned("MPO", 0).Select((t, band) => t + 95 + loss[band] / 3)) }
            };
        }

        /// <summary>
        /// What the earbuds keep for an ear and memory: the fine tuning, the settings and the gains.
        /// </summary>
        private static JObject Device(JObject request)
        {
            string ear = (string)request["ear"];
            int memory = (int)request["memory"];
            JToken global = request.SelectToken("fitting.FittingGlobal") ?? new JObject();
            JArray modes = request.SelectToken("fitting.FittingMode") as JArray;
            JObject device = new JObject();
            foreach (string name in new[] { "GLow", "GMid", "GHigh", "MPO" })
            {
                device[name] = new JArray(Ints(global[name + "_" + ear], 8));
            }
            foreach (string name in new[] { "SceneAI", "SpecialFlag" })
            {
                device[name] = (int?)global[name + "_" + ear] ?? 0;
            }
            foreach (string name in new[] { "Volume_Control", "Sound_Volume", "Usage_Statistics" })
            {
                device[name] = (int?)global[name] ?? 0;
            }
            JObject mode = new JObject();
            JToken fields = modes != null && memory < modes.Count ? modes[memory] : new JObject();
            foreach (JProperty field in fields.Children<JProperty>().Where(f => f.Name.EndsWith("_" + ear)))
            {
                mode[field.Name.Substring(0, field.Name.Length - 2)] = field.Value;
            }
            device["Mode"] = mode;
            device["Gain"] = Gains(request, ear, memory);
            return device;
        }

        private static string Calculation(Instance instance, JObject request)
        {
            int memory = (int)request["memory"];
            JObject result = new JObject { { "MemoryId", memory }, { "Frequency", new JArray(instance.Frequency) } };
            foreach (string ear in new[] { "L", "R" })
            {
                JObject gains = Gains(request, ear, memory);
                result["GLow_" + ear] = gains["Low"];
                result["GMid_" + ear] = gains["Mid"];
                result["GHigh_" + ear] = gains["High"];
                result["MPO_" + ear] = gains["Mpo"];
                result["Response_" + ear] = new JArray(gains["Mid"].Select(g => (double)g));
            }
            return result.ToString(Formatting.None);
        }
    }
}
