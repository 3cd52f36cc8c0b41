using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using MHLab.PATCH.Compression.ZIP;
using MHLab.PATCH.Downloader;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security;
using System.Threading;
using TinyMessenger;
using UnityEngine;
using UnityThreading;

public class DownloadLauncher : MonoBehaviour
{
    public LauncherCustom launcherCustom;
    private List<TinyMessageSubscriptionToken> tokens;

    //UI
    public MainView mainView;
    private DownloadState curState = DownloadState.None;

    //Download file
    private string downloadFileName = string.Empty;
    private string compressFileName = "Lanvevia.zip";
    public string downloadPath = "download";
    public string decompressPath = "decompress";
    private long remoteZipSize;
    private string appPath;

    public ulong minDiskSpace = 10000;  //Mbyte
    private ulong diskSpace;
    private int freshSpaceTime = 10;  //秒
    private int secondCount = 0;
    private bool needCheck = true;

    private long curDownloadedSize = 0;

    int tryTime = 5;
    string remoteMd5 = string.Empty;
    FileDownloader downloader = null;
    private bool userPause = false;

    private long lastSize = 0L;
    private DateTime lastTime = DateTime.UtcNow;
    private int downloadSpeed = 0;
    Thread decompressThread = null;
    long zipedFileLength = 0;
    ActionThread downloadThread = null;
    long currentFileSize = 0;

    // Use this for initialization
    void Awake()
    {
        appPath = Directory.GetParent(Application.dataPath).FullName;
        downloadPath = appPath + Path.DirectorySeparatorChar + downloadPath;
        decompressPath = appPath + Path.DirectorySeparatorChar + decompressPath;
        UnityThreadHelper.EnsureHelper();
        LoadUrlConfig();
    }

    private void LoadUrlConfig()
    {
        string filePath = Application.streamingAssetsPath + "/config.json";
        if(File.Exists(filePath))
        {
            string jsonString =File.ReadAllText(filePath);
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(jsonString);
            ConstData.baseUrl = (string)data["baseUrl"];
            ConstData.remoteDownloaderUrl = (string)data["remoteUrl0"];
            ConstData.baseUrl2 = (string)data["baseUrl2"];
            ConstData.httpUrl = (string)data["httpUrl"];
        }
        else
        {
            UnityEngine.Debug.Log("FIND NO CONFIG JSON");

            mainView.ShowTipView("VersionCheckFail", () =>
            {
                Application.OpenURL("http://www.lanvevia.example/");
                Application.Quit();
            }, () =>
            {
                Application.Quit();
            }, "Confirm", "Exit");
        }
    }

    void Start()
    {
        HandleMsg();
        CheckResumeDownload();
    }

