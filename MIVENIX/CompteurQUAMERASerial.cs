using System;
using System.IO.Ports;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Afficheur de compteur sur un port série (COMn, 9600 bauds, 8N1) : chaque valeur est
    /// envoyée en texte suivi d'un retour chariot.
    /// </summary>
    public class CompteurQUAMERASerial : CompteurQUAMERADisplayInterface
    {
        SerialPort _port;

        public CompteurQUAMERASerial(int comPort)
        {
            _port = new SerialPort("COM" + comPort.ToString(), 9600, Parity.None, 8, StopBits.One);
            _port.WriteTimeout = TouchPanelTimeOut_ms.send_serial;
        }

        public override string ToString()
        {
            return _port.PortName;
        }

        private bool open()
        {
            try
            {
                if (!_port.IsOpen) _port.Open();
                return true;
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur ouverture " + _port.PortName + " : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Faux si le port ne s'ouvre pas ou si l'envoi échoue.
        /// </summary>
        public bool displayCount(int value)
        {
            if (!open()) return false;
            try
            {
                _port.Write(value.ToString() + "\r");
                return true;
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur envoi " + _port.PortName + " : " + e.Message);
                return false;
            }
        }

        public bool start()
        {
            return open();
        }

        public void stop()
        {
            if (_port.IsOpen) _port.Close();
        }

        public bool test()
        {
            return open();
        }
    }
}
