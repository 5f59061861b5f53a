/*
 * Builds the environment shared by every test in the "Service" collection. The constructor clears
 * earlier uploads, makes a fresh working folder and the fixed input folders and files, and
 * rebuilds the database from three scripts. It then creates frmMain on an STA thread and invokes
 * cmdServiceStart there. It blocks until the background loops have produced their first results.
 * Static helpers run SQL, poll conditions and read files; instance helpers reach frmMain's private
 * controls by reflection and run code on its UI thread.
 */
namespace NRAR.RestAPI.Server.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Npgsql;
    using Xunit;

    // Starts the program once for the whole run, as frmMain_Load does behind its expiry check.
    public sealed class ServiceFixture
    {
        /// <summary>
        /// The remote FTP folder as seen on the local disk; tests check uploads by reading the
        /// files under it.
        /// </summary>
        public const string FtpRoot = "/srv/nrarftp/Incoming/nrarftp/";
        /// <summary>
        /// Day folder names in dd-MMM-yyyy form: Settled is synced at start, and BackDate is synced
        /// only when a test runs cmdProcess for it.
        /// </summary>
        public const string Settled = "01-Dec-2026";
        public const string BackDate = "02-Dec-2026";
        /// <summary>
        /// Yields "status,registration" for the seeded row; in PostgreSQL, || with a null column
        /// gives null, so the wait below keeps polling until both columns are set.
        /// </summary>
        public const string SentRequest = "SELECT REQUEST_STATUS||','||REGISTRATION_NO FROM CDP_ACCOUNT_CREATION WHERE VISA_PASSPORT_NO='AB123'";
        public readonly frmMain Form;

        public ServiceFixture()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            // Uploads left by an earlier run would make the wait for SETTLED/trades.csv pass at
            // once, so they are deleted first.
            foreach (string uploaded in new[] { FtpRoot + "SETTLED", FtpRoot + "BACKDATED" })
            {
                if (Directory.Exists(uploaded))
                {
                    Directory.Delete(uploaded, true);
                }
            }
            // Relative paths resolve against this folder, so each run starts from an empty current
            // directory named by a new GUID.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nrar-" + Guid.NewGuid().ToString("N"))).FullName;
            // Where / is the only path separator, these drive-letter paths are relative names and
            // are created inside the working folder just made.
            foreach (string folder in new[] { "D:/winscp/CDP", @"C:\\D-Drive\\Down\\CDP\\OUT", "D:/fabrikam/fabrikam/IN/" + Settled + "/SETTLED", "D:/fabrikam/fabrikam/IN/" + BackDate + "/BACKDATED", FtpRoot + Settled })
            {
                Directory.CreateDirectory(folder);
            }
            // The settled file has two lines and the back-dated file three; TransferTests expects
            // the count 3 in the log for the back-dated file.
            File.WriteAllText("D:/fabrikam/fabrikam/IN/" + Settled + "/SETTLED/trades.csv", "1\n2\n");
            File.WriteAllText("D:/fabrikam/fabrikam/IN/" + BackDate + "/BACKDATED/backdated.csv", "1\n2\n3\n");
            // version.txt as an earlier start left it: this start is the second.
            File.WriteAllText("D:/winscp/CDP/version.txt", "NRARUSER,NRARPASS,KOVAL,HBL,D,http://127.0.0.1:5020/,PSX01,127.0.0.1,PSX,localhost,2121,nrarftp,nrarftppass,NRAR,\r\n");
            // A file waiting on the server side for the Settled day; the start-up wait checks that
            // it arrives in the local day folder.
            File.WriteAllText(FtpRoot + Settled + "/incoming.csv", "from the server");
            // Drops and recreates the public schema, then runs schema.sql, settings.sql and
            // data.sql from the test output folder, in that order, as one command.
            Execute("DROP SCHEMA public CASCADE; CREATE SCHEMA public;" + string.Concat(Array.ConvertAll(new[] { "schema.sql", "settings.sql", "data.sql" }, f => File.ReadAllText(Path.Combine(output, f)))));

            // Set before the form exists; LogFile reads this same static name.
            frmMain.logfilename = DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            frmMain form = null;
            ManualResetEvent created = new ManualResetEvent(false);
            // The form runs on a thread of its own so the test thread stays free, and the message
            // loop there lets Invoke calls reach it.
            Thread ui = new Thread(() =>
            {
                form = new frmMain();
                // Reading Handle creates the window handle on this thread; Invoke needs the handle
                // before it can pass any call to the thread.
                IntPtr handle = form.Handle;
                created.Set();
                // An empty ApplicationContext runs the message loop without showing the form.
                Application.Run(new ApplicationContext());
            });
            ui.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the test process alive after the run.
            ui.IsBackground = true;
            ui.Start();
            created.WaitOne();
            // Program.MainForm is set as well, so code that reaches the form through that field
            // finds this instance.
            Form = Program.MainForm = form;
            // cmdServiceStart runs on the UI thread, where a click would also run it.
            Form.Invoke((MethodInvoker)Form.cmdServiceStart);

            // The loops' first passes write the day's log with no lock: the tests begin when the response
            // loop has logged and updated the pending row of data.sql, and the FTP loop has synced the settled folder.
            Until(() => "200,A".Equals(Execute(SentRequest)));
            // Waits for both directions of the FTP sync: the settled file uploaded and the
            // server's file downloaded.
            Until(() => File.Exists(FtpRoot + "SETTLED/trades.csv") && File.Exists("D:/fabrikam/fabrikam/IN/" + Settled + "/incoming.csv"));
        }

        public static string LogFile
        {
            get { return @"D:\\winscp\\CDP\\LOGS\\" + frmMain.logfilename; }
        }

        public static string ErrorLog
        {
            get { return @"D:\\winscp\\CDP\\ERRORLOG" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"; }
        }

        /// <summary>
        /// Opens a new connection on each call, separate from the program's own, and returns the
        /// first column of the first row, or null when no row comes back; COUNT(*) arrives as a
        /// long.
        /// </summary>
        public static object Execute(string sql)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection("Host=127.0.0.1;Database=nrar_test;Username=nrar;Password=nrar"))
            {
                connection.Open();
                return new NpgsqlCommand(sql, connection).ExecuteScalar();
            }
        }

        public static void Until(Func<bool> condition)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, then asserts once more so that a
            // timeout fails the test.
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        public static string Read(string path)
        {
            // A missing file reads as empty, so Contains checks fail on their text instead of
            // throwing.
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public T Field<T>(string name)
        {
            // Reads a private instance field of frmMain by name; with a wrong name GetField
            // returns null and the call throws.
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public T OnUi<T>(Func<T> action)
        {
            // Runs action on the UI thread and waits for it; Invoke returns object, which is cast
            // back to T.
            return (T)Form.Invoke(action);
        }

        // Raises a control's Click as the user's click does, through the handler it is wired to.
        public void Click(string control)
        {
            object item = Field<object>(control);
            // Calls the control's protected OnClick(EventArgs), which raises Click;
            // MethodInfo.Invoke returns null for this void method, which gives OnUi its result.
            OnUi(() => item.GetType().GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null).Invoke(item, new object[] { EventArgs.Empty }));
        }

        public string ConsoleText
        {
            // Control text must be read on the UI thread.
            get { return OnUi(() => Field<TextBox>("txtConsole").Text); }
        }
    }

    /// <summary>
    /// Ties the name "Service" to ServiceFixture, so the three test classes share one instance and,
    /// as one collection, run one after another.
    /// </summary>
    [CollectionDefinition("Service")]
    public sealed class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
