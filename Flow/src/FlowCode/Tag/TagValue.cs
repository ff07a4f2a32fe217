/*
 * Holds one tag value on top of BaseObject: the related record id, key, data type, value and its
 * Tag.
 */
using System;
using System.Web;
using Flow.Common;

namespace Flow.FlowCode.Tag {
	/// <summary>
	/// Summary description for Tag Value DTO and related code
	/// </summary>
	public class TagValue : BaseObject {

		private int _entityId;
		public int RelatedRecordId {
			get { return _entityId; }
			set { _entityId = value; }
		}
		public string Key {
			get { return _key; }
			set { _key = value; }
		}
		public Tag Tag {
			get { return _tag; }
			set { _tag = value; }
		}
		public string DataType {
			get { return _type; }
			// Stored lower-cased, so "Text" reads back as "text"; a null value throws here.
			set { _type = value.ToLower(); }
		}
		public string Value {
			get { return _value; }
			set { _value = value; }
		}

		#region ---------- private members ----------
		/// <summary>
		/// Starts as a new Tag, so Tag is non-null unless it is set to null.
		/// </summary>
		private Tag _tag = new Tag();
		private string _value = "";
		private string _key = "";
		private string _type = "";
		#endregion
	}
}