    private void CheckResumeDownload()
    {
        if(!Util.IsNetOk())
        {
            UnityEngine.Debug.Log("No Net Connect！！！");

            mainView.ShowTipView("BadNet", () =>
            {
                Application.Quit();
            }, () =>
            {
                CheckResumeDownload();
            }, "Exit", "Retry");
            return;
        } 

        string hashData = Util.GetRemoteData(ConstData.remoteDownloaderUrl + "hash.txt");
        if (hashData == string.Empty)
        {
            if(!Util.IsNetOk())
            {
                UnityEngine.Debug.Log("No Net Connect！！！");
                mainView.ShowTipView("BadNet", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    CheckResumeDownload();
                }, "Exit", "Retry");
            }
            else
            {
                //Get update failed ,server maintain or network change ,no recover suppot, so restart
                mainView.ShowTipView("ServerMaintain", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                }, "Exit", "Retry");
            }
            return;
        }

        string[] outdata = hashData.Split(',');
        remoteMd5 = outdata[0].ToLower();
        compressFileName = outdata[0] + ".zip";
        mainView.InitVersion(outdata[2].Trim());
        downloadFileName = outdata[1];
        NetworkController.manager.SendDataToServerWithoutParam(ConstData.launcherStart);

        if(!CheckNeedDownload())
        {
            StartLanveviaLauncher();
            return;
        }


        if (CheckRight() == false)
        {
            UnityEngine.Debug.Log("No Right to write！！！");
            mainView.ShowTipView("DownloadRightErr", () =>
            {
                Application.Quit();
            }, () =>
            {
                Application.Quit();
            }, "Confirm", "Exit");
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("error", "600", "No Right to write"), null);
            return;
        }



        if (GetRemoteFileLenState(ConstData.remoteDownloaderUrl + downloadFileName) == false)
        {
            UnityEngine.Debug.Log("Remote file not exit");
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("error", "600", "Remote file not exist"), null);
            return;
        }

        CheckLocalDownloadedFile();
        if (curDownloadedSize == remoteZipSize)          //这里是已经版本满足，下载完毕的文件和当前文件版本一致，直接进入解压过程
        {
            curState = DownloadState.DownloadFinish;
            mainView.ShowInstallView();
            minDiskSpace = Util.SubTwoUlong(minDiskSpace, (ulong)remoteZipSize / 1000000);
            UnityEngine.Debug.Log("Don't need download .start install");
        }
        else
        {
            if (curDownloadedSize == 0)    //如果本地文件没有，开始下载
            {
                mainView.FreshView(MainViewType.StartDownload);
                OnContinueEvent();
            }
            else
            {
                if (curDownloadedSize < remoteZipSize)           //存在下载文件，初始化
                {
                    float initProgress = (float)Math.Round(Util.GetFileLength(downloadPath + Path.DirectorySeparatorChar + compressFileName) / (decimal)remoteZipSize, 1);
                    mainView.InitPause(initProgress, Util.GetFileLength(downloadPath + Path.DirectorySeparatorChar + compressFileName), remoteZipSize);
                }
            }
        }
    }

    private void CheckLocalDownloadedFile()
    {
        curDownloadedSize = 0;
        if (File.Exists(downloadPath + Path.DirectorySeparatorChar + compressFileName))
        {
            curDownloadedSize = Util.GetFileLength(downloadPath + Path.DirectorySeparatorChar + compressFileName);
            if (remoteZipSize - curDownloadedSize == 0)     //检查md5下本
            {
                string md5 = Util.Md5SumOfFile(downloadPath + Path.DirectorySeparatorChar + compressFileName);
                md5 = md5.ToLower();
                UnityEngine.Debug.Log("File CHECK remote md5" + remoteMd5 + "  local  md5" + md5);
                if (remoteMd5 != md5)   //md5值不一致，重新下载
                {
                    curDownloadedSize = 0;
                    Util.CreateDirectory(downloadPath);
                }
            }
            else
            {
                if (remoteZipSize < curDownloadedSize)      //校验文件长度
                {
                    curDownloadedSize = 0;
                    Util.CreateDirectory(downloadPath);
                }
            }
        }
    }

    private void StartDownloadThread()
    {
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            mainView.SetState(DownloadState.Downloading);
            mainView.ShowPauseBtn();
        });
        tryTime = 5;
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            StartCoroutine("CheckDiskSpace");
            NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("start", "200", string.Empty), null);
            mainView.ShowLoadingView(true);
        });

        secondCount = 0;
        UnityEngine.Debug.Log("Begin Download");
        if (!Directory.Exists(downloadPath))
        {
            UnityEngine.Debug.Log("Begin Download delete file");
            Util.CreateDirectory(downloadPath);
        }

        try
        {
            downloadThread = UnityThreadHelper.CreateThread((thread) =>
            {
                bool downloaded = false;
                do
                {
                    if (tryTime != 5)
                    {
                        if (File.Exists(downloadPath + Path.DirectorySeparatorChar + compressFileName))
                        {
                            File.Delete(downloadPath + Path.DirectorySeparatorChar + compressFileName);
                        }

                    }
                    curState = DownloadState.Downloading;

                    if (tryTime <= 0)
                    {
                        break;
                    }
                    downloaded = DownloadFileFunc();
                    tryTime--;
                } while (downloaded == false);
            },false);
            downloadThread.Priority = System.Threading.ThreadPriority.Normal;
            downloadThread.Start();
        }
        catch (Exception ex)
        {
            OnException(ex);
        }
    }

    private bool DownloadFileFunc()
    {
        if (downloader != null)
        {
            downloader.Cancel = true;
            downloader = null;
        }

        downloader = new FileDownloader();
        downloader.ProgressChanged += downloader_ProgressChanged;
        downloader.DownloadComplete += downloader_Completed;
        downloader.OnException += OnException;
        try
        {
            downloader.Download(ConstData.remoteDownloaderUrl + downloadFileName, downloadPath, compressFileName);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log("Download Exception xxxx" + ex);
            OnException(ex);
            return false;
        }
        return true;
    }

    private void downloader_ProgressChanged(object sender, DownloadEventArgs e)
    {
        OnDownloadProgress(e.CurrentFileSize, e.TotalFileSize, e.PercentDone);
    }

