/*
 * Holds one user account's profile, login details and mail-alert subscriptions, built on
 * BaseObject, which supplies the id and the name exposed as LoginName. A separate set of static
 * members reads the signed-in user's values from the ASP.NET session under fixed keys, each with
 * its own fallback for a missing key. HasToken checks a permission against the group tokens from
 * UserAuthenticationHelper. AppendMailSubscription keeps the two subscription lists and the
 * display string in step, and Clean trims the text fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Web.SessionState;
using System.Web;
using System.Text;

namespace Flow.Common
{

    /// <summary>
    /// Extension of BaseObject representing a user account
    /// </summary>

    [Serializable()]
    public class FlowUser : BaseObject
    {
        private string _firstName;
        private string _lastName;
        private string _userGroup;
        private string _userGroupName;
        private string _email;
        private string _corpphone;
        private string _password;
        /// <summary>
        /// Neither constructor fills the second password; it is set only through the Password2
        /// property.
        /// </summary>
        private string _password2;
        /// <summary>
        /// The deleted and login dates are nullable, so a missing date is null, while AddDate is a
        /// plain DateTime that stays DateTime.MinValue until it is set.
        /// </summary>
        private DateTime? _delDate;
        private DateTime _addDate;
        private DateTime? _loginDate;
        private int _hubId;
        private string _hubName;

        // Alert information
        private string _alertSubscriptionString;
        /// <summary>
        /// New users start enabled; only the Enabled setter changes this.
        /// </summary>
        private bool _enabled = true;
        /// <summary>
        /// MailTopicIDs and MailSubscription are parallel lists. AppendMailSubscription adds one
        /// entry to each, so index n in one list matches index n in the other, as long as callers
        /// do not replace or edit one list on its own.
        /// </summary>
        private List<int> _alertTopicIDs = new List<int>();
        private List<int> _alertSubscription = new List<int>();

        //General Methods
        public FlowUser(){}

        /// <summary>
        /// Passes the id and login name to BaseObject; every profile field stays null or at its
        /// default.
        /// </summary>
        public FlowUser(int id, string loginName) : base(id, loginName){}

        /// <summary>
        /// Sets the profile fields but not the group name, hub, dates or second password, which
        /// callers fill through the properties.
        /// </summary>
        public FlowUser(int id, string loginName, string firstName, string lastName, string userGroup, string password, string email, string corpphone) : base( id,  loginName)
        {
            this._firstName = firstName;
            this._lastName = lastName;
            this._userGroup = userGroup;
            this._password = password;
            this._email = email;
            this._corpphone = corpphone;
        }

        public static int CurrentUserHubId
        {
            get
            {
                // Convert.ToInt32 returns 0 for a missing session value, so an absent hub reads as
                // hub 0 rather than throwing; with no current HttpContext or session, this line
                // throws NullReferenceException.
                return Convert.ToInt32(HttpContext.Current.Session["uHubId"]);
            }
        }

        public static uint CurrentUserId
        {
            get
            {
                // Returns 0 when no id is stored. A negative stored value makes Convert.ToUInt32
                // throw OverflowException.
                if (HttpContext.Current.Session["uID"] != null)
                {
                    return Convert.ToUInt32(HttpContext.Current.Session["uID"]);
                }
                else
                {
                    return 0;
                }
            }
        }

        public static bool HasToken(SecurityToken token)
        {
            // The token is mapped to the abbreviation enum by its integer value, so both enums
            // must keep matching numbers; the member name is then looked for among the group token
            // strings. If no abbreviation has that number, ToString yields the digits instead, for
            // example "7".
            String abbv = ((SecurityTokenAbbrev)Enum.ToObject(typeof(SecurityTokenAbbrev), (int)token)).ToString();
            return UserAuthenticationHelper.GroupTokens().Contains(abbv);
        }


        public string LoginName
        {
            // The login name is stored as BaseObject's Name, so setting either one changes both.
            get { return this.Name; }
            set { this.Name = value; }
        }
        public string FirstName
        {
            get {return(this._firstName);}
            set { this._firstName = value; }
        }
        public string LastName
        {
            get { return (this._lastName); }
            set { this._lastName = value; }
        }

        public string EncodedFullName
        {
            // Joins the first and last names with a space and HTML-encodes the result; a null part
            // formats as empty, which leaves a leading or trailing space.
            get { return HttpUtility.HtmlEncode(string.Format("{0} {1}", this.FirstName, this.LastName)); }
        }

        public string UserGroup
        {
            get { return(this._userGroup); }
            set { this._userGroup = value; }
        }
        public string UserGroupName
        {
            get { return (this._userGroupName); }
            set { this._userGroupName = value; }
        }
        public string Email
        {
            get { return(this._email); }
            set { this._email = value; }
        }
        public string CorpPhone
        {
            get { return(this._corpphone); }
            set {this._corpphone = value; }
        }
        public string Password
        {
            get { return(this._password);}
            set { this._password = value; }
        }
        public string Password2
        {
            get { return (this._password2); }
            set { this._password2 = value; }
        }
        public DateTime? DeletedDate
        {
            get { return (this._delDate); }
            set {this._delDate = value; }
        }
        public DateTime AddDate
        {
            get { return (this._addDate); }
            set { this._addDate = value; }
        }
        public DateTime? LoginDate
        {
            get { return (this._loginDate); }
            set { this._loginDate = value; }
        }
        public bool Enabled
        {
            get { return (this._enabled); }
            set { this._enabled = value; }
        }
        public int HubId
        {
            get { return (this._hubId); }
            set { this._hubId = value; }
        }
        public string HubName
        {
            get { return (this._hubName); }
            set { this._hubName = value; }
        }
        public UInt32 LdapUserDnId
        {
            get;
            set;
        }
        public string LdapUserDnPath
        {
            get;
            set;
        }
        /// <summary>
        /// Connected sources, google, ldap, or direct login
        /// </summary>
        public string LoginType
        {
            get;
            set;
        }
        /// <summary>
        /// User specific time zone for reporting purposes
        /// </summary>
        public string TimeZoneId
        {
            get;
            set;
        }
        #region Alert Accessors
        /// <summary>
        /// Named login-type strings; the LoginType property is a free string and is not checked
        /// against them.
        /// </summary>
        public const string LoginTypeDefault = "default";
        public const string LoginTypeLdap = "ldap";
        public const string LoginTypeGoogle = "google";

        public List<int> MailSubscription
        {
            get { return (this._alertSubscription); }
            set { this._alertSubscription = value; }
        }
        public List<int> MailTopicIDs
        {
            get { return (this._alertTopicIDs); }
            set { this._alertTopicIDs = value; }
        }
        public string MailSubscriptionString
        {
            get { return (this._alertSubscriptionString); }
            set { this._alertSubscriptionString = value; }
        }
        /// <summary>
        /// Stores all desired alert subscriptions for the given postback. They will then be commit
        /// to the database at the end of the postback to keep the parsing of the alert system at 
        /// 1 operation. The adding of the comma was previously with MailSubscriptionString, but it 
        /// was not parsed correctly in the MailSubscription linkages.
        /// </summary>
        /// <param name="SubscriptionTypeIDIn"></param>
        /// <param name="AlertTopicIDIn"></param>
        /// <param name="SubscriptionTypeNameIn"></param>
        
        public void AppendMailSubscription(int SubscriptionTypeIDIn, int AlertTopicIDIn, string SubscriptionTypeNameIn)
        {
            // Adding to both lists and to the display string in one call keeps the IDs and the
            // names in the same order, as long as this method is the only writer.
            this._alertSubscription.Add(SubscriptionTypeIDIn);
            this._alertTopicIDs.Add(AlertTopicIDIn);

            // The separator is added only once a string exists, so the first name gets none:
            // appending "A" and then "B" gives "A<br />B". If the string was set to empty
            // beforehand, the result starts with "<br />".
            if (this._alertSubscriptionString != null)
            {
                this._alertSubscriptionString += "<br />";
            }

            this._alertSubscriptionString += SubscriptionTypeNameIn;
        }
        #endregion
        /// <summary>
        /// Currently Hub UserName
        /// </summary>
        public static string UserHub
        {
            get
            {
                // A missing hub gives an empty string, while CurrentLogin and CurrentLoginType
                // below give "(none)", so each property has its own fallback to compare against.
                if (HttpContext.Current.Session["uHub"] == null) { return ""; }
                return Convert.ToString(HttpContext.Current.Session["uHub"]);
            }
        }
        /// <summary>
        /// Currently logged in User Name - Name of account not person
        /// </summary>
        public static string CurrentLogin
        {
            get
            {
                if (HttpContext.Current.Session["uLogin"] == null){ return "(none)"; }
                return Convert.ToString(HttpContext.Current.Session["uLogin"]);
            }
        }
        /// <summary>
        /// User's authentication mechanism - default, google, or ldap.
        /// </summary>
        public static string CurrentLoginType
        {
            get
            {
                if (HttpContext.Current.Session["uLoginType"] == null) { return "(none)"; }
                return Convert.ToString(HttpContext.Current.Session["uLoginType"]);
            }
        }
        /// <summary>
        /// Currently logged in User's Account Group
        /// </summary>
        public static string CurrentSecurityGroup
        {
            // There is no null check here; Convert.ToString of a missing session value gives an
            // empty string.
            get { return Convert.ToString(HttpContext.Current.Session["uGroupName"]);}
        }

        public override string ToString()
        {
            // Starts from BaseObject's own text and appends the profile fields, leaving out the
            // password fields. A null LoginDate appends nothing after its label, and subscription
            // IDs 3 and 7 render as "3,7".
            var builder = new StringBuilder(base.ToString(), 9);
            builder.Append("; First Name=").Append(FirstName).Append("; Last Name=").Append(LastName)
                .Append("; Email=").Append(Email).Append("; CorpPhone=").Append(CorpPhone)
                .Append("; User Group Code=").Append(UserGroup).Append("; Enabled=").Append(Enabled)
                .Append("; Add Date=").Append(AddDate).Append("; Login Date=").Append(LoginDate)
                .Append("; Hub Id=").Append(HubId)
                .Append("; Subscribed Mail Types=").Append(String.Join(",", MailSubscription.ToArray()))
                .Append("; Subscribed Mail Type Names=").Append(MailSubscriptionString);
            return builder.ToString();
        }

        public void Clean()
        {
            // Trims surrounding whitespace and skips null or empty values, so a whitespace-only
            // value becomes empty; the group, password and hub fields are not touched.
            if (!string.IsNullOrEmpty(LastName)) LastName = LastName.Trim();
            if (!string.IsNullOrEmpty(FirstName)) FirstName = FirstName.Trim();
            if (!string.IsNullOrEmpty(Email)) Email = Email.Trim();
            if (!string.IsNullOrEmpty(LoginName)) LoginName = LoginName.Trim();
            if (!string.IsNullOrEmpty(CorpPhone)) CorpPhone = CorpPhone.Trim();            
        }

    }
}
