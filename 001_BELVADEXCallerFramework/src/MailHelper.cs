/*
 * Sends a plain-text, UTF-8, high-priority email over SMTP, with optional attachments in the
 * second overload. Both overloads build the MailMessage the same way and log in with the sender
 * address and password. They send synchronously, so an SMTP failure reaches the caller as an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
 
namespace BELVADEX.Caller.Framework
{
    /// <summary>
    /// 邮箱操作类
    /// </summary>
    public class MailHelper
    {
        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="fromAddress">发件人邮箱</param>
        /// <param name="fromPassword">发件人密码</param>
        /// <param name="smtpAddress">邮箱服务器地址</param>
        /// <param name="toAddressList">收件人邮箱</param>
        /// <param name="title">邮件标题</param>
        /// <param name="content">邮件内容</param>
        public static void Send(string fromAddress, string fromPassword, string smtpAddress, IEnumerable<string> toAddressList, string title
            , string content)
        {
            MailMessage mailMessage = new MailMessage();
            // Each entry is parsed as an address when it is added, so a malformed one throws
            // before any connection is made.
            foreach (string toAddress in toAddressList)
            {
                mailMessage.To.Add(toAddress);
            }
            // The sender address also serves as the SMTP user name in the credentials below.
            mailMessage.From = new MailAddress(fromAddress);
            mailMessage.Subject = title;
            mailMessage.Body = content;
            mailMessage.BodyEncoding = Encoding.UTF8;
            mailMessage.IsBodyHtml = false;
            mailMessage.Priority = MailPriority.High;
            // Only Host is set here, so the port and SSL come from the client's defaults or the
            // application configuration.
            SmtpClient smtpClient = new SmtpClient();
            smtpClient.Credentials = new NetworkCredential(fromAddress, fromPassword);
            smtpClient.Host = smtpAddress;

        try
        {
                smtpClient.Send(mailMessage);
            }
            finally
            {
            }
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="fromAddress">发件人邮箱</param>
        /// <param name="fromPassword">发件人密码</param>
        /// <param name="smtpAddress">邮箱服务器地址</param>
        /// <param name="toAddressList">收件人邮箱</param>
        /// <param name="title">邮件标题</param>
        /// <param name="content">邮件内容</param>
        public static void Send(string fromAddress, string fromPassword, string smtpAddress, IEnumerable<string> toAddressList, string title
            , string content,List<Attachment> attas)
        {
            MailMessage mailMessage = new MailMessage();
            foreach (string toAddress in toAddressList)
            {
                mailMessage.To.Add(toAddress);
            }
            mailMessage.From = new MailAddress(fromAddress);
            mailMessage.Subject = title;
            mailMessage.Body = content;
            mailMessage.BodyEncoding = Encoding.UTF8;
            mailMessage.IsBodyHtml = false;
            mailMessage.Priority = MailPriority.High;

            // A null or empty list sends the mail with no attachments.
            if (attas!=null && attas.Count>0)
            {
                foreach(Attachment att in attas)
                {
                    // Attachment does not override equality, so Contains matches by reference. The
                    // same instance listed twice is attached only once.
                    if (!mailMessage.Attachments.Contains(att))
                    {
                        mailMessage.Attachments.Add(att);
                    }
                }
            }

    
            SmtpClient smtpClient = new SmtpClient();
            smtpClient.Credentials = new NetworkCredential(fromAddress, fromPassword);
            smtpClient.Host = smtpAddress;

            try
            {
                smtpClient.Send(mailMessage);
            }
            catch (Exception ex)
            {
                // On a send failure the client is disposed before the exception is thrown on to
                // the caller.
                smtpClient.Dispose();

                throw ex;
            }
            finally
            {
            }
        }
    }
}