#if !UNITY_WEBPLAYER
    void OnException(Exception ex)
    {
        UnityEngine.Debug.Log("exception==="+ex.Message);
        if (!Util.IsNetOk())
        {
            UnityEngine.Debug.Log("No Net Connect ！！！");
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                if (curState == DownloadState.Downloading)
                {
                    mainView.OnPauseBtnClick();
                }

                mainView.ShowTipView("BadNet", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    OnContinueEvent();
                }, "Exit", "Retry");


            });
            return;
        }
        if (ex.ToString().Contains("UnauthorizedAccessException"))
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                UnityEngine.Debug.Log("No Right to write！！！");
                mainView.ShowTipView("DownloadRightErr", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                }, "Confirm", "Exit");
                NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("error", "600", "No Right to write"), null);
            });
        }
        else if (ex.ToString().Contains("FileNotFoundException"))
        {
            if (curState == DownloadState.DownloadDecompress)
            {
                mainView.InstallFinish();
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("error", "600", "File Not Found Error"), null);
                    mainView.ShowTipView("InstallFail", () =>
                    {
                        Application.Quit();
                    }, () =>
                    {
                        Application.Quit();
                    }, "Confirm", "Exit");
                });
            }
            else
            {
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    mainView.ShowTipView("Restart", () =>
                    {
                        Application.Quit();
                    }, () =>
                    {
                        Application.Quit();
                    }, "Confirm", "Exit");
                });
            }
        }
        else if(ex.ToString().Contains("ThreadAbortException"))
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                mainView.ShowTipView("Restart", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                }, "Confirm", "Exit");
            });
        }
        else if(ex.ToString().Contains("WebException"))
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                mainView.ShowTipView("BadNet", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    OnContinueEvent();
                }, "Exit", "Retry");
            });
        }
        else
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                mainView.ShowTipView("Restart", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                }, "Confirm", "Exit");
            });
        }

        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            switch (curState)
            {
                case DownloadState.Downloading:
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("error", "600", ex.Message), null);
                    break;
                case DownloadState.DownloadDecompress:
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherInitialize, new NetworkController.NetData("error", "600", "Install fail"), null);
                    break;
                case DownloadState.DownloadFinish:
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatch, new NetworkController.NetData("error", "600", ex.Message), null);
                    break;
                case DownloadState.StartUpdater:
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherPatch, new NetworkController.NetData("error", "600", ex.Message), null);
                    break;
            }
           
        });
    }

    void downloader_Completed(object sender, EventArgs e)
    {
        if (userPause && ConstData.threadStop)
        {
            return;
        }

        if (!File.Exists(downloadPath + Path.DirectorySeparatorChar + compressFileName))
        {
            OnContinueEvent();
            return;
        }

        curDownloadedSize = Util.GetFileLength(downloadPath + Path.DirectorySeparatorChar + compressFileName);
        if (remoteZipSize - curDownloadedSize == 0)
        {
            string md5 = Util.Md5SumOfFile(downloadPath + Path.DirectorySeparatorChar + compressFileName);
            md5 = md5.ToLower();
            UnityEngine.Debug.Log("download Completed File CHECK remote md5" + remoteMd5 + "  local  md5" + md5);
            if (remoteMd5 == md5)
            {
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    StopAllCoroutines();
                    mainView.SetState(DownloadState.None);
                    mainView.ShowLoadingView(false);
                    curState = DownloadState.DownloadFinish;
                    mainView.ShowInstallView();
                    minDiskSpace = Util.SubTwoUlong(minDiskSpace, (ulong)remoteZipSize / 1000000);
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherDownload, new NetworkController.NetData("success", "200", string.Empty), null);
                });
                return;
            }
            else
            {
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    mainView.ShowTipView("Restart", () =>
                    {
                        Application.Quit();
                    }, () =>
                    {
                        Application.Quit();
                    }, "Confirm", "Exit");
                });
                UnityEngine.Debug.Log("download over ,check ms5 fail, delete unused file and restart" + compressFileName);
            }
        }
        OnContinueEvent();
    }

    void DecompressDownloadZip()
    {
        bool decompressFailed = false;
        ZIPCompressor.OnException += (e) => { decompressFailed = true; OnException(e); };
        if (!Directory.Exists(decompressPath))
        {
            Directory.CreateDirectory(decompressPath);
        }

        try
        {
            ZIPCompressor.ExtractZipFile(downloadPath + Path.DirectorySeparatorChar + compressFileName, null, decompressPath);
        }
        catch (Exception ex)
        {
            decompressFailed = true;
            if (Directory.Exists(downloadPath))
            {
                Directory.Delete(downloadPath, true);
            }
            if (Directory.Exists(decompressPath))
            {
                Directory.Delete(decompressPath, true);
            }

            UnityEngine.Debug.Log("Decompress failed, Restart>>>>>");
            OnException(ex);
        }
        finally
        {
            if (!userPause && !decompressFailed)
            {
                UnityEngine.Debug.Log("copy start >>>>>>>>");
                Util.CopyDirectory(decompressPath, appPath);
                mainView.InstallFinish();
                UnityEngine.Debug.Log("File Copy Over, Start update>>>>>");
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    NetworkController.manager.SendDataToServerWithParamEx(ConstData.launcherInitialize, new NetworkController.NetData("success", "200", string.Empty), null);
                });
                StartLanveviaLauncher();
            }
        }
    }

    void StartLanveviaLauncher()
    {
        curState = DownloadState.StartUpdater;
        UnityEngine.Debug.Log("StartLanveviaLauncher");
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            mainView.SetCloseBtnInteractable(false);
            StopAllCoroutines();
            try
            {
                if (downloadThread != null)
                {
                    downloadThread.AbortWaitForSeconds(0.001f);
                    downloadThread.Dispose();
                    downloadThread = null;
                }
                if (Directory.Exists(downloadPath))
                {
                    Directory.Delete(downloadPath, true);
                }

                if (Directory.Exists(decompressPath))
                {
                    Directory.Delete(decompressPath, true);
                }
            }
            catch (Exception e)
            {
                OnException(e);
                mainView.ShowTipView("Restart", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    Application.Quit();
                }, "Confirm", "Exit");
                return;
            }

            launcherCustom.StartUpdate();
            this.gameObject.SetActive(false);
        });


    }
