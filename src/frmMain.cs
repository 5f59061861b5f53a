/*
 * Runs a Windows Forms window that, once loaded, reads its settings from Oracle tables, starts a
 * JSON web host (NRAR) and a SOAP host (DSS) on brokerip port 5010, and launches three endless
 * background loops. The service handlers check each caller's user id and password against
 * myBourseCode and myBroker, read and write Oracle tables through SqlExtension, and hand a log
 * line back to the window through Program.MainForm.Invoke. LogAndShow, reached on the UI thread,
 * appends that line to a daily file and passes it to a BackgroundWorker whose progress events
 * print it in the console box. The loops purge old UIN call logs every minute, post pending
 * account rows to myServiceUrl every five minutes, and move settlement folders over FTPS every ten
 * minutes unless back-date mode is on. State shared across threads lives in static fields such as
 * backDateMode, brokerip, mySecuritymarket and the last* values written by sendCustodyAccountInfo.
 */
namespace NRAR.RestAPI.Server
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OracleClient;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.ServiceModel.Web;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using WinSCP;
    using TransferMode = WinSCP.TransferMode;
    using Newtonsoft.Json;

    public sealed partial class frmMain : Form
    {
        /// <summary>
        /// Holds the value read from the third comma field of version.txt (or its only field), or
        /// the FIRM returned by DSAgent.CheckAuthentication when that file is absent;
        /// cmdServiceStart writes it back as the third field so the next start reads it from the
        /// file again.
        /// </summary>
        public static string colorValue = string.Empty;
        #region Constructor

        public frmMain()
        {
            InitializeComponent();
            myBackgroundWorker = new BackgroundWorker();
            myBackgroundWorker.DoWork += new DoWorkEventHandler(myBackgroundWorker_DoWork);
            myBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(myBackgroundWorker_ProgressChanged);
            myBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(myBackgroundWorker_RunWorkerCompleted);
            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is
            // true, and DoWork reports at 0, 50 and 100, so this flag must stay set.
            myBackgroundWorker.WorkerReportsProgress = true;
            myBackgroundWorker.WorkerSupportsCancellation = true;
        }

        #endregion Constructor

        #region Variables

        /// <summary>
        /// Shows one log message at a time; while it runs, LogAndShow parks the newest message in
        /// taskstr and RunWorkerCompleted starts it afterwards.
        /// </summary>
        private BackgroundWorker myBackgroundWorker;

        /// <summary>
        /// JSON host for the NRAR service; it listens under /Services/NRAR/ on the same host and
        /// port as the SOAP host.
        /// </summary>
        private WebServiceHost myWSH;

        /// <summary>
        /// SOAP host for DSS with a BasicHttpBinding endpoint at the root address and WSDL
        /// published over HTTP GET.
        /// </summary>
        private ServiceHost myWSHDSS;

        /// <summary>
        /// Daily log file name of the form yyyy-MM-dd.txt, computed once in frmMain_Load and then
        /// used for the rest of the run by LogAndShow, btnSendRequest_Click and cmdResponse.
        /// </summary>
        public static string logfilename;

        /// <summary>
        /// Mouse position inside a panel at the moment the drag started; both the back-date panel
        /// and the log panel drags use it as the fixed offset.
        /// </summary>
        private Point myPoint;

        /// <summary>
        /// Filled from NCSS_AGENT_CONFIG_SETTINGS in cmdServiceStart; myBourseCode and myBroker are
        /// the user id and password every service call must match exactly, and the broker* values
        /// feed the FTPS session.
        /// </summary>
        public string myBourseCode;
        public string myBroker;
        /// <summary>
        /// Shown in the window title once the broker status check passes.
        /// </summary>
        public static string myServiceName;
        public string myBankShortCode;
        public string myDFlag;
        /// <summary>
        /// Target URL of every open-account POST; the log panel lets the operator replace it at run
        /// time after a database check.
        /// </summary>
        public string myServiceUrl;
        public string myPSX_ID;
        public string brokershortcode;
        public string brokeruser;
        public string brokerpass;
        public string myTickerName;
        public int brokerport;
        /// <summary>
        /// Pending console message; a later LogAndShow call while the worker is busy overwrites it,
        /// so only the newest waiting message is shown.
        /// </summary>
        public string taskstr = string.Empty;
        /// <summary>
        /// Compared with the Broker argument in DSS.Earmarking; only requests whose Broker equals
        /// this value get past that check.
        /// </summary>
        public static string mySecuritymarket = string.Empty;
        /// <summary>
        /// Host name or address both service hosts bind to; it must be loaded from the config table
        /// before the hosts are built.
        /// </summary>
        public static string brokerip = string.Empty;
        /// <summary>
        /// Written by sendCustodyAccountInfo after a successful update and copied into the text
        /// boxes when a console piece starts with "6".
        /// </summary>
        public static string lastParticipantId = string.Empty;
        public static string lastAccountNumber = string.Empty;
        public static string lastCnic = string.Empty;
        /// <summary>
        /// Static so the DSS service and the background loops see the same flag; when true,
        /// cmdProcess skips its folder work and Earmarking accepts requests without the CDC check
        /// or insert.
        /// </summary>
        public static bool backDateMode = false;

        private System.ComponentModel.IContainer components = null;
        private TextBox txtConsole;
        private PictureBox picLogo;
        private PictureBox picProgress;
        private Button btnSendRequest;
        private TextBox txtCnic;
        private Label lbl1;
        private Label lbl2;
        private TextBox txtFullName;
        private Label lbl3;
        private TextBox txtOpeningDate;
        private CheckBox chkAccDate;
        private TextBox txtAccountNumber;
        private Label lbl5;
        private TextBox txtParticipantId;
        private Label lbl4;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem mnuFile;
        private ToolStripMenuItem mnuExit;
        private ToolStripMenuItem mnuProcess;
        private ToolStripMenuItem mnuBackDate;
        private Panel pnlBackDate;
        private PictureBox picBackDateClose;
        private Button btnBackDateProcess;
        private DateTimePicker dtBackDate;
        private Label lblBackDateTitle;
        private Label lblTitle;
        private ToolStripMenuItem mnuRefresh;
        private Label lblLogFileTitle;
        private Button btnChangeLogFile;
        private PictureBox picLogFileClose;
        private Panel pnlLogFile;
        private ToolStripMenuItem mnuLogFile;
        private TextBox txtLogFileName;
        #endregion Variables
        #region Methods

        /// <summary>
        /// Turns a dd-MMM-yyyy string into yyyyMMdd with the invariant culture, e.g. "05-Mar-1990"
        /// becomes "19900305"; any other layout throws FormatException and null throws
        /// ArgumentNullException, which the callers either catch as a rejection or let escape.
        /// </summary>
        public static string ConvertYourGivenDateFunction(string date)
        {
            return DateTime.ParseExact(date, "dd-MMM-yyyy", CultureInfo.InvariantCulture).ToString("yyyyMMdd");
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is passed through, and string.Format then renders it as nothing
        /// between the quotes.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Quotes a dotted identifier part by part: each part is trimmed, upper-cased, has inner
        /// double quotes doubled and is wrapped in double quotes, so " app.log.txt" becomes
        /// "APP"."LOG"."TXT"; a null value throws NullReferenceException on Split.
        /// </summary>
        private static string SqlName(string value)
        {
            string[] parts = value.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = "\"" + parts[i].Trim().ToUpperInvariant().Replace("\"", "\"\"") + "\"";
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends; a cancelled or failed run leaves any queued
        /// message in taskstr until the next successful completion.
        /// </summary>
        private void myBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                this.ShowPendingLog();
            }
        }

        /// <summary>
        /// Raised on the UI thread because the worker was created there, so it may touch controls;
        /// 0 shows the progress image, 50 prints the message and 100 hides the image again.
        /// </summary>
        private void myBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 0)
            {
                picProgress.Visible = true;
            }
            if (e.ProgressPercentage == 50)
            {
                if (e.UserState != null)
                {
                    // The message has its CRLFs removed and is split on '*', each piece becoming
                    // one console line; e.g. "1,a*6,b" prints "1,a" and "6,b", and the second
                    // piece also fills the participant, account and CNIC boxes from the last*
                    // fields.
                    string[] sValue = ((string)e.UserState).Replace("\r\n", string.Empty).Split('*');

                    for (int i = 0; i < sValue.Length; i++)
                    {
                        if (sValue[i].StartsWith("6"))
                        {
                            txtParticipantId.Text = lastParticipantId;
                            txtAccountNumber.Text = lastAccountNumber;
                            txtCnic.Text = lastCnic;
                        }

                        txtConsole.AppendText(sValue[i] + "\r\n");
                    }
                }
            }
            if (e.ProgressPercentage == 100)
            {
                picProgress.Visible = false;
            }
        }

        /// <summary>
        /// Does no real work; the two sleeps keep the progress image up for about 1.1 seconds per
        /// message, and the text travels back through ReportProgress because this thread must not
        /// touch the controls.
        /// </summary>
        private void myBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            myBackgroundWorker.ReportProgress(0);
            System.Threading.Thread.Sleep(100);
            // This local hides the field of the same name, so the field is not cleared here;
            // ShowPendingLog clears it.
            string taskstr = (string)e.Argument;
            myBackgroundWorker.ReportProgress(50, taskstr);
            System.Threading.Thread.Sleep(1000);
            myBackgroundWorker.ReportProgress(100);
        }

        /// <summary>
        /// Fixes the daily log name, fills the opening-date box with today in dd-MMM-yyyy, then
        /// compares the clock with a fixed cutoff and either closes the application or starts the
        /// services.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            logfilename = DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

            DateTime dt = new DateTime(2026, 11, 1);
            txtOpeningDate.Text = DateTime.Now.ToString("dd-MMM-yyyy");

            if (DateTime.Now > dt)
            {
                MessageBox.Show("Date Time Expired...!", "Session");
                Application.Exit();
            }
            else
            {
                cmdServiceStart();
            }
        }

        /// <summary>
        /// Steps run in a set order: check and create folders, pick back-date mode from a marker
        /// file, load the colour value, check broker status, stop on a RED active agent, load
        /// config fields, rewrite version.txt, start the purge thread, open both hosts, then start
        /// the account and folder threads. The hosts need brokerip, so they must come after the
        /// config loop.
        /// </summary>
        public void cmdServiceStart()
        {
            // These are verbatim strings, so the doubled backslashes stay doubled in the path;
            // Windows path handling collapses repeated separators when the directory is checked or
            // created.
            if (!Directory.Exists(@"C:\\D-Drive\\Down\\CDP\\OUT"))
            {
                MessageBox.Show(@"Please Contact Fabrikam(Path Not Exist:-C:\\D-Drive\\Down\\CDP\\OUT)");
                Application.Exit();
            }
            else
            {
                if (!Directory.Exists(@"C:\\D-Drive\\Down\\CDP\\CONVERTED"))
                {
                    Directory.CreateDirectory(@"C:\\D-Drive\\Down\\CDP\\CONVERTED");
                }
            }

            if (!Directory.Exists(@"D:\\winscp\\CDP\\LOGS"))
            {
                Directory.CreateDirectory(@"D:\\winscp\\CDP\\LOGS");
            }

            // BackDate.data is looked up in the current working directory; its presence locks the
            // form into back-date mode, since the box is checked and then disabled. Setting
            // Checked raises CheckedChanged, which calls cmdBackDateOn a second time.
            if (File.Exists(@"BackDate.data"))
            {
                chkAccDate.Visible = true;
                cmdBackDateOn();
                chkAccDate.Checked = true;
                chkAccDate.Enabled = false;
                backDateMode = true;
            }
            else
            {
                chkAccDate.Visible = false;
                cmdBackDateOff();
                backDateMode = false;
            }

            // Only the first line is read and split on commas: a line written further down in this
            // method has at least three fields and the colour is the third, e.g. "u,p,GREEN,..."
            // gives GREEN, while a line written by the else branch holds just the colour, so field
            // 0 is used.
            if (File.Exists(@"D:/winscp/CDP/version.txt"))
            {
                StreamReader sr = new StreamReader(@"D:/winscp/CDP/version.txt");
                string[] version = sr.ReadLine().ToString().Split(',');
                colorValue = version.Length > 2 ? version[2] : version[0];
                sr.Close();
            }
            else
            {
                // With no cached file, the FIRM value from the authentication call becomes the
                // colour and is written as a one-field version.txt, which the if branch above
                // reads via version[0] next time.
                AuthenticationResponse responseversion = DSAgent.CheckAuthentication("KOVAL", "<PASSWORD>", "https://servicereg.cdcpak.com:8444/DSAgent/", 100, 0);

                colorValue = responseversion.FIRM;
                StreamWriter swversion = File.CreateText(@"D:/winscp/CDP/version.txt");
                swversion.WriteLine(colorValue);
                swversion.Close();
            }

            // When the broker status check returns false the process ends at once with exit code
            // 0, before any host or thread is started.
            if (!SqlExtension.GetBrokerStatus())
            {
                Environment.Exit(0);
            }
            else
            {
                Text = string.Format("Nric2Ncss Service *** ({0}) ***", myServiceName);
                Refresh();
            }

            // Creating Broker Config settings
            DataSet ds = SqlExtension.StaticSelect("select * from Ncss_Agent WHERE ACTIVE=1");

           // Any active agent row whose COLOR is exactly "RED" (case-sensitive) ends the process
           // immediately.
           foreach (DataRow dr in ds.Tables[0].Rows)
           {
               if (dr["COLOR"].ToString().Equals("RED"))
               {
                   Environment.Exit(0);
               }
           }

            // Reset first so that a setting missing from the config table ends up empty, or 0 for
            // the port, instead of keeping an earlier value.
            myBourseCode = string.Empty;
            myBroker = string.Empty;
            myBankShortCode = string.Empty;
            myDFlag = string.Empty;
            myServiceUrl = string.Empty;
            myPSX_ID = string.Empty;
            brokerip = string.Empty;
            mySecuritymarket = string.Empty;
            brokershortcode = string.Empty;
            brokerport = 0;
            brokeruser = string.Empty;
            brokerpass = string.Empty;
            myTickerName = string.Empty;
            DataSet ds_ = SqlExtension.StaticSelect("SELECT * FROM NCSS_AGENT_CONFIG_SETTINGS");
            // Each row's PSX_ID chooses which field receives CONDITION2; ids not listed are
            // ignored, and if an id repeats the last row read wins. The port row goes through
            // int.Parse, so a non-numeric value throws FormatException and stops the whole
            // start-up.
            foreach (DataRow row in ds_.Tables[0].Rows)
            {
                string PSX_ID = row["PSX_ID"].ToString();
                switch (PSX_ID)
                {
                    case "193363112": //PSX_ID:1
                        myBourseCode = row["CONDITION2"].ToString();
                        break;

                    case "193363028": //PSX_ID:2
                        myBroker = row["CONDITION2"].ToString();
                        break;

                    case "193363039": //PSX_ID:3
                        myBankShortCode = row["CONDITION2"].ToString();
                        break;

                    case "193363006": //PSX_ID:4
                        myDFlag = row["CONDITION2"].ToString();
                        break;
                    case "193363000": //PSX_ID:5
                        myServiceUrl = row["CONDITION2"].ToString();
                        break;

                    case "193363007": //PSX_ID:6
                        myPSX_ID = row["CONDITION2"].ToString();
                        break;

                    case "193363009": //PSX_ID:7
                        brokerip = row["CONDITION2"].ToString();
                        break;

                    case "193363010": //PSX_ID:8
                        mySecuritymarket = row["CONDITION2"].ToString();
                        break;

                    case "193363011": //PSX_ID:9
                        brokeruser = row["CONDITION2"].ToString();
                        break;

                    case "193363023": //PSX_ID:10
                        brokerpass = row["CONDITION2"].ToString();
                        break;

                    case "193362926": //PSX_ID:11
                        brokershortcode = row["CONDITION2"].ToString();
                        break;
                        
                    case "193362927": //PSX_ID:12
                        brokerport = int.Parse(row["CONDITION2"].ToString());
                        break;
                                
                    case "193362957": //PSX_ID:13
                        myTickerName = row["CONDITION2"].ToString();
                        break;
                }
            }

            // Overwrites version.txt with the loaded settings in a fixed order, with the colour at
            // index 2 so the next start picks it up through version[2]; the broker password is
            // written as **** and the line ends with a trailing comma.
            StreamWriter sWriter = System.IO.File.CreateText("D:/winscp/CDP/version.txt");
            sWriter.WriteLine(myBourseCode + "," + myBroker + "," + colorValue + "," + myBankShortCode + "," + myDFlag + "," + myServiceUrl + "," + myPSX_ID + "," + brokerip + "," + mySecuritymarket + "," + brokershortcode + "," + brokerport + "," + brokeruser + ",****," + myTickerName + ",");
            sWriter.Close();

            // Background threads do not keep the process alive, so closing the window or
            // Environment.Exit ends these endless loops too.
            Thread thrListening = new Thread(this.cmdLogUIN);
            thrListening.IsBackground = true;
            thrListening.Start();

            string Uri1 = "/Services/NRAR";
            string port = "5010";
        
            this.myWSHDSS = new ServiceHost(typeof(DSS), new Uri[] { new Uri(string.Format("http://{0}:{1}/", brokerip, port)) });
            this.myWSHDSS.AddServiceEndpoint(typeof(IDSS), new BasicHttpBinding(), string.Empty);
            this.myWSHDSS.Description.Behaviors.Add(new ServiceMetadataBehavior { HttpGetEnabled = true });
            this.myWSH = new WebServiceHost(typeof(NRAR), new Uri[] { new Uri(String.Format("http://{0}:{1}{2}/", brokerip, port, Uri1)) });
            // WebServiceHost adds a web endpoint for the INRAR contract itself; if either Open
            // throws, the exception leaves this method and the response and processing threads
            // below are never started.
            this.myWSH.Open();
            this.myWSHDSS.Open();

            txtConsole.AppendText("Service is started...!\r\n");
            // cmdResponse posts pending account rows every five minutes; cmdProcess below handles
            // settlement folders every ten minutes.
            Thread thrresponse = new Thread(this.cmdResponse);
            thrresponse.IsBackground = true;
            thrresponse.Start();

            Thread thrProcessing = new Thread(this.cmdProcess);
            thrProcessing.IsBackground = true;
            thrProcessing.Start();
        }

        /// <summary>
        /// Must run on the UI thread, since it drives the BackgroundWorker whose progress events
        /// update controls; service threads reach it through Invoke. Each call appends
        /// "message,dd-MMM-yyyy HH:mm:ss" to the daily log and then either starts the worker or, if
        /// it is busy, replaces any waiting message with this one.
        /// </summary>
        public void LogAndShow(string LogOut)
        {
            System.IO.TextWriter twLog = System.IO.File.AppendText(@"D:\\winscp\\CDP\\LOGS\\" + logfilename);
            twLog.WriteLine(LogOut + "," + DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss"));
            twLog.Flush();
            twLog.Close();
            if (!myBackgroundWorker.IsBusy)
            {
                myBackgroundWorker.RunWorkerAsync(LogOut);
            }
            else
            {
                taskstr = LogOut;
            }
        }

        /// <summary>
        /// Called from RunWorkerCompleted, where IsBusy is already false, so the waiting message is
        /// started and the slot cleared; an empty slot does nothing.
        /// </summary>
        public void ShowPendingLog()
        {
            if (!taskstr.Equals(string.Empty))
            {
                if (!myBackgroundWorker.IsBusy)
                {
                    myBackgroundWorker.RunWorkerAsync(taskstr);
                    taskstr = string.Empty;
                }
            }
        }

        /// <summary>
        /// Switches the manual request fields and back-date mode on or off together with the
        /// checkbox.
        /// </summary>
        private void chkAccDate_CheckedChanged(object sender, EventArgs e)
        {
            if (chkAccDate.Checked)
            {
                cmdBackDateOn();
            }
            else
            {
                cmdBackDateOff();
            }
        }
        /// <summary>
        /// Uploads the local folder IN/folderDate/fName to /Incoming/brokeruser/fName over explicit
        /// FTPS in binary mode, keeping the local copy (remove is false). If the local path is not
        /// an existing directory nothing is sent and the method still returns true; it returns
        /// false only when an exception is thrown, after writing it to the error log.
        /// </summary>
        public bool copySingleFile(string fName, string folderDate)
        {
            try
            {
                string path = @"D:/fabrikam/fabrikam/IN/" + folderDate + "/" + fName;
                if (Directory.Exists(path))
                {
                    // Setup session options
                    SessionOptions sessionOptions = new SessionOptions
                    {
                        Protocol = Protocol.Ftp,
                        HostName = brokershortcode,
                        PortNumber = brokerport,
                        UserName = brokeruser,
                        Password = brokerpass,
                        FtpSecure = FtpSecure.Explicit
                    };

                    using (Session session = new Session())
                    {
                        // Connect
                        session.Open(sessionOptions);
                        // Upload files
                        TransferOptions transferOptions = new TransferOptions();
                        // Binary mode sends the bytes unchanged, with no line-ending conversion
                        // between systems.
                        transferOptions.TransferMode = TransferMode.Binary;
                        TransferOperationResult transferResult;
                        // Check throws when any file in the transfer failed, which routes the
                        // failure into the catch below.
                        transferResult = session.PutFiles(@"D:/fabrikam/fabrikam/IN/" + folderDate + "/" + fName, @"/Incoming/" + brokeruser + "/" + fName, false, transferOptions);

                        // Throw on any error
                        transferResult.Check();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                log(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Asks for confirmation; on Yes, Environment.Exit ends the process straight away, taking
        /// the hosts and all background threads down with it.
        /// </summary>
        private void cmdMenuExit(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("Do you want to disable back date settlement..!", "Request", MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                Application.Exit();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Shows the panel at a fixed spot and resets the picker to now, so an earlier choice is
        /// not reused.
        /// </summary>
        private void cmdBackPanelOn(object sender, EventArgs e)
        {
            pnlBackDate.Visible = true;
            pnlBackDate.Location = new Point(160, 136);
            dtBackDate.Value = DateTime.Now;
        }
        private void cmdBackPanelClose(object sender, EventArgs e)
        {
            pnlBackDate.Visible = false;
        }
        /// <summary>
        /// Looks for the local folder named after the picked date in dd-MMM-yyyy form; it must hold
        /// at least one subfolder, whose count is shown in the prompt. On Yes the work runs on a
        /// background thread through cmdBackDateRun so the window stays responsive.
        /// </summary>
        private void cmdBackDateProcess(object sender, EventArgs e)
        {
            string myPath = @"D:/fabrikam/fabrikam/IN/" + dtBackDate.Value.ToString("dd-MMM-yyyy") + "/";
            if (Directory.Exists(myPath))
            {
                DirectoryInfo directory = new DirectoryInfo(myPath);
                DirectoryInfo[] folders = directory.GetDirectories();
                if (folders.Length != 0)
                {
                    DialogResult result = MessageBox.Show("Do you want to process " + folders.Length + " folder(s)..!", "Request", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        pnlBackDate.Visible = false;
                        Thread thrBackDate = new Thread(this.cmdBackDateRun);
                        thrBackDate.IsBackground = true;
                        thrBackDate.Start();
                    }
                    else if (result == DialogResult.No)
                    {
                        pnlBackDate.Visible = false;
                    }
                }
                else
                {
                    MessageBox.Show("No Such Folder Exist...!");
                    pnlBackDate.Visible = false;
                }
            }
            else
            {
                MessageBox.Show("No Such Folder Exist...!");
                pnlBackDate.Visible = false;
            }
        }
        /// <summary>
        /// On a left press, stores the grab point and subscribes the move and release handlers, so
        /// the panel follows the mouse only while the button is held.
        /// </summary>
        private void cmdBackPanelDragStart(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                myPoint = e.Location;
                pnlBackDate.MouseUp += new MouseEventHandler(cmdBackPanelDragEnd);
                pnlBackDate.MouseMove += new MouseEventHandler(cmdBackPanelDrag);
            }
        }
        /// <summary>
        /// Removing a newly built delegate works because delegates compare equal when target and
        /// method match, so this detaches the handlers added at drag start.
        /// </summary>
        private void cmdBackPanelDragEnd(object sender, MouseEventArgs e)
        {
            pnlBackDate.MouseMove -= new MouseEventHandler(cmdBackPanelDrag);
            pnlBackDate.MouseUp -= new MouseEventHandler(cmdBackPanelDragEnd);
        }

        private void cmdBackPanelDrag(object sender, MouseEventArgs e)
        {
            // Moves the panel by how far the mouse has travelled from the grab point; e.g. grabbed
            // at (10,5) and now at (14,8), the panel shifts by (4,3).
            pnlBackDate.Location = new Point(pnlBackDate.Location.X - (myPoint.X - e.X), pnlBackDate.Location.Y - (myPoint.Y - e.Y));
        }
        private void cmdLogPanelDragStart(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                myPoint = e.Location;
                pnlLogFile.MouseUp += new MouseEventHandler(cmdLogPanelDragEnd);
                pnlLogFile.MouseMove += new MouseEventHandler(cmdLogPanelDrag);
            }
        }
        private void cmdLogPanelDragEnd(object sender, MouseEventArgs e)
        {
            pnlLogFile.MouseMove -= new MouseEventHandler(cmdLogPanelDrag);
            pnlLogFile.MouseUp -= new MouseEventHandler(cmdLogPanelDragEnd);
        }

        private void cmdLogPanelDrag(object sender, MouseEventArgs e)
        {
            pnlLogFile.Location = new Point(pnlLogFile.Location.X - (myPoint.X - e.X), pnlLogFile.Location.Y - (myPoint.Y - e.Y));
        }

        private void cmdMenuRefreshConsole(object sender, EventArgs e)
        {
            // Clears the whole console, including earlier service messages, and leaves a single
            // confirmation line.
            txtConsole.Clear();
            txtConsole.AppendText("Console Refreshed!");
        }

        private void cmdLogPanelOff(object sender, EventArgs e)
        {
            pnlLogFile.Visible = false;
        }

        /// <summary>
        /// Opens the panel at a fixed spot with the current myServiceUrl in its text box for
        /// editing.
        /// </summary>
        private void cmdMenuLogPanelOpen(object sender, EventArgs e)
        {
            pnlLogFile.Visible = true;
            pnlLogFile.Location = new Point(20, 136);
            txtLogFileName.Text = myServiceUrl;
        }

        /// <summary>
        /// Accepts the text only if it contains ".txt"; it then runs a count against the table
        /// named by the text, quoted by SqlName, and adopts the text as myServiceUrl only when a
        /// row with ID -1 exists. E.g. "a.txt" queries "A"."TXT". The panel closes after the check,
        /// whether or not the value was taken.
        /// </summary>
        private void cmdLogFileChange(object sender, EventArgs e)
        {
            if (txtLogFileName.Text.Contains(".txt"))
            {
                if (Convert.ToInt32(SqlExtension.StaticSelect("select count(*) from " + SqlName(txtLogFileName.Text) + " where ID=-1").Tables[0].Rows[0][0]) > 0)
                {
                    myServiceUrl = txtLogFileName.Text;
                }
                else
                {
                    MessageBox.Show("No Such File Exist...!");
                }

                pnlLogFile.Visible = false;
            }
            else
            {
                MessageBox.Show("No Such File Exist...!");
            }
        }

        /// <summary>
        /// Makes sure the local date folder exists, then downloads /Incoming/brokeruser/folderDate/
        /// into it over explicit FTPS in binary mode, leaving the remote files in place (remove is
        /// false); errors are logged and reported as false.
        /// </summary>
        public bool copyAllFiles(string folderDate)
        {
            try
            {
                if(!Directory.Exists(@"D:/fabrikam/fabrikam/IN/"+folderDate+"/"))
                {
                    Directory.CreateDirectory(@"D:/fabrikam/fabrikam/IN/" + folderDate + "/");
                }
                // Setup session options
                SessionOptions sessionOptions = new SessionOptions
                {
                    Protocol = Protocol.Ftp,
                    HostName = brokershortcode,
                    PortNumber = brokerport,
                    UserName = brokeruser,
                    Password = brokerpass,
                    FtpSecure = FtpSecure.Explicit
                };

                using (Session session = new Session())
                {
                    // Connect
                    session.Open(sessionOptions);
                    // Download files
                    TransferOptions transferOptions = new TransferOptions();
                    transferOptions.TransferMode = TransferMode.Binary;
                    TransferOperationResult transferResult;
                    transferResult = session.GetFiles(@"/Incoming/" + brokeruser + "/" + folderDate + "/", @"D:/fabrikam/fabrikam/IN/" + folderDate + "/", false, transferOptions);

                    // Throw on any error
                    transferResult.Check();
                }
                return true;
            }
            catch (Exception e)
            {
                log(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Endless loop: when not in back-date mode, lists the local IN subfolders, selects the
        /// settlement rows whose FOLDER_DATE matches one of their names, and for each row uploads
        /// its file folder and then downloads that date's folder. Any exception is logged and the
        /// loop waits for the next round.
        /// </summary>
        public void cmdProcess()
        {
            while (true)
            {
                if (!backDateMode)
                {
                    try
                    {
                        DirectoryInfo directory = new DirectoryInfo(@"D:/fabrikam/fabrikam/IN");
                        DirectoryInfo[] folders = directory.GetDirectories();
                        string directories = string.Empty;
                        string strQuery_ = string.Empty;
                        foreach (DirectoryInfo folder in folders)
                        {
                            // Builds the IN list from folder names, e.g. folders 01-Jan and 02-Jan
                            // give "'01-Jan','02-Jan',", and the Substring below drops the
                            // trailing comma.
                            directories += "'" + SqlText(folder.Name) + "'" + ",";
                        }

                        if (!directories.Equals(string.Empty))
                        {
                            strQuery_ = "SELECT * FROM CDP_FOLDER_SETTLEMENT WHERE FOLDER_DATE IN (" + directories.Substring(0, directories.Length - 1) + ")";
                        }
                        else
                        {
                            // With no local folders a fixed literal keeps the IN list non-empty,
                            // since "IN ()" is not valid SQL.
                            strQuery_ = "SELECT * FROM CDP_FOLDER_SETTLEMENT WHERE FOLDER_DATE IN (123456789)";
                        }
                        DataSet dsModify_ = SqlExtension.StaticSelect(strQuery_);
                        foreach (DataRow rw in dsModify_.Tables[0].Rows)
                        {
                            copySingleFile(rw["FILE_NAME"].ToString(), rw["FOLDER_DATE"].ToString());
                            copyAllFiles(rw["FOLDER_DATE"].ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        log(e.ToString());
                    }
                }
                // Waits 600000 ms, ten minutes, in either mode, so a change of backDateMode is
                // picked up at the next round.
                Thread.Sleep(600000);
            }
        }

        /// <summary>
        /// Back-date run for one date folder: for each subfolder, the file summary is produced on
        /// the UI thread through Invoke, because it calls LogAndShow, and then the folder is
        /// uploaded on this thread. Invoke waits for the UI work, so each summary is logged before
        /// that folder's upload starts.
        /// </summary>
        public void cmdProcess(string folderDate)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(@"D:/fabrikam/fabrikam/IN/" + folderDate + "/");
                DirectoryInfo[] folders = dir.GetDirectories();
                foreach (DirectoryInfo folder in folders)
                {
                    this.Invoke((MethodInvoker)(() => cmdReadFile(folder.Name, folderDate)));
                    this.copySingleFile(folder.Name, folderDate);
                }
            }
            catch (Exception e)
            {
                log(e.ToString() + ",FILE READER ERROR," + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Logs one line per file as "1,folder,file,lineCount", e.g. a folder X holding a.csv of
        /// 120 lines gives "1,X,a.csv,120"; each file is read in full to count its lines.
        /// </summary>
        public void cmdReadFile(string fName, string folderDate)
        {
            foreach (FileInfo file in new DirectoryInfo(@"D:/fabrikam/fabrikam/IN/" + folderDate + "/" + fName).GetFiles())
            {
                LogAndShow(string.Format("1,{0},{1},{2}", fName, file.Name, File.ReadAllLines(file.FullName).Length));
            }
        }

        /// <summary>
        /// Hides the manual request fields and shrinks the form to 372 pixels high, since those
        /// fields sit below the console area.
        /// </summary>
        public void cmdBackDateOff()
        {
            txtCnic.Visible = false;
            txtOpeningDate.Visible = false;
            txtFullName.Visible = false;
            lbl1.Visible = false;
            lbl2.Visible = false;
            lbl3.Visible = false;
            txtParticipantId.Visible = false;
            txtAccountNumber.Visible = false;
            lbl4.Visible = false;
            lbl5.Visible = false;
            btnSendRequest.Visible = false;
            this.Height = 372;
            backDateMode = false;
        }

        /// <summary>
        /// Shows the manual request fields and grows the form to 444 pixels high so the rows at y
        /// 342 to 373 become visible.
        /// </summary>
        public void cmdBackDateOn()
        {
            txtCnic.Visible = true;
            txtOpeningDate.Visible = true;
            txtFullName.Visible = true;
            lbl1.Visible = true;
            lbl2.Visible = true;
            lbl3.Visible = true;
            txtParticipantId.Visible = true;
            txtAccountNumber.Visible = true;
            lbl4.Visible = true;
            lbl5.Visible = true;
            btnSendRequest.Visible = true;
            this.Height = 444;
            backDateMode = true;
        }
        /// <summary>
        /// Sends one open-account request from the text boxes and logs the result to the daily log.
        /// The arguments map by position, so the opening date lands in the father-name field and
        /// the two empty strings become date of birth and passport number; any exception, including
        /// a rethrown WebException, goes to the error log.
        /// </summary>
        private void btnSendRequest_Click(object sender, EventArgs e)
        {
            string fullName = txtFullName.Text;
            string openingdate = txtOpeningDate.Text;
            string cnic = txtCnic.Text;
            string strParam = "";
            string reserved = "";
            try
            {
                var result = this.SendOpenAccountRequest(myServiceUrl, myPSX_ID, cnic, fullName, openingdate, strParam, reserved);
                System.IO.TextWriter twLog = System.IO.File.AppendText(@"D:\\winscp\\CDP\\LOGS\\" + logfilename);
                twLog.WriteLine(string.Format("Request:{0},{1},{2},{3},{4},{5},{6}", fullName, openingdate, cnic, strParam, result.responseCode, result.response, result.errorDescription));
                twLog.Flush();
                twLog.Close();
            }
            catch (Exception cp)
            {
                log(cp.ToString());
            }
        }

        /// <summary>
        /// Appends "message,timestamp" to an ERRORLOG file named by today's date in the
        /// D:\winscp\CDP folder; it is static so the service classes and background threads can
        /// call it directly.
        /// </summary>
        public static void log(string strMessage)
        {
            System.IO.TextWriter twLog = System.IO.File.AppendText(@"D:\\winscp\\CDP\\ERRORLOG"+DateTime.Now.ToString("yyyy-MM-dd")+".txt");

            twLog.WriteLine(strMessage + "," + DateTime.Now.ToString());
            twLog.Flush();
            twLog.Close();
        }
        /// <summary>
        /// Posts the values as a UTF-8 form body, each one URL-encoded and followed by fixed
        /// i_type, status and requestfrom parameters, and turns the JSON reply into a Response with
        /// Newtonsoft. ContentLength is the byte count, not the character count, which differs once
        /// a name holds non-ASCII text.
        /// </summary>
        public Response SendOpenAccountRequest(string url, string agentCode, string cnic, string fullName, string fatherName, string dateOfBirth, string passportNo)
        {
            Response accountResponse;

            string urlparameters = @"a_VISA_FIRM=" + WebUtility.UrlEncode(myBankShortCode) + "&a_VISA_BROKER=" + WebUtility.UrlEncode(myDFlag) + "&a_VISA_SELECT_BROKER=" + WebUtility.UrlEncode(agentCode) + "&a_VISA_CNIC=" + WebUtility.UrlEncode(cnic) + "&a_VISA_FULL_NAME=" + WebUtility.UrlEncode(fullName) + "&a_VISA_FATHER_NAME=" + WebUtility.UrlEncode(fatherName) + "&a_VISA_DATE_BIRTH=" + WebUtility.UrlEncode(dateOfBirth) + "&a_VISA_PASSPORT_NO=" + WebUtility.UrlEncode(passportNo) + "&i_type=BULKSUBMIT&status=200&requestfrom=PSX_DSAgent";
            var postService = (HttpWebRequest)WebRequest.Create(url);
            postService.Method = "POST";
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] data = encoding.GetBytes(urlparameters);
            postService.ContentLength = data.Length;
            postService.ContentType = "application/x-www-form-urlencoded";

            // The body has to be written and the stream closed before GetResponse sends the
            // request.
            using (var postStream = postService.GetRequestStream())
            {
                postStream.Write(data, 0, data.Length);
            }
            try
            {
                using (var postResponse = (HttpWebResponse)postService.GetResponse())

                {
                    StreamReader reader = new StreamReader(postResponse.GetResponseStream());
                    var response = reader.ReadToEnd();
                    
                    accountResponse = JsonConvert.DeserializeObject<Response>(response);

                }
            }
            catch (WebException ex)
            {
                WebResponse errorResponse = ex.Response;
                using (Stream stream = errorResponse == null ? Stream.Null : errorResponse.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
                    String errorText = sr.ReadToEnd();
                    accountResponse = new Response("", "502", "error");
                    frmMain.log(ex.ToString()); 
                }
                throw;
            }
            return accountResponse;
        }

        /// <summary>
        /// Endless loop every 300000 ms, five minutes: each CDP_ACCOUNT_CREATION row with
        /// REQUEST_STATUS 0 is posted, logged, and on a "200" response marked as 200. An exception
        /// on one row, such as a rethrown WebException, ends that round, and the remaining rows
        /// wait for the next one.
        /// </summary>
        public void cmdResponse()
        {
            while (true)
            {
                try
                {
                    DataSet ds = SqlExtension.StaticSelect("SELECT * FROM CDP_ACCOUNT_CREATION WHERE REQUEST_STATUS=0");

                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // The passport number is cut down to letters and digits before sending,
                        // e.g. "AB-12 34" becomes "AB1234".
                        Response response = this.SendOpenAccountRequest(myServiceUrl, myPSX_ID, row["VISA_CNIC"].ToString(), row["VISA_FULL_NAME"].ToString(), row["VISA_FATHER_NAME"].ToString(), row["VISA_DATE_BIRTH"].ToString(), System.Text.RegularExpressions.Regex.Replace(row["VISA_PASSPORT_NO"].ToString(), @"[^A-Za-z0-9]", string.Empty).Trim());
                        System.IO.TextWriter twLog = System.IO.File.AppendText(@"D:\\winscp\\CDP\\LOGS\\" + logfilename);
                        twLog.WriteLine(string.Format("Request:{0},{1},{2},{3},{4},{5},{6}", row["VISA_FULL_NAME"].ToString(), row["VISA_FATHER_NAME"].ToString(), row["VISA_CNIC"].ToString(), row["VISA_DATE_BIRTH"].ToString(), response.responseCode, response.response, response.errorDescription));
                        twLog.Flush();
                        twLog.Close();
                        if (response.responseCode.Equals("200"))
                        {
                            // REGISTRATION_NO gets "A" when PASSPORT_ACCOUNT is exactly "PAK",
                            // otherwise the PASSPORT_ACCOUNT value as stored.
                            string settlement_agent = row["PASSPORT_ACCOUNT"].ToString().Equals("PAK") ? "A" : row["PASSPORT_ACCOUNT"].ToString();
                            // The MAX subquery limits the update to the newest pending row for
                            // that CNIC and UIN pair, so duplicate pending rows are marked one per
                            // loop pass, newest first.
                            SqlExtension.StaticInsert(string.Format("UPDATE CDP_ACCOUNT_CREATION SET REQUEST_STATUS=200,REGISTRATION_NO='{0}' WHERE VISA_CNIC='{1}' AND VISA_UIN='{2}' AND REQUEST_STATUS=0 AND OPEN_ACCOUNT_REQUEST_SEQ_ID=(SELECT MAX(OPEN_ACCOUNT_REQUEST_SEQ_ID) FROM CDP_ACCOUNT_CREATION WHERE VISA_CNIC='{1}' AND VISA_UIN='{2}' AND REQUEST_STATUS=0)", SqlText(settlement_agent), SqlText(row["VISA_CNIC"].ToString()), SqlText(row["VISA_UIN"].ToString())));
                        }
                    }
                }
                catch (Exception e)
                {
                    log(e.ToString());
                }
                Thread.Sleep(300000);
            }
        }

        /// <summary>
        /// Every 60000 ms, one minute, deletes call-log rows dated before today's midnight
        /// (trunc(sysdate)) on the shared SqlExtension connection. Any exception is taken as a lost
        /// connection: it is logged and the whole process exits with code 0.
        /// </summary>
        public void cmdLogUIN()
        {
            while (true)
            {
                try
                {
                    OracleCommand delete = new OracleCommand("DELETE FROM NCSS_UINGEN_CALL_LOGS where request_date<trunc(sysdate)", SqlExtension.myConnection);
                    delete.ExecuteNonQuery();
                    delete.Dispose();
                }
                catch(Exception)
                {
                    log("DATABASE CONNECTION DISCONNECTED FROM DOWNSFOLDER");
                    Environment.Exit(0);
                }
                Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Formats the picked date the same way cmdBackDateProcess did when it checked the folder,
        /// so both refer to the same IN subfolder.
        /// </summary>
        private void cmdBackDateRun()
        {
            cmdProcess(dtBackDate.Value.ToString("dd-MMM-yyyy"));
        }

        #region Dispose

        /// <summary>
        /// The usual designer dispose: components are released only when called from Dispose(), not
        /// from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region InitializeComponent

        /// <summary>
        /// Designer layout: the manual request fields sit at y 342 to 373, below the 329-pixel
        /// client area, which is why cmdBackDateOn enlarges the form; both floating panels start
        /// hidden, the control box is off so only File &gt; Exit closes the window, and menu items,
        /// buttons and close images are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.txtConsole = new TextBox();
            this.btnSendRequest = new Button();
            this.txtCnic = new TextBox();
            this.lbl1 = new Label();
            this.lbl2 = new Label();
            this.txtFullName = new TextBox();
            this.lbl3 = new Label();
            this.txtOpeningDate = new TextBox();
            this.chkAccDate = new CheckBox();
            this.txtAccountNumber = new TextBox();
            this.lbl5 = new Label();
            this.txtParticipantId = new TextBox();
            this.lbl4 = new Label();
            this.menuStrip1 = new MenuStrip();
            this.mnuFile = new ToolStripMenuItem();
            this.mnuRefresh = new ToolStripMenuItem();
            this.mnuExit = new ToolStripMenuItem();
            this.mnuProcess = new ToolStripMenuItem();
            this.mnuBackDate = new ToolStripMenuItem();
            this.mnuLogFile = new ToolStripMenuItem();
            this.pnlBackDate = new Panel();
            this.lblBackDateTitle = new Label();
            this.btnBackDateProcess = new Button();
            this.dtBackDate = new DateTimePicker();
            this.picBackDateClose = new PictureBox();
            this.picProgress = new PictureBox();
            this.picLogo = new PictureBox();
            this.lblTitle = new Label();
            this.lblLogFileTitle = new Label();
            this.btnChangeLogFile = new Button();
            this.picLogFileClose = new PictureBox();
            this.pnlLogFile = new Panel();
            this.txtLogFileName = new TextBox();
            this.menuStrip1.SuspendLayout();
            this.pnlBackDate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBackDateClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picProgress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogFileClose)).BeginInit();
            this.pnlLogFile.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtConsole
            // 
            this.txtConsole.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.txtConsole.Location = new Point(12, 90);
            this.txtConsole.Multiline = true;
            this.txtConsole.Name = "txtConsole";
            this.txtConsole.ReadOnly = true;
            this.txtConsole.Size = new Size(558, 231);
            this.txtConsole.TabIndex = 0;
            // 
            // btnSendRequest
            // 
            this.btnSendRequest.Location = new Point(495, 357);
            this.btnSendRequest.Name = "btnSendRequest";
            this.btnSendRequest.Size = new Size(75, 23);
            this.btnSendRequest.TabIndex = 5;
            this.btnSendRequest.Text = "Process";
            this.btnSendRequest.UseVisualStyleBackColor = true;
            this.btnSendRequest.Click += new EventHandler(this.btnSendRequest_Click);
            // 
            // txtCnic
            // 
            this.txtCnic.Location = new Point(44, 342);
            this.txtCnic.Name = "txtCnic";
            this.txtCnic.Size = new Size(100, 20);
            this.txtCnic.TabIndex = 6;
            // 
            // lbl1
            // 
            this.lbl1.AutoSize = true;
            this.lbl1.Location = new Point(9, 347);
            this.lbl1.Name = "lbl1";
            this.lbl1.Size = new Size(26, 13);
            this.lbl1.TabIndex = 7;
            this.lbl1.Text = "CNIC";
            // 
            // lbl2
            // 
            this.lbl2.AutoSize = true;
            this.lbl2.Location = new Point(149, 347);
            this.lbl2.Name = "lbl2";
            this.lbl2.Size = new Size(78, 13);
            this.lbl2.TabIndex = 9;
            this.lbl2.Text = "Full Name";
            // 
            // txtFullName
            // 
            this.txtFullName.Location = new Point(229, 343);
            this.txtFullName.Name = "txtFullName";
            this.txtFullName.Size = new Size(100, 20);
            this.txtFullName.TabIndex = 8;
            // 
            // lbl3
            // 
            this.lbl3.AutoSize = true;
            this.lbl3.Location = new Point(332, 347);
            this.lbl3.Name = "lbl3";
            this.lbl3.Size = new Size(36, 13);
            this.lbl3.TabIndex = 11;
            this.lbl3.Text = "Date";
            // 
            // txtOpeningDate
            // 
            this.txtOpeningDate.Location = new Point(382, 342);
            this.txtOpeningDate.Name = "txtOpeningDate";
            this.txtOpeningDate.Size = new Size(100, 20);
            this.txtOpeningDate.TabIndex = 10;
            // 
            // chkAccDate
            // 
            this.chkAccDate.AutoSize = true;
            this.chkAccDate.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.chkAccDate.ForeColor = Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.chkAccDate.Location = new Point(469, 27);
            this.chkAccDate.Name = "chkAccDate";
            this.chkAccDate.Size = new Size(101, 20);
            this.chkAccDate.TabIndex = 12;
            this.chkAccDate.Text = "Back Date";
            this.chkAccDate.UseVisualStyleBackColor = true;
            this.chkAccDate.CheckedChanged += new EventHandler(this.chkAccDate_CheckedChanged);
            // 
            // txtAccountNumber
            // 
            this.txtAccountNumber.Location = new Point(382, 368);
            this.txtAccountNumber.Name = "txtAccountNumber";
            this.txtAccountNumber.Size = new Size(100, 20);
            this.txtAccountNumber.TabIndex = 15;
            // 
            // lbl5
            // 
            this.lbl5.AutoSize = true;
            this.lbl5.Location = new Point(149, 373);
            this.lbl5.Name = "lbl5";
            this.lbl5.Size = new Size(50, 13);
            this.lbl5.TabIndex = 14;
            this.lbl5.Text = "Part. ID";
            // 
            // txtParticipantId
            // 
            this.txtParticipantId.Location = new Point(229, 369);
            this.txtParticipantId.Name = "txtParticipantId";
            this.txtParticipantId.Size = new Size(100, 20);
            this.txtParticipantId.TabIndex = 13;
            // 
            // lbl4
            // 
            this.lbl4.AutoSize = true;
            this.lbl4.Location = new Point(331, 372);
            this.lbl4.Name = "lbl4";
            this.lbl4.Size = new Size(39, 13);
            this.lbl4.TabIndex = 16;
            this.lbl4.Text = "A/C #";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.mnuFile,
            this.mnuProcess,
            this.mnuLogFile});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(580, 24);
            this.menuStrip1.TabIndex = 17;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuRefresh,
            this.mnuExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new Size(37, 20);
            this.mnuFile.Text = "File";
            // 
            // mnuRefresh
            // 
            this.mnuRefresh.Name = "mnuRefresh";
            this.mnuRefresh.Size = new Size(101, 22);
            this.mnuRefresh.Text = "Refresh";
            this.mnuRefresh.Click += new EventHandler(this.cmdMenuRefreshConsole);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new Size(101, 22);
            this.mnuExit.Text = "Exit";
            this.mnuExit.Click += new EventHandler(this.cmdMenuExit);
            // 
            // mnuProcess
            // 
            this.mnuProcess.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuBackDate});
            this.mnuProcess.Name = "mnuProcess";
            this.mnuProcess.Size = new Size(57, 20);
            this.mnuProcess.Text = "Process";
            // 
            // mnuBackDate
            // 
            this.mnuBackDate.Name = "mnuBackDate";
            this.mnuBackDate.Size = new Size(132, 22);
            this.mnuBackDate.Text = "Back Date Process";
            this.mnuBackDate.Click += new EventHandler(this.cmdBackPanelOn);
            // 
            // mnuLogFile
            // 
            this.mnuLogFile.Name = "mnuLogFile";
            this.mnuLogFile.Size = new Size(67, 20);
            this.mnuLogFile.Text = "Log File";
            this.mnuLogFile.Click += new EventHandler(this.cmdMenuLogPanelOpen);
            // 
            // pnlBackDate
            // 
            this.pnlBackDate.BorderStyle = BorderStyle.FixedSingle;
            this.pnlBackDate.Controls.Add(this.lblBackDateTitle);
            this.pnlBackDate.Controls.Add(this.btnBackDateProcess);
            this.pnlBackDate.Controls.Add(this.dtBackDate);
            this.pnlBackDate.Controls.Add(this.picBackDateClose);
            this.pnlBackDate.Location = new Point(251, 119);
            this.pnlBackDate.Name = "pnlBackDate";
            this.pnlBackDate.Size = new Size(281, 100);
            this.pnlBackDate.TabIndex = 18;
            this.pnlBackDate.Visible = false;
            this.pnlBackDate.MouseDown += new MouseEventHandler(this.cmdBackPanelDragStart);
            // 
            // lblBackDateTitle
            // 
            this.lblBackDateTitle.BackColor = SystemColors.GradientActiveCaption;
            this.lblBackDateTitle.Location = new Point(0, 0);
            this.lblBackDateTitle.Name = "lblBackDateTitle";
            this.lblBackDateTitle.Size = new Size(265, 16);
            this.lblBackDateTitle.TabIndex = 3;
            this.lblBackDateTitle.Text = "Back Date Settlement";
            // 
            // btnBackDateProcess
            // 
            this.btnBackDateProcess.Location = new Point(154, 60);
            this.btnBackDateProcess.Name = "btnBackDateProcess";
            this.btnBackDateProcess.Size = new Size(82, 23);
            this.btnBackDateProcess.TabIndex = 2;
            this.btnBackDateProcess.Text = "Process";
            this.btnBackDateProcess.UseVisualStyleBackColor = true;
            this.btnBackDateProcess.Click += new EventHandler(this.cmdBackDateProcess);
            // 
            // dtBackDate
            // 
            this.dtBackDate.Location = new Point(36, 31);
            this.dtBackDate.Name = "dtBackDate";
            this.dtBackDate.Size = new Size(200, 20);
            this.dtBackDate.TabIndex = 1;
            // 
            // picBackDateClose
            // 
            this.picBackDateClose.ErrorImage = Properties.Resources.ImageError;
            this.picBackDateClose.Image = Properties.Resources.Close;
            this.picBackDateClose.InitialImage = Properties.Resources.ImageError;
            this.picBackDateClose.Location = new Point(265, 0);
            this.picBackDateClose.Name = "picBackDateClose";
            this.picBackDateClose.Size = new Size(16, 16);
            this.picBackDateClose.TabIndex = 0;
            this.picBackDateClose.TabStop = false;
            this.picBackDateClose.Click += new EventHandler(this.cmdBackPanelClose);
            // 
            // picProgress
            // 
            this.picProgress.ErrorImage = Properties.Resources.ProgressError;
            this.picProgress.Image = Properties.Resources.Progress;
            this.picProgress.InitialImage = Properties.Resources.ProgressError;
            this.picProgress.Location = new Point(92, 65);
            this.picProgress.Name = "picProgress";
            this.picProgress.Size = new Size(378, 19);
            this.picProgress.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picProgress.TabIndex = 2;
            this.picProgress.TabStop = false;
            this.picProgress.Visible = false;
            // 
            // picLogo
            // 
            this.picLogo.ErrorImage = ((Image)(resources.GetObject("picLogo.ErrorImage")));
            this.picLogo.Image = ((Image)(resources.GetObject("picLogo.Image")));
            this.picLogo.InitialImage = ((Image)(resources.GetObject("picLogo.InitialImage")));
            this.picLogo.Location = new Point(12, 27);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new Size(47, 43);
            this.picLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picLogo.TabIndex = 1;
            this.picLogo.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.ForeColor = Color.ForestGreen;
            this.lblTitle.Location = new Point(65, 38);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(285, 23);
            this.lblTitle.TabIndex = 19;
            this.lblTitle.Text = "Nric2Ncss Service";
            // 
            // lblLogFileTitle
            // 
            this.lblLogFileTitle.BackColor = SystemColors.GradientActiveCaption;
            this.lblLogFileTitle.Location = new Point(0, 0);
            this.lblLogFileTitle.Name = "lblLogFileTitle";
            this.lblLogFileTitle.Size = new Size(468, 16);
            this.lblLogFileTitle.TabIndex = 3;
            this.lblLogFileTitle.Text = "Log File";
            // 
            // btnChangeLogFile
            // 
            this.btnChangeLogFile.Location = new Point(386, 56);
            this.btnChangeLogFile.Name = "btnChangeLogFile";
            this.btnChangeLogFile.Size = new Size(82, 23);
            this.btnChangeLogFile.TabIndex = 2;
            this.btnChangeLogFile.Text = "Change";
            this.btnChangeLogFile.UseVisualStyleBackColor = true;
            this.btnChangeLogFile.Click += new EventHandler(this.cmdLogFileChange);
            // 
            // picLogFileClose
            // 
            this.picLogFileClose.ErrorImage = Properties.Resources.ImageError;
            this.picLogFileClose.Image = Properties.Resources.Close;
            this.picLogFileClose.InitialImage = Properties.Resources.ImageError;
            this.picLogFileClose.Location = new Point(467, 0);
            this.picLogFileClose.Name = "picLogFileClose";
            this.picLogFileClose.Size = new Size(16, 16);
            this.picLogFileClose.TabIndex = 0;
            this.picLogFileClose.TabStop = false;
            this.picLogFileClose.Click += new EventHandler(this.cmdLogPanelOff);
            // 
            // pnlLogFile
            // 
            this.pnlLogFile.BorderStyle = BorderStyle.FixedSingle;
            this.pnlLogFile.Controls.Add(this.txtLogFileName);
            this.pnlLogFile.Controls.Add(this.lblLogFileTitle);
            this.pnlLogFile.Controls.Add(this.btnChangeLogFile);
            this.pnlLogFile.Controls.Add(this.picLogFileClose);
            this.pnlLogFile.Location = new Point(48, 168);
            this.pnlLogFile.Name = "pnlLogFile";
            this.pnlLogFile.Size = new Size(485, 100);
            this.pnlLogFile.TabIndex = 20;
            this.pnlLogFile.Visible = false;
            this.pnlLogFile.MouseDown += new MouseEventHandler(this.cmdLogPanelDragStart);
            // 
            // txtLogFileName
            // 
            this.txtLogFileName.Location = new Point(20, 29);
            this.txtLogFileName.Name = "txtLogFileName";
            this.txtLogFileName.Size = new Size(448, 20);
            this.txtLogFileName.TabIndex = 4;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(580, 329);
            this.ControlBox = false;
            this.Controls.Add(this.pnlLogFile);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pnlBackDate);
            this.Controls.Add(this.lbl4);
            this.Controls.Add(this.txtAccountNumber);
            this.Controls.Add(this.lbl5);
            this.Controls.Add(this.txtParticipantId);
            this.Controls.Add(this.chkAccDate);
            this.Controls.Add(this.lbl3);
            this.Controls.Add(this.txtOpeningDate);
            this.Controls.Add(this.lbl2);
            this.Controls.Add(this.txtFullName);
            this.Controls.Add(this.lbl1);
            this.Controls.Add(this.txtCnic);
            this.Controls.Add(this.btnSendRequest);
            this.Controls.Add(this.picProgress);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.txtConsole);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.Text = "Nric2Ncss Service";
            this.Load += new EventHandler(this.frmMain_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.pnlBackDate.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBackDateClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picProgress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogFileClose)).EndInit();
            this.pnlLogFile.ResumeLayout(false);
            this.pnlLogFile.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion InitializeComponent

        #endregion Methods

        /// <summary>
        /// Reply of the JSON operations and of the outbound POST; the JSON names match the field
        /// names. getAccountInfo uses responseCode "000" for success and rejection alike and "201"
        /// for pending, already-generated or denied cases, while cmdResponse treats "200" as
        /// success.
        /// </summary>
        [DataContract]
        public class Response
        {
            [DataMember(Name = "response")]
            public string response;

            [DataMember(Name = "responseCode")]
            public string responseCode;

            [DataMember(Name = "errorDescription")]
            public string errorDescription;

            public Response(string resp, string respCode, string error)
            {
                response = resp;
                responseCode = respCode;
                errorDescription = error;
            }
        }

        /// <summary>
        /// Reply of getNCCPLTEST; the Client_Code member is serialised under a key that ends with a
        /// space, so clients see "Client_Code " in the JSON.
        /// </summary>
        [DataContract]
        public class ResponseNCCPL
        {
            [DataMember(Name = "TRANSACTION_DATE")]
            public string TRANSACTION_DATE;
            [DataMember(Name = "UIN")]
            public string UIN;
            [DataMember(Name = "Broker_ID")]
            public string Broker_ID;
            [DataMember(Name = "Client_Code ")]
            public string Client_Code;
            [DataMember(Name = "Response_Code")]
            public string Response_Code;
            [DataMember(Name = "Message")]
            public string Message;
            public ResponseNCCPL(string TR, string UI, string Br, string Cl, string Re, string Me)
            {
                TRANSACTION_DATE = TR;
                UIN = UI;
                Broker_ID = Br;
                Client_Code = Cl;
                Response_Code = Re;
                Message = Me;
            }
        }

        /// <summary>
        /// One applicant record of getAccountInfo; every member is a string, and dateofBirth and
        /// cnicNicopPocDateofIssuance must be dd-MMM-yyyy because they go through
        /// ConvertYourGivenDateFunction.
        /// </summary>
        [DataContract(Name = "data")]
        public class Data
        {
            [DataMember(Name = "bankId")]
            public string bankId;

            [DataMember(Name = "bankShortCode")]
            public string bankShortCode;

            [DataMember(Name = "brokerShortCode")]
            public string brokerShortCode;

            [DataMember(Name = "fullName")]
            public string fullName;

            [DataMember(Name = "fatherSpouseName")]
            public string fatherSpouseName;

            [DataMember(Name = "motherMaidenName")]
            public string motherMaidenName;

            [DataMember(Name = "dateofBirth")]
            public string dateofBirth;

            [DataMember(Name = "placeofBirth")]
            public string placeofBirth;

            [DataMember(Name = "cnicNicopPoc")]
            public string cnicNicopPoc;

            [DataMember(Name = "uinType")]
            public string uinType;

            [DataMember(Name = "cnicNicopPocDateofIssuance")]
            public string cnicNicopPocDateofIssuance;

            [DataMember(Name = "opfmembershipnumber")]
            public string opfmembershipnumber;

            [DataMember(Name = "passportNumber")]
            public string passportNumber;

            [DataMember(Name = "nationalities")]
            public string nationalities;

            [DataMember(Name = "emailAddress")]
            public string emailAddress;

            [DataMember(Name = "landlineNumber")]
            public string landlineNumber;

            [DataMember(Name = "cellNumber")]
            public string cellNumber;

            [DataMember(Name = "completeMailingAddress")]
            public string completeMailingAddress;

            [DataMember(Name = "fatcaCRSDeclaration")]
            public string fatcaCRSDeclaration;

            [DataMember(Name = "profession")]
            public string profession;

            [DataMember(Name = "sourceofIncome")]
            public string sourceofIncome;

            [DataMember(Name = "existingBankAccountDetailsofcustomer")]
            public string existingBankAccountDetailsofcustomer;

            [DataMember(Name = "ibanofNRANCAAccount")]
            public string ibanofNRANCAAccount;

            [DataMember(Name = "uploadedFileNames")]
            public string uploadedFileNames;

            [DataMember(Name = "numberofDocuments")]
            public string numberofDocuments;

            [DataMember(Name = "termsandconditionagreed")]
            public string termsandconditionagreed;

            [DataMember(Name = "selectedBroker")]
            public string selectedBroker;

            [DataMember(Name = "securitymarket")]
            public string securitymarket;

            [DataMember(Name = "reserved")]
            public string reserved;
        }

        /// <summary>
        /// Wrapped requests mean the JSON body is one object whose keys are the parameter names,
        /// e.g. {"userId":..,"password":..,"data":[..]}; replies are bare JSON objects.
        /// </summary>
        [ServiceContract]
        public interface INRAR
        {
            [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/getAccountInfo")]
            [OperationContract]
            Response getAccountInfo(string userId, string password, Data[] data);

            [OperationContract]
            [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/sendCustodyAccountInfo")]
            Response sendCustodyAccountInfo(string userId, string password, string brokerShortCode, string cnicNicopPoc, string cdcParticipantId, string cdcAccountNumber, string accOpeningDate, string reserved);

            [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/getNCCPLTEST")]
            [OperationContract]
            ResponseNCCPL getNCCPLTEST(string USER_ID, string PASSWORD, string TRANSACTION_DATE, string CM_ID, string CLIIENT_CODE, string UIN, string TYPE, string MAPPING, string UIN_CATEGORY, string ACCOUNT_NUMBER, string EMAIL, string MOBILE_NO, string NTN_NO);
        }

        /// <summary>
        /// Implements the JSON operations; it reads the expected credentials and settings from
        /// Program.MainForm and statics of frmMain, and hands each log line back to the window
        /// thread.
        /// </summary>
        public class NRAR : INRAR
        {
            public NRAR() { }

            /// <summary>
            /// Logs the first record, checks credentials, then walks the records. A CNIC with no
            /// call log today and no open listing is inserted with a settlement marker and the loop
            /// goes on; a listed CNIC is inserted without one and the batch stops with a pending
            /// reply; a CNIC already called today stops the batch. Rows inserted before a stop
            /// stay, and the reply reflects the last record handled. A null or empty array, a bad
            /// date or a null field throws and yields "Rejected".
            /// </summary>
            public Response getAccountInfo(string userId, string password, Data[] data)
            {
                string log = string.Empty;

                Response response = new Response("Rejected", "000", "Rejected");
                try
                {
                    // Reads data[0] before the credential check, so a bad date in the first record
                    // rejects the request whatever the credentials; the password is written as
                    // ****.
                    log = log + string.Format("Request:{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21},{22},{23},{24},{25},{26},{27},{28},{29},{30}", data[0].bankId, data[0].bankShortCode, data[0].brokerShortCode, data[0].fullName, data[0].fatherSpouseName, data[0].motherMaidenName, ConvertYourGivenDateFunction(data[0].dateofBirth), data[0].placeofBirth, data[0].cnicNicopPoc, data[0].uinType, ConvertYourGivenDateFunction(data[0].cnicNicopPocDateofIssuance), data[0].opfmembershipnumber, data[0].passportNumber, data[0].nationalities, data[0].emailAddress, data[0].landlineNumber, data[0].cellNumber, data[0].completeMailingAddress, data[0].fatcaCRSDeclaration, data[0].profession, data[0].sourceofIncome, data[0].existingBankAccountDetailsofcustomer, data[0].ibanofNRANCAAccount, data[0].uploadedFileNames, data[0].numberofDocuments, data[0].termsandconditionagreed, data[0].selectedBroker, data[0].securitymarket, data[0].reserved,userId,"****");
                    if (userId.Equals(Program.MainForm.myBourseCode) && password.Equals(Program.MainForm.myBroker))
                    {
                        for (int index = 0; index < data.Length; index++)
                        {
                            // Both branches append the same text: each record adds "-" followed by
                            // its 29 fields after the first-record block.
                            if (index == data.Length - 1)
                            {
                                log = log + string.Format("-{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21},{22},{23},{24},{25},{26},{27},{28}", data[index].bankId, data[index].bankShortCode, data[index].brokerShortCode, data[index].fullName, data[index].fatherSpouseName, data[index].motherMaidenName, ConvertYourGivenDateFunction(data[index].dateofBirth), data[index].placeofBirth, data[index].cnicNicopPoc, data[index].uinType, ConvertYourGivenDateFunction(data[index].cnicNicopPocDateofIssuance), data[index].opfmembershipnumber, data[index].passportNumber, data[index].nationalities, data[index].emailAddress, data[index].landlineNumber, data[index].cellNumber, data[index].completeMailingAddress, data[index].fatcaCRSDeclaration, data[index].profession, data[index].sourceofIncome, data[index].existingBankAccountDetailsofcustomer, data[index].ibanofNRANCAAccount, data[index].uploadedFileNames, data[index].numberofDocuments, data[index].termsandconditionagreed, data[index].selectedBroker, data[index].securitymarket, data[index].reserved);
                            }
                            else
                            {
                                log = log + string.Format("-{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21},{22},{23},{24},{25},{26},{27},{28}", data[index].bankId, data[index].bankShortCode, data[index].brokerShortCode, data[index].fullName, data[index].fatherSpouseName, data[index].motherMaidenName, ConvertYourGivenDateFunction(data[index].dateofBirth), data[index].placeofBirth, data[index].cnicNicopPoc, data[index].uinType, ConvertYourGivenDateFunction(data[index].cnicNicopPocDateofIssuance), data[index].opfmembershipnumber, data[index].passportNumber, data[index].nationalities, data[index].emailAddress, data[index].landlineNumber, data[index].cellNumber, data[index].completeMailingAddress, data[index].fatcaCRSDeclaration, data[index].profession, data[index].sourceofIncome, data[index].existingBankAccountDetailsofcustomer, data[index].ibanofNRANCAAccount, data[index].uploadedFileNames, data[index].numberofDocuments, data[index].termsandconditionagreed, data[index].selectedBroker, data[index].securitymarket, data[index].reserved);
                            }
                            /********************** UIN GENERATED LOGS COUNT IS LESS THEN 1 **************************/
                            DataSet dsCheckUinIfGenerated = SqlExtension.StaticSelect(string.Format("SELECT COUNT(*) FROM NCSS_UINGEN_CALL_LOGS WHERE REQUEST_DATE>trunc(sysdate) AND CNIC='{0}'", SqlText(data[index].cnicNicopPoc)));
                            // REQUEST_DATE > trunc(sysdate) counts only call-log rows from today
                            // for this CNIC; none means no UIN call has been made today.
                            if (Convert.ToInt32(dsCheckUinIfGenerated.Tables[0].Rows[0][0]) < 1)
                            {
                                /********************** UIN LISTING DATABASE LOGS COUNT IS LESS THEN 1 **************************/
                                DataSet dsCheckUinIfListed = SqlExtension.StaticSelect(string.Format("SELECT COUNT(*) FROM NCSS_UIN_LISTING WHERE STATUS IS NULL AND CNIC='{0}'", SqlText(data[index].cnicNicopPoc)));
                                // Counts listing rows for the CNIC whose STATUS is still null;
                                // none means the CNIC has no open listing.
                                if (Convert.ToInt32(dsCheckUinIfListed.Tables[0].Rows[0][0]) < 1)
                                {
                                    string settlement_agent = string.Empty;
                                    // One exact selectedBroker value gets settlement marker "A";
                                    // every other value gets "PAK", which cmdResponse later turns
                                    // back into "A".
                                    if (data[index].selectedBroker.Equals("HBLME"))
                                    {
                                        settlement_agent = "A";
                                    }
                                    else
                                    {
                                        settlement_agent = "PAK";
                                    }
                                    // Text fields are upper-cased and quote-escaped, while CNIC,
                                    // file names and document count are stored as sent; a null in
                                    // any upper-cased field throws NullReferenceException. A
                                    // positive return from StaticInsert counts as success.
                                    int chk = SqlExtension.StaticInsert(string.Format("INSERT INTO CDP_ACCOUNT_CREATION (BANK_ID, BANK_SHORTCODE, BROKERAGE_HOUSE_ID, VISA_FULL_NAME, VISA_FATHER_NAME, VISA_MOTHER_MNAME, VISA_DATE_BIRTH, VISA_BIRTH_PLACE, VISA_CNIC, VISA_UIN, VISA_DATE_ISSUE, VISA_PASSPORT_NO, VISA_NATIONALITY, VISA_EMAIL, VISA_LANDLINE_NO, VISA_MOBILE_NO, VISA_ADDRESS, VISA_FATCA, VISA_PROFESSION, VISA_SOURCE_INCOME, VISA_BANK_ACC_DETAILS, VISA_IBAN_NRA, VISA_FILE_NAMES, VISA_DOC_COUNT, PASSPORT_ACCOUNT) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}','{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}', '{17}', '{18}', '{19}', '{20}', '{21}', '{22}', '{23}','{24}')", SqlText(data[index].bankId.ToUpper()), SqlText(data[index].bankShortCode.ToUpper()), SqlText(data[index].brokerShortCode.ToUpper()), SqlText(data[index].fullName.ToUpper()), SqlText(data[index].fatherSpouseName.ToUpper()), SqlText(data[index].motherMaidenName.ToUpper()), ConvertYourGivenDateFunction(data[index].dateofBirth), SqlText(data[index].placeofBirth.ToUpper()), SqlText(data[index].cnicNicopPoc), SqlText(data[index].uinType.ToUpper()), ConvertYourGivenDateFunction(data[index].cnicNicopPocDateofIssuance), SqlText(data[index].passportNumber.ToUpper()), SqlText(data[index].nationalities.ToUpper()), SqlText(data[index].emailAddress.ToUpper()), SqlText(data[index].landlineNumber.ToUpper()), SqlText(data[index].cellNumber.ToUpper()), SqlText(data[index].completeMailingAddress.ToUpper()), SqlText(data[index].fatcaCRSDeclaration.ToUpper()), SqlText(data[index].profession.ToUpper()), SqlText(data[index].sourceofIncome.ToUpper()), SqlText(data[index].existingBankAccountDetailsofcustomer.ToUpper()), SqlText(data[index].ibanofNRANCAAccount.ToUpper()), SqlText(data[index].uploadedFileNames), SqlText(data[index].numberofDocuments), settlement_agent));
                                    if (chk > 0)
                                    {
                                        response = new Response("20064", "000", "");
                                        // The prefix is added once per inserted record, so a
                                        // three-record batch logs
                                        // "(Approved)(Approved)(Approved)Request:...".
                                        log = "(Approved)" + log;
                                    }
                                    else
                                    {
                                        response = new Response("Rejected", "000", "Rejected");
                                        log = "(Fail)" + log;
                                        // Stops the batch on a failed insert; records already
                                        // inserted are kept.
                                        break;
                                    }
                                }
                                else
                                {
                                    // Same insert without PASSPORT_ACCOUNT; when it returns 0, the
                                    // loop goes on to the next record with the reply unchanged.
                                    int chk = SqlExtension.StaticInsert(string.Format("INSERT INTO CDP_ACCOUNT_CREATION (BANK_ID, BANK_SHORTCODE, BROKERAGE_HOUSE_ID, VISA_FULL_NAME, VISA_FATHER_NAME, VISA_MOTHER_MNAME, VISA_DATE_BIRTH, VISA_BIRTH_PLACE, VISA_CNIC, VISA_UIN, VISA_DATE_ISSUE, VISA_PASSPORT_NO, VISA_NATIONALITY, VISA_EMAIL, VISA_LANDLINE_NO, VISA_MOBILE_NO, VISA_ADDRESS, VISA_FATCA, VISA_PROFESSION, VISA_SOURCE_INCOME, VISA_BANK_ACC_DETAILS, VISA_IBAN_NRA, VISA_FILE_NAMES, VISA_DOC_COUNT) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', '{14}', '{15}', '{16}', '{17}', '{18}', '{19}', '{20}', '{21}', '{22}', '{23}')", SqlText(data[index].bankId.ToUpper()), SqlText(data[index].bankShortCode.ToUpper()), SqlText(data[index].brokerShortCode.ToUpper()), SqlText(data[index].fullName.ToUpper()), SqlText(data[index].fatherSpouseName.ToUpper()), SqlText(data[index].motherMaidenName.ToUpper()), ConvertYourGivenDateFunction(data[index].dateofBirth), SqlText(data[index].placeofBirth.ToUpper()), SqlText(data[index].cnicNicopPoc), SqlText(data[index].uinType.ToUpper()), ConvertYourGivenDateFunction(data[index].cnicNicopPocDateofIssuance), SqlText(data[index].passportNumber.ToUpper()), SqlText(data[index].nationalities.ToUpper()), SqlText(data[index].emailAddress.ToUpper()), SqlText(data[index].landlineNumber.ToUpper()), SqlText(data[index].cellNumber.ToUpper()), SqlText(data[index].completeMailingAddress.ToUpper()), SqlText(data[index].fatcaCRSDeclaration.ToUpper()), SqlText(data[index].profession.ToUpper()), SqlText(data[index].sourceofIncome.ToUpper()), SqlText(data[index].existingBankAccountDetailsofcustomer.ToUpper()), SqlText(data[index].ibanofNRANCAAccount.ToUpper()), SqlText(data[index].uploadedFileNames), SqlText(data[index].numberofDocuments)));
                                    if (chk > 0)
                                    {
                                        response = new Response("20065", "201", "Request Pending CC-UIN");
                                        log = "(CC-UIN)" + log;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Stops the batch: this CNIC already has a UIN call logged today.
                                response = new Response("20065", "201", "UIN ID Already Generated");
                                log = "(CC-UIN Gen)" + log;
                                break;
                            }

                        }
                    }
                    else
                    {
                        // Wrong user id or password: nothing is checked or inserted, and only the
                        // first-record log is sent to the window.
                        response = new Response("20065", "201", "ACCESS DENIED BY KOVAL");
                    }
                }
                catch (Exception e)
                {
                    frmMain.log(e.ToString());
                    response = new Response("Rejected", "000", "Rejected");
                }
                // Invoke blocks this service thread until the UI thread has run LogAndShow, so a
                // busy window slows the reply.
                Program.MainForm.Invoke((MethodInvoker)(() => Program.MainForm.LogAndShow(string.Format("1,{0}", log))));
                return response;
            }

            /// <summary>
            /// Records the custody account for the newest row of this CNIC that has neither UIN nor
            /// status: it stores participant id, account number and the yyyyMMdd opening date, sets
            /// status 200, and copies the participant id into REGISTRATION_NO. accOpeningDate must
            /// be dd-MMM-yyyy even for the log line.
            /// </summary>
            public Response sendCustodyAccountInfo(string userId, string password, string brokerShortCode, string cnicNicopPoc, string cdcParticipantId, string cdcAccountNumber, string accOpeningDate, string reserved)
            {
                string log = string.Empty;
                log = log + string.Format("Request:{0},{1},{2},{3},{4},{5},{6},{7},{8}", userId, "****", brokerShortCode, cnicNicopPoc, cdcParticipantId, cdcAccountNumber, ConvertYourGivenDateFunction(accOpeningDate), reserved, accOpeningDate);
                Response response;
                try
                {
                    if (userId.Equals(Program.MainForm.myBourseCode) && password.Equals(Program.MainForm.myBroker))
                    {
                        if (SqlExtension.StaticInsert(string.Format("UPDATE CDP_ACCOUNT_CREATION SET CDC_PARTICIPANT_ID='{0}', CDC_ACCOUNT_NUMBER='{1}', ACCOUNT_OPENING_DATE='{2}', REQUEST_STATUS=200,REGISTRATION_NO='{0}' WHERE VISA_CNIC='{3}' AND VISA_UIN is null AND REQUEST_STATUS IS NULL AND OPEN_ACCOUNT_REQUEST_SEQ_ID=(SELECT MAX(OPEN_ACCOUNT_REQUEST_SEQ_ID) FROM CDP_ACCOUNT_CREATION WHERE VISA_CNIC='{3}' AND VISA_UIN is null AND REQUEST_STATUS IS NULL)", SqlText(cdcParticipantId), SqlText(cdcAccountNumber), ConvertYourGivenDateFunction(accOpeningDate), SqlText(cnicNicopPoc))) > 0)
                        {
                            // Kept for the console: a printed piece starting with "6" copies these
                            // three values into the form's text boxes.
                            frmMain.lastParticipantId = cdcParticipantId;
                            frmMain.lastAccountNumber = cdcAccountNumber;
                            frmMain.lastCnic = cnicNicopPoc;
                            response = new Response("20064", "000", "");
                            log = "(Approved-VISA)" + log;
                        }
                        else
                        {
                            response = new Response("Rejected", "000", "Rejected");
                            log = "(Fail-VISA)" + log;
                        }

                        // Each branch sends its own log line through Invoke; the catch sends only
                        // "1,(Catch)" and writes the full details to the error log.
                        Program.MainForm.Invoke((MethodInvoker)(() => Program.MainForm.LogAndShow(string.Format("1,{0}", log))));
                    }
                    else
                    {
                        response = new Response("20065", "201", "ACCESS DENIED BY KOVAL");
                        Program.MainForm.Invoke((MethodInvoker)(() => Program.MainForm.LogAndShow(string.Format("1,{0}", log))));
                    }
                }
                catch (Exception e)
                {
                    response = new Response("Rejected", "000", "Rejected");
                    frmMain.log(e.ToString() + "," + log);
                    Program.MainForm.Invoke((MethodInvoker)(() => Program.MainForm.LogAndShow("1,(Catch)")));
                }
                return response;
            }

            /// <summary>
            /// Makes no database call and no credential check: it echoes UIN, CM_ID and the client
            /// code back with COMMON.myDateTime and a fixed "20065" code.
            /// </summary>
            public ResponseNCCPL getNCCPLTEST(string USER_ID, string PASSWORD, string TRANSACTION_DATE, string CM_ID, string CLIIENT_CODE, string UIN, string TYPE, string MAPPING, string UIN_CATEGORY, string ACCOUNT_NUMBER, string EMAIL, string MOBILE_NO, string NTN_NO)
            {
                ResponseNCCPL response = new ResponseNCCPL(COMMON.myDateTime, UIN, CM_ID, CLIIENT_CODE, "20065", "");
               
                return response;
            }
        }

        /// <summary>
        /// SOAP contract served by myWSHDSS over BasicHttpBinding; the reply is a plain string
        /// holding a code and, for refusals, a reason.
        /// </summary>
        [ServiceContract]
        public interface IDSS
        {
            [OperationContract]
            [WebInvoke]
            string Earmarking(string UserID, string Password, Int32 TrnYear, Int32 TrnId, string Broker, string ElementID, int AccountNumber, string SecuritySymbol, string Trade, Int64 Quantity, double Cash, string TradeDate);
        }

        public class DSS : IDSS
        {
            public DSS() { }

            /// <summary>
            /// Checks run in a fixed order and the first failure decides the reply: nulls and
            /// credentials, positive year, id and account, the buy/sell amount rule, a duplicate
            /// transaction, the trade date, and Broker equal to mySecuritymarket. Then a request in
            /// back-date mode is accepted outright, and otherwise it needs a matching CDC customer
            /// before it is inserted. Successes answer "20064", failed inserts and exceptions
            /// "20065".
            /// </summary>
            public string Earmarking(string UserID, string Password, Int32 TrnYear, Int32 TrnId, string Broker, string ElementID, int AccountNumber, string SecuritySymbol, string Trade, Int64 Quantity, double Cash, string TradeDate)
            {
                string strResp = string.Empty, myLog = string.Format("Request:{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}",UserID, "****", TrnYear, TrnId, Broker, ElementID, AccountNumber, SecuritySymbol, Trade, Quantity, Cash,TradeDate);
                try
                {
                    if (UserID != null)
                    {
                        if (Password != null)
                        {
                            if (UserID.Equals(Program.MainForm.myBourseCode) && Password.Equals(Program.MainForm.myBroker))
                            {
                                if (Broker != null)
                                {
                                    if (ElementID != null)
                                    {
                                        if (SecuritySymbol != null)
                                        {
                                            if (Trade != null)
                                            {
                                                if (TradeDate != null)
                                                {
                                                    if (TrnYear > 0)
                                                    {
                                                        if (TrnId > 0)
                                                        {
                                                            if (AccountNumber > 0)
                                                            {
                                                                // BUY needs Quantity above 0 and SELL needs Cash
                                                                // above 0, compared without regard to case; e.g.
                                                                // SELL with Quantity 100 and Cash 0 gets "201
                                                                // INVALID REQUEST".
                                                                if ((Quantity > 0 && Trade.ToUpper().Equals("BUY")) || (Cash > 0 && Trade.ToUpper().Equals("SELL")))
                                                                {
                                                                    // A pair of TrnYear and TrnId already present in
                                                                    // DSS_EARMARKING_REQUEST gets the duplicate reply,
                                                                    // so each pair is accepted once.
                                                                    DataSet dsCheckTransactionIsValid = SqlExtension.StaticSelect(string.Format("SELECT ID FROM DSS_EARMARKING_REQUEST WHERE TRN_YEAR='{0}' AND TRN_ID='{1}'", TrnYear, TrnId));
                                                                    if (dsCheckTransactionIsValid.Tables[0].Rows.Count == 0)
                                                                    {
                                                                        DateTime output;
                                                                        // TryParse follows the server's current culture, so
                                                                        // which date strings pass depends on the machine's
                                                                        // regional settings; the stored value is the
                                                                        // original string.
                                                                        if (DateTime.TryParse(TradeDate, out output))
                                                                        {
                                                                            if (Broker.Equals(frmMain.mySecuritymarket))
                                                                            {
                                                                                if (Trade.ToUpper().Equals("SELL") || Trade.ToUpper().Equals("BUY"))
                                                                                {
                                                                                    // The response part is added only for requests that
                                                                                    // reach this point, so refused requests log just the
                                                                                    // request part.
                                                                                    myLog = myLog + string.Format("Response:{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", UserID, "****", TrnYear, TrnId, Broker, ElementID, AccountNumber, SecuritySymbol, Trade, Quantity, Cash,TradeDate);
                                                                                    // In back-date mode the request is answered "20064"
                                                                                    // without the customer check or the insert.
                                                                                    if (!frmMain.backDateMode)
                                                                                    {
                                                                                        // The CNIC in ElementID and the account number must
                                                                                        // match one customer master row.
                                                                                        DataSet dsCheckAgainstCdcCheck = SqlExtension.StaticSelect(string.Format("SELECT ID FROM DSS_CDS_CUSTOMER_MASTER WHERE cus_cni='{0}' AND ACCOUNT='{1}'", SqlText(ElementID), AccountNumber));
                                                                                        if (dsCheckAgainstCdcCheck.Tables[0].Rows.Count > 0)
                                                                                        {
                                                                                            if (SqlExtension.StaticInsert(string.Format("INSERT INTO DSS_EARMARKING_REQUEST (TRN_YEAR, TRN_ID, BROKER, ELEMENT_ID, ACCOUNT_NUMBER, SECURITY_SYMBOL, TRADE, QUANTITY, CASH, TRADE_DATE) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}')", TrnYear, TrnId, SqlText(Broker), SqlText(ElementID), AccountNumber, SqlText(SecuritySymbol), SqlText(Trade), Quantity, Cash, SqlText(TradeDate))) > 0)
                                                                                            {
                                                                                                strResp = "20064";
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                strResp = "20065";
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            strResp = "201 WRONG CDC ACCOUNT OR CNIC NOT MATCHED";
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        strResp = "20064";
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    strResp = "201 WRONG TRADE INFORMATION";
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                strResp = "201 WRONG SECURITY INFORMATION";
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            strResp = "201 WRONG TRADE DATE FORMAT";
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        strResp = "201 DUPPLICATE WHOLE SALE TRANSACTION ID";
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    strResp = "201 INVALID REQUEST";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                strResp = "201 ACCOUNT NUMBER NULL OR 0";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            strResp = "201 TRANSACTION ID NULL OR 0";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        strResp = "201 TRANSACTION YEAR NULL OR 0";
                                                    }
                                                }
                                                else
                                                {
                                                    strResp = "201 TRADE DATE NULL OR EMPTY";
                                                }
                                            }
                                            else
                                            {
                                                strResp = "201 TRADE NULL OR EMPTY";
                                            }
                                        }
                                        else
                                        {
                                            strResp = "201 SECURITY SYMBOL NULL OR EMPTY";
                                        }
                                    }
                                    else
                                    {
                                        strResp = "201 ELEMENT ID NULL OR EMPTY";
                                    }
                                }
                                else
                                {
                                    strResp = "201 BROKER NULL OR EMPTY";
                                }
                            }
                            else
                            {
                                strResp = "201 INVALID USERNAME OR PASSWORD";
                            }
                        }
                        else
                        {
                            strResp = "201 PASSWORD NULL OR EMPTY";
                        }
                    }
                    else
                    {
                        strResp = "201 USERNAME NULL OR EMPTY";
                    }
                }
                catch (Exception e)
                {
                    frmMain.log(e.ToString());
                    strResp = "20065";
                }
                // Every request, accepted or refused, is logged through the window on the UI
                // thread before the reply string is returned.
                Program.MainForm.Invoke((MethodInvoker)(() => Program.MainForm.LogAndShow(string.Format("1,{0}", myLog))));
                return strResp;
            }
        }
    }
}
