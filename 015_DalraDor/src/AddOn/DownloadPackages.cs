/*
 * Drives an update flow one step per frame from Update, starting only after Initialize sets a base
 * URL and moves flowStep off its default Wait. It fetches install.xml from the base URL into the
 * data folder and compares each listed entry with the sizes and MD5 hashes saved in download.json
 * through InstallInfo. It asks the user to confirm the total size, then fetches the differing
 * files one at a time with a progress bar. A coroutine then re-hashes the files, saves the records
 * and rebuilds the list, looping back to the confirmation while any file still differs. exitCode
 * stays -1 while running and ends as 0 (finished or nothing to do), 1 (cancelled) or 2 (error).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using DalraDor.AddOn.Download;

namespace DalraDor.AddOn
{
    public class DownloadPackages : AddOnGameObject
    {
        /// <summary>
        /// Wait is the value flowStep has before Initialize and after any exit code is set, and
        /// Update ignores it, so the flow stops there until Initialize runs again.
        /// </summary>
        enum FlowStep
        {
            Wait = 0, 
            StartDownloadInstall, DownloadInstall,
            CheckNeedDownload, ComfirmInstall, ComfirmInstallWait, InitDownload, StartDownload, WaitDownload, EndDownload,
            DispError, DispErrorWait, DispCheckErrorWait,
            Cancel, CancelWait, 
            StartCheckData, CheckData,
            Exit
        }

        private FlowStep    flowStep;
        private HttpDownloader  httpDownloader;
        private string DownloadURLPath = "downloadurl";
        private string      BaseUrl, currentPath;
        /// <summary>
        /// Position in downloadList of the file currently being fetched.
        /// </summary>
        private int     downloadIndex;
        private DownloadInfo    dlinfo;
        private InstallInfo     instinfo;
        /// <summary>
        /// Sum of the manifest sizes of every entry in downloadList, used only for the confirmation
        /// text.
        /// </summary>
        private ulong       instSize;
        /// <summary>
        /// Keys of dlinfo.dlList that need fetching, rebuilt and sorted by MakeDownloadList.
        /// </summary>
        private List<string>    downloadList = new List<string>();
        private string          errorMessage = "";
        private MessageBox      messageBox;
        private MessageBoxOC    messageBoxOC;
        private MessageBoxO     messageBoxO;
        private Progress        progress;
        /// <summary>
        /// Set by the CheckData coroutine when it finishes, and polled by the CheckData step of
        /// Update.
        /// </summary>
        bool        isDoneCheck;

        public override void Initialize(string[] param)
        {
            exitCode = -1;

            // A base URL passed in param[0] wins over the text asset; if neither gives one,
            // BaseUrl stays null and the flow goes straight to Exit with exit code 0.
            if (param != null && param.Length >= 1) {
                BaseUrl = param[0];
            }
            else {
                TextAsset asset = Resources.Load<TextAsset>(DownloadURLPath);
                if (asset != null) {
                    BaseUrl = asset.text;
                }
            }
            // Every save path is built from this folder, the same folder FileAcc resolves names
            // against, so downloaded files and the manifest land where the checks read them.
            DalraDor cs = SingletonMonoBehaviour<DalraDor>.Instance;
            currentPath = cs.GetCurrentDataPath();

            // The dialogs are child objects found by name; a child that is missing leaves its
            // field null.
            Transform child = transform.Find("Message");
            if (child != null) {
                messageBox = child.gameObject.GetComponent<MessageBox>();
            }
            child = transform.Find("MessageOC");
            if (child != null) {
                messageBoxOC = child.gameObject.GetComponent<MessageBoxOC>();
            }
            child = transform.Find("MessageO");
            if (child != null) {
                messageBoxO = child.gameObject.GetComponent<MessageBoxO>();
            }
            child = transform.Find("Progress");
            if (child != null) {
                progress = child.gameObject.GetComponent<Progress>();
            }

            if (BaseUrl == null) {
                flowStep = FlowStep.Exit;
            }
            else {
                gameObject.SetActive(true);
                flowStep = FlowStep.StartDownloadInstall;
            }
        }

        // Start is called before the first frame update
        public void Start()
        {
        }

        // Update is called once per frame
        public void Update()
        {
            switch (flowStep) {
                case FlowStep.StartDownloadInstall:
                    messageBox.Initialize("データ確認", "インストールデータを確認しています。");
                    // The manifest overwrites the local install.xml, which CheckNeedDownload then
                    // reads from disk.
                    StartDownload("install.xml", "install.xml");
                    flowStep = FlowStep.DownloadInstall;
                    break;

                case FlowStep.DownloadInstall:
                    // IsDone is tested before IsError, and while neither holds this step just
                    // waits another frame.
                    if (httpDownloader.IsDone) {
                        DestroyDownloader();
                        flowStep = FlowStep.CheckNeedDownload;
                    }
                    else if (httpDownloader.IsError) {
                        errorMessage = httpDownloader.ErrorText;
                        DestroyDownloader();
                        flowStep = FlowStep.DispError;
                    }
                    break;

                case FlowStep.CheckNeedDownload:
                    if (CheckNeedDownload()) {
                        flowStep = FlowStep.InitDownload;
                    }
                    else {
                        flowStep = FlowStep.Exit;
                    }
                    // The checking message is closed whichever way the decision goes.
                    messageBox.Exit();
                    break;

                case FlowStep.InitDownload:
                    // Reached both on the first pass and after a failed check, so each download
                    // round restarts at the first entry of the freshly built list.
                    downloadIndex = 0;
                    flowStep = FlowStep.ComfirmInstall;
                    break;

                case FlowStep.ComfirmInstall:
                    String message;
                    // Thresholds are powers of 1024 and "#.##" keeps at most two decimals and
                    // drops trailing zeros: instSize 1,572,864 is 1.5 MiB and reads "1.5MB".
                    if (instSize >= 1024*1024*1024) {       // 1GB 以上
                        var Mbytes = instSize / 1024.0 / 1024.0 / 1024.0;
                        message = String.Format("データをダウンロードします。ダウンロードサイズは {0:#.##}GB です。", Mbytes);
                    }
                    else if (instSize >= 1024*1024) {   // 1M 以上
                        var Mbytes = instSize / 1024.0 / 1024.0;
                        message = String.Format("データをダウンロードします。ダウンロードサイズは {0:#.##}MB です。", Mbytes);
                    }
                    else if (instSize >= 1024) {
                        var kbytes = instSize / 1024.0;
                        message = String.Format("データをダウンロードします。ダウンロードサイズは {0:#.##}KB です。", kbytes);
                    }
                    else {
                        message = String.Format("データをダウンロードします。ダウンロードサイズは {0}Byte です。", instSize);
                    }
                    messageBoxOC.Initialize("ダウンロード", message);
                    flowStep = FlowStep.ComfirmInstallWait;
                    break;

                case FlowStep.ComfirmInstallWait:
                    // The dialog is polled every frame; once it closes, its OK flag decides
                    // between downloading and cancelling.
                    if (messageBoxOC.isExit) {
                        messageBoxOC.Exit();
                        if (messageBoxOC.isOK) {
                            progress.Initialize("ダウンロード");
                            flowStep = FlowStep.StartDownload;
                        }
                        else {
                            flowStep = FlowStep.Cancel;
                        }
                    }
                    break;

                case FlowStep.StartDownload:
                    {
                        // downloadList holds only keys taken from dlinfo.dlList, so this lookup
                        // finds the entry whose manifest size becomes the progress maximum.
                        var info = dlinfo.dlList[downloadList[downloadIndex]];
                        // The same file name serves as the path under BaseUrl and the file name
                        // under the data folder.
                        StartDownload(downloadList[downloadIndex], downloadList[downloadIndex]);
                        progress.SetMessage(String.Format("{0} ({1}/{2})", downloadList[downloadIndex], downloadIndex + 1, downloadList.Count));
                        progress.SetMax(info.size);
                        flowStep = FlowStep.WaitDownload;
                    }
                    break;

                case FlowStep.WaitDownload:
                    if (httpDownloader.IsDone) {
                        DestroyDownloader();
                        downloadIndex++;
                        // After the last file the flow moves on to verification; otherwise the
                        // next file starts on the next frame.
                        if (downloadList.Count <= downloadIndex) {
                            progress.Exit();
                            flowStep = FlowStep.EndDownload;
                        }
                        else {
                            flowStep = FlowStep.StartDownload;
                        }
                    }
                    else if (httpDownloader.IsError) {
                        errorMessage = httpDownloader.ErrorText;
                        DestroyDownloader();
                        progress.Exit();
                        flowStep = FlowStep.DispError;
                    }
                    else {
                        // Progress is updated before the cancel flag is read, and a cancel
                        // disposes the unfinished download.
                        progress.SetProgress((int)httpDownloader.DownloadedSize);
                        if (progress.isCancel) {
                            progress.Exit();
                            DestroyDownloader();
                            flowStep = FlowStep.Cancel;
                        }
                    }
                    break;

                case FlowStep.EndDownload:
                    {
                        EndDownload();
                        // Verification always follows, so a bad transfer is caught by the hash
                        // check rather than here.
                        flowStep = FlowStep.StartCheckData;
                    }
                    break;

                case FlowStep.StartCheckData:
                    // The flag is cleared before the coroutine starts so the next step cannot see
                    // the result of an earlier run.
                    isDoneCheck = false;
                    messageBox.Initialize("データ確認", "ダウンロードデータを確認しています。\nしばらくお待ちください。");
                    StartCoroutine(CheckData());
                    flowStep = FlowStep.CheckData;
                    break;

                case FlowStep.CheckData:
                    if (isDoneCheck) {
                        messageBox.Exit();
                        // After CheckData, downloadList holds the files whose size or hash still
                        // differs; if any remain, the user is told and the flow returns to
                        // InitDownload, which shows the confirmation again with the new total.
                        if (downloadList.Count > 0) {
                            messageBoxO.Initialize("ダウンロードエラー", "ダウンロードしたデータが破損しています。\n破損データの再ダウンロードを行います。");
                            flowStep = FlowStep.DispCheckErrorWait;
                        }
                        else {
                            flowStep = FlowStep.Exit;
                        }
                    }
                    break;

                case FlowStep.DispError:
                    // Reached from both the manifest fetch and the file loop, so every dialog that
                    // could be open is closed.
                    messageBox.Exit();
                    messageBoxOC.Exit();
                    progress.Exit();
                    Debug.Log(errorMessage);
                    messageBoxO.Initialize("ダウンロードエラー", "ダウンロード中にエラーが発生しました。終了します。\n" + errorMessage);
                    flowStep = FlowStep.DispErrorWait;
                    break;

                case FlowStep.DispErrorWait:
                    if (messageBoxO.isExit) {
                        messageBoxO.Exit();
                        // Setting the code and parking in Wait ends the flow; the owner reads
                        // GetExitCode and calls Exit.
                        exitCode = 2;
                        flowStep = FlowStep.Wait;
                    }
                    break;

                case FlowStep.DispCheckErrorWait:
                    if (messageBoxO.isExit) {
                        messageBoxO.Exit();
                        flowStep = FlowStep.InitDownload;
                    }
                    break;

                case FlowStep.Cancel:
                    messageBox.Exit();
                    messageBoxOC.Exit();
                    progress.Exit();
                    messageBoxO.Initialize("ダウンロードキャンセル", "ダウンロードがキャンセルされました。\n終了します。");
                    flowStep = FlowStep.CancelWait;
                    break;

                case FlowStep.CancelWait:
                    if (messageBoxO.isExit) {
                        messageBoxO.Exit();
                        // Exit code 1 marks a cancel, whether it came from the confirmation dialog
                        // or the progress bar.
                        exitCode = 1;
                        flowStep = FlowStep.Wait;
                    }
                    break;

                case FlowStep.Exit:
                    // Exit code 0 covers a finished download, a manifest needing nothing and a
                    // missing base URL.
                    exitCode = 0;
                    flowStep = FlowStep.Wait;
                    break;
            }
        }


        public override void Exit()
        {
            // Any transfer still running is disposed before the object is hidden.
            DestroyDownloader();
            gameObject.SetActive(false);
        }


        private void StartDownload(String path, String output)
        {
            // The previous downloader is disposed first, so at most one HttpDownloader exists at a
            // time.
            DestroyDownloader();
            var url = MakeURL(path);
            var savePath = MakeSavePath(output);
            httpDownloader = new HttpDownloader(url, savePath);
        }

        private void DestroyDownloader()
        {
            if (httpDownloader != null) {
                httpDownloader.Dispose();
                httpDownloader = null;
            }
        }

        private String MakeURL(String src)
        {
            // The parts are joined with a single slash: BaseUrl "B" and "a.pak" give "B/a.pak".
            return BaseUrl + "/" + src;
        }

        private String MakeSavePath(String src)
        {
            return currentPath + "/" + src;
        }

        private bool CheckNeedDownload()
        {
            // Both sources are reloaded on each call; if download.json cannot be read, instSet
            // stays empty and every manifest entry is listed.
            dlinfo = new DownloadInfo("install.xml");
            instinfo = new InstallInfo();
            instinfo.Load();

            MakeDownloadList();
            return (downloadList.Count != 0);
        }


        // ダウンロードリストを作成する
        private void MakeDownloadList()
        {
            // An entry is skipped only when a record exists with the same size and hash bytes that
            // match one by one; any difference, including a different hash length, lists the file
            // and adds its size to instSize.
            downloadList.Clear();
            instSize = 0;

            foreach (var path in dlinfo.dlList) {
                if (instinfo.instSet.ContainsKey(path.Key)) {
                    InstallInfo.InstallNode node = instinfo.instSet[path.Key];

                    if (path.Value.size == node.size && path.Value.hash.Length == node.hash.Length) {
                        int i;
                        for (i = 0; i < path.Value.hash.Length; i++) {
                            if (path.Value.hash[i] != node.hash[i])
                                break;
                        }
                        if (i == node.hash.Length)
                            continue;
                    }
                }

                downloadList.Add(path.Key);
                instSize += (ulong)path.Value.size;
            }
            // Sorting gives a fixed alphabetical download order, since Dictionary enumeration
            // order is not something to rely on.
            downloadList.Sort();
        }

        private void EndDownload()
        {
        }

        private IEnumerator CheckData()
        {
            // The records are rebuilt from scratch for every manifest entry, not just the files
            // fetched in this round.
            instinfo.Clear();

            // Files are hashed in 8 MiB blocks, yielding after each one so frames keep running
            // while large files are read.
            long buffsize = 1024*1024*8;
            var buffer = new byte[buffsize];
            var md5 = MD5.Create();
            foreach (var path in dlinfo.dlList) {
                var target = path.Key;
                Debug.Log("CheckData : " + target);
                instinfo.Add(target);
                // A missing file has size 0, so its loop never runs and it gets the hash of empty
                // input; it then fails the comparison unless the manifest also lists size 0.
                var filesize = FileAcc.Size(target);
                instinfo.SetSize(target, (int)filesize);

                var fs = FileAcc.GetStream(target);

                md5.Initialize();
                for (long i = 0; i < filesize; ) {
                    // The block is the smaller of what is left and the buffer: a 20 MiB file reads
                    // 8, 8, then 4 MiB.
                    var readsize = filesize - i > buffsize ? buffsize : filesize - i;
                    try {
                        var size = fs.Read(buffer, 0, (int)readsize);
                        md5.TransformBlock(buffer, 0, size, null, 0);
                        i += size;
                    }
                    catch {
                        // A read error ends this file early; the partial hash then fails the
                        // comparison and the file is listed again.
                        break;
                    }
                    yield return null;
                }
                // Finalizing with zero extra bytes completes the hash so md5.Hash can be read.
                md5.TransformFinalBlock(buffer, 0, 0);
                instinfo.SetHash(target, md5.Hash);

                fs?.Dispose();
            }
            // The records are saved before the list is rebuilt, so the next run's comparison uses
            // these measured values.
            instinfo.Save();

            MakeDownloadList();
            isDoneCheck = true;
        }
    }
}
