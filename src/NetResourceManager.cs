/*
 * Keeps remote resource files cached under the app's persistent data path, using a "NetResource"
 * config in which each row gives a key, file type, MD5 and URL. StartDownload checks every file's
 * hash on a background worker and downloads any file that is missing or stale. Each download is
 * handed to a coroutine, while the worker thread waits on shared fields for the result. A stored
 * config version means a completed pass is not repeated. LoadNetImage reads cached files into UI
 * textures, waiting until a download pass finishes, and UpdateMD5 rebuilds the config file with
 * fresh hashes.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class NetResourceManager {

    static NetResourceManager instance;

    /// <summary>
    /// Maps each config key to its row, while m_resourceList keeps the keys in the order they were
    /// loaded for iteration.
    /// </summary>
    Dictionary<string, NetResource> m_urls = new Dictionary<string, NetResource>();

    List<string> m_resourceList = new List<string>();

    class NetResource
    {
        public string type;
        public string md5;
        public string url;
    }

    string persistentDataPath;

    /// <summary>
    /// Set by Download and cleared by the _Download coroutine, so at most one file is fetched at a
    /// time.
    /// </summary>
    bool isDownloadingFile;

    byte[] downloadingBytes;

    /// <summary>
    /// The first non-empty comment from the config, written back as the file's first line by
    /// UpdateMD5.
    /// </summary>
    string commentLine;
    NetResourceManager()
    {
        if (ResourceManager.Singleton == null)
        {
        }
        persistentDataPath = UnityEngine.Application.persistentDataPath;
        // Loading the config in the constructor means the lazily created Singleton is ready to use
        // on first access.
        LoadConfig();
    }


    public static NetResourceManager Singleton
    {
        get
        {
            if (instance == null)
            {
                instance = new NetResourceManager();
            }
            return instance;
        }
        private set { }
    }

    public bool IsDownloading
    {
        get;private set;
    }

    void LoadConfig()
    {
        m_resourceList.Clear();
        m_urls.Clear();
        commentLine = null;

        CapsConfig.LoadConfigFile("NetResource", (values) =>
        {
            NetResource nr = new NetResource();
            nr.type = values[1];
            nr.md5 = values[2];
            nr.url = values[3];
            // Dictionary.Add throws on a duplicate key, so each key may appear only once in the
            // config.
            m_urls.Add(values[0], nr);

            m_resourceList.Add(values[0]);
        },(comment)=> 
        {
            if(string.IsNullOrEmpty(commentLine))
            {
                commentLine = comment;
            }
        });
    }

    public string GetUrl(string key)
    {
        if (m_urls.ContainsKey(key))
        {
            return m_urls[key].url;
        }
        return string.Empty;
    }

    public string GetLocalPath(string key)
    {
        if (m_urls.ContainsKey(key))
        {
            // For example, key "bg" with type "png" gives persistentDataPath + "/bg.png"; unknown
            // keys give an empty string.
            return persistentDataPath + "/" + key + "." + m_urls[key].type;
        }
        return string.Empty;
    }

    public string GetLocalUrl(string key)
    {
        if (m_urls.ContainsKey(key))
        {
            return "file:///" + persistentDataPath + "/" + key + "." + m_urls[key].type;
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Only the latest image load is tracked, so a second LoadNetImage call replaces the handle
    /// that StopLoadNetImage would stop.
    /// </summary>
    IEnumerator _LoadCacheImageCoroutine;
    /// <summary>
    /// 根据key 获取 网络资源
    /// </summary>
    /// <param name="t"></param>
    /// <param name="key"></param>
    public void LoadNetImage(UITexture t,string key,Action finishCb) {
        string localPath = GetLocalPath(key);
        // Nothing is loaded, and finishCb is never called, when the file has not been cached yet.
        if (File.Exists(localPath))
        {
            _LoadCacheImageCoroutine = _LoadCacheImage(t,key,finishCb);
            BaseApplication.BaseSingleton.StartCoroutine(_LoadCacheImageCoroutine);
        }
    }

    public void StopLoadNetImage()
    {
        if(_LoadCacheImageCoroutine!=null)
        {
            BaseApplication.BaseSingleton.StopCoroutine(_LoadCacheImageCoroutine);
        }
    }

    IEnumerator _LoadCacheImage(UITexture t, string key, Action finishCb)
    {
        // Waits frame by frame while a StartDownload pass is running, so the file being read is
        // not one that is still being replaced.
        while (IsDownloading)
        {
            yield return null;
        }
		var www = new WWW(GetLocalUrl(key));
        yield return www;
        t.mainTexture = www.texture;
        if (finishCb != null)
        {
            finishCb();
        }
        _LoadCacheImageCoroutine = null;
    }

    public static void WriteDataIntoFile(string path, byte[] data)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        // The existing file is deleted first because FileMode.CreateNew throws when the file
        // exists.
        using (FileStream fs = new FileStream(path, FileMode.CreateNew))
        {
            fs.Write(data, 0, data.Length);
        }
    }

    public static byte[] LoadDataFromFile(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }
        using (FileStream fs = new FileStream(path, FileMode.Open))
        {
            byte[] data = new byte[fs.Length];
            // A single Read call is relied on to fill the whole buffer, and its return value is
            // not checked.
            int r = fs.Read(data, 0, data.Length);
            return data;
        }
    }

    public string GetMD5(byte[] data)
    {
        var md5 = new MD5CryptoServiceProvider();
        byte[] b = md5.ComputeHash(data);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < b.Length; i++)
        {
            // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 becomes a
            // 32-character string that can be compared with the config values.
            sb.Append(b[i].ToString("x2"));
        }
        return sb.ToString();
    }

    public void UpdateMD5()
    {
        LoadConfig(); // 重新读取文件 防止出现覆盖的情况
        for (int i = 0; i < m_resourceList.Count; i++)
        {
            var key = m_resourceList[i];
            var url = GetUrl(key);
            // sync
            Debug.LogWarning("正在更新" + url);
            WWW www = new WWW(url);
            // Blocks the calling thread in 50 ms steps until each URL finishes, one resource after
            // another.
            while (!www.isDone)
            {
                Thread.Sleep(50);
            }
            var md5 = GetMD5(www.bytes);
            m_urls[key].md5 = md5;
        }
        Debug.LogWarning("更新完成");

        StringBuilder content = new StringBuilder();
        content.Append(commentLine);
        content.Append("\n");
        // Rows are written as key, type, MD5 and URL separated by tabs, matching the four columns
        // LoadConfig reads.
        foreach (KeyValuePair<string, NetResource> kv in m_urls)
        {
            content.Append(kv.Key);
            content.Append("\t\t\t");
            content.Append(kv.Value.type);
            content.Append("\t\t");
            content.Append(kv.Value.md5);
            content.Append("\t\t");
            content.Append(kv.Value.url);
            content.Append("\n");
        }

        // Writes into the project's Assets/Resources folder, which is where the config is read
        // back from.
        string path = Application.dataPath + "/Resources/Config/NetResource.txt";
        WriteDataIntoFile(path, Encoding.UTF8.GetBytes(content.ToString()));

    }

    public void ClearCache()
    {
        // 删除数据
        for (int i = 0; i < m_resourceList.Count; i++)
        {
            var key = m_resourceList[i];
            var localPath = GetLocalPath(key);
            if (File.Exists(localPath))
            {
                File.Delete(localPath);
            }
        }
    }

    public void StartDownload()
    {
        // Example: if DownloadedConfigVersion is 3 and DownloadedNetResource is 3, the method
        // returns; if the latter is 2, a pass runs. Without a DownloadedConfigVersion key, a pass
        // always runs.
        int configVersion = 0;
        if (DB.HasKey("DownloadedConfigVersion"))
        {
            var cfv = DB.GetInt("DownloadedConfigVersion");
            if(cfv > configVersion)
            {
                configVersion = cfv;
            }
            long savedVersion = DB.GetInt("DownloadedNetResource");
            if (savedVersion >= configVersion)
            {
                return; 
            }
        }

        bool success = true;
        IsDownloading = true;

        // The first delegate runs the checks and downloads as background work; the second runs
        // after it finishes and records the version.
        BaseApplication.BaseSingleton.RunAsync(()=> {
            // check is need to download
            for (int i = 0; i < m_resourceList.Count; i++)
            {
                var key = m_resourceList[i];
                var localPath = GetLocalPath(key);
                // check local data is download or not
                if (File.Exists(localPath))
                {
                    var localData = LoadDataFromFile(localPath);
                    var localMd5 = GetMD5(localData);
                    // A cached file is downloaded again only when its hash differs from the one in
                    // the config.
                    if (!localMd5.Equals(m_urls[key].md5))
                    {
                        // download data
                        success &= Download(key);
                    }
                }
                else
                {
                    // download data
                    success &= Download(key);
                }
            }
        }, () => {
            // download finish
            if (success)
            {
                DB.SetInt("DownloadedNetResource", configVersion);
            }
            // Clearing this releases any _LoadCacheImage coroutines that are waiting.
            IsDownloading = false;
        });
    }

    bool Download(string key)
    {
        // Runs on the StartDownload worker thread: the coroutine starts from RunAsync's completion
        // callback, and this thread polls the flag until _Download clears it.
        isDownloadingFile = true;
        downloadingBytes = null;
        BaseApplication.BaseSingleton.RunAsync(() =>
        {
        }, () => {
            BaseApplication.BaseSingleton.StartCoroutine(_Download(key));
        });
        while (isDownloadingFile)
        {
            Thread.Sleep(50);
        }
        if (downloadingBytes == null || downloadingBytes.Length == 0)
        {
            return false;
        }
        
        var md5 = GetMD5(downloadingBytes);
        // check is md5 is what we need
        if (!md5.Equals(m_urls[key].md5))
        {
            // error
            return false;
        }
        var path = GetLocalPath(key);
        WriteDataIntoFile(path, downloadingBytes);
        return true;
    }

    IEnumerator _Download(string key)
    {
        var www = new WWW(GetUrl(key));
        yield return www;

        // The bytes are stored before the flag is cleared, so the waiting Download loop always
        // sees the result for this key.
        downloadingBytes = www.bytes;
        isDownloadingFile = false;
    }
}
