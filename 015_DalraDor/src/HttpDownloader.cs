/*
 * Starts a download as soon as it is constructed. It creates a GameObject carrying
 * HttpDownloaderGameObject and subscribes to that component's progress event. Each event copies
 * the component's sizes, done flag and error state into this object's properties, so callers can
 * poll them here. Dispose stops the component and destroys its GameObject.
 */
using UnityEngine;


namespace DalraDor
{
    public class HttpDownloader
    {
        private HttpDownloaderGameObject Downloader;
        private GameObject DownloadGameObject;
        
        public ulong FileSize { get; private set; }
        public ulong DownloadedSize { get; private set; }
        public bool IsDone { get; private set; }
        public bool IsError { get; private set; }
        public string ErrorText { get; private set; } = "";

        public HttpDownloader(string url, string outputPath)
        {
            DownloadGameObject = new GameObject("HttpDownloader");
            Downloader = DownloadGameObject.AddComponent<HttpDownloaderGameObject>();
            Downloader.UpdateDownloadEvent += UpdateDownloadEventHandler;
            Downloader.StartDownload(url, outputPath);
        }

        public void Dispose()
        {
            Downloader?.Dispose();
            Downloader = null;
            DownloadGameObject = null;
        }

        private void UpdateDownloadEventHandler(ulong downloaded, ulong size)
        {
            // The event's own arguments are ignored; every value is reread from the component.
            FileSize = Downloader.FileSize;
            DownloadedSize = Downloader.DownloadedSize;
            IsDone = Downloader.IsDone;
            IsError = Downloader.IsError;
            ErrorText = Downloader.ErrorText;
        }
    }
}