#endif

    void HandleMsg()
    {
        tokens = new List<TinyMessageSubscriptionToken>();
        tokens.Add(Util.tinyMsgHub.Subscribe<UserPauseMessage>((data) =>
        {
            userPause = data.pause;

            if (userPause)
            {
                OnPauseEvent();
            }
            else
            {
                OnContinueEvent();
            }
        }));
        tokens.Add(Util.tinyMsgHub.Subscribe<UserInstallMessage>((data) =>
        {
            StopAllCoroutines();
            secondCount = 0;
            curState = DownloadState.DownloadDecompress;
            mainView.SetCloseBtnInteractable(true);
            try
            {
                mainView.Reset(100);
                mainView.PerformStep();
                decompressThread = new Thread(DecompressDownloadZip);
                decompressThread.Start();
                StartCoroutine("CheckDiskSpace");
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }));
    }

    void OnPauseEvent()
    {
        if (downloader != null)
        {
            downloader.Cancel = true;
            downloader = null;
        }

        userPause = true;
        needCheck = false;
        UnityEngine.Debug.Log("OnPauseEvent");
    }


    void OnContinueEvent()
    {
        if (!Util.IsNetOk())
        {
            UnityEngine.Debug.Log("No Net Connect！！！");
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                mainView.ShowTipView("BadNet", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    OnContinueEvent();
                }, "Exit", "Retry");
                mainView.OnPauseBtnClick();
            });
            return;
        }
        else
        {
            if (downloader != null)
            {
                downloader.Cancel = true;
                downloader = null;
            }
            userPause = false;
            needCheck = true;
            tryTime = 5;
            CheckLocalDownloadedFile();
            if (curDownloadedSize < remoteZipSize && remoteZipSize > 1)           //检查大小，不大于远端文件继续下载 remotezip==1原来下载的文件有连接错误，老文件内容获取不对应到新文件的大小
            {
                StartDownloadThread();
            }
            else
            {
                curState = DownloadState.DownloadFinish;
                mainView.ShowInstallView();
                minDiskSpace = Util.SubTwoUlong(minDiskSpace, (ulong)remoteZipSize / 1000000);
                UnityEngine.Debug.Log("Don't need download .start install");
            }
        }
    }

    void OnDownloadProgress(long currentFileSize, long totalFileSize, int percentageCompleted)
    {
        this.currentFileSize = currentFileSize;
        if (lastTime.AddSeconds(1) <= System.DateTime.UtcNow)
        {
            downloadSpeed = (int)((currentFileSize - lastSize) / (System.DateTime.UtcNow - lastTime).TotalSeconds);
            lastSize = currentFileSize;
            lastTime = System.DateTime.UtcNow;

            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                float progress = percentageCompleted / 100.0f;
                string speedtip = Util.GetSpeedTipString(downloadSpeed) + " " + Util.GetLefttimeStirng(totalFileSize - lastSize, downloadSpeed);
                mainView.UpdateViewInfo(progress, speedtip, currentFileSize, totalFileSize, downloadSpeed);

                if (!Util.IsNetOk())
                {
                    UnityEngine.Debug.Log("No Net Connect！！！");
                    mainView.ShowTipView("BadNet", () =>
                    {
                        Application.Quit();
                    }, () =>
                    {
                        OnContinueEvent();
                    }, "Exit", "Retry");
                    mainView.OnPauseBtnClick();
                }
            });
        }
    }

    private void OnApplicationQuit()
    {
        ConstData.threadStop = true;
        userPause = true;
        UnityEngine.Debug.Log("OnApplicationQuit====");
        if (decompressThread != null)
        {
            decompressThread.Interrupt();
            decompressThread.Abort();
            decompressThread = null;
        }

        if (curState != DownloadState.StartUpdater) //由于UIX框架有2个线程无法关闭，不得不使用杀掉进程的方式
            Process.GetCurrentProcess().Kill();
    }

    public bool GetRemoteFileLenState(string uri)
    {
        WebResponse response = null;
        long len = -1;
        bool result = false;
        try
        {
            WebRequest req = Util.GetRequest(uri);
            response = req.GetResponse();
            len = response.ContentLength;
        }
        catch (Exception ex)
        {
            OnException(ex);
            result = false;
        }
        finally
        {
            if (response != null)
            {
                response.Close();
            }
        }

        if (len > 0)
        {
            remoteZipSize = len;
            UnityEngine.Debug.Log("zipsize   " + remoteZipSize);
            result = true;
        }
        if (result == true)         //检查远端文件版本完整性
        {
            try
            {
                WebRequest req = Util.GetRequest(uri);
                ((HttpWebRequest)req).AddRange(len - 10);
                response = req.GetResponse();
                var statecode = ((HttpWebResponse)response).StatusCode;
                response.Close();

                if (statecode != HttpStatusCode.PartialContent && Directory.Exists(downloadPath))
                {
                    Directory.Delete(downloadPath, true);
                }
            }
            catch (Exception ex)
            {
                OnException(ex);
                result = false;
            }
        }
        return result;
    }

    public bool CheckRight()
    {
        string testFilePath = appPath + Path.DirectorySeparatorChar + "write.test";
        try
        {
            if (!Directory.Exists(appPath))
            {
                Util.CreateDirectory(appPath);
            }

            if (File.Exists(testFilePath))
                File.Delete(testFilePath);

            File.WriteAllText(testFilePath, "OK");
        }
        catch (UnauthorizedAccessException)
        {
            UnityEngine.Debug.Log("UnauthorizedAccessException>>>>>");
            return false;
        }
        catch (SecurityException)
        {
            UnityEngine.Debug.Log("SecurityException>>>>>");
            return false;
        }
        return true;
    }

    IEnumerator CheckDiskSpace()
    {
        yield return new WaitForEndOfFrame();
        while (true)
        {
            if (curState == DownloadState.StartUpdater)
                break;
            secondCount++;
            if (secondCount % freshSpaceTime == 0 && needCheck && curState == DownloadState.DownloadDecompress)
            {
                diskSpace = Util.GetDiskSpace();
                zipedFileLength = Util.GetDirectoryLength(decompressPath);
                if ((ulong)zipedFileLength / 1000000 + diskSpace < minDiskSpace)
                {
                    needCheck = false;
                    mainView.OnPauseBtnClick();
                    mainView.ShowTipView("DiskFull", () =>
                    {
                        Application.Quit();
                    }, () =>
                    {
                        needCheck = true;
                        mainView.OnContinueBtClick();
                    }, "Exit", "Retry");
                }
            }

            if (curState == DownloadState.Downloading && needCheck && secondCount % 5 == 0)
            {
                diskSpace = Util.GetDiskSpace();
                if (minDiskSpace > diskSpace + (ulong)currentFileSize / 1000000)
                {
                    needCheck = false;
                    mainView.OnPauseBtnClick();
                    mainView.ShowTipView("DiskFull", () =>
                    {
                        Application.Quit();
                    }, () =>
                    {
                        needCheck = true;
                        mainView.OnContinueBtClick();
                    }, "Exit", "Retry");
                }
            }

            yield return new WaitForSeconds(1);
        }
    }

    //是否需要下载onelap客户端
    private bool CheckNeedDownload()
    {
        if (File.Exists(appPath + Path.DirectorySeparatorChar + "lanvevia.exe") && File.Exists(appPath + Path.DirectorySeparatorChar + "version"))
            return false;
        return true;
    }
}
