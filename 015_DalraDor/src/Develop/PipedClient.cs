/*
 * Connects at construction to a named pipe on the local machine, waiting up to 100 ms. On a
 * timeout or I/O error it stays unconnected and reports this through the overridable DebugMessage.
 * Derived classes exchange PipedData over the stream in PipedCommon's format.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace DalraDor.Develop
{
    /// <summary>
    /// 開発ツールが開いている名前付きパイプにつなぐ側
    /// ツールが起動していなければIsConnectはfalseのまま
    /// </summary>
    public class PipedClient
    {
        /// <summary>
        /// 接続を待つ時間(ms)
        /// </summary>
        private const int ConnectTimeout = 100;

        protected NamedPipeClientStream pipeClient;

        /// <summary>
        /// 読み書きするストリーム (pipeClientそのもの)
        /// </summary>
        protected Stream pipe;

        public bool IsConnect { get; private set; }

        public PipedClient(string name)
        {
            // "." names the local machine, and the pipe is opened for both reading and writing.
            pipeClient = new NamedPipeClientStream(".", name, PipeDirection.InOut);
            pipe = pipeClient;
            try
            {
                pipeClient.Connect(ConnectTimeout);
                // Set only after Connect returns, so a failed connect leaves IsConnect false.
                IsConnect = true;
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                DebugMessage($"Not Connected : {name}");
            }
        }

        protected PipedData ReadPipedData()
        {
            return PipedCommon.Read(pipe);
        }

        protected void WritePipedData(PipedData data)
        {
            PipedCommon.Write(pipe, data);
        }

        protected virtual void DebugMessage(string msg)
        {
        }
    }
}
