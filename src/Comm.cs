/*
 * Sends and receives raw byte frames over either a serial port or a network stream. The
 * constructor chooses which one and records the choice in the type flag. request joins the steps
 * for one command. It builds the RTU command with Task, adds the two-byte communication prefix and
 * sends it. It then does one receive and strips the prefix again, returning null if sending fails
 * or the reply is unusable.
 */
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Forms;

namespace PRIVIREX
{
    public class Comm
    {
        private SerialPort serialPort;
        private NetworkStream netStream;
        private bool type;//true:串口  false:网口

        public Comm(SerialPort sp)
        {
            serialPort = sp;
            type = true;
        }
        public Comm(NetworkStream ns)
        {
            netStream = ns;
            type = false;
        }
        
        public int send(byte[] data, int len)
        {
            int flag;

            // Serial traffic goes to a new SerialTask on every call, and its result is returned
            // unchanged.
            if (type)
            {
                SerialTask st = new SerialTask();
                flag = st.sp_tx_send(serialPort, data, len);
            }
            else
            {
                // Network writes report 1 on success and 0 if Write throws.
                try
                {
                    netStream.Write(data, 0, len);
                    flag = 1;
                }
                catch
                {
                    flag = 0;
                }
            }
            return flag;
        }


        public int receive(out byte[] data)
        {
            int flag;

            if (type)
            {
                SerialTask st = new SerialTask();
                flag = st.sp_rx_receive(serialPort, out data);
            }
            else
            {
                // This is a single Read into a fresh 1024-byte buffer, and it returns the byte
                // count. The count is 0 once the stream has ended; on an exception data is null.
                try
                {
                    data = new byte[1024];
                    flag = netStream.Read(data, 0, data.Length);
                }
                catch
                {
                    flag = 0;
                    data = null;
                }
            }
            return flag;
        }

        /// <summary>
        /// 下发一条RTU命令（加通讯协议头），返回去掉帧头的应答；发送失败或无应答返回null
        /// </summary>
        internal byte[] request(byte[] data, byte dtype, byte dgrop, byte did)
        {
            Task task = new Task();
            byte[] buf, send_buf, recv_buf;

            task.sendData(data, dtype, dgrop, did, out buf);
            task.addComHead(buf, out send_buf);
            if (send(send_buf, send_buf.Length) == 0)
                return null;

            // The reply must be longer than the two prefix bytes and carry COMCMD as its second
            // byte. The array returned still begins with the header that the Task parsers read as
            // a PcCmdHead.
            int len = receive(out recv_buf);
            if (len <= 2 || task.removeComHead(recv_buf, len, out buf) == 0)
                return null;
            return buf;
        }
    }
}
