/*
 * MonoBehaviour that streams an HTTP GET straight to a file through UnityWebRequest and
 * DownloadHandlerFile, reporting progress with UpdateDownloadEvent. StartDownload only records the
 * URL and output path and creates the target folder. The coroutine is launched by the next Update,
 * so nothing happens until the component's Update runs. Each frame the coroutine tries to learn
 * the total size from Content-Length, records the bytes received and raises progress. On an error
 * or on completion it sets IsError or IsDone, raises one last event and ends. Dispose stops the
 * coroutine and destroys the GameObject.
 */
using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

namespace DalraDor
{

    public class HttpDownloaderGameObject : MonoBehaviour
    {
        /// <summary>
        /// StartDownload sets this and Update clears it when it launches the coroutine, so each
        /// StartDownload call starts at most one download.
        /// </summary>
        private bool IsStart = false;
        private string Url;
        private string OutputFile;
        private Coroutine Coroutine = null;
        
        public ulong FileSize { get; private set; }
        public ulong DownloadedSize { get; private set; }
        public bool IsDone { get; private set; }
        public bool IsError { get; private set; }
        public string ErrorText { get; private set; } = "";
        
        public event UpdateDownloadEventHandler UpdateDownloadEvent;
        
        private MD5 Md5 = MD5.Create();
        
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            if (this.IsStart)
            {
                IsStart = false;
                this.Coroutine = this.StartCoroutine(this.downloadWithContentLength(Url, OutputFile,
                    (downloaded, size) => { UpdateDownloadEvent?.Invoke(downloaded, size); }));
            }
        }

        public void Dispose()
        {
            if (this.Coroutine != null)
            {
                this.StopCoroutine(Coroutine);
                this.Coroutine = null;
            }
            if (this.Md5 != null)
            {
                this.Md5.Dispose();
            }
            Destroy(this.gameObject);
        }

        public void StartDownload(string url, string outputFile)
        {
            this.Md5.Clear();
            
            Path.GetFullPath(outputFile);
            string outputFilePath = Path.GetDirectoryName(outputFile);
            // The emptiness check matters because a bare file name has an empty directory part,
            // and Directory.CreateDirectory throws on an empty string.
            if (!Directory.Exists(outputFilePath) && !string.IsNullOrEmpty(outputFilePath))
            {
                Directory.CreateDirectory(outputFilePath);
            }
            
            this.Url = url;
            this.OutputFile = outputFile;
            this.IsStart = true;
        }

        IEnumerator downloadWithContentLength(string url, string outputFile, Action<ulong, ulong> progress)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.downloadHandler = new DownloadHandlerFile(outputFile);
                var async = request.SendWebRequest();

                while (true)
                {
                    // Errors are checked before isDone, so a request that ended in error is
                    // reported as an error, not as done.
                    if (request.result == UnityWebRequest.Result.ProtocolError
                        || request.result == UnityWebRequest.Result.ConnectionError
                        || request.result == UnityWebRequest.Result.DataProcessingError)
                    {
                        Debug.Log(request.error);
                        this.ErrorText = request.error;
                        this.IsError = true;
                        this.IsDone = false;
                        // FileSize can still be 0 here if no Content-Length header was seen.
                        progress?.Invoke(request.downloadedBytes, this.FileSize);
                        this.Coroutine = null;
                        break;
                    }

                    if (async.isDone)
                    {
                        Debug.Log("DONE!");
                        this.ErrorText = "";
                        this.IsError = false;
                        this.IsDone = true;
                        progress?.Invoke(request.downloadedBytes, this.FileSize);
                        this.Coroutine = null;
                        break;
                    }

                    // Waits one frame between checks.
                    yield return null;

                    // Until a size is known, the header is read again every frame; a missing or
                    // unparsable value leaves FileSize at 0. With "Content-Length: 1048576",
                    // FileSize becomes 1048576 and later progress events carry it.
                    if (this.FileSize == 0)
                    {
                        ulong length = 0;
                        string header = request.GetResponseHeader("Content-Length");
                        if (header != null)
                        {
                            ulong.TryParse(header, out length);
                            this.FileSize = length;
                        }
                    }

                    this.DownloadedSize = request.downloadedBytes;
                    progress?.Invoke(request.downloadedBytes, this.FileSize);
                }
            }
        }

        /// <summary>
        /// Receives the bytes downloaded so far and the total size, which is 0 while unknown.
        /// </summary>
        public delegate void UpdateDownloadEventHandler(ulong downloaded, ulong size);
    }

}
