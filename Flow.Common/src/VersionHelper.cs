/*
 * Reports version and location details for the running web application: the calling assembly's
 * version, an HTML list of every DLL in the site's bin folder with its version, the base URL and
 * the physical install path. Every getter except the first reads HttpContext.Current, so those
 * getters work only during a web request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Security;

namespace Flow.Common
{
    public static class VersionHelper
    {

        /// <summary>
        /// Returns the version of the calling assembly.
        /// </summary>
        public static string GetFlowVersion
        {
            get
            {

                // GetCallingAssembly returns the assembly whose code called this getter, so the
                // result depends on where it is used.
                Assembly asm = Assembly.GetCallingAssembly();
                AssemblyName asmName = asm.GetName();
                Version vers = asmName.Version;
                return vers.ToString();

            }
        }


        /// <summary>
        /// Grabs a directory list of all .dll files in project,
        /// returns the name and version of each .dll
        /// </summary>
        public static string GetAllVersions
        {
            get
            {
                StringBuilder versionList = new StringBuilder();               

                // get the .dll files in the project
                string dirPath = HttpContext.Current.Server.MapPath("~/bin");
                DirectoryInfo dir = new DirectoryInfo(dirPath);
                FileInfo[] files = dir.GetFiles("*.dll");

                if ((files != null) && (files.Length > 0))
                {
                    AssemblyName assemblyName;
                    FileVersionInfo fileVersionInfo;

                    // Print info about each file into our list
                    foreach (FileInfo file in files)
                    {
                        // Each file must be a managed assembly for GetAssemblyName to succeed;
                        // otherwise the exception leaves the getter.
                        assemblyName = AssemblyName.GetAssemblyName(dirPath + "/" + file.Name);
                        fileVersionInfo = FileVersionInfo.GetVersionInfo(dirPath + "/" + file.Name);
                        // Each line pairs the file description from the version resource with the
                        // assembly version and ends in "<br />".
                        versionList.Append(String.Format("{0} | {1}<br />", fileVersionInfo.FileDescription, assemblyName.Version.ToString()));
                    }
                }
                else
                {
                    versionList.Append("No files found.");
                }

                return versionList.ToString();
            }
        }

        public static string GetBaseUrl
        {
            get
            {
                HttpContext context = HttpContext.Current;
                // An application at the site root has ApplicationPath "/", which TrimEnd turns
                // into "", so the result never ends in a slash. An application under "/app" gives
                // a result ending in "/app".
                return context.Request.Url.Scheme + "://" + context.Request.Url.Authority + context.Request.ApplicationPath.TrimEnd('/');
            }
        }

        public static string GetInstallLocation
        {
            get
            {
                // APPL_PHYSICAL_PATH is the IIS server variable that holds the application's
                // physical folder.
                return System.Web.HttpContext.Current.Request.ServerVariables["APPL_PHYSICAL_PATH"];
            }
        }
    }

}
