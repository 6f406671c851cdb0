using System;
using System.Web.Mail;
using System.Threading;
using System.Text;
using System.Configuration;
using System.Diagnostics;

namespace EditVoicepack {

	/// <summary>
	/// This class is responsible for sending emails to update requesters.
	/// </summary>
	public class SendMail {
		private Request r;

		/// <summary>
		/// Template pattern: static function to send mail in a thread.
		/// </summary>
		/// <param name="r">The request to send mail about.</param>
		private SendMail(Request r) {
			this.r = r;
			// The mail is sent on a separate thread so the caller does not wait on SMTP. A failure
			// on this thread is written to the trace, not seen by the caller.
			Thread t = new Thread(new ThreadStart(DoSend));
			t.Name = "SendMail";
			t.Priority = ThreadPriority.BelowNormal;
			t.Start();
		}

		/// <summary>
		/// Send a mail
		/// </summary>
		private void DoSend() {
			MailMessage message = new MailMessage();
			message.From = "reviewer@editvoicepack.example";
			message.To = r.Email;
			// The state name is used unchanged in the subject line. The body below uses it in
			// lower case, for example "approved".
			message.Subject = String.Format("EditVoicepack Modification Request - {0}: {1}", r.State.ToString(), r.Modification.Identifier);

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0},\r\n\r\n", r.Name);
			sb.AppendFormat("Your EditVoicepack modification request for '{0}' has been {1} by {2}.\r\n\r\n", r.Modification.Identifier, r.State.ToString().ToLower(), r.ReviewerName);
			if (r.State == States.Approved) {
				sb.Append("EditVoicepack users around the world are already now receiving updated modifications based on your request. ");
				sb.Append("Thank you for helping to improve EditVoicepack for all users.\r\n\r\n");
			}
			else {
				sb.Append("Even though this request was rejected, your effort to improve the quality of EditVoicepack for all users is appriciated.\r\n\r\n");
			}
			// The reviewer comment block is left out only when the comment is exactly empty. A
			// comment made of whitespace is still included.
			if (r.StateChangeComment != "") {
				sb.Append("Reviewer comment:\r\n");
				sb.Append(r.StateChangeComment);
				sb.Append("\r\n\r\n");
			}
			sb.Append("Please visit http://www.editvoicepack.example to see the status of this or other requests.\r\n\r\n");

			sb.Append("Regards,\r\n");
			sb.Append(r.ReviewerName);
			sb.Append("\r\n\r\n");
			sb.Append("-------------------------\r\n");
			sb.AppendFormat("This email has been automatically generated and sent to the address '{0}' ", r.Email);
			sb.Append("as this address was entered into EditVoicepack (http://www.editvoicepack.example). ");
			sb.Append("No more emails will be sent due to this specific request; however other requests in the system might generate emails to the same email address. ");
			sb.Append("If you have not uploaded any data with EditVoicepack, another person has entered your email address into the system. If this is the case, please send a mail to reviewer@editvoicepack.example.");

			message.Body = sb.ToString();
			// The SmtpServer key of the appSettings names the server, when it is set
			string smtpServer = ConfigurationManager.AppSettings["SmtpServer"];
			SmtpMail.SmtpServer = smtpServer != null ? smtpServer : "smtp.xs4all.nl";
			try {
				SmtpMail.Send(message);
			}
			catch (Exception e) {
				Trace.WriteLine(String.Format("The mail to '{0}' could not be sent: {1}", r.Email, e.Message), "SendMail");
			}
		}

		/// <summary>
		/// Send an email if the state is different than pending, and the email address is not empty
		/// </summary>
		/// <param name="r">The request to send mail about.</param>
		public static void Send(Request r) {
			// Pending requests and requests without an address produce no mail. Any other state,
			// approved or rejected, sends one.
			if (r.State != States.Pending && r.Email != "")
				new SendMail(r);
		}
	}
}
