/*
 * Custom install action (RunInstaller(true)) that configures the web application's database and
 * IIS site. OnBeforeInstall reads DBIP, DBLOGIN, DBPASS and DBNAME, splits an optional port off
 * the host, and aborts the install if a value is blank or ConfigControl rejects the server
 * settings, checked without the database name. Commit parses the same values again and finds the
 * site's host name and protocol. It then grants IIS_IUSRS modify rights on two folders, writes the
 * FlowConnection connection string, and makes web.config from web.config.live with debug
 * compilation off. On a primary install it also runs the UpdateEngine and opens its report.
 * Install, Rollback and Uninstall only call the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Windows.Forms;
using Flow.Common;
using Flow.Common.Installer;
using Flow.Data;

namespace Flow.FlowCode.Installer
{
    [RunInstaller(true)]
    public class InstallConfig : System.Configuration.Install.Installer
    {
        private IContainer components;

        public InstallConfig()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
            // DBNAME is lower-cased before the blank check, so a missing DBNAME parameter throws a
            // NullReferenceException instead of reaching the InstallException.
            string db_ip = Context.Parameters["DBIP"];
            // Stays empty unless the host carries a port; Commit defaults to 3306 instead.
            string db_port = "";
            string db_login = Context.Parameters["DBLOGIN"];
            string db_pass = Context.Parameters["DBPASS"];
            string db_name = Context.Parameters["DBNAME"].ToLower();

            if (string.IsNullOrWhiteSpace(db_ip) || string.IsNullOrWhiteSpace(db_login) || string.IsNullOrWhiteSpace(db_pass) || string.IsNullOrWhiteSpace(db_name))
            {
                throw new InstallException("You left one of the database fields blank!");
            }

            // Splits at the first colon: "dbhost:3307" gives host "dbhost" and port "3307".
            if (db_ip.Contains(":"))
            {
                //extract port number and IP
                int seperator = db_ip.IndexOf(':');
                // A port is taken only if text follows the colon, so "dbhost:" keeps the default
                // port.
                if (db_ip.Length > seperator + 1)
                {
                    db_port = db_ip.Substring(seperator + 1);
                }
                db_ip = db_ip.Substring(0, seperator);
            }
            //Create the ConfigControl obj to set the DAO statics
            ConfigControl _cfg = new ConfigControl("", db_ip, db_port, db_login, db_pass, null, false);
            // Throwing InstallException here stops the install before any files are changed by
            // Commit, and shows ConfigControl's ErrorDetails.
            if (!_cfg.IsValidDatabase)
            {
                throw new InstallException("Check database settings and try again. " + _cfg.ErrorDetails);
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            /*
             *  Write the connection string in to the web.config
             *      Run Update Engine
             */
            string db_ip = Context.Parameters["DBIP"];
            // 3306 is the standard MySQL port and is used when DBIP names no port.
            string db_port = "3306";
            string db_login = Context.Parameters["DBLOGIN"];
            string db_pass = Context.Parameters["DBPASS"];
            string db_name = Context.Parameters["DBNAME"].ToLower();
            string installLocation = Context.Parameters["INSTALLLOCATION"];
            string targetVDir = Context.Parameters["TARGETVDIR"];
            string targetSite = Context.Parameters["TARGETSITE"];

            string isPrimary = Context.Parameters["PRIMARY"];
            string productKey = Context.Parameters["PRODUCTKEY"];

            string product = Context.Parameters["PRODUCT"];

            if (db_ip.Contains(":"))
            {
                //extract port number and IP
                int seperator = db_ip.IndexOf(':');
                if (db_ip.Length > seperator + 1)
                {
                    db_port = db_ip.Substring(seperator + 1);
                }
                db_ip = db_ip.Substring(0, seperator);
            }

            // Get Host Name to create string for IIS

            string HostName = "localhost";
            // The site name is required because the IIS lookup below is built from it.
            if (string.IsNullOrWhiteSpace(targetSite))
            {
                throw new InstallException("IIS Site Name Not Specified!");
            }
            if (targetSite.StartsWith("/LM/"))
            {
                targetSite = targetSite.Substring(4);
            }
            string binding = "";
            string protocol = "http"; //Assume http as default, only use https if we are sure we find it
            try
            {
                // ServerBindings is checked first, so https is chosen only when the site has no
                // plain binding but has a secure one.
                DirectoryEntry site = new DirectoryEntry(@"IIS://LocalHost/" + targetSite);
                if (site.Properties["ServerBindings"].Count > 0)
                {
                    binding = site.Properties["ServerBindings"].Value.ToString();
                }
                else if (site.Properties["SecureBindings"].Count > 0)
                {
                    binding = site.Properties["SecureBindings"].Value.ToString();
                    protocol = "https";
                }

                if (!string.IsNullOrWhiteSpace(binding))
                {
                    // Bindings have the form ip:port:host-header; the host name is taken only if
                    // the third part is present. Example: ":80:intranet" gives intranet, and
                    // ":80:" keeps localhost.
                    string[] args = binding.Split(':');
                    if (args.Length > 2 && !string.IsNullOrWhiteSpace(args[2]))
                    {
                        HostName = args[2];
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the lookup falls back to this host name; protocol keeps whatever
                // value it had when the failure happened.
                HostName = "LOCALhost";
            }
            // Enum.Parse throws if PRODUCT is missing or is not a SerialEnum.Product name, which
            // makes Commit fail.
            SerialEnum.Product prod = (SerialEnum.Product)Enum.Parse(typeof(SerialEnum.Product), product);
            // Modify rights for the IIS_IUSRS group, inherited by the files and subfolders of each
            // target folder.
            FileSystemAccessRule accessRule = new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify,
                 (InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit),
                 PropagationFlags.None, AccessControlType.Allow);

            // A permission failure only shows a message; the rest of Commit still runs.
            try
            {
                FolderControl.SetFolderPermissions(installLocation, "App_Data", accessRule);
                FolderControl.SetFolderPermissions(installLocation, "Uploads", accessRule);
            }
            catch (Exception ex)
            {
                ShowMessage("Some folder permissions will need to be set manually due to error: " + ex.Message, "Folder Permission Error");
            }

            // Only empty strings are tested here; a whitespace-only value passes this check,
            // although OnBeforeInstall rejects it.
            if (db_ip != "" && db_login != "" && db_pass != "" && db_name != "")
            {
                UpdateList updateList = new UpdateList();

                //Create the ConfigControl obj to set the DAO statics
                ConfigControl _cfg = new ConfigControl(installLocation, db_ip, db_port, db_login, db_pass, db_name, false);

                // Validates again, now with the database name and install location.
                if (_cfg.IsValidDatabase)
                {
                    //Change ConnectionString
                    ConnectionStrings lsConStr = _cfg.GetConnectionStrings();

                    // The connection string is rewritten only when the configuration has entries;
                    // First throws if none of them is named FlowConnection.
                    if ((lsConStr != null) && (lsConStr.Items != null) && (lsConStr.Items.Count > 0))
                    {
                        // Find Flow Connection Connection string
                        var flowCon = lsConStr.Items.Where(x => x.Name == "FlowConnection").First();
                        flowCon.ConnectionString = _cfg.GetConnectionString;
                        _cfg.SaveConnectionStrings(lsConStr);
                    }

                    // web.config.live is the template, and web.config is overwritten with it. The
                    // replace matches only the exact text <compilation debug="true, so other
                    // spacing leaves debug on.
                    string fileText = File.ReadAllText(installLocation + @"\web.config.live");
                    fileText = fileText.Replace("<compilation debug=\"true", "<compilation debug=\"false");
                    File.WriteAllText(installLocation + @"\web.config", fileText);

                    // PRIMARY must be exactly "1"; any other install stops after the configuration
                    // files.
                    if (isPrimary == "1")
                    {
                        //Now we can run the update engine
                        UpdateEngine engine = new UpdateEngine(prod, productKey, installLocation, db_ip, db_port, db_login, db_pass, db_name, updateList.ProductUpdateList);
                        engine.RunUpdateEngine();

                        string serverPath = String.IsNullOrWhiteSpace(targetVDir) ? "" : @"/" + targetVDir;
                        string webAddress = string.Format(@"{2}://{0}{1}/Uploads/InstallReport.htm", HostName, serverPath, protocol);
                        // Without a browser (a server under Mono) Process.Start throws: the report's address goes to the log.
                        try { Process.Start(webAddress); } catch (Win32Exception) { Context.LogMessage("Install report: " + webAddress); }
                    }
                }
                else
                {
                    // An invalid database at this point only produces a message; no connection
                    // string is written and no update runs.
                    ShowMessage("Invalid database details given. " + _cfg.ErrorDetails);
                }
            }
            else
            {
                // Reached when a value is empty; the install itself is not rolled back.
                ShowMessage("You left one of the database fields blank. The installer was not able to properly configure your system. Please run through the installer again.");
            }
        }

        /// <summary>
        /// A message box needs a desktop, which Mono on a server lacks: there the message goes to the install log.
        /// </summary>
        private void ShowMessage(string text, string caption = "")
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix) Context.LogMessage(caption + " " + text);
            else MessageBox.Show(text, caption);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Disposes the component container created in InitializeComponent, then the base
        /// installer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only creates an empty container, so Dispose has one to release.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

    }
}
