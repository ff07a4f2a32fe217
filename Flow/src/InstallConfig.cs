/*
 * Acts as the custom installer action that checks database connection parameters before
 * installation and then configures the deployed web application on commit. OnBeforeInstall reads
 * DBIP, DBLOGIN, DBPASS and DBNAME from the installer context. It aborts with an InstallException
 * if any of them is blank or if ConfigControl reports the database as invalid. Commit reads those
 * values again, along with the install location, IIS site and virtual directory, the primary flag
 * and the product details. It then picks a host name for the report URL, grants IIS_IUSRS folder
 * rights, writes the connection string and web.config, and on a primary install runs UpdateEngine
 * and opens the install report. Install, Rollback and Uninstall only call the base implementation.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.DirectoryServices;
using System.Security.AccessControl;
using Flow.FlowCode.Installer;
using Flow.Common;
using Flow.Common.Installer;
using Flow.Common.SerialEnum;

namespace Flow
{
    [RunInstaller(true)]
    public class InstallConfig : Installer
    {
        private IContainer components;

        #region Installer Event Methods Part 1 of 2
        public InstallConfig() : base()
        {
            //default
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            //default
            base.OnBeforeInstall(savedState);

            //This code validates that connection details are correct before actually updating any files
            string serverIP = Context.Parameters["DBIP"];
            string serverLogin = Context.Parameters["DBLOGIN"];
            string serverPassword = Context.Parameters["DBPASS"];
            // The database name is lowercased before it is checked or passed on, so mixed-case
            // input reaches ConfigControl in lower case.
            string serverDatabase = Context.Parameters["DBNAME"].ToLower();

            if (string.IsNullOrWhiteSpace(serverIP) || string.IsNullOrWhiteSpace(serverLogin) || string.IsNullOrWhiteSpace(serverPassword) || string.IsNullOrWhiteSpace(serverDatabase))
            {
                throw new InstallException("You left one of the database fields blank!");
            }

            // This check runs with an empty install location and a null database name, before any
            // file is touched. Commit repeats it with the real values.
            ConfigControl CC = new ConfigControl("", serverIP, serverLogin, serverPassword, null);

            if (CC.IsValidDatabase == false)
            {
                throw new InstallException("Check database settings and try again. " + CC.ErrorDetails);
            }
        }
        #endregion

        #region Installer Event Methods Part 2 of 2
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);

            //Get Install Paths.
            string serverIP = Context.Parameters["DBIP"];
            string serverLogin = Context.Parameters["DBLOGIN"];
            string serverPassword = Context.Parameters["DBPASS"];
            string serverDatabase = Context.Parameters["DBNAME"].ToLower();

            string installLocation = Context.Parameters["INSTALLLOCATION"];
            string targetvdir = Context.Parameters["TARGETVDIR"];
            string targetsite = Context.Parameters["TARGETSITE"];
            string primary = Context.Parameters["PRIMARY"];

            string productKey = Context.Parameters["PRODUCTKEY"];
            string product = Context.Parameters["PRODUCT"];

            if (string.IsNullOrWhiteSpace(targetsite))
            {
                throw new InstallException("IIS Site Name Not Specified!");
            }

            if (targetsite.StartsWith("/LM/"))
            {
                targetsite = targetsite.Substring(4);
            }

            //getting the correct server location to use later on to open install report
            string serverLocation = "";
            string ServerBindings = "";
            try
            {
                DirectoryEntry de = new DirectoryEntry("IIS://LocalHost/" + targetsite);
                // ServerComment holds the site description. "Default Web Site" maps to localhost.
                // Any other description is kept as the host name only if it appears in the site's
                // ServerBindings text; otherwise localhost is used.
                serverLocation = de.Properties["ServerComment"].Value.ToString();
                if (serverLocation.ToLower() == "default web site"){
                    serverLocation = "localhost";
                }else {
                    ServerBindings = de.Properties["ServerBindings"].Value.ToString();
                    if (ServerBindings.Contains(serverLocation) == false) {
                        serverLocation = "localhost";
                    }
                }
            }
            catch (Exception) {
                // Any failure while reading the IIS entry falls back to the host name LOCALhost,
                // so the later report URL can still be built.
                serverLocation = "LOCALhost";
                ServerBindings = "LOCALhost";               
            }

            // Enum.Parse throws if PRODUCT is not the name of a Product member. This happens
            // before any folder or file is changed.
            Common.SerialEnum.Product SelectedProduct = (Common.SerialEnum.Product)Enum.Parse(typeof(Common.SerialEnum.Product), product);

            //Grant IIS_IUSRS modify rights on the data folders; permissions are inherited by subfolders and files.
            FileSystemAccessRule permission = new FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);
            // Permission failures do not stop the install. The user is told to set the rights by
            // hand and configuration continues.
            try
            {
                FolderControl.SetFolderPermissions(installLocation, "App_Data", permission);
                FolderControl.SetFolderPermissions(installLocation, "Uploads", permission);
            }
            catch (Exception fe2)
            {
                MessageBox.Show("Some folder permissions will need to be set manually due to error: " + fe2.Message, "Folder Permission Error");
            }

            //Perform all install config steps and adjustments
            if (serverIP != "" && serverLogin != "" && serverPassword != "" && serverDatabase != "")
            {
                UpdateList UL = new UpdateList();

                // The second ConfigControl gets the real install location and database name, which
                // GetConnectionStrings and SaveConnectionStrings below work against.
                ConfigControl CC = new ConfigControl(installLocation, serverIP, serverLogin, serverPassword, serverDatabase);
                if (CC.IsValidDatabase)
                {
                    //Update the web.config connection string with correct values
                    ConnectionStrings CS = CC.GetConnectionStrings();

                    if (CS != null) {
                        if (CS.Items != null && CS.Items.Count > 0) {
                            // Only the entry named FlowConnection is updated. First() throws if
                            // the list has entries but none with that name.
                            AddItem CSFirst = (from x in CS.Items where x.Name == "FlowConnection" select x).First();
                            CSFirst.ConnectionString = CC.GetConnectionString;
                            CC.SaveConnectionStrings(CS);
                        }
                    }

                    //change the debug in the web.config to be false so that it doesn't break the software.
                    string text = File.ReadAllText(installLocation + "\\web.config.live");
                    // web.config is rebuilt from the web.config.live template on every commit.
                    // Only the text beginning `<compilation debug="true` is switched to false.
                    text = text.Replace("<compilation debug=\"true", "<compilation debug=\"false");
                    File.WriteAllText(installLocation + "\\web.config", text);

                    //Run the database updates for this release, and generate an install report if update is run
                    if (primary == "1")
                    {
                        UpdateEngine PUE = new UpdateEngine(SelectedProduct, productKey, installLocation, serverIP, serverLogin, serverPassword, serverDatabase, UL.ProductUpdateList);
                        PUE.RunUpdateEngine();

                        string nastyvdirfix = string.IsNullOrWhiteSpace(targetvdir) ? "" : "/" + targetvdir;
                        string reportUrl = string.Format("http://{0}{1}/Uploads/InstallReport.htm", serverLocation, nastyvdirfix);
                        // Starting a process with a URL hands it to the shell, which opens the
                        // report in the default browser.
                        System.Diagnostics.Process.Start(reportUrl);                
                    }
                }
                else
                {
                    // An invalid database at this stage is only reported to the user; the commit
                    // itself does not fail.
                    MessageBox.Show("Invalid database details given. " + CC.ErrorDetails);
                }
            }
            else
            {
                MessageBox.Show("You left one of the database fields blank. The installer was not able to properly configure your system. Please run through the installer again.");
            }
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            //default

            base.Rollback(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            //default

            base.Uninstall(savedState);
        }

        #endregion

        #region Additional Installer Methods
        protected override void Dispose(bool disposing)
        {
            // The components container is created in InitializeComponent and is disposed only on
            // an explicit dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
        #endregion
    }
}
