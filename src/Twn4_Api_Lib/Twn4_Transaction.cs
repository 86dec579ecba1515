using System;
using System.Text;
using TWN4Library.Communication;

namespace TWN4Library.Twn4_Api_Lib
{
    /// <summary>
    /// Transaction completed data types
    /// </summary>
    public enum Twn4_TransactionState
    {
        ERROR,
        SUCCESS
    }

    /// <summary>
    /// State changed event arguments
    /// </summary>
    public class Twn4_StateArgs : EventArgs
    {
        /// <summary>
        /// Transaction completed state
        /// </summary>
        public Twn4_TransactionState State
        {
            get;
            private set;
        }

        /// <summary>
        /// Create new instance
        /// </summary>
        /// <param name="state">Transaction state</param>
        public Twn4_StateArgs(Twn4_TransactionState state)
        {
            State = state;
        }
    }

    /// <summary>
    /// Transaction complete action delegate
    /// </summary>
    /// <param name="data">Data received</param>
    /// <param name="error">True if error has occoured</param>
    public delegate void TransactionComplete(Twn4_Data data, bool error);

    /// <summary>
    /// Class for communication with TWN4 module.
    /// </summary>
    public class Twn4_Transaction
    {
        private Twn4_Api resultType;
        private ICommunication com;
        private object[] func;
        public event EventHandler<Twn4_StateArgs> BusyStateChanged;
        private TransactionComplete doneAction;
        private readonly int tryCount;
        private int retriesDone;
        private bool isBusy;

        /// <summary>
        /// Create new instance
        /// </summary>
        /// <param name="com">Opended communication instance</param>
        /// <param name="func">Function to send data</param>
        /// <param name="busyString">Busy string</param>
        /// <param name="doneAction">Thrigger action when transaction is complete. Parameter data - Data received from module, Parameter error - true when error occoured</param>
        /// <param name="tryCount">Number of retries</param>
        public Twn4_Transaction(ICommunication com, object[] func, string busyString = null, TransactionComplete doneAction = null, int tryCount = 0)
        {
            // func[0] must be a boxed Twn4_Api, otherwise this cast throws. The same element is
            // also sent as the first two bytes of the request.
            this.resultType = (Twn4_Api)func[0];
            this.tryCount = tryCount;
            this.retriesDone = 0;
            this.BusyString = busyString;
            this.func = func;
            this.com = com;
            ResultData = null;
            this.doneAction = doneAction;
            State = Twn4_TransactionState.ERROR;
        }

        /// <summary>
        /// A port error ends the transaction with null data and error=true. It also detaches both
        /// handlers, so a late reply is not processed.
        /// </summary>
        private void OnPortError(object sender, MessageArgs e)
        {
            com.DataReceived -= OnDataReceived;
            com.PortError -= OnPortError;
            State = Twn4_TransactionState.ERROR;
            if (doneAction != null)
            {
                doneAction(null, true);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Transaction state
        /// </summary>
        public Twn4_TransactionState State
        {
            get;
            private set;
        }

        /// <summary>
        /// Transaction completed data
        /// </summary>
        public Twn4_Data ResultData
        {
            get;
            private set;
        }

        /// <summary>
        /// Busy string
        /// </summary>
        public string BusyString
        {
            get;
            private set;
        }

        private void OnDataReceived(object sender, DataArgs e)
        {
            // Detach first so that one reply is handled once. Start attaches the handlers again for
            // each retry.
            com.DataReceived -= OnDataReceived;
            com.PortError -= OnPortError;
            try
            {
                // Any parse failure is mapped to a null result, which the retry check below treats
                // as unsuccessful.
                ResultData = Twn4_ResultFormater.GetResult(resultType, e.Data);
            }
            catch (Exception)
            {
                ResultData = null;
            }
            // Retries while the result is null, or is non-VOID and not successful, up to tryCount
            // extra sends. With tryCount 0 no retry is made. A retry waits for its own reply, so
            // doneAction and IsBusy follow the last reply only.
            if (retriesDone < tryCount && (ResultData == null || (ResultData.Type != Twn4_DataType.VOID && ResultData.Success == false)))
            {
                retriesDone++;
                Start();
                return;
            }

            // State becomes SUCCESS whenever a reply arrived, even if the parsed result reports
            // failure. Callers check ResultData for the outcome.
            State = Twn4_TransactionState.SUCCESS;
            if (doneAction != null)
            {
                doneAction(ResultData, false);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Start transaction. The port error handler is attached only while the transaction runs.
        /// </summary>
        public void Start()
        {
            IsBusy = true;
            com.DataReceived += OnDataReceived;
            com.PortError += OnPortError;
            com.SendData(GetSendData(func));
        }

        /// <summary>
        /// true when transaction is buys.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            // The event fires only on an actual change, and carries the State current at that
            // moment. State must therefore be set before IsBusy turns false.
            private set
            {
                if(isBusy != value)
                {
                    isBusy = value;
                    if (BusyStateChanged != null)
                    {
                        BusyStateChanged(this, new Twn4_StateArgs(State));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the request as uppercase hex, with each item written in its own width, and ends
        /// it with CRLF. Dispatch is on the runtime type name, so only the listed types are
        /// accepted.
        /// </summary>
        private string GetSendData(object[] data)
        {
            StringBuilder dataBuilder = new StringBuilder();
            foreach (var item in data)
            {
                switch (item.GetType().Name)
                {
                    case "Byte":
                        {
                            dataBuilder.Append(string.Format("{0:X2}", (byte)item));
                            continue;
                        }
                    case "Twn4_Api":
                    // Twn4_Api is unboxed straight to ushort, its underlying type. The bytes go
                    // out low byte first on a little-endian host, so 0x070F is sent as "0F07".
                    case "UInt16":
                        {
                            byte[] bytes = BitConverter.GetBytes((ushort)item);
                            dataBuilder.Append(string.Format("{0:X2}{1:X2}", bytes[0], bytes[1]));
                            continue;
                        }
                    case "UInt32":
                        {
                            // Written in BitConverter order, which is least significant byte first
                            // on little-endian hosts. For example, 1u gives "01000000".
                            byte[] bytes = BitConverter.GetBytes((uint)item);
                            dataBuilder.Append(string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", bytes[0], bytes[1], bytes[2], bytes[3]));
                            continue;
                        }
                    case "Int32":
                        {
                            byte[] bytes = BitConverter.GetBytes((int)item);
                            dataBuilder.Append(string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", bytes[0], bytes[1], bytes[2], bytes[3]));
                            continue;
                        }
                    case "Byte[]":
                        {
                            foreach (byte b in (byte[])item)
                            {
                                dataBuilder.Append(string.Format("{0:X2}", b));
                            }
                            continue;
                        }
                    case "DESFireMasterKeySettings":
                    case "DESFireFileSettings":
                        {
                            // Settings objects add their own hex string, which has no separator or
                            // length prefix.
                            dataBuilder.Append(item.ToString());
                            continue;
                        }
                    default:
                        throw new NotSupportedException("Not found type");
                }
            }
            dataBuilder.Append("\r\n");
            return dataBuilder.ToString();
        }
    }
}
