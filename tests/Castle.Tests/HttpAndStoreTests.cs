using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The game's own web and store code on the BestHTTP and Unity IAP stand-ins: a head picture that
// CloudLoginManager fetches from a listener on 127.0.0.1, and purchases through IAPManager against the
// store that answers unpaid.
[Collection("Engine")]
public class HttpAndStoreTests : IDisposable
{
    public HttpAndStoreTests()
    {
        FrameLoop.Reset();
        CloudLoginManager.Instance = null;
    }

    public void Dispose()
    {
        CloudLoginManager.Instance = null;
        IAPManager.verifyFailed = null;
        IAPManager.verifySuccess = null;
        StandardPurchasingModule.TestPaysNextPurchase(null);
        FrameLoop.Reset();
    }

    [Fact]
    public void HeadPictureIsReadFromTheListenerThroughTheCallback()
    {
        string prefix = "http://127.0.0.1:" + FreePort() + "/";
        using (HttpListener listener = new HttpListener())
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            string askedPath = null;
            Task serve = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                askedPath = context.Request.Url.AbsolutePath;
                byte[] png = PngHeader(3, 2);
                context.Response.ContentType = "image/png";
                context.Response.OutputStream.Write(png, 0, png.Length);
                context.Response.Close();
            });

            new CloudLoginManager();
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            int callbackThread = 0;
            bool called = false;
            Texture2D head = null;
            CloudLoginManager.Instance.DownLoadHead(prefix + "head.png", texture =>
            {
                called = true;
                head = texture;
                callbackThread = Thread.CurrentThread.ManagedThreadId;
            });

            // The answer comes back on the frame loop, as BestHTTP's callbacks do in Unity.
            Stopwatch clock = Stopwatch.StartNew();
            while (!called && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                FrameLoop.RunFrame();
                Thread.Sleep(5);
            }

            Assert.True(called);
            Assert.True(serve.Wait(TimeSpan.FromSeconds(5)));
            Assert.Equal("/head.png", askedPath);
            Assert.Equal(mainThread, callbackThread);
            Assert.Equal(3, head.width);
            Assert.Equal(2, head.height);
        }
    }

    [Fact]
    public void PurchaseFailsAgainstTheUnpaidStore()
    {
        UIWindowManager windows = new UIWindowManager();
        // Made through the manager first, so the box's shared instance is this manager's window.
        UIMessageBox box = windows.CreateWindow<UIMessageBox>();
        // The message box pops up in the application's current state.
        bool ownApp = BaseApplication.BaseSingleton == null;
        if (ownApp)
            new ShopApp().ChangeState(0);
        try
        {
            new PaymentManager();
            int failures = 0;
            int verified = 0;
            IAPManager.verifyFailed = () => failures++;
            IAPManager.verifySuccess = (product, token, payload) => verified++;
            PayImplement store = new IAPManager();
            store.AddProduct("coins_pack_1");
            store.InitPayment();
            Assert.True(PaymentManager.GetInstance().InitPaymentSDKResult);

            store.Purchase("coins_pack_1", PurchaseMethod.Unity_IAP, string.Empty);
            Assert.Equal(1, failures);
            Assert.True(windows.IsVisible<UIMessageBox>());
            Assert.Equal(Localization.Get("PurchaseFailed"), box.GetChildComponent<UILabel>("MessageLabel").text);

            // Even paid (by the test's own hook), a receipt that no key can verify is turned down.
            StandardPurchasingModule.TestPaysNextPurchase("{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.1\",\"Payload\":\"{}\"}");
            store.Purchase("coins_pack_1", PurchaseMethod.Unity_IAP, string.Empty);
            Assert.Equal(2, failures);
            Assert.Equal(0, verified);
        }
        finally
        {
            if (ownApp)
                typeof(BaseApplication).GetProperty("BaseSingleton").SetValue(null, null);
        }
    }

    // The least application for a state to pop windows up in.
    sealed class ShopApp : BaseApplication
    {
        public override void CalcWH()
        {
        }

        public override void Init()
        {
        }

        protected override State DoCreateState(int statEnum)
        {
            return new State();
        }
    }

    static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // The signature and IHDR chunk of a PNG: enough for its size to be read.
    static byte[] PngHeader(int width, int height)
    {
        return new byte[]
        {
            0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A,
            0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
            (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
            (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height,
            8, 6, 0, 0, 0
        };
    }
}
