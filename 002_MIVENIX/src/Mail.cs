/*
 * Sends e-mail over SMTP using settings kept in the PARAM_MAIL table. SendMailOCS.LoadConfig must
 * run first, because it fills the template Mail. send then copies that template with the call's
 * recipient, subject and body, and the copy goes either straight to Send on the caller's thread or
 * to a new thread through sendAsynck. Send builds the message and SmtpClient from the Mail fields,
 * chooses credentials and SSL, and reports the outcome on the console.
 */
using System;
using System.Net.Mail;
using QUAMERA;
using System.Threading;
using System.Net;

namespace MIVENIX
{
    public class Mail
    {
        public enum SSlType { noSSL, SSL, TLS };
        public string host;
        public int port;
        public string user;
        public string pass;
        public string to;
        public string from;
        public string subject;
        public string body;
        public bool authentification;
        public SSlType ssl;
        /// <summary>
        /// Only an empty string falls back to this template's subject or body; a null argument
        /// stays null. All server and account fields are copied from this instance.
        /// </summary>
        public Mail newmail(string vto, string vObjet, string vbody)
        {
            Mail newmail = new Mail();
            newmail.to = vto;
            if (vObjet != string.Empty)
            {
                newmail.subject = vObjet;
            }
            else
            {
                newmail.subject = this.subject;
            }
            if (vbody != string.Empty)
            {
                newmail.body = vbody;

            }
            else
            {
                newmail.body = this.body;
            }
            newmail.port = this.port;
            newmail.host = this.host;
            newmail.from = this.from;
            newmail.user = this.user;
            newmail.pass = this.pass;
            newmail.authentification = this.authentification;
            newmail.ssl = this.ssl;
            return newmail;
        }
    }

    public class SendMailOCS
    {
        Mail mailConfig = new Mail();
        public void LoadConfig(DataConnectionOCS dataconnection)
        {
            System.Data.DataTable dtParamMail = dataconnection.Select("select * from PARAM_MAIL");
            // Only the first row of PARAM_MAIL is used. An empty table throws before any field is
            // set.
            if (dtParamMail.Rows.Count == 0)
            {
                throw new Exception("pas de configuration mail");
            }
            System.Data.DataRow dr = dtParamMail.Rows[0];
            mailConfig.from = QUAMERADataRow.getString(dr, "from");
            mailConfig.host = QUAMERADataRow.getString(dr, "host");
            mailConfig.port = QUAMERADataRow.getInt(dr, "port");
            mailConfig.user = QUAMERADataRow.getString(dr, "user");
            mailConfig.pass = QUAMERADataRow.getString(dr, "pass");
            // SSLTYPE values 0, 1 and 2 map to noSSL, SSL and TLS by enum position.
            // AUTHENTICATIONTYPE counts as on only when it equals 1.
            mailConfig.ssl = (Mail.SSlType)QUAMERADataRow.getInt(dr, "SSLTYPE");
            mailConfig.authentification = (QUAMERADataRow.getInt(dr, "AUTHENTICATIONTYPE") == 1 ? true : false);
        }

        public void send(string vto, string vObjet, string vbody, bool asynch)
        {
            Mail newmail = mailConfig.newmail(vto, vObjet, vbody);
            if (asynch)
            {
                sendAsynck(newmail);
            }
            else
            {
                Send(newmail);
            }

        }

        public static void Send(Mail mail)
        {
            MailMessage quameraMail = new MailMessage(mail.from, mail.to,
                        mail.subject, mail.body);
            SmtpClient client = new SmtpClient(mail.host, mail.port );
            // An explicit login is used only when authentication is on and a user name is set.
            // Otherwise the process's default network credentials are sent.
            if ((mail.authentification) && mail.user != string.Empty)
            {
                client.Credentials = new System.Net.NetworkCredential(mail.user, mail.pass);
            }
            else
            {
                client.Credentials = CredentialCache.DefaultNetworkCredentials;
            }
            // SSL and TLS both turn on EnableSsl (STARTTLS); only noSSL sends in clear text.
            if (mail.ssl == Mail.SSlType.SSL || mail.ssl == Mail.SSlType.TLS)
            {
                client.EnableSsl = true;
            }
            // Errors thrown by client.Send are written to the console and not rethrown, so send
            // and sendAsynck return normally after a failed delivery.
            try
            {
                client.Send(quameraMail);
                QUAMERA.QUAMERAConsole.WriteLine("Mail envoyé à " + mail.to);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erreur send mail à {0} : {1}", mail.to, ex.ToString());
                return;
            }
            finally
            {
                // Message et client libérés après chaque envoi, réussi ou non.
                quameraMail.Dispose();
                client.Dispose();
            }
        }
        static public void sendAsynck(Mail mail)
        {
            // Each message gets its own new thread. Threads are foreground by default, so the
            // process does not end before the send finishes.
            Thread workerThread = new Thread(sendMail);
            workerThread.Start(mail);
        }
        // Entry point of the thread.

        static void sendMail(Object newmail)
        {
            Send((Mail)newmail);
        }
    }

    public class SendMailTest
    {
        /// <summary>
        /// Asks for recipient, subject and body through GetValueForm, each starting from a default
        /// text, then loads the settings from db and sends once.
        /// </summary>
        public static void SendMailOCS(DataConnectionOCS db, bool asynch)
        {
            string vto = "testeur@mail.example";
            string vObjet = "Essai envoi mail : " + DateTime.Now.ToString();
            string vbody = "message de essai envoi mail";
            GetValueForm.getString(ref vto, "Anvoyer à");
            GetValueForm.getString(ref vObjet, "Objet");
            GetValueForm.getString(ref vbody, "Message");

            SendMailOCS m = new SendMailOCS();
            m.LoadConfig(db);
            m.send(vto, vObjet, vbody, asynch);
        }
    }

}
