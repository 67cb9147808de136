// Stand-in for UnityEngine.SystemInfo (Unity engine): a mid-range Android phone (OpenGL ES 3, 3 GB); the device id is
// made from the machine and user names, so it stays the same between runs.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.OpenGLES3; } }
        public static int graphicsShaderLevel { get { return 35; } }
        public static int systemMemorySize { get { return 3072; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
        }
    }
}
