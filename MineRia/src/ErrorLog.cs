/*
 * Writes timestamped, category-tagged messages to a daily log file under LogFolder, and can also
 * email them, queue them for a UI and pass them to MessageLogged subscribers. Every Log overload
 * ends in Log(eType, strMsg, bShowInUI), which holds the lock on m_msgsList, tests the type
 * against the filter flags, formats the line with formLogMessage and calls createLogFile to open
 * or roll the writer before writing. Messages are queued for email only when SetEmailOptions has
 * created the background worker. bkwkr_DoWork then drains m_smtpList and merges consecutive
 * messages that have identical recipients into one send. All state is static, so every setting
 * applies to the whole process.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net.Mail;
using System.Net;
using System.Collections;
using System.Threading;
using System;
using System.Collections.Generic;

namespace MineRia
{
    public class ErrorLog
    {

        /// <summary>
        /// The default folder ends in a backslash, and ShowCurrentLog and
        /// ShowCurrentLogInDefaultEditor append the file name to LogFolder directly. A folder
        /// assigned later needs the same trailing separator for those two methods. createLogFile
        /// uses Path.Combine instead.
        /// </summary>
        static ErrorLog()
        {
            LogFolder = Utilities.BaseCommonAppPath() + "\\logs\\";
        }
        #region Public Static Properties (2)

        /// <summary>
        /// When true, log file uses pid instead of directory path
        /// </summary>
        public static bool LogFileUsePID
        {
            get { return m_bLogFileUsePID; }
            set { m_bLogFileUsePID = value; }
        }

        /// <summary>
        /// When true, log times include milliseconds
        /// </summary>
        public static bool LogTimeShowMilliseconds
        {
            // Only the format string is stored; the getter reads the setting back by comparing
            // against the millisecond format.
            set { m_strLogTimeFmt = value ? "H:mm:ss.fff" : "H:mm:ss"; }
            get { return m_strLogTimeFmt.Equals("H:mm:ss.fff"); }
        }

        /// <summary>
        /// Returns the current log file name
        /// </summary>
        public static string CurrentLogFileName
        {
            get { return makeLogFileName(); }
        }

        /// <summary>
        /// Generates log file name
        /// </summary>
        private static string makeLogFileName()
        {
            Process process;

            // With PID mode on, which is the default, the process id is appended so that several
            // processes logging on the same day write separate files. Turning it off clears the
            // id, so all processes share one file per day.
            if (m_bLogFileUsePID)
            {
                process = Process.GetCurrentProcess();
                if (m_strProcID != null)
                {
                    try
                    {
                        m_strProcID = process.Id.ToString();
                    }
                    catch { }
                }
            }
            else
            {
                m_strProcID = string.Empty;
            }

            // The name is the local date in month-day-year form, an underscore and the process id
            // when there is one, then .log. Because the date part changes at midnight, the name
            // changes too, and createLogFile uses that to roll to a new file.
            string strLogFileName = DateTime.Today.ToString("MM-dd-yyyy");

            if (m_strProcID.Length > 0)
            {
                strLogFileName += "_" + m_strProcID;
            }

            strLogFileName += ".log";
            return strLogFileName;
        }
        #endregion Public Static Properties

        #region Private Static Methods (1)

        /// <summary>
        /// Opens the writer lazily in append mode. It switches files when makeLogFileName returns a
        /// name different from the one recorded in m_logFile, and flushes and closes the old writer
        /// first so its buffered text reaches its own file. On failure m_writer stays as it was,
        /// possibly null, and every caller checks for null before writing.
        /// </summary>
        private static void createLogFile()
        {
            try
            {
                string strLogFolderName = LogFolder;

                if (!Directory.Exists(strLogFolderName))
                {
                    Directory.CreateDirectory(strLogFolderName);
                }

                string strLogFileName = makeLogFileName();

                if (m_writer == null)
                {
                    m_writer = new StreamWriter(Path.Combine(strLogFolderName, strLogFileName), true);
                    m_logFile = strLogFileName;
                }
                else
                {
                    // Names are compared case-insensitively; an equal name keeps the open writer.
                    if (string.Compare(m_logFile, strLogFileName, true) != 0)
                    {
                        m_writer.Flush();
                        m_writer.Close();
                        m_writer = new StreamWriter(Path.Combine(strLogFolderName, strLogFileName), true);
                        m_logFile = strLogFileName;
                    }
                }

            }
            catch
            {
                // don't care
            }
        }
		#endregion Private Static Methods

		#region Public Static Methods (14)

		/// <summary>
		/// Deletes log files last written before the specified date
		/// </summary>
		/// <param name="FileTime"></param>
		public static void FlushOldLogs(DateTime FileTime)
		{
			try
			{
				string strLogFolderName = LogFolder;
                if (!Directory.Exists(strLogFolderName))
				{
					return;
				}

				DirectoryInfo Dir = new DirectoryInfo(strLogFolderName);
				FileInfo[] FileInfos = Dir.GetFiles("*.log");
				foreach (FileInfo Info in FileInfos)
				{
					// Only the date part of the last write time is compared. With FileTime at
					// midnight of a day, files written that day are kept and only earlier days are
					// deleted; a FileTime that has a time part also deletes files from its own
					// date.
					if (Info.LastWriteTime.Date < FileTime)
					{
						try
						{
							// A file that cannot be deleted is skipped, so the remaining files are
							// still processed.
							Info.Delete();
						}
						catch { }
					}
				}
			}
			catch (Exception Ex)
			{
				// Errors go into the open log when a writer exists and are dropped otherwise; the
				// other public methods handle errors the same way.
				if (m_writer != null)
				{
					m_writer.WriteLine("Error: Exception caught in ErrorLog.FlushOldLogs - " + Ex.Message);
					m_writer.Flush();
				}
			}
		}

		/// <summary>
		/// Clears out current log for current process
		/// </summary>
		public static void ClearCurrentLog()
		{
			try
			{
				string strLogFolderName = LogFolder;

				if (!System.IO.Directory.Exists(strLogFolderName))
				{
					System.IO.Directory.CreateDirectory(strLogFolderName);
				}

				string strLogFileName = makeLogFileName();

				if (m_writer == null)
				{
					// Opening with append set to false truncates the file, so the current log
					// starts empty. When a writer already exists it is closed and reopened even if
					// the name is unchanged, because the truncation needs a new stream.
					m_writer = new StreamWriter(
						Path.Combine(strLogFolderName, strLogFileName), false
					);
					m_logFile = strLogFileName;
				}
				else
				{
					m_writer.Flush();
					m_writer.Close();
					m_writer = new StreamWriter(
						Path.Combine(strLogFolderName, strLogFileName), false
					);
					m_logFile = strLogFileName;
				}

			}
			catch (Exception Ex)
			{
				if (m_writer != null)
				{
					m_writer.WriteLine("Error: Exception caught in ErrorLog.ClearCurrentLog - " + Ex.Message);
					m_writer.Flush();
				}
			}
		}

		/// <summary>
		/// Opens the current log in Notepad
		/// </summary>
		public static void ShowCurrentLog()
		{
			try
			{
				string strLogFolderName = LogFolder;
                string strFullName = strLogFolderName + makeLogFileName();

				if (File.Exists(strFullName))
				{
					// The path is quoted so that a folder containing spaces reaches Notepad as one
					// argument.
					Process.Start("notepad.exe", "\"" + strFullName + "\"");
				}
				else
				{
					// A missing file is reported in a message box and is not created.
					MessageBox.Show("Log file '" + strFullName + "' doesn't exist");
				}
			}
			catch (Exception Ex)
			{
				if (m_writer != null)
				{
					m_writer.WriteLine("Error: Exception caught in ErrorLog.ShowCurrentLog - " + Ex.Message);
					m_writer.Flush();
				}
			}
		}


        public static void ShowCurrentLogInDefaultEditor()
        {
            try
            {
                string strLogFolderName = LogFolder;
                string strFullName = strLogFolderName + makeLogFileName();

                if (File.Exists(strFullName))
                {
                    // Starting the file path itself lets the shell open it with whatever program
                    // is associated with .log files.
                    Process.Start(strFullName);
                }
                else
                {
                    MessageBox.Show("Log file '" + strFullName + "' doesn't exist");
                }
            }
            catch (Exception Ex)
            {
                if (m_writer != null)
                {
                    m_writer.WriteLine("Error: Exception caught in ErrorLog.ShowCurrentLog - " + Ex.Message);
                    m_writer.Flush();
                }
            }
        }

        /// <summary>
        /// Where to save the ErrorLog .log files
        /// </summary>
        public static string LogFolder { get; set; }

        /// <summary>
        /// Completion handler for an asynchronous send on m_smtp. Under the list lock it takes the
        /// oldest queued message and starts sending it. It moves on to the next message whenever a
        /// send throws, until one send starts or the list is empty. An empty list clears
        /// m_bSmtpBusy, so the next sendEmailWithCompletion call sends directly.
        /// </summary>
        public static void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
		{
			bool bDone = false;

			while (!bDone)
			{
				MailMessage msg = null;
				bool lockTaken = false;

				try
				{
					System.Threading.Monitor.Enter(m_smtpList.SyncRoot, ref lockTaken);
					if (m_smtpList.Count < 1)
					{
						m_bSmtpBusy = false;
						break;
					}

					msg = (MailMessage)m_smtpList[0];
					m_smtpList.RemoveAt(0);
				}
				finally
				{
					if (lockTaken)
					{
						System.Threading.Monitor.Exit(m_smtpList.SyncRoot);
					}
				}

				if (msg != null)
				{
					string userState = "";
					try
					{
						m_smtp.SendAsync(msg, userState);
						bDone = true;
					}
					catch (SmtpFailedRecipientsException Ex)
					{
						string strErr = "SMTP Error: Unable to email log message - " + Ex.Message;

						// The counter wraps from 1001 back to 1, so with the check below only the
						// first failure and every thousandth one after it are written, which keeps
						// a failing server from flooding the log.
						m_nEmailErrCount = m_nEmailErrCount + 1;

						if (m_nEmailErrCount > 1000)
						{
							m_nEmailErrCount = 1;
						}

						if (m_nEmailErrCount == 1)
						{
							if (m_writer != null)
							{
								strErr = System.DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToString("H:mm:ss") + " " + strErr;
								m_writer.WriteLine(strErr);
								m_writer.Flush();
							}
						}
					}
					catch (Exception Ex)
					{
						if (m_writer != null)
						{
							m_writer.WriteLine("Error: Exception caught in ErrorLog.Log - " + Ex.Message);
							m_writer.Flush();
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets email options for sending error and event messages
		/// Use empty '' subject if you don't want errors and events
		/// </summary>
		/// <param name="eFilter">Messages that has at least one of eFilter types will be sent</param>
		/// <param name="strSMTPServer">Address of the SMTP server</param>
		/// <param name="strMailFrom">From whom</param>
		/// <param name="strMailTo">To whom</param>
		/// <param name="strMailSubject">Subject of your choice use ''</param>
		public static void SetEmailOptions(ErrorLogType eFilter, string strSMTPServer, string strMailFrom, string strMailTo, string strMailSubject)
		{
			try
			{
				m_eEmailFilter = eFilter;
				m_strMailFrom = strMailFrom;
				m_strMailTo = strMailTo;
				m_strMailSubject = strMailSubject;
				// Resetting the counter makes the next counted email failure count as the first
				// again.
				m_nEmailErrCount = 0;

				m_strSMTPServer = strSMTPServer;

				// eNone turns email off: the existing worker is asked to cancel and is released,
				// so sendEmailWithBackgroundWorker queues nothing more. Any other filter creates a
				// fresh worker on each call.
				if (eFilter == ErrorLogType.eNone)
				{
					if (m_bkwrMail != null)
					{
						m_bkwrMail.CancelAsync();
						m_bkwrMail = null;
					}
				}
				else
				{
					m_bkwrMail = new BackgroundWorker();
					m_bkwrMail.WorkerSupportsCancellation = true;
					m_bkwrMail.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkwkr_RunWorkerCompleted);
					m_bkwrMail.DoWork += new DoWorkEventHandler(bkwkr_DoWork);
				}
			}
			catch (Exception Ex)
			{
				// On failure, email is disabled before the warning is logged, so Log does not try
				// to mail that warning.
				m_eEmailFilter = ErrorLogType.eNone;
				Log(ErrorLogType.eWarning, "Unable to email log messages using " + strSMTPServer + ". Reason: " + Ex.Message);
			}
		}

		/// <summary>
		/// Sets email credentials for "pass-thru" authentication
		/// </summary>
		/// <param name="strUserID">User Id who can "pass-thru" the mail server</param>
		/// <param name="strPassword">Password of the user who can "pass-thru" the mail server</param>
		public static void SetEmailCredentials(string strUserID, string strPassword)
		{
			try
			{
				// A blank or whitespace user id clears the credentials, so sending uses no
				// authentication. A null id throws inside the try and is logged as a warning.
				if (strUserID.Trim().Length < 1)
				{
					m_smtpCredentials = null;
				}
				else
				{
					m_smtpCredentials = new NetworkCredential(strUserID, strPassword);
				}

				// m_smtp takes the change at once; bkwkr_DoWork reads m_smtpCredentials each time
				// it builds its own client.
				if (m_smtp != null)
				{
					m_smtp.Credentials = m_smtpCredentials;
				}
            }
			catch (Exception Ex)
			{
                Log(ErrorLogType.eWarning, "Unable to set Email Credentials. Reason: " + Ex.Message);
            }
        }

		/// <summary>
		/// Sets the log filter. Up to 6 error categories can be used:
		/// ErrorLogType.eError for errors
		/// ErrorLogType.eWarning for warning
		/// ErrorLogType.eInfo for all info messages
		/// ErrorLogType.ePerformance for all performance messages
		/// ErrorLogType.eException for all exception messages
		/// ErrorLogType.eDebug for all debug messages
		/// </summary>
		/// <param name="nType">Log filter</param>
		public static void SetLogOptions(uint nType)
		{
			// The number is cast straight to the flag enum, so its bits must correspond to
			// ErrorLogType values.
			m_eFilter = (ErrorLogType)nType;
		}

		/// <summary>
		/// Sets the log filter. Up to 6 error categories can be used:
		/// ErrorLogType.eError for errors
		/// ErrorLogType.eWarning for warning
		/// ErrorLogType.eInfo for all info messages
		/// ErrorLogType.ePerformance for all performance messages
		/// ErrorLogType.eException for all exception messages
		/// ErrorLogType.eDebug for all debug messages
		/// </summary>
		/// <param name="eFilter">Log filter</param>
		public static void SetLogFilter(ErrorLogType eFilter)
		{
			m_eFilter = eFilter;
		}

		/// <summary>
		/// Logs message with info only
		/// </summary>
		/// <param name="strMsg">Message to log</param>
		public static void Log(string strMsg)
		{
			Log(ErrorLogType.eInfo, strMsg, true);
		}

		/// <summary>
		/// Logs message using specified error type
		/// </summary>
		/// <param name="eType">ErrorLogType.eError,eWarning,eInfo,ePerformance,eException,eDebug</param>
		/// <param name="strMsg">Message to log</param>
		public static void Log(ErrorLogType eType, string strMsg)
		{
			Log(eType, strMsg, true);
		}

		/// <summary>
		/// Logs message using specified error type
		/// </summary>
		/// <param name="eType">ErrorLogType.eError,eWarning,eInfo,ePerformance,eException,eDebug</param>
		/// <param name="strFunction">Name of the function or method that called Log</param>
		/// <param name="strMsg">Message to log</param>
		public static void Log(ErrorLogType eType, string strFunction, string strMsg)
		{
			Log(eType, string.Format("In {0}: {1}",strFunction,strMsg), true);
		}

		/// <summary>
		/// Logs an exception and its inner exceptions
		/// </summary>
		/// <param name="strFunction">Name of the function or method that called Log</param>
		/// <param name="ex">Exception object</param>
		public static void Log(string strFunction, Exception ex)
		{
			if (ex != null)
			{
				Exception InnerException = ex;
				string strIndent = string.Empty;
				// Walks the chain of inner exceptions and logs each message as eException, adding
				// one tab of indent per level, so the outermost exception comes first and each
				// cause follows. A null exception logs nothing.
				while (InnerException != null)
				{
					// Without a function name the two-argument overload is used, so there is no
					// "In :" prefix.
					if (string.IsNullOrEmpty(strFunction))
					{
						Log(ErrorLogType.eException, strIndent + InnerException.Message);
					}
					else
					{
						Log(ErrorLogType.eException, strFunction, strIndent + InnerException.Message);
					}
					InnerException = InnerException.InnerException;
					strIndent += "\t";
				}
			}
		}

		/// <summary>
		/// Logs message using specified error type
		/// </summary>
		/// <param name="eType">ErrorLogType.eError,eWarning,eInfo,ePerformance,eException,eDebug</param>
		/// <param name="strMsg">Message to log</param>
		/// <param name="bShowInUI">If true will be able to retrieve the message by GetNextMessage</param>
		public static void Log(ErrorLogType eType, string strMsg, bool bShowInUI)
		{
			bool lockTaken = false;
			try
			{
				// The lock on m_msgsList is held for the whole call, which makes concurrent Log
				// calls run one at a time, including their file writes and UI queue updates.
				System.Threading.Monitor.Enter(m_msgsList.SyncRoot, ref lockTaken);
				// A message passes only when its type shares a bit with m_eFilter. The email test
				// sits inside this one, so a type the log filter drops is never emailed either.
				if ((eType & m_eFilter) != ErrorLogType.eNone)
				{
					try
					{
						string strFormat = formLogMessage(eType, strMsg);

                        // Subscribers get the raw message text, not the formatted line.
                        RaiseMessageLogged(eType, strMsg);

                        if (Debugger.IsAttached)
						{
							Trace.WriteLine(strFormat);
						}

						// Called before every write so the file rolls to a new name when the date
						// changes during a run.
						createLogFile();

						if (m_writer != null)
						{
							m_writer.WriteLine(strFormat);
							m_writer.Flush();
						}

						if (bShowInUI)
						{
							// The UI queue is capped: above 1000 entries the oldest 200 are
							// discarded before adding. For example, 1001 entries drop to 801, and
							// the queue then holds 802.
							if (m_msgsList.Count > 1000)
							{
								m_msgsList.RemoveRange(0, 200);
							}

							m_msgsList.Add(strFormat);
						}
					}
					catch (Exception Ex)
					{
						try
						{
							if (m_writer != null)
							{
								m_writer.WriteLine("Error: Exception caught in ErrorLog.Log - " + Ex.Message);
								m_writer.Flush();
							}
						}
						catch (Exception ex2)
						{
							Trace.WriteLine(ex2.Message);
						}
					}

					// Email has its own filter, so a type can go to the file without being mailed.
					// The text is formatted again here, so its timestamp can differ slightly from
					// the file line.
					if ((eType & m_eEmailFilter) != ErrorLogType.eNone)
					{
						try
						{
							string strFormat = formLogMessage(eType, strMsg);
							MailMessage msg = new MailMessage(m_strMailFrom, m_strMailTo)
							{
								Subject = m_strMailSubject,
								Body = strFormat
							};

							// The message is queued only when SetEmailOptions created a worker;
							// otherwise it is discarded.
							sendEmailWithBackgroundWorker(msg);
						}
						catch (Exception Ex)
						{
							try
							{
								if (m_writer != null)
								{
									m_writer.WriteLine("Error: Exception caught in ErrorLog.Log - " + Ex.Message);
									m_writer.Flush();
								}
							}
							catch (Exception ex2)
							{
								Trace.WriteLine(ex2.Message);
							}
						}
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(m_msgsList.SyncRoot);
				}
			}
		}


		/// <summary>
		/// Returns the next logged message, or an empty string if there is none
		/// </summary>
        public static string GetNextMessage()
		{
			string strMsgTmp = "";
            bool lockTaken = false;
            try
            {
                // Takes the oldest entry under the same lock Log uses, so a UI polling loop can
                // call this until it returns the empty string.
                System.Threading.Monitor.Enter(m_msgsList.SyncRoot, ref lockTaken);
                if (m_msgsList.Count > 0)
                {
                    strMsgTmp = (string)m_msgsList[0];
                    m_msgsList.RemoveAt(0);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(m_msgsList.SyncRoot);
                }
            }
			return strMsgTmp;
		}

		/// <summary>
		/// Specify if to show thread information and thread name
		/// </summary>
		public static void SetLogThreadInfo(bool bLogThreadInfo)
		{
			m_bLogThreadInfo = bLogThreadInfo;
		}

		/// <summary>
		/// Compares the To lists, then the CC lists, address by address in order. Different counts
		/// or any different address mean not the same, so identical addresses in another order
		/// count as different. Bcc, sender and subject are not compared.
		/// </summary>
		private static bool msgHasSameReceipients(MailMessage msg1, MailMessage msg2)
		{
			if (msg1.To.Count == msg2.To.Count)
			{
				for (int i = 0; i < msg1.To.Count; i++)
				{
					if (msg1.To[i].Address != msg2.To[i].Address)
					{
						return false;
					}
				}
			}
			else
			{
				return false;
			}

			if (msg1.CC.Count == msg2.CC.Count)
			{
				if (msg1.CC.Count > 0)
				{
					for (int i = 0; i < msg1.CC.Count; i++)
					{
						if (msg1.CC[i].Address != msg2.CC[i].Address)
						{
							return false;
						}
					}
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs on the worker thread. Each pass takes the oldest queued message under the
		/// m_smtpList lock and appends the bodies of the messages after it that have the same
		/// recipients, stopping at the first one that differs. The merged message is sent
		/// synchronously outside the lock so that Log can keep queueing, and the loop ends when a
		/// pass finds the queue empty.
		/// </summary>
		private static void bkwkr_DoWork(object sender, DoWorkEventArgs e)
		{
			bool bDone = false;

			while (!bDone)
			{
				MailMessage combMsg = null;
                bool lockTaken = false;

                try
                {
                    System.Threading.Monitor.Enter(m_smtpList.SyncRoot, ref lockTaken);

                    while (m_smtpList.Count > 0)
                    {
                        MailMessage msg = (MailMessage)m_smtpList[0];

                        if (combMsg == null)
                        {
                            combMsg = msg;
                            m_smtpList.RemoveAt(0);
                        }
                        else
                        {
                            if (msgHasSameReceipients(combMsg, msg))
                            {
                                // For example, three queued messages to the same address become
                                // one email with the three bodies joined by newlines, under the
                                // subject of the first message.
                                combMsg.Body = combMsg.Body + "\n" + msg.Body;
                                m_smtpList.RemoveAt(0);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(m_smtpList.SyncRoot);
                    }
                }

				if (combMsg != null)
				{
					bool bErr = false;
					string strErr = string.Empty;

					try
					{
						// A new client is built for each send with the server and credentials
						// current at that moment, so later changes apply to the next batch.
						SmtpClient smtp = new SmtpClient(m_strSMTPServer)
						{
							Credentials = m_smtpCredentials
						};

						smtp.Send(combMsg);
					}
					catch (SmtpFailedRecipientsException Ex)
					{
						strErr = "SMTP Error: Unable to email log message - " + Ex.Message;
						bErr = true;
					}
					catch(Exception E)
					{
						strErr = "Error: Unable to email log message - " + E.Message;
						bErr = true;
					}

					if (bErr)
					{
						// Here every failure is written to the log; the counter is still advanced
						// and wrapped as on the other send paths.
						m_nEmailErrCount = m_nEmailErrCount + 1;

						if (m_nEmailErrCount > 1000)
						{
							m_nEmailErrCount = 1;
						}

						// The file is opened or rolled first so the error lands in the current
						// day's file.
						createLogFile();

						if (m_writer != null)
						{
							strErr = System.DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToString("H:mm:ss") + " " + strErr;
							m_writer.WriteLine(strErr);
							m_writer.Flush();
						}
					}
				}
				else
				{
					bDone = true;
				}
			}
		}

		private static void bkwkr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{ }


		private static void sendEmailWithBackgroundWorker(MailMessage msg)
		{
			if (m_bkwrMail != null)
			{
				bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(m_smtpList.SyncRoot, ref lockTaken);
                    m_smtpList.Add(msg);
                }
                finally
                {
                    if (lockTaken)
                    {
                        System.Threading.Monitor.Exit(m_smtpList.SyncRoot);
                    }
                }
				// Starts the worker only when it is idle; a running worker picks up messages added
				// to the list on later passes of its loop.
				if (!m_bkwrMail.IsBusy)
				{
					m_bkwrMail.RunWorkerAsync();
				}
			}
		}

		/// <summary>
		/// Sends through m_smtp's asynchronous send. When no send is in flight it sets m_bSmtpBusy
		/// and sends at once; otherwise it queues the message for SendCompletedCallback. The queue
		/// is capped at 50 by dropping the oldest entry, so adding a 51st message removes the
		/// first.
		/// </summary>
		private static void sendEmailWithCompletion(MailMessage msg)
		{
            bool lockTaken = false;
            string userState = string.Empty;

			try
			{
				if (m_bSmtpBusy)
				{
					lockTaken = false;
                    try
                    {
                        System.Threading.Monitor.Enter(m_smtpList.SyncRoot, ref lockTaken);

                        m_smtpList.Add(msg);

                        if (m_smtpList.Count > 50)
                        {
                            m_smtpList.RemoveAt(0);
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            System.Threading.Monitor.Exit(m_smtpList.SyncRoot);
                        }
                    }
				}
				else
				{
					m_bSmtpBusy = true;
					m_smtp.SendAsync(msg, userState);
				}
			}
			catch (SmtpFailedRecipientsException Ex)
			{
				string strErr = "Error: Unable to email log message - " + Ex.Message;

				m_nEmailErrCount = m_nEmailErrCount + 1;

				if (m_nEmailErrCount > 1000)
				{
					m_nEmailErrCount = 1;
				}

				// As in SendCompletedCallback, only the first failure after a reset and each
				// thousandth one after it are logged.
				if (m_nEmailErrCount == 1)
				{
					createLogFile();

					if (m_writer != null)
					{
						strErr = System.DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToString("H:mm:ss") + " " + strErr;
						m_writer.WriteLine(strErr);
						m_writer.Flush();
					}
				}
			}
		}

		/// <summary>
		/// The prefix is chosen by exact equality, so a combined flag value gets no prefix. The
		/// fields are tab-separated: short date, time in m_strLogTimeFmt, optional thread details,
		/// prefix and message. For example, a warning at 14:05:09 with milliseconds off reads date,
		/// 14:05:09, "Warning: ", then the text.
		/// </summary>
		private static string formLogMessage(ErrorLogType eType, string strMsg)
		{
			string strPre = string.Empty;

			if (eType == ErrorLogType.eError)
			{
				strPre = "Error: ";
			}
			else if (eType == ErrorLogType.eWarning)
			{
				strPre = "Warning: ";
			}
			else if (eType == ErrorLogType.ePerformance)
			{
				strPre = "Performance: ";
			}
			else if (eType == ErrorLogType.eException)
			{
				strPre = "Exception: ";
			}
			else if (eType == ErrorLogType.eDebug)
			{
				strPre = "Debug: ";
			}
			else if (eType == ErrorLogType.eInfo)
			{
				strPre = "Info: ";
			}

			if (m_bLogThreadInfo)
			{
				// An unnamed thread shows an empty Name.
				return string.Format("{0}\t{1}\t{2}\t{3}\t{4}", DateTime.Today.ToShortDateString(), DateTime.Now.ToString(m_strLogTimeFmt), string.Format("Thread Id={0}, Name={1}", Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name), strPre, strMsg);
			}

			return string.Format("{0}\t{1}\t{2}\t{3}", DateTime.Today.ToShortDateString(), DateTime.Now.ToString(m_strLogTimeFmt), strPre, strMsg);
		}

		#endregion Public Static Methods

        #region Private Static Fields (19)

        /// <summary>
        /// Holds formatted lines for GetNextMessage, and its SyncRoot is the lock taken around
        /// every Log call.
        /// </summary>
        private static ArrayList m_msgsList = new ArrayList();
		private static bool m_bLogFileUsePID = true;
		private static string m_strLogTimeFmt = "H:mm:ss";
		private static StreamWriter m_writer = null;
		private static string m_logFile = string.Empty;
		/// <summary>
		/// Default log filter; SetLogFilter and SetLogOptions replace it.
		/// </summary>
		private static ErrorLogType m_eFilter = ErrorLogType.eError
													  | ErrorLogType.eWarning
													  | ErrorLogType.eInfo
													  | ErrorLogType.eException;
        
        private static SmtpClient m_smtp = null;
		private static NetworkCredential m_smtpCredentials = null;
		private static string m_strSMTPServer = string.Empty;
		private static string m_strMailFrom = string.Empty;
		private static string m_strMailTo = string.Empty;
		private static string m_strMailSubject = string.Empty;
		private static int m_nEmailErrCount = 0;
		/// <summary>
		/// Email stays off until SetEmailOptions sets a filter.
		/// </summary>
		private static ErrorLogType m_eEmailFilter = ErrorLogType.eNone;
		private static BackgroundWorker m_bkwrMail = null;
		/// <summary>
		/// Messages waiting to be emailed, shared between logging threads and the send paths; every
		/// access locks its SyncRoot.
		/// </summary>
		private static ArrayList m_smtpList = new ArrayList();
		private static bool m_bSmtpBusy = false;
		private static bool m_bLogThreadInfo = false;
        private static string m_strProcID = string.Empty;

        #endregion Private Static Fields

        #region Public Static Events (1)

        public delegate void LogEventHandler(List<LogEntry> entries);

        /// <summary>
        /// One message passed to MessageLogged subscribers, stamped with the time it was queued.
        /// </summary>
        public class LogEntry
        {
            public DateTime DateTime { get; set; }
            public ErrorLogType Type { get; set; }
            public String Message { get; set; }
        }

        public static event LogEventHandler MessageLogged;

        private static object queueLock = new object();
        private static List<LogEntry> MessageQueue = new List<LogEntry>();
        
        /// <summary>
        /// Used only as a Monitor lock object, never through Mutex wait calls, so at most one pool
        /// thread delivers entries at a time.
        /// </summary>
        private static Mutex sendMutex = new Mutex();

		/// <summary>
		/// Queues the entry under queueLock and schedules a thread-pool item for each message. The
		/// first item to get sendMutex delivers batches until the queue is empty, while items that
		/// find it taken return at once and leave their entries to the running loop. Subscribers
		/// are called off the logging thread with lists of one or more entries in queue order.
		/// </summary>
		private static void RaiseMessageLogged(ErrorLogType type, string message)
		{
			// Copying the event into a local means nothing is queued when there are no
			// subscribers, and the pool item calls this copy even if subscriptions change
			// meanwhile.
			LogEventHandler handler = MessageLogged;
            if (handler != null)
            {
                lock (queueLock)
                {
                    MessageQueue.Add(
                        new LogEntry() { 
                            DateTime = DateTime.Now,
                            Type = type, 
                            Message = message });
                }
                WaitCallback messageFromQueue =
                    (object state) =>
                    {
                        // A timeout of 0 makes the attempt non-blocking.
                        if (Monitor.TryEnter(sendMutex, 0))
                        {
                            try
                            {
                                while (true)
                                {
                                    List<LogEntry> messages = null;
                                    lock (queueLock)
                                    {
                                        messages = MessageQueue;
                                        // Swapping in a new list lets Log keep adding entries
                                        // while the handler runs, without holding queueLock during
                                        // the callback.
                                        MessageQueue = new List<LogEntry>();
                                    }
                                    if (messages != null && messages.Count > 0)
                                    {
                                        handler(messages);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            finally
                            {
                                Monitor.Exit(sendMutex);
                            }
                        }
                    };
                ThreadPool.QueueUserWorkItem(messageFromQueue);
            }
        }
        #endregion Public Static Events
    }
}
