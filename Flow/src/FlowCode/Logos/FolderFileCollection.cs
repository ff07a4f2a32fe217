/*
 * Stores FolderFile items by Id and, on each Add, creates any missing ancestor folders from the
 * backslash-separated Id, so the items form a tree linked by ParentId. An Id that is already
 * present is ignored.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flow.FlowCode.Logos
{
	public class FolderFileCollection
	{
		public IList<FolderFile> Items
		{
			get { return _items.Values.ToList(); }
		}

		public void Add(FolderFile f)
		{
			string pid = "";
			if (!_items.ContainsKey(f.Id))
			{
				// For a\b\c.png, the file gets ParentId a\b, folder a\b (Text b) gets parent a,
				// and folder a gets no parent. An Id that starts with a backslash gets no parent.
				int lastPos = (f.Id).LastIndexOf('\\');
				if (lastPos > 0)
				{
					pid = f.Id.Substring(0, lastPos);
					var folder = new FolderFile(false);
					f.ParentId = folder.Id = folder.Value = pid;
					lastPos = System.Math.Max(pid.LastIndexOf('\\') + 1, 0);
					folder.Text = pid.Substring(lastPos);
					Add(folder);
				}
				_items.Add(f.Id, f);
			}
		}

		public bool HasItem(string id)
		{
			if (string.IsNullOrWhiteSpace(id))
			{
				return false;
			}
			return _items.ContainsKey(id);
		}

		public FolderFile FindItemById(string id)
		{
			FolderFile f = null;
			if (!string.IsNullOrWhiteSpace(id))
			{
				_items.TryGetValue(id, out f);
			}
			return f;
		}

		readonly Dictionary<string, FolderFile> _items = new Dictionary<string, FolderFile>();
	}
}
