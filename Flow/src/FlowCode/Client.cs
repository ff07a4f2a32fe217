/*
 * Models a client as a base object with a string code, storing its active state inverted in the
 * inherited Deleted flag.
 */
using System;
using click = Flow.Common;

namespace Flow.FlowCode
{		
	[Serializable]
	public class Client : click.BaseObject
	{
		public Client()
        {		
		}

        public Client(int id, string name) : base(id, name)
        {          
        }

        public Client(int id, string name, string clientId, bool active) : base(id, name)
        {
            this.Deleted = !active;
            this.Code = clientId;
        }

        /// <summary>
        /// Active has no storage of its own, so setting it to false marks the client Deleted.
        /// </summary>
        public bool Active
        {
            get { return !Deleted; }
            set { this.Deleted = !value; }
        }

        public string Code { get; set; }
	}
}
