/*
 * Drives the uninstall dialog: on load it localises the form from INI files, asks for
 * confirmation, runs removal on a worker thread and reports completion back on the UI thread. The
 * worker path is StartParse. It calls MsiUninstaller.uninstallSoftware, then uninstallregist to
 * delete leftover installer registry entries, program folders and Start Menu folders, then
 * SetTextMessage. setMultiStr fills the localised-string fields before any other method reads
 * them. DeleteDir gives best-effort recursive folder deletion, and helper methods walk a
 * TreeView's checked nodes to build device-name lists.
 */
namespace Uninstaller
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Threading;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Globalization;
    using Uninstaller.Common;

    /// <summary>
    /// P/Invoke declarations for greying or restoring the Close item of a window's system menu.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool revert);

        [DllImport("user32.dll")]
        public static extern int EnableMenuItem(IntPtr hMenu, int IDEnableItem, int enable);

        public const int SC_CLOSE = 0xF060;
        public const int MF_BYCOMMAND = 0x00000000;
        /// <summary>
        /// MF_ENABLED and MF_BYCOMMAND are both zero, so enabling passes 0 while disabling passes
        /// MF_GRAYED (1).
        /// </summary>
        public const int MF_ENABLED = 0x00000000;
        public const int MF_GRAYED = 0x00000001;
    }

    public partial class Form1 : Form
    {
        /// <summary>
        /// Reading Handle creates the window if it does not exist yet. The form's current system
        /// menu is fetched with revert false, and if no menu handle comes back nothing is changed.
        /// </summary>
        private void SetCloseButton(bool enable)
        {
            IntPtr hMenu = NativeMethods.GetSystemMenu(this.Handle, false);
            if (hMenu != IntPtr.Zero)
            {
                NativeMethods.EnableMenuItem(
                    hMenu,
                    NativeMethods.SC_CLOSE,
                    NativeMethods.MF_BYCOMMAND | ((enable) ? NativeMethods.MF_ENABLED : NativeMethods.MF_GRAYED));
            }
        }

        #region "Variable"
        /// <summary>
        /// Shared by all the worker entry points; it holds no fields, so one instance serves every
        /// call.
        /// </summary>
        MsiUninstaller Mymsi = new MsiUninstaller(); 
        string twainame = "";
        /// <summary>
        /// Localised texts. All are assigned in setMultiStr during Form1_Load and read later by
        /// changeView, SetTextMessage and the confirmation box.
        /// </summary>
        string deletetext;
        string canceltext;
        string confirmuninstall;
        string finishbutton;
        string finishstring;
        string titletext;
        string usbtext;
        string[] args;

        #endregion

        public Form1()
        {
            InitializeComponent();
        }

        #region "Functions"
        private void setMultiStr()
        {
            CultureInfo culture = CultureInfo.InstalledUICulture;
            // Settings come from Uninstaller.ini beside the executable, not from the working
            // directory.
            IniFile iniFileInfo = new IniFile(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Uninstaller.ini");
            Dictionary<string, string> dicInfo = iniFileInfo.EnumKeyValues("LanguageInfo");
            string source = string.Empty;
            string langFilePath = string.Empty;
            if (dicInfo.ContainsKey("FilePath"))
            {
                // FilePath is joined to the executable's folder and used as a format string whose
                // {0} receives the language code. Without this entry, source stays empty.
                source = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), dicInfo["FilePath"]);
            }
            string cultureName = culture.Name;
            Dictionary<string, string> dicSupport = iniFileInfo.EnumKeyValues("SupportedLanguage");

            // Lookup falls back in three steps: the full culture name, then its first two letters,
            // then en. For example, fr-CA with only fr listed uses fr's entry; with neither listed
            // it uses en. A culture name shorter than two characters makes Substring throw.
            if (dicSupport.ContainsKey(cultureName))
            {
                langFilePath = string.Format(source, dicSupport[cultureName]);
            }
            else
            {
                string key = cultureName.Substring(0, 2);
                if (dicSupport.ContainsKey(key))
                {
                    langFilePath = string.Format(source, dicSupport[key]);
                }
                else if (dicSupport.ContainsKey("en"))
                {
                    langFilePath = string.Format(source, dicSupport["en"]);
                }
            }
            // If no entry matched, langFilePath is still empty here.
            IniFile langFile = new IniFile(langFilePath);
            Dictionary<string, string> dictionary = langFile.EnumKeyValues("Section");
            // Every key read below must exist in [Section]; a missing one throws
            // KeyNotFoundException and aborts the load.
            this.button1.Text = dictionary["u_Next"];
            this.button2.Text = dictionary["u_Cancel"];
            this.label1.Text = dictionary["u_select"];
            deletetext = dictionary["u_delete"];
            canceltext = dictionary["u_Cancel"];
            confirmuninstall = dictionary["u_confirm_uninstall"];
            finishbutton = dictionary["u_Finish"];
            finishstring = dictionary["u_FinishedString"];
            titletext = dictionary["u_Title"];
            usbtext = dictionary["IDS_DisconnectDetail"];
            // The title template receives the fixed model string as {0}.
            Text = string.Format(titletext, "Brother ADS-2200");
        }


        private void changeView()
        {
            // Switches from the confirm layout to the working layout. Cancel is disabled so the
            // user cannot exit mid-removal through it.
            button1.Hide();
            label1.Text = this.deletetext;
            button2.Enabled = false;
            this.Size = new System.Drawing.Size(382, 150);
            // Lets the form repaint with the new text and size before the remaining layout changes
            // and the long work begin.
            Application.DoEvents();

            progressBar1.Visible = true;
            // Marquee style is used because the removal steps report no progress count.
            progressBar1.Style = ProgressBarStyle.Marquee;
            // Moves Cancel to y 85, below the bar that spans y 48 to 71.
            button2.Location = new System.Drawing.Point(button2.Location.X, 85);
            // Shifts the window 100 pixels down from where it currently is.
            this.Location = new System.Drawing.Point(this.Location.X, this.Location.Y + 100);
            this.Activate();
            this.Show();
        }

        /// <summary>
        /// Form1_Load
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e)
        {
            setMultiStr();

            // Turning AutoSize on briefly measures whether the localised OK text needs a taller
            // button. If it does, both buttons take that height (for example 23 growing to 27) so
            // they stay aligned.
            int height = this.button1.Height;
            this.button1.AutoSize = true;
            if (this.button1.Height > height)
            {
                height = this.button1.Height;
                this.button1.AutoSize = false;
                this.button2.AutoSize = false;
                this.button1.Height = height;
                this.button2.Height = height;
            }
            this.button1.AutoSize = false;
            this.button2.AutoSize = false;
            // The dialog appears during Load, before the form is first shown. Cancel ends the
            // whole process through Environment.Exit rather than closing the form.
            if (MessageBox.Show(this.confirmuninstall, this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                changeView();
                // A new Thread is a foreground thread, so the process stays alive until StartParse
                // returns unless Environment.Exit is called.
                Thread th = new Thread(StartParse);
                th.Start();

            }
            else
            {
                Environment.Exit(0);
            }
            this.StartPosition = FormStartPosition.CenterScreen;
           }

        public void StartParse3(object twainame)
        {
            // The as-cast yields null for an argument of the wrong type, and a null name is passed
            // to uninstallbyTwainName as is.
            string mName = twainame as String;
            Mymsi.uninstallbyTwainName(mName);
            SetTextMessage();
        }
        public void StartParse2(object checkList)
        {
            // A null or wrongly typed argument leaves mList null, and Removebylist then throws in
            // its foreach.
            List<string> mList = checkList as List<string>;

            Removebylist(mList);
            SetTextMessage();
        }

        /// <summary>
        /// Order matters: the msiexec removals run before the registry and folder cleanup, and the
        /// UI is updated only after both.
        /// </summary>
        public void StartParse()
        {
            Mymsi.uninstallSoftware();
            uninstallregist();
            SetTextMessage();
        }

        private void SetTextMessage()
        {
            // Called from the worker thread, so it re-enters itself on the UI thread through the
            // SetPos delegate. Invoke blocks the worker until the controls are updated.
            if (InvokeRequired)
            {
                SetPos s = new SetPos(SetTextMessage);
                Invoke(s, null);
                return;
            }
            progressBar1.Visible = false;
            label1.Text = finishstring;
            // Re-enables the button as Finish; its Click handler exits the process.
            button2.Text = finishbutton;
            button2.Enabled = true;
        }

     
       private void Removebylist(List<string> mList)
        {
            foreach (string s in mList)
            {
                // Names are processed in list order, each with its own registry check and msiexec
                // runs.
                Mymsi.uninstallbyTwainName(s);
            }
        }

        private void uninstallregist()
        {
            RegistryKey regkey = Registry.ClassesRoot;
            // Every delete passes false, so an absent key is ignored. Single-key DeleteSubKey
            // still throws if the key has subkeys, which would stop the remaining steps. The
            // Products entries use DeleteSubKeyTree to remove their children too.
            regkey.DeleteSubKey(@"Installer\Features\426D124F4341F2547BBB7A73D068375A", false);
            regkey.DeleteSubKey(@"Installer\Features\97A9E08999ED0C946B9CC856A948EFC3", false);
            regkey.DeleteSubKeyTree(@"Installer\Products\426D124F4341F2547BBB7A73D068375A", false);
            regkey.DeleteSubKeyTree(@"Installer\Products\97A9E08999ED0C946B9CC856A948EFC3", false);
            regkey.DeleteSubKey(@"Installer\UpgradeCodes\8AE1B8CF38286254AAD76E887023911F", false);
            regkey.DeleteSubKey(@"Installer\UpgradeCodes\55CA41C6DA348054995871996EB7DCE2", false);
            regkey.Close();
            RegistryKey regkey1 = Registry.LocalMachine;

            // The same installer entries are removed again under HKLM. This adds the S-1-5-18
            // UserData products and the Uninstall entries in both the WOW6432Node and native
            // views.
            regkey1.DeleteSubKey(@"SOFTWARE\Classes\Installer\Features\426D124F4341F2547BBB7A73D068375A", false);
            regkey1.DeleteSubKey(@"SOFTWARE\Classes\Installer\Features\97A9E08999ED0C946B9CC856A948EFC3", false);
            regkey1.DeleteSubKeyTree(@"SOFTWARE\Classes\Installer\Products\426D124F4341F2547BBB7A73D068375A", false);
            regkey1.DeleteSubKeyTree(@"SOFTWARE\Classes\Installer\Products\97A9E08999ED0C946B9CC856A948EFC3", false);
            regkey1.DeleteSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\8AE1B8CF38286254AAD76E887023911F", false);
            regkey1.DeleteSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\55CA41C6DA348054995871996EB7DCE2", false);
            regkey1.DeleteSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\8AE1B8CF38286254AAD76E887023911F", false);
            regkey1.DeleteSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\55CA41C6DA348054995871996EB7DCE2", false);
            regkey1.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\426D124F4341F2547BBB7A73D068375A", false);
            regkey1.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\97A9E08999ED0C946B9CC856A948EFC3", false);
            regkey1.DeleteSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{980E9A79-DE99-49C0-B6C9-8C659A84FE3C}", false);
            regkey1.DeleteSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{F421D624-1434-452F-B7BB-A7370D8673A5}", false);
            regkey1.DeleteSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{980E9A79-DE99-49C0-B6C9-8C659A84FE3C}", false);
            regkey1.DeleteSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{F421D624-1434-452F-B7BB-A7370D8673A5}", false);
            regkey1.Close();
            String windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // This starts as the common application-data folder; the Start Menu suffix is appended
            // below.
            string CommonStartMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            string programfilex86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string localApplicationPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);


            string commonpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Version v1 = System.Environment.OSVersion.Version;
            Version v2 = new Version("6.2");
            // DeleteDir skips missing folders and swallows errors, so each of these deletions is
            // best effort.
            DeleteDir(windir + "\\twain_32\\ADS-2200\\");
            DeleteDir(windir + "\\twain_64\\ADS-2200\\");
            DeleteDir(programfilex86 + "\\Brother\\ADS-2200\\");
            DeleteDir(programfilex86 + "\\Brother\\Brother PushScan\\");
            DeleteDir(localApplicationPath + "\\ADS-2200\\");
            DeleteDir(commonpath + "\\Brother\\ADS-2200\\");
 
            CommonStartMenuPath += "\\Microsoft\\Windows\\Start Menu\\Programs";
            // At OS version 6.2 or above the Start Menu folder sits directly under Programs. Below
            // 6.2, for example 6.1, it sits one level deeper.
            if (v1.CompareTo(v2) >= 0)
            {
                CommonStartMenuPath += "\\Brother ADS-2200";
                DeleteDir(CommonStartMenuPath);
            }
            else
            {
                CommonStartMenuPath += "\\Brother\\ADS-2200";
                DeleteDir(CommonStartMenuPath);
            }
            RegistryKey regkey2 = Registry.LocalMachine;
            // Settings keys and all their subkeys are removed in both the WOW6432Node and native
            // views.
            regkey2.DeleteSubKeyTree("SOFTWARE\\Wow6432Node\\Brother\\ADS-2200\\", false);
            regkey2.DeleteSubKeyTree("SOFTWARE\\Wow6432Node\\Brother\\Monitor\\", false);
            regkey2.DeleteSubKeyTree("SOFTWARE\\Brother\\ADS-2200\\", false);
            regkey2.DeleteSubKeyTree("SOFTWARE\\Brother\\Monitor\\", false);

        }
        /// <summary>
        /// Per-device cleanup for a list of names. The two fixed model names delete their USB
        /// folder and registry subkeys and decrement CountAll in both views; any other name is
        /// treated as a network device.
        /// </summary>
        private void uninstallbylist(List<string> mList)
        {
            string filePath;
            string windir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // This path is the current user's Start Menu, unlike uninstallregist, which builds its
            // path from the common application-data folder.
            string CommonStartMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);        
            Version v1 = System.Environment.OSVersion.Version;
            Version v2 = new Version("6.2");
             foreach (string s in mList)
             {
                 if (s == "Brother ADS-2700W")
                 {
                     filePath = windir + "\\twain_32\\ADS-2700W\\ADS-2700W";
                     DeleteDir(filePath);
                     if (v1.CompareTo(v2) < 0)
                     {
                         filePath = CommonStartMenuPath + "\\Brother\\ADS-2700W";
                         DeleteDir(filePath);
                     }
                     RegistryKey regkey2 = Registry.LocalMachine;
                     regkey2.DeleteSubKey("SOFTWARE\\Wow6432Node\\Brother\\ADS-2700W\\ADS-2700W_USB", false);
                     regkey2.DeleteSubKey("SOFTWARE\\Brother\\ADS-2700W\\ADS-2700W_USB", false);
                     RegistryKey regkey = regkey2.OpenSubKey("SOFTWARE\\Brother\\ADS-2700W\\", true);
                     // A missing key makes OpenSubKey return null and GetValue throw; a missing
                     // value makes the cast throw.
                     Int32 CountTotal = (Int32)regkey.GetValue("CountAll");
                     regkey.SetValue("CountAll", CountTotal - 1);
                     RegistryKey regkey64 = regkey2.OpenSubKey("SOFTWARE\\Wow6432Node\\Brother\\ADS-2700W\\", true);
                     CountTotal = (Int32)regkey64.GetValue("CountAll");
                     regkey64.SetValue("CountAll", CountTotal - 1);
                
 
                 }
                  else if (s == "Brother ADS-2200")
                 {
                     filePath = windir + "\\twain_32\\ADS-2200\\ADS-2200";
                     DeleteDir(filePath);
                     if (v1.CompareTo(v2) < 0)
                     {
                         filePath = CommonStartMenuPath + "\\Brother\\ADS-2200";
                         DeleteDir(filePath);
                     }
                     RegistryKey regkey2 = Registry.LocalMachine;
                     regkey2.DeleteSubKey("SOFTWARE\\Wow6432Node\\Brother\\ADS-2200\\ADS-2200_USB", false);
                     regkey2.DeleteSubKey("SOFTWARE\\Brother\\ADS-2200\\ADS-2200_USB", false);
                     RegistryKey regkey = regkey2.OpenSubKey("SOFTWARE\\Brother\\ADS-2200\\", true);
                     Int32 CountTotal = (Int32)regkey.GetValue("CountAll");
                     regkey.SetValue("CountAll", CountTotal - 1);
                     RegistryKey regkey64 = regkey2.OpenSubKey("SOFTWARE\\Wow6432Node\\Brother\\ADS-2200\\", true);
                     CountTotal = (Int32)regkey64.GetValue("CountAll");
                     regkey64.SetValue("CountAll", CountTotal - 1);

                     regkey2.Close();
                 }
                 else
                 {
                     // The last two characters identify the device: a name ending in 03 maps to
                     // folder and key suffixes ending in LAN 03.
                     string sysCode = s.Substring(s.Length - 2);
                     filePath = windir + "\\twain_32\\ADS-2700W\\ADS-2700W LAN " + sysCode;
                     DeleteDir(filePath);
                     RegistryKey regkey2 = Registry.LocalMachine;
                     RegistryKey regsubkey = regkey2.OpenSubKey(@"SOFTWARE\Brother\ADS-2700W\ADS-2700W_LAN " + sysCode);
                     // Both values are read before the key is deleted; a missing value makes
                     // ToString throw.
                     string shortname = regsubkey.GetValue("ShortCutName").ToString();
                     string connectType = regsubkey.GetValue("ConnectType").ToString();
                     if (v1.CompareTo(v2) < 0)
                     {
                         filePath = CommonStartMenuPath + "\\Brother\\ADS-2700W_LAN " + sysCode;
                         DeleteDir(filePath);
                     }
                     regkey2.DeleteSubKey("SOFTWARE\\Wow6432Node\\Brother\\ADS-2700W\\ADS-2700W_LAN " + sysCode, false);
                     regkey2.DeleteSubKey("SOFTWARE\\Brother\\ADS-2700W\\ADS-2700W_LAN " + sysCode, false);
                     RegistryKey regkey = regkey2.OpenSubKey("SOFTWARE\\Brother\\ADS-2700W\\", true);
                     Int32 CountTotal = (Int32)regkey.GetValue("CountAll");
                     Int32 CountLan = (Int32)regkey.GetValue("COUNTLAN");
                     // Network devices decrement both CountAll and COUNTLAN, for example 3 and 2
                     // becoming 2 and 1, in both registry views.
                     regkey.SetValue("CountAll", CountTotal - 1);
                     regkey.SetValue("COUNTLAN", CountLan - 1);
                     RegistryKey regkey64 = regkey2.OpenSubKey("SOFTWARE\\Wow6432Node\\Brother\\ADS-2700W\\", true);
                     CountTotal = (Int32)regkey64.GetValue("CountAll");
                     CountLan = (Int32)regkey64.GetValue("COUNTLAN");
                     regkey64.SetValue("CountAll", CountTotal - 1);
                     regkey64.SetValue("COUNTLAN", CountLan - 1);
                     regkey2.Close();

                 }

             }



        }

        /// <summary>
        /// Best-effort recursive delete; a missing path is a no-op. Subfolders are recursed into
        /// first, and files have their attributes reset to Normal so read-only files can be
        /// deleted. Any exception is swallowed, leaving whatever could not be removed.
        /// </summary>
        public static void DeleteDir(string srcPath)
        {
            if (System.IO.Directory.Exists(srcPath))
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(srcPath);

                    FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();
                    foreach (FileSystemInfo fi in fileinfo)
                    {
                        if (fi is DirectoryInfo)
                        {
                            DeleteDir(fi.FullName);
                        }
                        else
                        {
                            String tempPath = fi.FullName;
                            System.IO.File.SetAttributes(tempPath, System.IO.FileAttributes.Normal);// 去除文件的只读属性 
                            System.IO.File.Delete(tempPath);//直接删除该文件 
                        }
                    }
                    dir.Delete(true);
                }
                catch (Exception)
                {

                }
            }
        }
 

        /// <summary>
        /// Collects the Name of every checked node at any depth, but the return value covers only
        /// direct children because the recursive result is discarded. For example, checked A plus
        /// unchecked B with a checked child C gives [A, C] and false.
        /// </summary>
        private bool CheckAllChildNodes(TreeNode treeNode, out List<string> mList)
        {
            bool ifAllChecked = true;
            mList = new List<string>();
            foreach (TreeNode tn in treeNode.Nodes)
            {
                if (tn.Checked)
                {
                    mList.Add(tn.Name);
                }
                else
                {
                    ifAllChecked = false;
                }
                if (tn.Nodes.Count > 0)
                {
                    List<string> childList;
                    CheckAllChildNodes(tn, out childList);
                    mList.AddRange(childList);
                }
            }
            return ifAllChecked;
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {

        }

        /// <summary>
        /// Returns true when no direct child is checked. The recursive calls' results are
        /// discarded, so checked grandchildren do not affect it.
        /// </summary>
        private bool IfChooseNode(TreeNode treeNode)
        {
            bool ifAllChecked = true;
            foreach (TreeNode tn in treeNode.Nodes)
            {
                if (tn.Checked)
                {
                    ifAllChecked = false;
                }
                if (tn.Nodes.Count > 0)
                {
                    IfChooseNode(tn);
                }
            }
            return ifAllChecked;
        }

       
        #endregion

        private void button2_Click(object sender, EventArgs e)
        {
            // Exits the whole process at once. The button serves as Cancel before removal and as
            // Finish afterwards.
            Environment.Exit(0);
        }

        }

    }
