/*
 * Holds one editable tag key/value row for a group, with flags for which parts may be edited and
 * whether the row is included.
 */
using System.Web;

namespace Flow.FlowCode.Tag {
	/// <summary>
	/// Summary description for TagEditorItem.
	/// </summary>
	public class TagEditorItem {

		private string _typeName;
		private string _type;

		public int Id { set; get; }
		public string TopGroup { set; get; }
		public string GroupName { set; get; }
		public string ModuleName { set; get; }
		public string Name { set; get; }
		public string Key { set; get; }

		public string Value { set; get; }

		public string DataType {
			get { return _type; }
			// Each set also recomputes the display name through TagDAO.TranslateDataType, so
			// DataTypeName follows DataType and is null until DataType is first set.
			set { _type = value;  _typeName = TagDAO.TranslateDataType(value); }
		}

		public string DataTypeName {
			get { return _typeName; }
		}

		public int TagId { set; get; }
		public bool IsKeyEditable { set; get; }

		public bool IsDataTypeEditable { set; get; }

		public bool IsIncluded { set; get; }

	}            
}
