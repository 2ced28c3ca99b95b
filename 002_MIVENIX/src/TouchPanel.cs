/*
 * Defines the touch panel models and a reader peripheral that keeps the IP address parsed from its
 * connection text.
 */
using System;
using QUAMERA;
using System.Net;

namespace MIVENIX
{
    public enum ModeleTouchPanel
    {
        unknown = 0,
        IOVU = 1,
        chipsee = 2,
        PCWindows = 3
    }

    public class TouchPanel : ReaderBase
    {
        protected IPAddress _IP;
        public TouchPanel(int v_id)
            : base(v_id)
        {
            typePeriph = Periph.type.TouchPanel;
            _name = "TouchPanel " + v_id;
        }
        public IPAddress IP
        {
            get { return _IP; }
        }
        protected override void setconnexionInfo(string value)
        {
            base.setconnexionInfo(value);
            // Only the text before the first colon is parsed, so "host:port" keeps the host. If
            // that text is not a valid IP, TryParse leaves _IP null and ToStringDetails ends with
            // an empty address.
            System.Net.IPAddress.TryParse(_connexionInfo.Split(':')[0], out _IP);
        }

        public override string ToStringDetails()
        {
            return base.ToStringDetails() + " - " + (_IP != null ? _IP.ToString() : "");
        }
    }
}
