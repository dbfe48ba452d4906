/*
 * Sends one plain-text UTF-8 email over SMTP with SSL and reports the outcome through a callback.
 * Send builds the client and message, with host and port overridable by the smtpHost and smtpPort
 * command-line arguments, then starts SendAsync. SendCompletedCallback receives the result and
 * passes null on success or an error text. It then clears the stored callback.
 */
using System;
using System.Net.Mail;
using System.Text;
using System.Net;
using System.Net.Security;
using Utils;

public class MailSender : Singleton<MailSender>
{
    /// <summary>
    /// A single slot: a second Send before the first completes replaces the callback that the first
    /// result will use.
    /// </summary>
    Action<string> callback;

    public void Send(string from, string userName, string to, string subject, string body, Action<string> callback)
    {
        this.callback = callback;
        // A non-numeric smtpPort argument makes int.Parse throw a FormatException before anything
        // is sent.
        SmtpClient client = new SmtpClient
        {
            Host = ApplicationEx.TryGetCmdArg("smtpHost", out var host) ? host : "mail.quizmail.example",
            Port = ApplicationEx.TryGetCmdArg("smtpPort", out var port) ? int.Parse(port) : 25025,
            EnableSsl = true,
            DeliveryMethod = SmtpDeliveryMethod.Network,
            UseDefaultCredentials = false,
            Credentials = new NetworkCredential("game@quizmail.example", "YOUR_SMTP_PASSWORD"),


        };
        
        MailAddress fromMail = new MailAddress(from, userName, Encoding.UTF8);
        MailAddress toMail = new MailAddress(to);
        MailMessage message = new MailMessage(fromMail, toMail)
        {
            Body = body,
            BodyEncoding = Encoding.UTF8,
            Subject = subject,
            SubjectEncoding = Encoding.UTF8,
        };
        client.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
        // This replaces a process-wide callback, so it governs certificate checks for every
        // connection managed through ServicePointManager. It accepts a certificate only when there
        // are no SSL policy errors.
        ServicePointManager.ServerCertificateValidationCallback = delegate (object s, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
        // The subject travels as the user token and prefixes the completion log lines.
        string userState = subject;
        client.SendAsync(message, userState);
        // Not disposed here: SendAsync writes the message only after connecting, and a disposed message fails the send.
    }


    void SendCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
        String token = (string)e.UserState;
        string errStr = null;

        // errStr stays null only when the send was neither cancelled nor failed. An error's text
        // takes precedence over the cancel message.
        if (e.Cancelled)
        {
            errStr = "Send canceled";
            DebugEx.Log(String.Format("[{0}] " + errStr, token));
        }
        if (e.Error != null)
        {
            errStr = e.Error.ToString();
            DebugEx.Log(String.Format("[{0}] {1}", token, errStr));
        }
        else
        {
            DebugEx.Log("Message sent.");
        }

        callback(errStr);
        callback = null;
    }
}
