/*
 * Carries a tag group's hub id and name, module, topic and code on top of the BaseObject fields,
 * and prints them for debugging.
 */
using System.Text;
using System.Web;
using Flow.Common;

namespace Flow.FlowCode.Tag {
    /// <summary>
    /// Summary description for TagGroupDTO
    /// </summary>
    public class TagGroup : BaseObject {
		private int _hubId;
		/// <summary>
		/// String fields start empty rather than null, so ToString prints blanks for values never
		/// set.
		/// </summary>
		private string _module = "";
		private string _topic = "";
		private string _hubName = "";
		private string _code = "";

  	  public TagGroup() {}

		public string Code {
			get { return _code; }
			set { _code = value; }
		}

		public int HubId {
			get { return _hubId; }
			set { _hubId = value; }
		}

		public string HubName {
			get { return _hubName; }
			set { _hubName = value; }
		}

		public string Module {
			get { return _module; }
			set { _module = value; }
		}

		public string Topic {
			get { return _topic; }
			set { _topic = value; }
		}

		/// <summary>
		/// Overriden ToString method for debugging.
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			// Starts from the base description with room for 128 characters, and the builder grows
			// past that if needed; Code is not appended.
			StringBuilder builder = new StringBuilder(base.ToString(), 128);
			builder.Append("; Module=").
				Append(Module).
				Append("; Topic=").
				Append(Topic).
				Append("; Hub Id=").
				Append(HubId).
				Append("; Hub Name=").
				Append(HubName);
			return builder.ToString();
		}

    }
}
