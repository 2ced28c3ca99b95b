/*
 * A WebClient variant for sync calls, created through init. init applies the configured proxy when
 * one is set and turns off Expect: 100-continue globally. Each request is sent as HTTP/1.0 with a
 * keep-alive setting held in one static flag shared by all instances. The flag is switched off
 * after a connection-failure exception and back on after the next successful DownloadString or
 * UploadValues.
 */
using System;
using System.Net;
using QUAMERA;
namespace OCSSynchro
{
    class WEBClientOCSSynchro : WebClient
    {
        private const Boolean KEEPALIVE_DEFAUT = true;
        private static Boolean _KeepAlive = KEEPALIVE_DEFAUT;
        private static object lockKeepAlive = new object();
        public static Boolean KeepAlive
        {
            set
            {
                QUAMERAConsole.WriteLine("WEBClientOCSSynchro.KeepAlive = " + value);
                lock (lockKeepAlive)
                {
                    _KeepAlive = value;
                }
            }
        }

        public static WEBClientOCSSynchro init()
        {
            WEBClientOCSSynchro client;
            if (ConfigSynchro.config.proxyConnection != "")
            {
                ServicePointManager.Expect100Continue = false;

                client = new WEBClientOCSSynchro();

                var proxyObject = new WebProxy(ConfigSynchro.config.proxyConnection, true);
                client.Proxy = proxyObject;
            }
            else
            {
                ServicePointManager.Expect100Continue = false;

                client = new WEBClientOCSSynchro();
            }
            return client;
        }
        /// <summary>
        /// Private, so instances come only from init; every request carries a form-urlencoded
        /// content type.
        /// </summary>
        private WEBClientOCSSynchro()
        {
            Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            Headers.Add("User-Agent: Other");
        }

        void treatException(Exception ex)
        {
            if (ex.Message.ToLower()=="impossible de se connecter au serveur distant" && _KeepAlive) KeepAlive = false;
        }
        /// <summary>
        /// Hides the base method rather than overriding it, so the keep-alive tracking runs only
        /// when the call goes through a WEBClientOCSSynchro reference.
        /// </summary>
        public new String DownloadString(String address)
        {
            try
            {
                var s = base.DownloadString(address);
                if (!_KeepAlive) KeepAlive = true;
                return s;
            }
            catch (Exception e)
            {
                treatException(e);
                throw;
            }
        }

        public new Byte[] UploadValues(String address, String method, System.Collections.Specialized.NameValueCollection data)
        {
            try
            {
                var s = base.UploadValues(address, method, data);
                if (!_KeepAlive) KeepAlive = true;
                return s;
            }
            catch (Exception e)
            {
                treatException(e);
                throw;
            }
        }
        
        /// <summary>
        /// Applies the current shared keep-alive flag to each new request.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var w = (HttpWebRequest)base.GetWebRequest(uri);
            w.ProtocolVersion = HttpVersion.Version10;
            w.KeepAlive = _KeepAlive;
            return w;
        }
    }
}
