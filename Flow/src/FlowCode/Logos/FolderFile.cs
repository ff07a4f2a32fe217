using System;


/* this class facilitates the organization of files into virtual folders, so that
 * files/folders can be shown as a tree. Folder items are created by FolderFileCollection.
 */
namespace Flow.FlowCode.Logos
{
	/// <summary>
	/// One node in the virtual tree; Id is the full backslash path, and ParentId links it to its
	/// folder.
	/// </summary>
	public class FolderFile
	{
		private static readonly string _folderSeparator = @"\";

		public FolderFile()
		{
			IsFile = true;
		}

		public FolderFile(bool isFile)
		{
			IsFile = isFile;
		}

		/// <summary>
		/// Forward slashes become backslashes and a trailing separator is added, so "a/b" with
		/// "x.png" gives Id "a\b\x.png".
		/// </summary>
		public FolderFile(string logoId, string fileName, string path)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				path = string.Empty;
			}

			// A blank path leaves Id equal to the bare file name, which makes a root-level item.
			if (!String.IsNullOrEmpty(path))
			{
				path = path.Replace("/", _folderSeparator);
				if (!path.EndsWith(_folderSeparator))
					path += _folderSeparator;
			}
			//file id is unique no matter what
			Id = path + fileName;
			IsFile = true;
			//store the logo id here, it has nothing to do with the unique Id
			Value = logoId;
			Text = fileName;
		}

		public string Id { get; set; }

		public string ParentId { get; set; }

		public string Text { get; set; }

		public string Value { get; set; }

		public bool IsFile { get; set; }

		public bool IsFolder
		{
			get { return !IsFile; }
			set { IsFile = !value; }
		}

		public static string FolderDelimiter
		{
			get { return _folderSeparator; }
		}
	}
}
