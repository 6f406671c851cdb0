/*
 * Tests the request flow. Requests are uploaded and read back through Initialize, listed by state,
 * and reviewed through feedbacks that are also saved and read. A review saves the new states and
 * mails the requester. Each test first moves into a new temporary directory, where the request
 * data file is made. The review test runs a minimal SMTP listener on a background thread, and
 * polls with a time limit for the mails and trace output it expects.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

namespace EditVoicepack.Tests
{
	/// <summary>
	/// The request data file lies in the current directory, so these tests run one at a time.
	/// </summary>
	public class RequestTests
	{
		static string NewCurrentDirectory()
		{
			// A directory named by a new GUID keeps the files of each test apart.
			string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(directory);
			Directory.SetCurrentDirectory(directory);
			return directory;
		}

		/// <summary>
		/// Returns the id text of the new modification, which review feedback uses to point at the
		/// request.
		/// </summary>
		static string NewRequest(ModReqDataHandler handler, string type, string identifier, string email)
		{
			Modification m = ModificationTests.NewModification(identifier, "Foo");
			// The requester's mail address decides whether anyone is mailed when the request is
			// reviewed. An empty one sends nothing.
			handler.NewRequest(type, "Please add", "Requester", email, "3.1", "voices.gvp", 1234, m);
			return m.GuidIdText;
		}

		[Fact]
		public void RequestsAreUploadedListedAndReadBack()
		{
			NewCurrentDirectory();
			// One handler writes the request, and Initialize reads the file back, so the request
			// is seen through a second instance.
			NewRequest(new ModReqDataHandler(), "add", "AIRLINE FOO", "a@example.com");

			ModReqDataHandler handler = ModReqDataHandler.Initialize();

			Assert.Equal(1, handler.Requests.Count);
			Request r = handler.Requests[0];
			Assert.Equal(Types.Add, r.Type);
			Assert.Equal(States.Pending, r.State);
			Assert.Equal("AIRLINE FOO", r.Modification.Identifier);
			Assert.Equal("Foo", r.Modification.Voices["Voice10"].Phrase);
			Assert.Equal(1234u, r.GvpFileLength);
			// An identifier that already has a request is refused with a reason. An unused one
			// gives the empty string.
			Assert.Contains("same Identifier", handler.CanUpload("AIRLINE FOO"));
			Assert.Equal("", handler.CanUpload("AIRLINE BAR"));

			// Type words are accepted in either case, as both 'add' and 'Change' are. The last
			// line expects 'delete' to throw ArgumentException.
			Assert.Equal("The upload is complete.", handler.NewRequest("Change", "", "Other", "", "3.1", "voices.gvp", 1, ModificationTests.NewModification("AIRPORT EGLL", "Heathrow")));
			DataView view = handler.GetDataView(States.Pending);
			Assert.Equal(2, view.Count);
			// The view numbers requests from 1, names the group of the identifier's prefix
			// (AIRPORT as 'Airport (ICAO)'), and shows the identifier without its prefix.
			Assert.Equal(2, view[1]["ID"]);
			Assert.Equal("Change", view[1]["Request"]);
			Assert.Equal("Airport (ICAO)", view[1]["Type"]);
			Assert.Equal("EGLL", view[1]["Identifier"]);
			Assert.Equal("Other", view[1]["By"]);
			Assert.Empty(handler.GetDataView(States.Approved));
			Assert.Equal(2, handler.GetPending().Requests.Count);
			Assert.Throws<ArgumentException>(delegate { NewRequest(handler, "delete", "AIRLINE BAZ", ""); });
		}

		[Fact]
		public void FeedbacksReadBack()
		{
			string directory = NewCurrentDirectory();
			// A file that can't be read throws, so that a later save does not overwrite it
			File.WriteAllText(directory + @"\" + ReviewUpdateRequestFeedbacks.Filename, "<updaterequestfeedback");
			// Malformed XML makes Deserialize throw InvalidOperationException, as XmlSerializer
			// does.
			Assert.Throws<InvalidOperationException>(delegate { ReviewUpdateRequestFeedbacks.Deserialize(directory); });
			ReviewUpdateRequestFeedbacks feedbacks = new ReviewUpdateRequestFeedbacks();
			string id = GuidId.NewGuid().ToString();
			// Contains looks feedbacks up by identifier text, while the id text ties each feedback
			// to its request.
			feedbacks.Add(States.Approved, "AIRLINE FOO", id, "Fine");
			feedbacks.Add(States.Rejected, "AIRLINE BAR", GuidId.NewGuid().ToString(), "No");
			Assert.True(feedbacks.Contains("AIRLINE FOO"));
			Assert.False(feedbacks.Contains("AIRLINE BAZ"));

			feedbacks.Serialize(directory);
			ReviewUpdateRequestFeedbacks back = ReviewUpdateRequestFeedbacks.Deserialize(directory);

			// The fields are read directly, and the order of Add is kept.
			Assert.Equal(2, back.list.Count);
			ReviewUpdateRequestFeedback f = (ReviewUpdateRequestFeedback)back.list[0];
			Assert.Equal(States.Approved, f.state);
			Assert.Equal(id, f.guididtext);
			Assert.Equal("Fine", f.comment);
			Assert.True(back.Contains("AIRLINE BAR"));
		}

		[Fact]
		public void ReviewSavesTheStateAndMailsTheRequester()
		{
			NewCurrentDirectory();
			SmtpListener smtp = new SmtpListener();
			try
			{
				ModReqDataHandler handler = new ModReqDataHandler();
				// There are three requests: one to approve with a mail address, one to approve
				// without an address, and one to reject later.
				string approved = NewRequest(handler, "add", "AIRLINE FOO", "foo@example.com");
				string noEmail = NewRequest(handler, "add", "AIRLINE BAR", "");
				string rejected = NewRequest(handler, "change", "AIRLINE BAZ", "baz@example.com");

				ReviewUpdateRequestFeedbacks feedbacks = new ReviewUpdateRequestFeedbacks();
				feedbacks.Add(States.Approved, "AIRLINE FOO", approved, "Well spoken");
				feedbacks.Add(States.Approved, "AIRLINE BAR", noEmail, "");
				// This feedback's id matches no request. It is passed over, and the saved file
				// still holds exactly three requests.
				feedbacks.Add(States.Approved, "AIRLINE QUX", GuidId.NewGuid().ToString(), "");
				handler.UpdateStates(feedbacks);

				// Only one mail is expected after the first review, since the request without an
				// address sends none.
				string mail = smtp.WaitForMail(1);
				Assert.Matches("RCPT TO: ?<foo@example.com>", mail);
				Assert.Contains("Subject: EditVoicepack Modification Request - Approved: AIRLINE FOO", mail);
				Assert.Contains("has been approved by Erik Sandvold", mail);
				Assert.Contains("Well spoken", mail);
				// States, reviewer name and comment are checked in the file saved on disk, not in
				// the handler's memory.
				ModReqDataHandler saved = ReadDataFile();
				Assert.Equal(States.Approved, saved.Requests[0].State);
				Assert.Equal("Erik Sandvold", saved.Requests[0].ReviewerName);
				Assert.Equal("Well spoken", saved.Requests[0].StateChangeComment);
				Assert.Equal(States.Approved, saved.Requests[1].State);
				Assert.Equal(3, saved.Requests.Count);

				feedbacks = new ReviewUpdateRequestFeedbacks();
				feedbacks.Add(States.Rejected, "AIRLINE BAZ", rejected, "Not a callsign");
				// A second feedback for a request already approved is expected to leave its state
				// and comment as they were, and to send no mail, so only the rejection mail
				// arrives.
				feedbacks.Add(States.Rejected, "AIRLINE FOO", approved, "Changed my mind");
				handler.UpdateStates(feedbacks);

				mail = smtp.WaitForMail(2);
				Assert.Matches("RCPT TO: ?<baz@example.com>", mail);
				Assert.Contains("has been rejected by Erik Sandvold", mail);
				saved = ReadDataFile();
				Assert.Equal(States.Rejected, saved.Requests[2].State);
				Assert.Equal(States.Approved, saved.Requests[0].State);
				Assert.Equal("Well spoken", saved.Requests[0].StateChangeComment);
				// The pause gives any extra mail time to arrive before the count is checked.
				Thread.Sleep(500);
				Assert.Equal(2, smtp.Mails.Count);

				// A refused recipient is reported on the trace, and the review is still saved
				smtp.RecipientReply = "550 no such user";
				StringWriter trace = new StringWriter();
				TextWriterTraceListener listener = new TextWriterTraceListener(trace);
				Trace.Listeners.Add(listener);
				try
				{
					string refused = NewRequest(handler, "add", "AIRLINE QUUX", "nobody@example.com");
					feedbacks = new ReviewUpdateRequestFeedbacks();
					feedbacks.Add(States.Approved, "AIRLINE QUUX", refused, "");
					handler.UpdateStates(feedbacks);
					// Polls for up to five seconds (50 rounds of 100 ms) until the trace shows
					// anything.
					for (int i = 0; i < 50 && trace.ToString() == ""; i++)
						Thread.Sleep(100);
				}
				finally
				{
					Trace.Listeners.Remove(listener);
				}
				Assert.Contains("nobody@example.com", trace.ToString());
				// The fourth request is still saved as approved, even though its mail was refused.
				Assert.Equal(States.Approved, ReadDataFile().Requests[3].State);
			}
			finally
			{
				smtp.Stop();
			}
		}

		/// <summary>
		/// Reads the saved review data from a fixed absolute path, not from the current directory.
		/// </summary>
		static ModReqDataHandler ReadDataFile()
		{
			using (Stream stream = File.OpenRead(@"D:\Inetpub\WriteableDataForWWW\FlightSimulator\EditVoicepack\ModReqData31.xml"))
				return (ModReqDataHandler)new XmlSerializer(typeof(ModReqDataHandler)).Deserialize(stream);
		}

		/// <summary>
		/// Takes the mails that reach 127.0.0.1:25, where tests/App.config points SendMail.
		/// </summary>
		class SmtpListener
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
			/// <summary>
			/// Synchronized, because the serving thread adds mails while the test thread reads
			/// Count.
			/// </summary>
			public ArrayList Mails = ArrayList.Synchronized(new ArrayList());
			/// <summary>
			/// Sent in reply to every RCPT command. A test can set a refusal code so that sending
			/// fails for that recipient.
			/// </summary>
			public string RecipientReply = "250 OK";

			public SmtpListener()
			{
				listener.Start();
				Thread thread = new Thread(new ThreadStart(Serve));
				// A background thread does not keep the test process running after the tests end.
				thread.IsBackground = true;
				thread.Start();
			}

			void Serve()
			{
				// Stop closes the listener, which makes the blocked AcceptTcpClient throw. The
				// catches below then end the thread quietly.
				try
				{
					while (true)
					{
						// Serves one client at a time, and each connection adds one entry to
						// Mails.
						using (TcpClient client = listener.AcceptTcpClient())
						{
							StreamReader reader = new StreamReader(client.GetStream());
							StreamWriter writer = new StreamWriter(client.GetStream());
							writer.AutoFlush = true;
							writer.Write("220 localhost\r\n");
							string mail = "", line;
							while ((line = reader.ReadLine()) != null)
							{
								mail += line + "\n";
								// After DATA, body lines are gathered up to the lone dot. The dot
								// then falls through to the 250 reply that SMTP expects after a
								// message.
								if (line.ToUpper() == "DATA")
								{
									writer.Write("354 go on\r\n");
									while ((line = reader.ReadLine()) != null && line != ".")
										mail += line + "\n";
								}
								// A closed connection also ends the session, so a null line never
								// reaches ToUpper below.
								if (line == null || line.ToUpper() == "QUIT")
								{
									writer.Write("221 bye\r\n");
									break;
								}
								writer.Write(line.ToUpper().StartsWith("RCPT") ? RecipientReply + "\r\n" : "250 OK\r\n");
							}
							Mails.Add(mail);
						}
					}
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			}

			public string WaitForMail(int count)
			{
				// Polls for up to ten seconds, then asserts the exact count and returns the latest
				// mail.
				for (int i = 0; i < 100 && Mails.Count < count; i++)
					Thread.Sleep(100);
				Assert.Equal(count, Mails.Count);
				return (string)Mails[count - 1];
			}

			public void Stop()
			{
				listener.Stop();
			}
		}
	}
}
