/*
 * Holds where the CWF server is reached and the service account used; HostUrlData renders host and
 * port as the http base address that CwfUrlHelper builds on.
 */
using System;

namespace Melretro.SQLsafe.CWFPlugin.Common.Models
{
    public class CwfServerInfo
    {
        private HostUrlData _hostUrl;
        private string _serviceAccount;
        private string _serviceAccountPass;

        public CwfServerInfo()
        {
            // The initializer runs after HostUrlData's constructor, replacing localhost with this
            // machine's name while the port stays 9292.
            HostUrl = new HostUrlData { HostName = Environment.MachineName };
        }

        public HostUrlData HostUrl
        {
            get { return _hostUrl; }
            set { _hostUrl = value; }
        }

        public string ServiceAccount
        {
            get { return _serviceAccount; }
            set { _serviceAccount = value; }
        }

        public string ServiceAccountPass
        {
            get { return _serviceAccountPass; }
            set { _serviceAccountPass = value; }
        }
    }

    public class HostUrlData
    {
        private string _hostName;
        private string _portNumber;

        public HostUrlData()
        {
            HostName = "localhost";
            PortNumber = "9292";
        }
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        public string PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }

        public override string ToString()
        {
            return string.Format("http://{0}:{1}", HostName, PortNumber);
        }
    }
}
