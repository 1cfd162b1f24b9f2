/*
 * Sends tagged data frames through the Transfer interface and collects the replies. The first send
 * calls Init, which starts a background thread running GetData. That thread loops on
 * Transfer.RecvData and updates Bluetooth link state and scan lists on ProductManagerNew and on
 * this class. It feeds multi-frame replies to GetBigDataResult and stores the remaining frames as
 * rows of a DataTable, which GetResult polls by tag pair and empties of the rows it returns.
 * SendBigData splits a payload into frames that each start with an 8-byte header. GetBigData and
 * GetBigDataNotReturn wrap that in an opening and a closing exchange with the device address, and
 * wait for GetBigDataResult to reassemble the reply in a shared buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalnoZo.Com
{
    public class TransferManager
    {
        /// <summary>
        /// Backing field for Instance, created on first read.
        /// </summary>
        public static TransferManager instance = null;
        /// <summary>
        /// Filled by the receive thread from scan results. _lstBluetoothAddress holds the same
        /// addresses, so a device that is heard again is not added twice.
        /// </summary>
        public List<Entity.ReturnBluetoothEntity> _lstReturnBluetoothEntity = new List<Entity.ReturnBluetoothEntity>();
        public List<string> _lstBluetoothAddress = new List<string>();

        /// <summary>
        /// Set once Init has succeeded; SendData and SendBigData call Init while it is false.
        /// </summary>
        public bool _isSend = false;
        /// <summary>
        /// Ensures that repeated Init calls start at most one GetData thread.
        /// </summary>
        private bool _isInitRecvData = false;
        /// <summary>
        /// Queue of received frames shared by the receive thread and GetResult; both lock on the
        /// table object itself.
        /// </summary>
        private System.Data.DataTable dtRecv;
        /// <summary>
        /// Next rowId to assign; only the receive thread increments it.
        /// </summary>
        private int rowIndex = 0;

        private const int FIT_FRAME_LEN = 8;                             // fit帧长8
        /// <summary>
        /// 448 data bytes plus the 8-byte header make the 456-byte frame buffer used in
        /// SendBigData.
        /// </summary>
        private const int MAX_VALID_LEN = 448;                          // 数据的最大有效长度
        private byte[] recvBigData;                                     // 收取的最大包
        private bool isReceiveFinish;                                   // 收取标志
        private int current_packet_index;                               // 当前接收的包数
        private int received_data_offset;                               // 当前收取包的总长度
        private int recvBigData_len;                                    // 接收到最大包的实际有效的长度
        /// <summary>
        /// Size of both the per-read receive buffer and the reassembly buffer recvBigData, so a
        /// reassembled reply has room for 4096 bytes.
        /// </summary>
        private const int FIT_PARA_MAX_LEN = 4096;
        private string errMessage = string.Empty;
        /// <summary>
        /// Serializes GetBigData and GetBigDataNotReturn, since both use the same reassembly
        /// fields.
        /// </summary>
        private object objLock = new object();
        public TransferManager()
        {
            // The rowId, tag1, tag2 and size columns are added without a type, so they hold
            // strings; only value stores byte arrays.
            dtRecv = new System.Data.DataTable();
            dtRecv.Columns.Add("rowId");
            dtRecv.Columns.Add("tag1");
            dtRecv.Columns.Add("tag2");
            dtRecv.Columns.Add("value", typeof(byte[]));
            dtRecv.Columns.Add("size");
        }
        public static TransferManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TransferManager();
                }
                return instance;
            }
        }



        /// <summary>
        /// Runs forever on the background thread started by Init. Each received frame is routed by
        /// its tag pair: big-data frames, link state and scan results are handled here, and other
        /// tag 18 frames are dropped. Everything else is queued for GetResult.
        /// </summary>
        private void GetData()
        {
            int recvtag1 = 0;
            int recvtag2 = 0;
            int recvNumBytes = 0;

            GC.Collect();
            while (true)
            {
                byte[] recvBuf = null;
                byte[] arrValues = null;
                try
                {
                    recvBuf = new byte[FIT_PARA_MAX_LEN];
                    Transfer.RecvData(-1, -1, ref recvtag1, ref recvtag2, ref recvBuf[0], ref recvNumBytes);
                    // A reported length larger than the 4096-byte buffer is treated as a bad read,
                    // and the frame is skipped.
                    if (recvNumBytes > recvBuf.Length)
                    {
                        continue;
                    }
                    // 长数据包
                    if (recvtag1 == 1 && recvtag2 == 0x802E)
                    {
                        GetBigDataResult(recvBuf, recvNumBytes);
                        continue;
                    }

                    if (recvtag1 == 18 && recvtag2 == 1)//蓝牙断开位置
                    {
                        if (recvBuf.Length >= 8)
                        {
                            if (!string.IsNullOrEmpty(ProductManagerNew.Instance._IpAddress))
                            {
                                string strAddress = string.Empty;
                                // The first six bytes form the address as 12 upper-case hex
                                // digits; for example, bytes 0A 1B 2C 3D 4E 5F give
                                // "0A1B2C3D4E5F". Only a frame for the address in
                                // ProductManagerNew._IpAddress changes the stored link state.
                                for (int i = 0; i < 6; i++)
                                {
                                    strAddress += recvBuf[i].ToString("X2");
                                }
                                if (strAddress == ProductManagerNew.Instance._IpAddress)
                                {
                                    // State byte 0 marks the link as down and also clears
                                    // _IsCreateSPP. Any other value only marks it as connected.
                                    if (recvBuf[6].ToString("X2") == "00")
                                    {
                                        ProductManagerNew.Instance._IsConnected = false;
                                        ProductManagerNew.Instance._IsCreateSPP = false;
                                    }
                                    else
                                    {
                                        ProductManagerNew.Instance._IsConnected = true;
                                    }
                                }
                            }
                        }
                        continue;
                    }
                    //蓝牙扫描设备
                    if (recvtag1 == 0x12 && recvtag2 == 0x0003)
                    {
                        // Scan results are kept only while a product model is selected, that is,
                        // while _ProductModel is above 0.
                        if (ProductManagerNew.Instance._ProductModel > 0)
                        {
                            // 【00-01-02-03-04-05】6字节 +【名字长度 】 +【昵称】设备名称长度
                            Entity.ReturnBluetoothEntity entity = new Entity.ReturnBluetoothEntity();
                            for (int i = 0; i < 6; i++)
                            {
                                entity.Address += recvBuf[i].ToString("X2");
                            }
                            // An address that is already listed is skipped before its name is
                            // parsed.
                            if (_lstBluetoothAddress.Contains(entity.Address))
                            {
                                continue;
                            }
                            // Byte 6 gives the name length and the name starts at byte 7; for
                            // example, a length of 5 copies bytes 7 to 11.
                            int bluetoothNameCount = recvBuf[6];
                            byte[] arrayName = new byte[bluetoothNameCount];
                            for (int i = 0; i < bluetoothNameCount; i++)
                            {
                                arrayName[i] = recvBuf[7 + i];
                            }
                            entity.Name = Tool.BytesToString(arrayName);
                            // A device is kept only if its lower-cased name equals the name mapped
                            // to the selected model in BasicConstant.dicModelBluetooth. It is then
                            // flagged Is_Both_Ears and its address is recorded. Devices whose
                            // names do not match are not recorded, so they are parsed again on
                            // every scan frame.
                            if (BasicConstant.dicModelBluetooth.ContainsKey(ProductManagerNew.Instance._ProductModel))
                            {
                                if (BasicConstant.dicModelBluetooth[ProductManagerNew.Instance._ProductModel].Equals(entity.Name.ToLower()))
                                {
                                    entity.Is_Both_Ears = true;
                                    _lstBluetoothAddress.Add(entity.Address);
                                    _lstReturnBluetoothEntity.Add(entity);
                                }
                            }
                        }
                        continue;
                    }


                    if (recvtag1 == 18)//其他不关心的数据
                    {
                        continue;
                    }
                    //加入list
                    arrValues = new byte[recvNumBytes];
                    for (int i = 0; i < recvNumBytes; i++)
                    {
                        arrValues[i] = recvBuf[i];
                    }
                    lock (dtRecv)
                    {
                        System.Data.DataRow dr = dtRecv.NewRow();
                        // rowId always increases, which lets GetResult return the newest replies
                        // first.
                        dr[0] = rowIndex++;
                        dr[1] = recvtag1;
                        dr[2] = recvtag2;
                        dr[3] = arrValues;
                        dr[4] = recvNumBytes;
                        dtRecv.Rows.Add(dr);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on with the next read, so one bad frame
                    // does not stop the receive thread.
                    Loger.instance.Value.Info(ex.Message);
                }
                finally
                {
                    recvBuf = null;
                    arrValues = null;
                }
            }
        }
        /// <summary>
        /// 按照tag1 tag2查询接收的数据
        /// </summary>
        /// <param name="RecvTag1"></param>
        /// <param name="RecvTag2"></param>
        /// <param name="get_count"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public List<Entity.DongelRecvEntity> GetResult(int RecvTag1, int RecvTag2, int get_count = 7, int count = 0)
        {
            System.Data.DataRow[] drs = null;
            List<Entity.DongelRecvEntity> lst = new List<Entity.DongelRecvEntity>();
            try
            {
                // Polls through recursion, sleeping 300 ms before each look. With the default
                // get_count of 7, count runs from 0 to 7, giving eight looks over about 2.4 s; the
                // ninth call returns null, not an empty list. Callers normally leave count at 0.
                if (count > get_count) return null;
                System.Threading.Thread.Sleep(300);
                // The receive thread adds rows under the same lock, so the table is locked while
                // it is copied or rows are removed; the query then runs on the copy.
                lock (dtRecv) drs = dtRecv.Copy().Select("tag1=" + RecvTag1 + " and tag2=" + RecvTag2, "rowId desc");
                if (drs == null || drs.Length == 0)
                {
                    // No match yet: try again with count raised by one.
                    return GetResult(RecvTag1, RecvTag2, get_count, count + 1);
                }
                if (drs != null && drs.Length > 0)
                {
                    // Rows come newest first, sorted by descending rowId, and every matching row
                    // is returned, not just one. Each returned row is removed from the live table
                    // so the same reply is not handed out twice.
                    foreach (System.Data.DataRow dr in drs)
                    {
                        Entity.DongelRecvEntity recv = new Entity.DongelRecvEntity();
                        recv.byterecv_data = (byte[])dr["value"];
                        recv.recv_bytes = Tool.ToInt(dr["size"]);
                        lst.Add(recv);
                        // drs holds rows of the copy, which cannot be removed from dtRecv
                        // directly, so the live row is found by comparing rowId text.
                        lock (dtRecv) for (int i = 0; i < dtRecv.Rows.Count; i++)
                        {
                            if (dtRecv.Rows[i]["rowId"].ToString() == dr["rowId"].ToString())
                            {
                                dtRecv.Rows.Remove(dtRecv.Rows[i]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with only the message, so the caller does not receive the original
                // exception type or stack trace.
                throw new Exception(ex.Message);
            }

            return lst;
        }


        /// <summary>
        /// Transfer.Init must return 1; any other value throws the dongle error. The receive thread
        /// starts only on the first successful call. _isSend is set last, so a failed Init is tried
        /// again on the next send.
        /// </summary>
        private void Init()
        {
            try
            {
                int ret = Transfer.Init();
                if (ret != 1)
                {
                    throw new Exception("Fail to initialize the interface. Please check if the Bluetooth dongle(adapter) is connected.");
                }
                if (!_isInitRecvData)
                {
                    new System.Threading.Thread(() => { GetData(); }) { IsBackground = true }.Start();
                    _isInitRecvData = true;
                }
                _isSend = true;
            }
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Returns an empty string on success and error text otherwise; exceptions, including Init
        /// failures, come back as text rather than being thrown. Without def_value it sends size
        /// zero bytes. A Transfer.SendData result of 0 or less counts as failure. With an empty
        /// array, or size 0 and no def_value, def_value[0] throws and the caller receives that
        /// message.
        /// </summary>
        public string SendData(int tag1, int tag2, int size, byte[] def_value = null, int type = 0)
        {
            string errorMessage = string.Empty;
            try
            {
                if (!_isSend)
                {
                    Init();
                }
                if (def_value == null)
                {
                    def_value = new byte[size];
                }
                int ret = Transfer.SendData(tag1, tag2, ref def_value[0], size, type);
                if (ret <= 0)
                {
                    errorMessage = "Fail to send data.";
                }
                def_value = null;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                if (def_value != null)
                    def_value = null;
            }
            return errorMessage;
        }

        /// <summary>
        /// 大包发送数据
        /// </summary>
        /// <param name="len">数据长度</param>
        /// <param name="def_value">发送数据</param>
        /// <param name="IpAddress">耳机地址</param>
        /// <returns></returns>
        public string SendBigData(int len, byte[] def_value, string IpAddress)
        {
            string errorMessage = string.Empty;
            byte[] value = null;
            int packet_size = 1;
            try
            {
                if (!_isSend)
                {
                    Init();
                }
                int offset = 0;
                // Every frame carries the same marker and data type, and GetBigDataResult checks
                // those two values on replies.
                var fit_para_header = new fit_para_header_t() { magic_data = 0x5A5A, data_type = 0 };
                if (len > 0)
                {
                    // Ceiling division into 448-byte packets: for example, len 1000 gives 1000 /
                    // 448 = 2 with remainder 104, so 3 packets of 448, 448 and 104 bytes.
                    packet_size = len % MAX_VALID_LEN > 0 ? (len / MAX_VALID_LEN) + 1 : (len / MAX_VALID_LEN);
                    fit_para_header.sum_pack = Tool.ToByte(packet_size);
                }
                else
                {
                    // An empty payload still goes out as one header-only frame whose len is 0.
                    fit_para_header.sum_pack = Tool.ToByte(1);
                }


                // index_pack counts from 1 to sum_pack, and len is the smaller of 448 and the
                // bytes left, so offset walks through def_value.
                for (int i = 1; i <= fit_para_header.sum_pack; i++)
                {
                    value = new byte[456];//帧头8字节，实际最大有效数据448字节
                    fit_para_header.index_pack = Tool.ToByte(i);
                    fit_para_header.len = Tool.ToShort((len - offset) > MAX_VALID_LEN ? MAX_VALID_LEN : (len - offset));
                    // The serialized header struct supplies the first 8 bytes of the frame, and
                    // the payload slice follows from byte 8.
                    Buffer.BlockCopy(Tool.StructToBytes(fit_para_header), 0, value, 0, FIT_FRAME_LEN);
                    if (fit_para_header.len > 0)
                        Buffer.BlockCopy(def_value, offset, value, FIT_FRAME_LEN, fit_para_header.len);
                    // Only the header plus the used data bytes go out, not the whole 456-byte
                    // buffer. A frame that fails to go out ends the transfer with its error.
                    errorMessage = SendData(0x1, 0x2E, fit_para_header.len + FIT_FRAME_LEN, value, 1);
                    if (errorMessage != string.Empty) break;
                    offset += fit_para_header.len;
                    value = null;
                    System.Threading.Thread.Sleep(20);
                }
                def_value = null;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            finally
            {
                if (def_value != null)
                    def_value = null;
                if (value != null)
                    value = null;
            }
            return errorMessage;
        }

        /// <summary>
        /// 大包收发返回值
        /// </summary>
        /// <param name="len"></param>
        /// <param name="def_value"></param>
        /// <param name="IpAddress"></param>
        /// <returns></returns>
        public byte[] GetBigData(int len, byte[] def_value, string IpAddress)
        {
            // Only one big exchange runs at a time, because all of them share isReceiveFinish and
            // the reassembly fields.
            lock (objLock)
            {
                try
                {
                    // Arms the receiver. GetBigDataResult ignores frames while this is true.
                    isReceiveFinish = false;
                    byte[] reply = null;
                    try
                    {
                        // Opens the exchange by sending the 6-byte device address, converted from
                        // its hex string, and waiting for the 0x8009 reply. Failures here are
                        // ignored and the transfer still goes ahead.
                        SendData(0x10, 0x9, 6, Tool.HexStringToByteArray(IpAddress));
                        GetResult(0x10, 0x8009);
                    }
                    catch { }
                    errMessage = SendBigData(len, def_value, IpAddress);
                    if (errMessage != string.Empty) throw new Exception(errMessage);
                    int timeOutCount = 0;

                    // Checks once a second after each sleep. The counter stops the wait after ten
                    // sleeps, about 10 s, when timeOutCount has reached 9.
                    while (true)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (isReceiveFinish || timeOutCount > 8)
                            break;
                        timeOutCount++;
                    }
                    if (!isReceiveFinish)
                    {
                        // Set before throwing so that frames arriving late are ignored, and the
                        // packets already taken are dropped so the next exchange starts at packet 1.
                        isReceiveFinish = true;
                        current_packet_index = 0;
                        received_data_offset = 0;
                        throw new Exception("Operation timeout. The device did not respond. Please try again.");
                    }
                    // GetBigDataResult sets recvBigData_len when the last packet arrives. Only
                    // that many bytes are copied out, and then the reassembly state is cleared for
                    // the next exchange.
                    reply = new byte[recvBigData_len];
                    Buffer.BlockCopy(recvBigData, 0, reply, 0, recvBigData_len);
                    current_packet_index = 0;
                    received_data_offset = 0;
                    Array.Clear(recvBigData, 0, recvBigData.Length);
                    recvBigData_len = 0;
                    return reply;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The closing exchange is tried after success and after failure alike, and its
                    // own errors are swallowed so they never replace the result or the original
                    // error.
                    try
                    {
                        SendData(0x10, 0xA, 6, Tool.HexStringToByteArray(IpAddress));
                        GetResult(0x10, 0x800A);
                    }
                    catch { }
                }
            }
        }


        /// <summary>
        /// 大包
        /// </summary>
        /// <param name="len"></param>
        /// <param name="def_value"></param>
        /// <param name="IpAddress"></param>
        public void GetBigDataNotReturn(int len, byte[] def_value, string IpAddress)
        {
            // Runs the same exchange as GetBigData but never fails on a missing reply. It waits at
            // most four sleeps, about 4 s, then stops the receiver and discards whatever was
            // reassembled.
            lock (objLock)
            {
                try
                {
                    isReceiveFinish = false;
                    try
                    {
                        SendData(0x10, 0x9, 6, Tool.HexStringToByteArray(IpAddress));
                        GetResult(0x10, 0x8009);
                    }
                    catch { }
                    errMessage = SendBigData(len, def_value, IpAddress);
                    if (errMessage != string.Empty) throw new Exception(errMessage);
                    int timeOutCount = 0;

                    while (true)
                    {
                        System.Threading.Thread.Sleep(1000);
                        if (isReceiveFinish || timeOutCount > 2)
                            break;
                        timeOutCount++;
                    }
                    isReceiveFinish = true;
                    current_packet_index = 0;
                    received_data_offset = 0;
                    // recvBigData is created only when the first big-data frame arrives, so it can
                    // still be null here.
                    if (recvBigData != null)
                        Array.Clear(recvBigData, 0, recvBigData.Length);
                    recvBigData_len = 0;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
                finally
                {
                    try
                    {
                        SendData(0x10, 0xA, 6, Tool.HexStringToByteArray(IpAddress));
                        GetResult(0x10, 0x800A);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 收到大包数据
        /// </summary>
        /// <param name="recvData"></param>
        /// <param name="len"></param>
        public void GetBigDataResult(byte[] recvData, int len)
        {
            //已经退出了
            if (isReceiveFinish) return;

            // Runs on the receive thread. The reassembly buffer is made on first use and reused
            // for every later exchange.
            if (recvBigData == null)
            {
                recvBigData = new byte[FIT_PARA_MAX_LEN];
            }

            try
            {
                object obj = Tool.BytesToStruct(recvData, typeof(fit_para_header_t));
                // A null result from BytesToStruct drops the frame and leaves the packets
                // collected so far untouched.
                if (obj == null) return;
                fit_para_header_t fit_para_header = (fit_para_header_t)obj;

                // A frame is accepted only with the expected marker and type, a len equal to the
                // bytes after the header, and the next packet number. Anything else, including a
                // repeated or skipped packet, discards every packet collected so far, so the
                // exchange completes only if a new packet 1 then arrives.
                if (fit_para_header.magic_data != 0x5A5A ||
                    fit_para_header.data_type != 0 ||  //只是收回数据，二进制
                    fit_para_header.len != (len - FIT_FRAME_LEN) ||
                    fit_para_header.index_pack != (current_packet_index + 1))
                {
                    current_packet_index = 0;
                    received_data_offset = 0;
                    Array.Clear(recvBigData, 0, recvBigData.Length);
                    recvBigData_len = 0;

                    return;
                }
                //不是最后一包
                if (fit_para_header.index_pack != fit_para_header.sum_pack && received_data_offset < FIT_PARA_MAX_LEN)
                {
                    Buffer.BlockCopy(recvData, FIT_FRAME_LEN, recvBigData, received_data_offset, fit_para_header.len);
                    received_data_offset = received_data_offset + fit_para_header.len;
                    current_packet_index++;
                }
                else//最后一包
                {
                    // Sets the total length and isReceiveFinish, which the waiting loop in
                    // GetBigData or GetBigDataNotReturn polls; for example, packets of 448, 448
                    // and 104 bytes give 1000.
                    Buffer.BlockCopy(recvData, FIT_FRAME_LEN, recvBigData, received_data_offset, fit_para_header.len);
                    recvBigData_len = received_data_offset + fit_para_header.len;
                    isReceiveFinish = true;
                }
            }
            catch (Exception ex)
            {
                // Errors, such as a copy running past the 4096-byte buffer, are logged and the
                // frame is dropped without setting isReceiveFinish.
                Loger.instance.Value.Info(ex.Message);
            }
        }
    }
}
