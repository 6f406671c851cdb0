using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace EditVoicepack
{
	/// <summary>
	/// ModReqDataHandler provides access to the data on the server
	/// in an object oriented fashion. 
	/// </summary>
	[XmlRootAttribute("modificationrequests", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack", IsNullable=false), XmlTypeAttribute("modificationrequests", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class ModReqDataHandler
	{
		/// <summary>
		/// The data file lives at this fixed path. Every handler instance, including the ones built
		/// by GetPending, writes here through Serialize.
		/// </summary>
		static string dataPath = @"D:\Inetpub\WriteableDataForWWW\FlightSimulator\EditVoicepack\ModReqData31.xml";
		private const int maxPending = 50;

		private static ModReqDataHandler modReqDataHandler=null;
		private ListDictionary dataViews = new ListDictionary();		

		private Requests requests = null;
	
		public ModReqDataHandler()
		{
			requests = new Requests();
		}
		
		// Access function  - (Singleton pattern thread safe initialization)
		// (Trick: Create a serializer only for returning a ModReqDataHandler
		// as a main object)
		public static ModReqDataHandler Initialize()
		{
			// All reads and writes lock on the type object. The file is loaded only on the first
			// call, and every later call returns that same instance.
			lock(typeof(ModReqDataHandler)) 
			{
				if(modReqDataHandler==null) 
				{
					FileInfo fileInfo = new FileInfo(dataPath);
					if (fileInfo.Exists)
					{
		
						// Requests has no setter, so the serializer fills the collection that the
						// constructor already created, through its Add methods.
						XmlSerializer xS=new XmlSerializer(typeof(ModReqDataHandler));
						Stream stream = fileInfo.OpenRead();
						try
						{
							modReqDataHandler = (ModReqDataHandler)xS.Deserialize(stream);
						}
						finally
						{
							stream.Close();
						}
					}
					else
						modReqDataHandler = new ModReqDataHandler();
				} 
				return modReqDataHandler;
			} 
		}

		internal void Serialize() 
		{
			lock(typeof(ModReqDataHandler)) 
			{
				XmlSerializer xS = new XmlSerializer(typeof(ModReqDataHandler));
				// The previous file is kept as ".old": any older backup is deleted, the current
				// file is moved, then the new file is written. If the write fails after the move,
				// only the ".old" copy remains.
				FileInfo oldFileInfo = new FileInfo(dataPath+".old");
				if (oldFileInfo.Exists)
					oldFileInfo.Delete();
				FileInfo fileInfo = new FileInfo(dataPath);
				if (fileInfo.Exists)
					fileInfo.MoveTo(oldFileInfo.FullName);
				MemoryStream stream = new MemoryStream();
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
				namespaces.Add("evp", "html://voicepack.example/FlightSimulator/EditVoicepack");
				xS.Serialize(stream, this, namespaces);
				stream.Seek(0, SeekOrigin.Begin);
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(stream);
				stream.Close();
				xmlDoc.Save(dataPath);
				// Cached per-state views are dropped so they are rebuilt from the saved requests.
				// A change to Requests that skips Serialize leaves the views stale.
				dataViews.Clear();
			}
		}

		public string NewRequest(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification) 
		{
			lock(typeof(ModReqDataHandler)) 
			{
				// A fresh id is always assigned, whatever id the modification arrived with.
				// UpdateStates later matches requests by this id.
				modification.GuidId = GuidId.NewGuid();
				Requests.Add(new Request(type, comment, name, email, evpVersion, gvpFilename, gvpFileLength, modification));
				Serialize();
			}
			return "The upload is complete.";
		}

		/// <summary>
		/// An empty string means the upload is allowed.
		/// </summary>
		public string CanUpload(string identifier)
		{
			string msg = "";
			int nPending = 0;
			lock(typeof(ModReqDataHandler)) 
			{
				foreach (Request r in Requests)
					if (r.State == States.Pending)
					{
						// The identifier match is exact and case-sensitive.
						if (identifier == r.Modification.Identifier)
						{
							msg = "The server already contains a request for adding or changing a modification with the same Identifier. Please wait until it has been processed before requesting further modifications.";
							break;
						}
						// Refuses once the 50th pending request is counted. With 49 pending the
						// upload is allowed, which brings the total to 50.
						if (++nPending >= maxPending)
						{
							msg = "The server contains too many pending modification requests. Please wait until they have been processed before uploading your request.";
							break;
						}
					}
			}
			return msg;
		}

		[XmlElement("requests", Type=typeof(Request))]
		public Requests Requests 
		{
			get 
			{
				return requests;
			}
		}

		public DataView GetDataView(States state) 
		{
			DataView dataView;
			lock(typeof(ModReqDataHandler)) 
			{
				// One DataView per state is cached and shared by all callers until the next
				// Serialize.
				dataView = dataViews[state] as DataView;
				if(dataView==null) 
				{
					DataTable dt = new DataTable("RequestsOverview");
					dt.Columns.Add(new DataColumn("ID", typeof(Int32)));
					dt.Columns.Add(new DataColumn("Request", typeof(string)));
					dt.Columns.Add(new DataColumn("Type", typeof(string)));
					dt.Columns.Add(new DataColumn("Identifier", typeof(string)));
					dt.Columns.Add(new DataColumn("Uploaded (UTC)", typeof(string)));
					dt.Columns.Add(new DataColumn("By", typeof(string)));
					for (int i = 0; i < Requests.Count; i++) 
					{
						Request r = Requests[i];
						if (r.State == state)
						{
							string type = "Unknown";
							string idType = r.Modification.IdentifierType;
							if (idType == "AIRLINE")
								type = "Callsign";
							if (idType == "AGENT_NAME")
								type = "Airport Agent";
							if (idType == "AIRPORT")
								type = "Airport (ICAO)";
							if (idType == "ATC_NAME")
								type = "Aircraft (Manufacturer)";
							if (idType == "AC_MODEL")
								type = "Aircraft (Model)";
							if (idType == "SPECIAL")
								type = "Phraseology";
							DataRow dr = dt.NewRow();
							// The ID is the 1-based position in the full request list, not in the
							// filtered view, so IDs shown for one state can have gaps.
							dr[0] = i+1;
							dr[1] = r.Type.ToString();
							dr[2] = type;
							dr[3] = r.Modification.IdentifierName;
							dr[4] = r.UploadTime.ToString("yyyy-MM-dd");
							dr[5] = r.Name;
							dt.Rows.Add(dr);
						}								
					}
					dataView = new DataView(dt);
					dataViews.Add(state, dataView);
				}
				
			}
			return dataView;
		}

		public ModReqDataHandler GetPending()
		{
			// The returned handler shares the same Request objects, holding only the pending ones.
			ModReqDataHandler pending = new ModReqDataHandler();
			lock(typeof(ModReqDataHandler))
			{
				foreach (Request r in Requests)
				{
					if (r.State == States.Pending)
						pending.Requests.Add(r);
				}
			}
			return pending;
		}

		public void UpdateStates(ReviewUpdateRequestFeedbacks feedbacks)
		{
			lock(typeof(ModReqDataHandler)) 
			{
				// Only pending requests are matched, and each feedback changes at most one
				// request. Feedback for unknown or already reviewed ids is ignored.
				foreach (ReviewUpdateRequestFeedback feedback in feedbacks.list)
				{
					foreach (Request request in Requests) 
					{
						if (request.State == States.Pending && request.Modification.GuidIdText == feedback.guididtext)
						{
							request.State = feedback.state;
							request.ReviewerName = feedback.reviewer;
							request.StateChangeComment = feedback.comment;
							request.StateChangeTime = DateTime.UtcNow;
							// Mail is sent inside the lock before saving. If sending throws,
							// nothing from this batch is saved.
							SendMail.Send(request);
							break;
						}
					}
				}
				// Saves even when no feedback matched.
				Serialize();
			}
		}
	}

	/// <summary>
	/// The review state of a request.
	/// </summary>
	public enum States
	{
		Pending,
		Approved,
		Rejected
	}

	/// <summary>
	/// A request for adding or changing a modification.
	/// </summary>
	public enum Types
	{
		Add,
		Change
	}

	#region Request class
	
	/// <summary>
	/// Serializable class containing the relevant request information.
	/// </summary>
	[XmlTypeAttribute("request")]
	public class Request
	{
		/// <summary>
		/// Type of request
		/// </summary>
		[XmlAttribute("type")]
		public Types Type;

		/// <summary>
		/// State of the request
		/// </summary>
		[XmlAttribute("state")]
		public States State = States.Pending;

		/// <summary>
		/// Name of the submitter.
		/// </summary>
		[XmlElement("name")]
		public string Name = "";

		/// <summary>
		/// Email address of the submitter.
		/// </summary>
		[XmlElement("email")]
		public string Email = "";

		/// <summary>
		/// The version of the EditVoicepack application
		/// that is the origin of this request.
		/// </summary>
		[XmlElement("evpversion")]
		public string EvpVersion = "";

		/// <summary>
		/// The filename of the GVP for which the request is writter.
		/// </summary>
		[XmlElement("gvpfilename")]
		public string GvpFilename = "";

		/// <summary>
		/// The filelength in bytes of the GVP for which the request is writter.
		/// </summary>
		[XmlElement("gvpfilelength")]
		public uint GvpFileLength = 0;

		/// <summary>
		/// The comment the submitter gives with the request.
		/// </summary>
		[XmlElement("comment")]
		public string Comment = "";

		/// <summary>
		/// The comment the reviewer gives with the state change
		/// of the request.
		/// </summary>
		[XmlElement("reviewcomment")]
		public string ReviewComment = "";

		/// <summary>
		/// The UTC timestamp of the request.
		/// </summary>
		[XmlIgnore()]
		public DateTime UploadTime = DateTime.UtcNow;
		
		/// <summary>
		/// Stays at MinValue until a reviewer acts, and serializes as 0001-01-01T00:00:00Z.
		/// </summary>
		private DateTime stateChangeTime = DateTime.MinValue;

		/// <summary>
		/// The UTC timestamp of the last reviewer action with this request.
		/// </summary>
		[XmlIgnore()]
		public DateTime StateChangeTime
		{
			get
			{
				return stateChangeTime;
			}
			set
			{
				stateChangeTime = value;
			}
		}

		/// <summary>
		/// The UTC timestamp of the request. (as for serialization)
		/// </summary>
		[XmlElement("uploadtime")]
		public string UploadTimeText
		{
			get
			{
				return UploadTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
			}
			set
			{
				UploadTime = Convert.ToDateTime(value).ToUniversalTime();
			}
		}

		/// <summary>
		/// The UTC timestamp of the last reviewer action with this request.  (as for serialization)
		/// </summary>
		[XmlElement("statechangetime")]
		public string StateChangeTimeText
		{
			get
			{
				return StateChangeTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
			}
			set
			{
				stateChangeTime = Convert.ToDateTime(value).ToUniversalTime();
			}
		}
		/// <summary>
		/// The comment given by the reviewer with the state change of the request
		/// </summary>
		[XmlElement("statechangecomment")]
		public string StateChangeComment = "";

		/// <summary>
		/// The reviewer who processed the request
		/// </summary>
		[XmlElement("reviewername")]
		public string ReviewerName = "";

		/// <summary>
		/// The modification to add or change.
		/// </summary>
		[XmlElement("modification")]
		public Modification Modification = null;

		// Constructors
		public Request()
		{}

		internal Request(string type, string comment, string name, string email, string evpVersion, string gvpFilename, uint gvpFileLength, Modification modification)
		{
			// The type name is parsed case-insensitively. An unknown name throws before the
			// request is created.
			this.Type = (Types)Enum.Parse(typeof (Types), type, true);
			this.Comment = comment;
			this.Name = name;
			this.Email = email;
			this.EvpVersion = evpVersion;
			this.GvpFilename = gvpFilename;
			this.GvpFileLength = gvpFileLength;
			this.Modification = modification;
		}
	}
	#endregion

	#region Requests class

	/// <summary>
	/// Container for serialisation.
	/// </summary>
	public class Requests: IEnumerable
	{
		ArrayList list = new ArrayList();

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		#endregion

		public void Add(Object o)
		{
			// Rejects any object that is not a Request, so the list holds only Request instances.
			if (!(o is Request))
				throw new Exception("Someone trying to stuff something strange into this list");
			Add((Request)o);
		}

		public void Add(Request request)
		{
			list.Add(request);
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public Request this[int index]
		{
			get 
			{
				return (Request)list[index];
			}
		}
	}
	#endregion
}
