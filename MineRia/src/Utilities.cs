using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Text.RegularExpressions;


using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace MineRia
{
    public class Utilities
    {
        #region Number Conversion Utilities
        /// <summary>
        /// Overloads the base method
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static string ThIt(int num)
        {
            return ThIt(num, false);
        }

        /// <summary>
        /// When postfixOnly is true, only the suffix is returned and the number itself is left out.
        /// </summary>
        public static string ThIt(int num, bool postfixOnly)
        {
            // Only the last two digits decide the suffix. For example, 111 gives 11 and therefore
            // "th", and 121 gives 21 and therefore "st".
            int backed = (num > 99) ? (num % 100) : num;
            int val = backed % 10;

            string end = string.Empty;
            // The check for values above 20 keeps 11, 12 and 13 on "th". Negative numbers always
            // fall through to "th".
            if (backed == 1 || (backed > 20 && val == 1))
            {
                end = "st";
            }
            else if (backed == 2 || (backed > 20 && val == 2))
            {
                end = "nd";
            }
            else if (backed == 3 || (backed > 20 && val == 3))
            {
                end = "rd";
            }
            else
            {
                end = "th";
            }
            if (postfixOnly) return end;

            return num.ToString() + end;
        }
        #endregion

        #region File Proccessing Utilities
        /// <summary>
        /// Strips the path from a file and just returns the base name
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public static string GetBaseFile(string strFile)
        {
            // An empty string is returned as it is. A null argument throws when Length is read.
            if (strFile.Length > 0)
            {
                int idxForwardSlash = strFile.LastIndexOf('/');
                int idxBackSlash = strFile.LastIndexOf('\\');

                if ((idxForwardSlash >= 0) || (idxBackSlash >= 0))
                {
                    // Whichever separator appears later wins, so mixed paths such as "a/b\c" give
                    // "c". A trailing separator gives an empty result.
                    int idx = ((idxForwardSlash > idxBackSlash) ? idxForwardSlash : idxBackSlash);
                    return strFile.Substring(idx + 1);
                }
            }
            return strFile;
        }

        /// <summary>
        /// Returns names only, without paths, from the top level of the folder. A missing folder
        /// and an empty folder both return null, not an empty array.
        /// </summary>
        public static string[] GetFileList(string strFolder)
        {
            DirectoryInfo di = new DirectoryInfo(strFolder);
            if (di.Exists)
            {
                FileInfo[] fiArray = di.GetFiles();
                if (fiArray.Length > 0 )
                {
                    string[] retVal = new string[fiArray.Length];
                    for (int i = 0; i < fiArray.Length; i++)
                    {
                        retVal[i] = fiArray[i].Name;
                    }
                    return retVal;
               }
            }

            return null;
        }

        public static bool IsValidFilename(string fileName)
        {
            bool isValid = true;

            string invalid = new string(Path.GetInvalidFileNameChars());
            // The invalid characters are escaped so that characters such as backslash and bracket
            // are taken literally inside the regex character class.
            Regex reg = new Regex("[" + Regex.Escape(invalid) + "]");
            if (reg.IsMatch(fileName))
            {
                isValid = false;
            }
            return (isValid);
        }     
        #endregion

        /// <summary>
        /// Prepares for a remote connection to another remote server
        /// </summary>
        /// <param name="remoteType">Type of server remote class to look for (IRemoteGPI)</param>
        /// <param name="ipAddress">IP Address of the server (127.0.0.1)</param>
        /// <param name="port">The port to open on the remote server (9090)</param>
        /// <param name="serverName">What the remote name is to be identified as (NKAppRemoteServer)</param>
        /// <returns>A valid object or null if it failed</returns>
        public static object GetRemoteServer(Type remoteType, string ipAddress, int port, string serverName)
        {
            try
            {
                // Port 0 registers a client channel without listening on a fixed port. The channel
                // is registered once under its own name and reused by later calls, and a failure
                // here is logged and then turned into null.
                if (ChannelServices.GetChannel("httpRemoteClient") == null)
                {
                    Hashtable channelProps = new Hashtable();
                    channelProps["name"] = "httpRemoteClient";
                    channelProps["port"] = 0;
                    HttpChannel remoteChannel = new HttpChannel(channelProps, null, null);
                    ChannelServices.RegisterChannel(remoteChannel, false);
                }
                // Connect returns a proxy without contacting the server, so a server that cannot
                // be reached only shows up on the first call made through the proxy.
                return RemotingServices.Connect(remoteType, "http://" + ipAddress + ":" + port.ToString() + "/" + serverName);
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Registers a remote service
        /// </summary>
        /// <param name="remoteType">The class type of the service</param>
        /// <param name="port">The port to register the service on</param>
        /// <param name="serverName">The name of the service</param>
        /// <returns>True if registration was sucessful</returns>
        public static bool RegisterRemoteServer(Type remoteType, int port, string serverName)
        {
            try
            {
                // A channel that listens on a port can be registered only once per process. A
                // second call with the same port lands in the catch block and returns false.
                HttpChannel remoteChannel = new HttpChannel(port);

                ChannelServices.RegisterChannel(remoteChannel, false);
                // Singleton mode means every client call is served by one shared server instance.
                RemotingConfiguration.RegisterWellKnownServiceType(remoteType, serverName, WellKnownObjectMode.Singleton);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.Log(ErrorLogType.eError, "RegisterRemoteServer failed for Type=" + remoteType.ToString() + " Port=" + port.ToString() + " ServerName=" +
                    serverName + ". Reason: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Attempts to get the ip Address of the device
        /// </summary>
        /// <returns>String value Ip address of host device</returns>
        public static string GetMyIPaddress()
        {
            IPHostEntry host;

            host = Dns.GetHostEntry(Dns.GetHostName());
            // Returns the first IPv4 address in the order DNS gives them. If there is none, it
            // returns an empty string.
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }

            return string.Empty;
        }

        public static string CompanyName
        {
            get
            {
                string companynName = string.Empty;

                // GetEntryAssembly can be null when the code runs under a host that has no managed
                // entry point, and this line dereferences it without checking.
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCompanyAttribute title = (AssemblyCompanyAttribute)attributes[0];
                    companynName = title.Company;
                }

                return companynName;
            }
        }

        public static string ProductName
        {
            get
            {
                string productName = string.Empty;

                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyProductAttribute title = (AssemblyProductAttribute)attributes[0];
                    productName = title.Product;
                }

                return productName;
            }
        }

        public static string ProductTitle
        {
            get
            {
                string productTitle = string.Empty;

                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute title = (AssemblyTitleAttribute)attributes[0];
                    productTitle = title.Title;
                }

                return productTitle;
            }
        }

        public static string AssemblyDescription
        {
            get
            {
                string assyDesc = string.Empty;

                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute title = (AssemblyDescriptionAttribute)attributes[0];
                    assyDesc = title.Description;
                }

                return assyDesc;
            }
        }

        public static string ProductVersion
        {
            get
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                string appVersion = versionInfo.ProductVersion.ToString();

                return appVersion;
            }
        }

        public static string Copyright
        {
            get
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return string.Format("{0} {1}", versionInfo.LegalCopyright, versionInfo.CompanyName);
            }
        }

        public static string Build
        {
            get
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return versionInfo.FileVersion.ToString();
            }
        }

        public static string BaseCommonAppPath()
        {
            // As we can now have Winforms and WPF applications using the utilities dlls we need to check which one is being used before
            // retrieving this information.
            string baseCommonAppPath = string.Empty;
            if(IsWpfApplication)
            {
                baseCommonAppPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyName);
                baseCommonAppPath = Path.Combine(baseCommonAppPath, ProductName);
            }
            else
            {
                baseCommonAppPath = Application.CommonAppDataPath;
                DirectoryInfo di = new DirectoryInfo(baseCommonAppPath);
                // The loop walks up from the per-version data path until it reaches the folder
                // named after the product, matched without regard to case, and stops at the root.
                // If no folder matches, the full versioned path is returned.
                while (di.Root.Name != di.Name)
                {
                    if (string.Compare(di.Name, Application.ProductName, true) == 0)
                    {
                        return di.FullName;
                    }

                    // The DirectoryInfo objects are only path objects, so nothing on disk is
                    // created or checked while climbing.
                    di = new DirectoryInfo(di.Parent.FullName);
                }
            }
            return baseCommonAppPath;
        }

        public static string BaseUserAppPath()
        {
            string baseUserAppPath = Application.UserAppDataPath;
            DirectoryInfo di = new DirectoryInfo(baseUserAppPath);
            while (di.Root.Name != di.Name)
            {
                if (string.Compare(di.Name,Application.ProductName, true) == 0)
                {
                    return di.FullName;
                }

                di = new DirectoryInfo(di.Parent.FullName);
            }

            return baseUserAppPath;
        }

        public static bool IsOSWin7()
        {
            // Major version 6 covers every Windows NT 6.x release, not only one of them.
            if (System.Environment.OSVersion.Platform == PlatformID.Win32NT &&
                System.Environment.OSVersion.Version.Major == 6)
            {
                return true;
            }
            return false;
        }


        // If a WPF application is running the Application.StartupPath will return the directory where the WPF application is located, not the library that has this class
        // So we need a way to determine which it is coming from...
        public static bool IsWpfApplication { get; set; }
        public static string AppDataPath
        {
            get
            {
                if (IsOSWin7())
                {
                    // Callers depend on the trailing separator and join file names straight onto
                    // this value.
                    return BaseCommonAppPath() + "\\";
                }
                else
                {
                    return Application.StartupPath + "\\";
                }
            }
        }   

        /// <summary>
        /// Returns the settings folder.  This should be the folder for storing settings such as all xmldb files
        /// </summary>
        public static string SettingsFolder
        {
            get
            {
                string _retval = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                _retval = Path.Combine(_retval, "Example Vendor");
                return _retval;
            }
        }


        public static void StartProcess(string strURL, bool bUseIE)
        {
            if (bUseIE)
            {
                // IExplore.exe must be resolvable on the path. Otherwise the URL goes to the
                // shell, which opens it in the default handler.
                Process.Start("IExplore.exe", strURL);
            }
            else
            {
                Process.Start(strURL);
            }
        }

        public static void StartProcessContactUs()
        {
            StartProcessContactUs(false);
        }
        public static void StartProcessSupport()
        {
            StartProcessSupport(false);
        }


        public static void StartProcessContactUs(bool bUseIE)
        {
            StartProcess("http://www.vendor.example/Company/Contact-Us", bUseIE);
        }

        public static void StartProcessSupport(bool bUseIE)
        {
            StartProcess("http://support.vendor.example", bUseIE);
        }

        public static void ShowAbout()
        {
            FormAbout fa = new FormAbout();
            fa.Show();
        }

        public static void ShowAbout(Bitmap backgroundImage)
        {
            FormAbout fa = new FormAbout();
            fa.ForeColor = Color.Black;
            fa.BackgroundImage = backgroundImage;
            fa.Show();
        }


        //****************************************************
        /// <summary>
        /// Copy files to target directory, Including subfolders
        /// </summary>
        /// <param name="strSrcDir">Source Directory - Top Directory</param>
        /// <param name="strTgtDir">Target directory, Where do you want to copy all sub folders and files</param>
        /// <param name="bCopySubFolders">Should subfolders be copied</param>
        public static void CopyFolders(string strSrcDir, string strTgtDir, bool bCopySubFolders = true)
        {
            DirectoryInfo diSource = new DirectoryInfo(strSrcDir);
            DirectoryInfo diTarget = new DirectoryInfo(strTgtDir);

            copyFolderContents(diSource, diTarget, bCopySubFolders);
        }

        private static void copyFolderContents(DirectoryInfo dirSrc, DirectoryInfo dirTgt, bool bCopySubFolders)
        {
            // Creating the target first means that copying an empty source still produces the
            // folder. CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(dirTgt.FullName);

            //Copy the files from the current folder
            foreach (FileInfo fi in dirSrc.GetFiles())
            {
                // Existing files in the target are overwritten. Files that exist only in the
                // target are left in place.
                fi.CopyTo(System.IO.Path.Combine(dirTgt.FullName, fi.Name), true);
            }

            //Copy all Subfolders...
            if (bCopySubFolders)
            {
                foreach (DirectoryInfo diSourceSubDir in dirSrc.GetDirectories())
                {
                    // Recursion follows the real subfolder tree, so a source folder inside its own
                    // target would keep growing while it is copied.
                    DirectoryInfo nextTargetSubDir = dirTgt.CreateSubdirectory(diSourceSubDir.Name);
                    copyFolderContents(diSourceSubDir, nextTargetSubDir, bCopySubFolders);
                }
            }
        }

    }
}
