using System.Windows.Forms;
using QUAMERA;

namespace MIVENIX
{
    public interface CompteurQUAMERADisplayInterface
    {
        bool displayCount(int value);
        bool start();
        void stop();
        bool test();
    }

    /// <summary>
    /// Shows a counter as "name : value" in a control's Text, or on the QUAMERAConsole when no control
    /// is given.
    /// </summary>
    public class CompteurQUAMERADisplayOnControl : CompteurQUAMERADisplayInterface
    {
        Control _displayControl;
        string _name = "Compteur";
        public CompteurQUAMERADisplayOnControl(string name, Control displayControl)
        {
            _displayControl = displayControl;
            _name = name;
        }
        public override string ToString()
        {
            return "QUAMERAConsole";
        }
        public bool displayCount(int value)
        {
            display(_name + " : " + value.ToString());
            return true;
        }
        private void display(string msg)
        {
            if (_displayControl != null)
            {
                MethodInvoker method = new MethodInvoker(
               delegate { _displayControl.Text = msg; });

                // Control properties may only be set on the thread that owns the control, so a
                // call from a worker thread is marshalled with Invoke. Invoke blocks until the UI
                // thread has run it.
                if (_displayControl.InvokeRequired)
                {
                    _displayControl.Invoke(method); // invoke it on its own thread
                }
                else
                {
                    method.Invoke(); // invoke it on this thread
                }               
            }
            else
            { 
                QUAMERAConsole.WriteLine(msg); 
            }
        }

        public bool start()
        {
            display(_name + " démarré"); 
            return true;
        }

        public void stop()
        {
            // nothing todo
        }

        public bool test() { return true; }
    }


}
