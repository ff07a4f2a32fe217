using System;
using System.Text;

namespace Flow.Common
{
	/// <summary>
	/// Base class for most objects in the Framework.
	/// It is implemented in a way to accelerate persistence validaibility and façilitate a common UI display.
	/// An Id and a Description are the minimum requirements.
	/// </summary>
	[Serializable]
	public abstract class BaseObject
	{
        /// <summary>
        /// This is shared process-wide. When true, an empty Name2 falls back to Name.
        /// </summary>
        public static Boolean UseDefaultAlternateName;

		int _id;
		string _name = string.Empty;
		string _name2 = string.Empty;
		bool _deleted = false;
        string _lang1Name;
        string _lang2Name;
        bool _fromDatafeed = false;
		DateTime? _modifiedDate = null;

		/// <summary>Default Constructor
		/// Used for serialization / deserialization.
		/// </summary>
		public BaseObject()
		{
		}

		/// <summary>
		/// Constructs object according to the values given.
		/// </summary>
		/// <param name="deleted">soft delete flag</param>
		public BaseObject(bool deleted)
		{
			_deleted = deleted;
		}

		/// <summary>
		/// Constructs object according to the values given.
		/// </summary>
		/// <param name="id">Object Id</param>
		/// <param name="name">Object Name</param>
		public BaseObject(int id, string name)
		{
			_id = id;
			_name = name;
		}

		/// <summary>
		/// Instantiates a new BaseObject according to the values
		/// in given <c>obj</c>.
		/// </summary>
		/// <param name="obj">Instance containing values to copy from</param>
		public BaseObject(BaseObject obj)
		{
			this.Id = obj.Id;
			this.Name = obj.Name;
			this.Name2 = obj.Name2;
			this.Deleted = obj.Deleted;
            this.FromDatafeed = obj.FromDatafeed;
			this.ModifiedDate = obj.ModifiedDate;
            this.LanguageName1 = obj.LanguageName1;
            this.LanguageName2 = obj.LanguageName2;
		}

		/// <summary>
		/// The unique identifier of the object, according to it's 
		/// data storage mechanism.
		/// </summary>
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}


		/// <summary>
		/// Expected to represent the object's primary name.
		/// </summary>
		public virtual string Name
		{
			get 
			{
				return _name; 
			}

			set 
			{
                _name = value;
			}
		}

		/// <summary>
		/// Expected to represent the object's alternative or significant characteristick.  
		/// Sometimes the primary name must identify the object extensivelly, which may cause
		/// too much noise. This description is meant to avoide that. 
		/// </summary>
		public virtual string Name2
		{
			get 
			{
                // A null or blank Name gives no fallback.
                if (string.IsNullOrEmpty(_name2) && UseDefaultAlternateName && _name != null && !string.IsNullOrEmpty(_name.Trim()))
                {
                    return _name;
                }
                else
                {
                    return _name2;
                }
				
			}

			set 
			{
                _name2 = value;
			}
		}

		/// <summary>
		/// Soft deletion flag controling the objects availability in all aspects to be used within the domain.
		/// </summary>
		public bool Deleted
		{
            get { return _deleted; }
            set { _deleted = value; }
		}

        /// <summary>
		/// New records added from feeds (twitter and fb) need a tab highlight in moderation panel
		/// </summary>
		public bool FromDatafeed
		{
            get { return _fromDatafeed; }
            set { _fromDatafeed = value; }
		}

		/// <summary>
		/// Tells if the object has already been persisted (aka UPDATE) or not (INSERT).
		/// </summary>
		public virtual bool IsNew
		{
            // An id of 0 marks an unsaved object, so persisted rows must never use id 0.
            get { return _id == 0; }
		}

		/// <summary>
		/// Property to hold the object version or last modification date
		/// to determine whether the user is using an expired version of 
		/// the data.
		/// </summary>
		public DateTime? ModifiedDate
		{
			get { return _modifiedDate; }
			set { _modifiedDate = value; }
		}

		public override string ToString()
		{
			// The 8 is only the initial capacity, and the builder grows as needed.
			StringBuilder str = new StringBuilder(8);
			str.Append("Id=").Append(Id).Append("; Name=").Append(Name).Append("; Name 2=").Append(Name2).Append("; New=").Append(IsNew).Append("; Deleted=").Append(Deleted);
			if(ModifiedDate.HasValue)
				str.Append("; Modified=").Append(ModifiedDate);
			return str.ToString();
        }

        public string LanguageName1
        {
            get { return _lang1Name; }
            set { _lang1Name = value; }
        }

        public string LanguageName2
        {
            get { return _lang2Name; }
            set { _lang2Name = value; }
        }
    }
}
