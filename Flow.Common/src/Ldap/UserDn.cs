/*
 * One ldap_user_dn row; LdapDAO stores Dn in the path column.
 */
namespace Flow.Common.Ldap {
	public class UserDn {
		public uint Id { get; set; }
		public string Name { get; set; }
		public string Dn { get; set; }
	}
}
