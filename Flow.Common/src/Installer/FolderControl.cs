/*
 * Grants a Windows access rule on a folder under the web root. SetFolderPermissions reads the
 * folder's access list, reorders it into canonical form through CanonicalizeDacl, adds the given
 * rule and writes the list back to disk. CanonicalizeDacl only changes the in-memory security
 * object it is handed.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
namespace Flow.Common.Installer
{
    public class FolderControl
    {
        public static void SetFolderPermissions(string webroot, string folderName, FileSystemAccessRule fileAccess)
        {
            string webConfigDir = Path.Combine(webroot, folderName);
            DirectoryInfo dInfo = new DirectoryInfo(webConfigDir);
            // Only the Access section is read and written back, so owner, group and audit settings
            // are not touched. The list is reordered before AddAccessRule so that the new rule
            // joins a canonically ordered list.
            DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.Access);
            CanonicalizeDacl(dSecurity);
            dSecurity.AddAccessRule(fileAccess);
            dInfo.SetAccessControl(dSecurity);
        }

        private static void CanonicalizeDacl(NativeObjectSecurity objectSecurity)
        {
            if (objectSecurity == null)
            {
                throw new System.ArgumentNullException("objectSecurity");
            }
            if (objectSecurity.AreAccessRulesCanonical)
            {
                return;
            }
            // A canonical ACL must have ACES sorted according to the following order:
            //   1. Access-denied on the object
            //   2. Access-denied on a child or property
            //   3. Access-allowed on the object
            //   4. Access-allowed on a child or property
            //   5. All inherited ACEs 
            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));
            System.Collections.Generic.List<CommonAce> implicitDenyDacl = new System.Collections.Generic.List<CommonAce>();
            System.Collections.Generic.List<CommonAce> implicitDenyObjectDacl = new System.Collections.Generic.List<CommonAce>();
            System.Collections.Generic.List<CommonAce> inheritedDacl = new System.Collections.Generic.List<CommonAce>();
            System.Collections.Generic.List<CommonAce> implicitAllowDacl = new System.Collections.Generic.List<CommonAce>();
            System.Collections.Generic.List<CommonAce> implicitAllowObjectDacl = new System.Collections.Generic.List<CommonAce>();
            // Any ACE with the Inherited flag goes to the inherited group whatever its type.
            // Explicit ACEs are split by type, and a type outside the four cases lands in no list.
            foreach (CommonAce ace in descriptor.DiscretionaryAcl)
            {
                if ((ace.AceFlags & System.Security.AccessControl.AceFlags.Inherited) == System.Security.AccessControl.AceFlags.Inherited)
                {
                    inheritedDacl.Add(ace);
                }
                else
                {
                    switch (ace.AceType)
                    {
                        case AceType.AccessAllowed:
                            {
                                implicitAllowDacl.Add(ace);
                                break;
                            }
                        case AceType.AccessDenied:
                            {
                                implicitDenyDacl.Add(ace);
                                break;
                            }
                        case AceType.AccessAllowedObject:
                            {
                                implicitAllowObjectDacl.Add(ace);
                                break;
                            }
                        case AceType.AccessDeniedObject:
                            {
                                implicitDenyObjectDacl.Add(ace);
                                break;
                            }
                    }
                }
            }
            int aceIndex = 0;
            RawAcl newDacl = new RawAcl(descriptor.DiscretionaryAcl.Revision, descriptor.DiscretionaryAcl.Count);
            // aceIndex is shared by all five lambdas, so each group is appended after the one
            // before it and keeps its own original order. For example, two explicit denies and one
            // inherited allow end up at indexes 0, 1 and 2.
            implicitDenyDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            implicitDenyObjectDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            implicitAllowDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            implicitAllowObjectDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            inheritedDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            // If an ACE fell into no list, the counts differ (for example 4 placed out of 5). In
            // that case the method returns without touching the descriptor, leaving the list in
            // its old order.
            if (aceIndex != descriptor.DiscretionaryAcl.Count)
            {
                return;
            }
            descriptor.DiscretionaryAcl = newDacl;
            // Writes the reordered list into the passed security object only; SetFolderPermissions
            // then persists it with SetAccessControl.
            objectSecurity.SetSecurityDescriptorSddlForm(descriptor.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
        }

    }
}
