/*
 * Serves requests from a development tool over a named pipe on a background thread. Each pass of
 * the loop reads one status byte. Send reads a PipedData and hands it to SendProcess. SendWithRead
 * reads one, builds a reply with SendWithReadProcess and writes it back. Any other status calls
 * EndProcess and stops the loop. An exception anywhere in a pass is treated as a disconnect and
 * ends the thread. The constructor needs the DalraDor singleton to exist and starts the thread
 * only when the base class reports a connection.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using ProtoBuf;

using DalraDor.Develop;
using DalraDor.Script;
using DalraDor.Status;

namespace DalraDor
{
    public class DevelopClient : PipedClient
    {
        /// <summary>
        /// Loop flag for the reader thread. End clears it from another thread, but the loop checks
        /// it only between requests, so a thread blocked in ReadByte keeps waiting until a byte
        /// arrives or the pipe fails.
        /// </summary>
        private bool IsListen;
        private Thread thread;
        private DevelopBase develop;
        private AutoResetEvent sendEvent;
        private DalraDor dalraDor;

        /// <summary>
        /// The DalraDor singleton must already exist, because its Develop object is captured here
        /// and the reader thread starts from this constructor.
        /// </summary>
        public DevelopClient(string name) : base(name)
        {
            dalraDor = SingletonMonoBehaviour<DalraDor>.Instance;
            develop = dalraDor.Develop;
            sendEvent = new AutoResetEvent(false);
            Start();
        }

        private void Start()
        {
            // If the pipe is not connected when the constructor runs, no reader thread is created.
            // A later connection does not start one, because Start is called only from the
            // constructor.
            if (IsConnect)
            {
                thread = new Thread(ThreadMethod);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void End()
        {
            IsListen = false;
        }

        private void ThreadMethod()
        {
            DebugMessage("ThreadStart");
            IsListen = true;
            while (IsListen)
            {
                if (!pipeClient.IsConnected)
                {
                    break;
                }

                if (!Process())
                {
                    break;
                }
            }
            DebugMessage("ThreadEnd");
        }

        private bool Process()
        {
            try
            {
                // The status byte picks the exchange. A value that matches neither case takes the
                // default branch and ends the loop; this includes the -1 that ReadByte returns at
                // end of stream, when the enum has no such member.
                PipedCommon.DataStatus status = (PipedCommon.DataStatus)pipe.ReadByte();
                PipedData receivedata = null;
                DebugMessage($"Process : {status}");
                switch (status)
                {
                    default:
                        // Process still returns true here, so the loop ends on the cleared flag
                        // rather than through the failure path.
                        IsListen = false;
                        EndProcess();
                        break;

                    case PipedCommon.DataStatus.Send:
                        receivedata = ReadPipedData();
                        pipeClient.Flush();
                        SendProcess(receivedata);
                        break;

                    case PipedCommon.DataStatus.SendWithRead:
                        receivedata = ReadPipedData();
                        pipeClient.Flush();
                        // Every SendWithRead request gets exactly one reply written back. For
                        // unknown messages, SendWithReadProcess supplies a placeholder reply.
                        receivedata = SendWithReadProcess(receivedata);
                        WritePipedData(receivedata);
                        // Waits until the tool has read the reply before the next status byte is
                        // read. Only Windows pipes can wait so; elsewhere WaitForPipeDrain throws, and
                        // the next read waits for the tool anyway.
                        if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT) pipeClient.WaitForPipeDrain();
                        break;
                }
                DebugMessage("ProcessEnd");
            }
            catch
            {
                // Any exception lands here and stops the reader thread, including one thrown from
                // the virtual handlers, not only pipe failures.
                DebugMessage("Disconnected");
                return false;
            }
            return true;
        }


        /// <summary>
        /// <see cref="PipedCommon.DataStatus.Send"/>リクエストを受けたら呼ぶ処理
        /// </summary>
        /// <param name="data"></param>
        protected virtual void SendProcess(PipedData data)
        {
            string message = data.Message;
            string[] param = data.Param;
            // Only SceneSelect is acted on, and it needs at least one parameter, the label name.
            // Other messages are ignored. An empty Param array throws into Process's catch and
            // stops the reader thread.
            if (message == "SceneSelect")
            {
                SceneSelect(param[0]);
            }
        }


        /// <summary>
        /// <see cref="PipedCommon.DataStatus.SendWithRead"/>リクエストを受けたら呼ぶ処理
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual PipedData SendWithReadProcess(PipedData data)
        {
            string message = data.Message;
            string[] param = data.Param;
            switch (message)
            {
                // Unknown messages still get a reply: a PipedData whose message is Receive Data.
                default:
                    data = new PipedData("Receive Data");
                    break;

                case "RequestCurrentDir":
                    data = RequestCurrentDir();
                    break;

                case "RequestGraphicInfo":
                    data = RequestGraphicStatus();
                    break;
            }
            return data;
        }

        /// <summary>
        /// 処理を終了するときに呼ぶ処理
        /// </summary>
        protected virtual void EndProcess()
        {
        }

        protected override void DebugMessage(string msg)
        {
            DalraDor.Log(msg);
        }

        /// <summary>
        /// Looks up the named byte entry and decodes it with protobuf-net. A missing entry and a
        /// decoding failure both give default(T), so callers cannot tell them apart.
        /// </summary>
        public T Deserialize<T>(string name, PipedData pipedData)
        {
            byte[] data;
            if (!pipedData.Datas.TryGetValue(name, out data)) 
            {
                return default;
            }

            try
            {
                using (Stream stream = new MemoryStream(data))
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    return Serializer.Deserialize<T>(stream);
                }
            }
            catch
            {
                return default;
            }
        }

        private void SceneSelect(string name)
        {
            LabelInfo label = develop.CurrentScriptModel.LoaderModel.LabelManager.FindLabel(name);
            if (label != null)
            {
                SingletonMonoBehaviour<DalraDor>.Instance.SelectScene(label);
            }
        }

        private PipedData RequestCurrentDir()
        {
            string dir = File.PackageManager.CurrentDataPath;
            PipedData pipedData = new PipedData("CurrentDir");
            pipedData.SetString("dir", dir);
            return pipedData;
        }


        /// <summary>
        /// グラフィックステータスを要求
        /// </summary>
        /// <returns></returns>
        private PipedData RequestGraphicStatus()
        {
            GraphicManager CommonVisualStatusTypeManager = KeyManager<GraphicManager, CsGraphic>.Instance;
            string[] names = CommonVisualStatusTypeManager.Keys.ToArray();

            File.SaveBuffer graphic_data = new File.SaveBuffer();
            // Serializes the GraphicManager's state into a SaveBuffer, which FromSaveBuffer turns
            // into the GraphicStatus packet that DevelopManager.SyncGraphicStatus knows how to
            // decode.
            graphic_data.OnSaveDataProcess(CommonVisualStatusTypeManager, false);

            PipedData pipedData = new PipedData("GraphicStatus");
            pipedData.FromSaveBuffer(graphic_data);
            return pipedData;
        }
    }
}
