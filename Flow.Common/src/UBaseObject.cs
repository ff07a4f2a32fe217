using System;
using System.Text;

namespace Flow.Common
{
    /// <summary>  Base object, all other objects are derrived from this
    /// </summary>
    [Serializable]
    public abstract class UBaseObject
    {
        #region members

        private uint _id;
        private bool _deleted;
        private int _sourceId;
        private int _hubId;

        private string _name = string.Empty;
        private DateTime? _modifiedDate;

        #endregion

        #region constructors

        public UBaseObject()
        {
        }

        public UBaseObject(UInt32 id, string name)
        {
            this._id = id;
            this._name = name;
        }

        public UBaseObject(UBaseObject obj)
        {
            this.Id = obj.Id;
            this.Name = obj.Name;
            this.Deleted = obj.Deleted;
            this.ModifiedDate = obj.ModifiedDate;

            // copy the data sources for the object and its children
            this.DataSourceId = obj.DataSourceId;
            HubId = obj.HubId;
            HubName = obj.HubName;
        }


        #endregion

        #region properties

        public UInt32 Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _hubName = "";

        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }

        public Int32 DataSourceId
        {
            get { return _sourceId; }
            set { _sourceId = value; }
        }

        public virtual bool IsNew
        {
            get { return (_id == 0); }
        }

        public DateTime? ModifiedDate
        {
            get { return _modifiedDate; }
            set { _modifiedDate = value; }
        }

        /// <summary>  If a HUB, then the ID of the HUB else zero
        /// </summary>
        public int HubId
        {
            get { return _hubId; }
            set { _hubId = value; }
        }

        /// <summary>  If a HUB, then the NAME of the HUB else empty string
        /// </summary>
        public string HubName
        {
            get { return _hubName; }
            set { _hubName = value; }
        }

        #endregion


        /// <summary>  Summary of the object's id, name and state.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(8);
            builder.Append("Id=").Append(Id).Append("; Name=").Append(Name).Append("; New=").Append(IsNew).Append("; Deleted=").Append(Deleted);
            if (ModifiedDate != null)
                builder.Append("; Modified=").Append(ModifiedDate);
            return builder.ToString();
        }
    }
}
