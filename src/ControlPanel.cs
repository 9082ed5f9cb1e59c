/*
 * Runs the application as an invisible form that owns the tray icon, the PrintScreen hotkey and
 * the list of blur windows. The constructor shrinks the form to nothing and registers the hotkey.
 * Only when the registry marks the install as registered does it also build the tray menu, the
 * blur list and the settings object. Tray clicks, the Start Blur menu item and WM_HOTKEY messages
 * all lead to DoCapture, and each entry point skips the capture while
 * CaptureScreen.Instance.ActiveTask is set. Registration state lives under
 * HKCU\Software\BlurScreen: SetIsRegisteredVersion writes it, isRegisteredVersion reads bReg, and
 * CheckStillRegisteredVersion asks a web service and clears bReg when access is refused.
 */
using BlurScreen.CaptureLib;
using BlurScreen.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ManagementObject = System.Management.ManagementObject;

namespace BlurScreen
{
    public class ControlPanel : Form
    {
        /// <summary>
        /// Open blur windows. It stays null until the constructor or SetIsRegisteredVersion runs
        /// the registered path.
        /// </summary>
        public List<FormBlurArea> p_BlurForms;
        public BlurScreenSettings ObjBlurScreenSettings;

        /// <summary>
        /// Asks WinINet whether the machine reports a connection; IsConnectedToInternet discards
        /// the description flags and returns only the boolean.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);


        /// <summary>
        /// Registers a system-wide hotkey against this window's handle, so presses arrive as
        /// WM_HOTKEY (0x0312) in WndProc.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        /// <summary>
        /// Set by the constructor to the panel being built; StartBLUR toggles ShowMenu through it
        /// rather than through this.
        /// </summary>
        public static ControlPanel Instance { get; private set; }


        public bool IsConnectedToInternet()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }

        /// <summary>
        /// Returns the MAC address of the first adapter the WMI query yields, or null if none
        /// match. The query keeps adapters that have a connection id and a MAC address, and drops
        /// those made by Microsoft or whose PnP id starts with ROOT\. The result becomes the device
        /// id sent by CheckStillRegisteredVersion.
        /// </summary>
        public string ReturnHardWareID()
        {
            string macAddresses = null;

            using (ManagementObjectSearcher networkAdapters = new ManagementObjectSearcher("select name, macaddress from Win32_NetworkAdapter where netconnectionid != NULL and macaddress != NULL and Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\\\\%'"))
            {
                ManagementObjectCollection networkAdapterCollection = networkAdapters.Get();

                foreach (ManagementObject networkAdapter in networkAdapterCollection)
                {
                    macAddresses = networkAdapter["MacAddress"].ToString();
                    // Only the first match is used, so enumeration order decides which adapter
                    // counts when several qualify.
                    break;
                }
            }

            return macAddresses;
        }

        public ContextMenuStrip Menu { get { return m_menu; } }

        public bool ShowMenu { get { return p_ShowMenu; } internal set { p_ShowMenu = value; } }
        public bool InvalidHotKey { get { return p_InvalidHotKey; } internal set { p_InvalidHotKey = value; } }
        public Image TooltipImage { get; set; }

        /// <summary>
        /// Clears and hides the icon before disposing it, so nothing stays behind in the
        /// notification area.
        /// </summary>
        public void RemoveTrayIcon()
        {
            notifyIcon.Icon = null;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }


        /// <summary>
        /// Rebuilds the tray menu on every click of the icon, whichever button was pressed.
        /// </summary>
        private void NotifyIcon_Click(object sender, EventArgs e)
        {
            SetTrayMenu();
        }


        /// <summary>
        /// A left click starts a capture directly, but only when the registry marks the install as
        /// registered.
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button.Equals(MouseButtons.Left))
            {
                if (isRegisteredVersion())
                    StartBLUR();
            }
        }

        /// <summary>
        /// Starts one capture unless a task is already active. ShowMenu is false while DoCapture
        /// runs and is set back to true when it returns.
        /// </summary>
        public void StartBLUR()
        {
                if (CaptureScreen.Instance.ActiveTask == null)
                {
                    Instance.ShowMenu = false;
                    DoCapture();
                    Instance.ShowMenu = true;
                }
        }


        /// <summary>
        /// Closes every blur window and then empties the list. It goes through
        /// Program.g_ControlPanel rather than through this instance.
        /// </summary>
        public void ClearALL()
        {
            for (int ctr = 0; ctr < Program.g_ControlPanel.p_BlurForms.Count; ctr++)
                Program.g_ControlPanel.p_BlurForms[ctr].Close();

            Program.g_ControlPanel.p_BlurForms.Clear();
        }
        

        /// <summary>
        /// The base form processes the message first, then WM_HOTKEY is handled. The hotkey id is
        /// not checked, so any hotkey registered on this handle starts a capture. Nothing happens
        /// while the form is disabled or a capture task is active.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == 0x0312 && Enabled)
            {
                if (CaptureScreen.Instance.ActiveTask != null)
                    return;

                Program.ControlPanel.ShowMenu = false;
                DoCapture();
                Program.ControlPanel.ShowMenu = true;
            }
        }

        /// <summary>
        /// Hides the tray icon before the form closes.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            notifyIcon.Visible = false;
            base.OnFormClosing(e);
        }

        private Image processImage = null;

        public CaptureScreenForm p_Owner = null;

        private bool p_ShowMenu = true;
        private bool p_InvalidHotKey = false;

        private bool bCtrlAltS_hit = false;

        /// <summary>
        /// Order matters here: InitializeComponent creates notifyIcon before anything uses it.
        /// Reading Handle for RegisterHotKey creates the window handle even though the form stays
        /// hidden.
        /// </summary>
        public ControlPanel()
        {
            InitializeComponent();

            Instance = this;

            // A zero-sized, fully transparent form keeps the panel out of sight while it still has
            // a window that can receive hotkey messages.
            Width = 0;
            Height = 0;
            Opacity = 0;
            Text = "Control Panel";
            StartPosition = FormStartPosition.Manual;

            // Set location of the form on bottom right
            var workingArea = System.Windows.Forms.Screen.GetWorkingArea(this);
            // Places the form's bottom-right corner at the bottom-right of the working area of its
            // screen.
            Location = new Point(workingArea.Right - Size.Width, workingArea.Bottom - Size.Height);

            Hide();

            // Register PrintScreen button as hotkey, which id is 0
            var id = 0;
            
            // Keys.Snapshot.GetHashCode() gives the enum's integer value, the PrintScreen
            // virtual-key code, registered with no modifiers under id 0. If registration fails,
            // for example because another program already holds the key, only InvalidHotKey is set
            // and construction continues.
            if (!RegisterHotKey(Handle, id, 0, Keys.Snapshot.GetHashCode()))
            {
                p_InvalidHotKey = true;
            }

            // Logs each resize to the console; the handler does not change the layout.
            Resize += (sender, args) =>
            {
                var control = (Control)sender;
                Console.WriteLine("Control Panel was resized to: W {0} - H {1}",
                    control.Width, control.Height);
            };

            // Unregistered installs get no tray menu, blur list or settings here;
            // SetIsRegisteredVersion builds them after activation.
            if(isRegisteredVersion())
            {
                SetTrayMenu();
                p_BlurForms = new List<FormBlurArea>();
                ObjBlurScreenSettings = new BlurScreenSettings();
                ObjBlurScreenSettings.SetShortcuts();
            }
        }

        /// <summary>
        /// Replaces the tray context menu with a freshly built one and attaches it to notifyIcon.
        /// Returns without any change for unregistered installs.
        /// </summary>
        internal void SetTrayMenu()
        {
            if (!isRegisteredVersion())
                return;

            // A menu on screen is still in use; the click that rebuilds it comes after it opens.
            if (m_menu != null && !m_menu.Visible)
                m_menu.Dispose();
            // ArrowRenderer draws the dark theme, and the menu is drawn at 90% opacity.
            m_menu = new ContextMenuStrip() { Renderer = new ArrowRenderer(), AllowTransparency = true, Opacity = 0.9};

            m_menu.Items.Add("Start Blur", null, StartBlur_Click);
            m_menu.Items.Add("Clear All", null, ClearAll_Click);
            m_menu.Items.Add("Settings", null, Settings_Click);
            m_menu.Items.Add("Exit", null, Exit_Click);

            notifyIcon.ContextMenuStrip = m_menu;

            // Gives each item that has a submenu an 80% opaque drop-down.
            foreach (var sub in m_menu.Items.OfType<ToolStripMenuItem>().Where(x => x.HasDropDownItems))
            {
                var submenu = (ToolStripDropDownMenu)sub.DropDown;
                submenu.AllowTransparency = true;
                submenu.Opacity = 0.8;
            }
           

        }

        public void ResetTrayMenu()
        {
        }

        private void StartBlur_Click(object sender, EventArgs e)
        {
            StartBLUR();
        }

        private void ClearAll_Click(object sender, EventArgs e)
        {
            ClearALL();
        }

        /// <summary>
        /// Checks the stored licence with a remote service and returns its verdict. Email and
        /// licensekey are read from HKCU\Software\BlurScreen, giving false if the key is missing.
        /// They are sent in a GET query with the MAC from ReturnHardWareID and the machine name,
        /// and the reply body is parsed as JSON. If accessGranted is true the method returns true;
        /// if false it also writes bReg = "0"; if the field is missing it returns false and leaves
        /// the registry alone. Network errors, non-success statuses and bodies that are not JSON
        /// throw out of the method.
        /// </summary>
        public bool CheckStillRegisteredVersion()
        {
            RegistryKey Rk = Registry.CurrentUser.OpenSubKey("Software\\BlurScreen");
            if (Rk == null)
            {
                return false;
            }

            // Shows the wait cursor across the blocking request; it is reset once the body has
            // been read.
            Application.UseWaitCursor = true;

            var email = Rk.GetValue("email");
            var licencekey = Rk.GetValue("licensekey");
            Rk.Close();

            var hostName = Environment.MachineName;
            var HDDSerial = this.ReturnHardWareID();

            // Every value is escaped for the query. A null MAC is sent as an empty value, and
            // Convert.ToString turns a missing registry value into an empty string.
            string url = @"https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec?" + "licensekey=" + Uri.EscapeDataString(Convert.ToString(licencekey)) + "&deviceid=" + Uri.EscapeDataString(HDDSerial ?? string.Empty) + "&email=" + Uri.EscapeDataString(Convert.ToString(email)) + "&devicename=" + Uri.EscapeDataString(hostName);
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.PreAuthenticate = true;

            request.MaximumAutomaticRedirections = 4;
            request.MaximumResponseHeadersLength = 4;

            // Set credentials to use for this request.
            request.Credentials = CredentialCache.DefaultCredentials;

            request.KeepAlive = false;
            // Uses HTTP/1.0 with keep-alive off, so each check opens its own connection.
            request.ProtocolVersion = HttpVersion.Version10;
            request.Method = "GET";

            var response = (HttpWebResponse)request.GetResponse();

            Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
            StreamReader loResponseStream = new
               StreamReader(response.GetResponseStream(), enc);

            string Response = loResponseStream.ReadToEnd();

            var status = response.StatusCode;

            Application.UseWaitCursor = false;


            var googleSheetResponse = JObject.Parse(Response);
            var accessGranted = googleSheetResponse["accessGranted"];
            var resultMessageFromGoogleSheet = googleSheetResponse["message"];


            if (accessGranted != null)
            {
                var value = accessGranted.Value<bool>();
                if (value)
                {
                    return true;
                }
                else
                {
                    // Reopens the key with write access so a refused check is stored as bReg =
                    // "0", which makes isRegisteredVersion return false from then on.
                    var regKey = Registry.CurrentUser.OpenSubKey("Software\\BlurScreen", true);
                    if (regKey != null)
                    {
                        regKey.SetValue("bReg", "0");
                    }
                    return false;
                }
            }
            else
                return false;
        }
        

        /// <summary>
        /// Returns true only when HKCU\Software\BlurScreen exists and its bReg value converts to
        /// the string "1". A missing key, a missing value or any other value gives false. The
        /// registry is read on every call, and tray clicks and SetTrayMenu call this each time.
        /// </summary>
        public bool isRegisteredVersion()
        {
            RegistryKey Rk = Registry.CurrentUser.OpenSubKey("Software\\BlurScreen");
            if (Rk == null)
            {
                return false;
            }

            var registryValue = Rk.GetValue("bReg");
            if (registryValue != null)
            {
                string value = Convert.ToString(registryValue);

                if (value == "1")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Activates the app both in memory and in the registry. First it builds the tray menu, the
        /// blur list and the settings that the constructor skips for unregistered installs. Then it
        /// writes bReg = "1" together with the email and licence key.
        /// </summary>
        public void SetIsRegisteredVersion(string email, string licensekey)
        {
            SetTrayMenu();

            p_BlurForms = new List<FormBlurArea>();
            ObjBlurScreenSettings = new BlurScreenSettings();
            ObjBlurScreenSettings.SetShortcuts();

            // A missing key is created, which opens it writable. An existing key is reopened with
            // write access, because this first OpenSubKey is read-only.
            RegistryKey Rk = Registry.CurrentUser.OpenSubKey("Software\\BlurScreen");
            if (Rk==null)
            {
                RegistryKey rkey = Registry.CurrentUser.CreateSubKey("Software\\BlurScreen");
                if (rkey != null)
                {
                    rkey.SetValue("bReg", "1");
                    rkey.SetValue("email", email);
                    rkey.SetValue("licensekey", licensekey);
                }
            }
            else
            {
                RegistryKey rkey = Registry.CurrentUser.OpenSubKey("Software\\BlurScreen", true);
                if (rkey != null)
                {
                    rkey.SetValue("bReg", "1");
                    rkey.SetValue("email", email);
                    rkey.SetValue("licensekey", licensekey);
                }
            }

        }

        /// <summary>
        /// Recreates the settings window if none exists yet (unregistered start) or the previous
        /// one was closed and disposed, so Show never targets a disposed form.
        /// </summary>
        private void Settings_Click(object sender, EventArgs e)
        {
            if (ObjBlurScreenSettings == null || ObjBlurScreenSettings.IsDisposed) 
                ObjBlurScreenSettings = new BlurScreenSettings();
            ObjBlurScreenSettings.Show();
        }

        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns false when RegisterAndRun refuses the task, which the message treats as another
        /// task already being open. showNotification decides whether the user sees that error.
        /// </summary>
        public static bool RunCaptureTask(CaptureScreenTaskBase task, bool showNotification = true)
        {
            if(!task.RegisterAndRun())
            {
                if (showNotification)
                    MessageBox.Show("Please close the current task while working on other.", "BlurScreen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        internal void DoCapture()
        {
            // The using disposes the task as soon as RunCaptureTask returns.
            using (var task = new CaptureByFormTask())
            {
                ControlPanel.RunCaptureTask(task, true);
            }
        }

        protected void Exit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }


        /// <summary>
        /// Disposing components also releases notifyIcon, because it was created in that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private enum KeyModifier
        {
            None = 0,
            Alt = 1,
            Control = 2,
            Shift = 4,
            WinKey = 8
        }


        /// <summary>
        /// Renders the tray menu with white text and arrows and black item backgrounds; other
        /// colours come from LeftMenuColorTable.
        /// </summary>
        public class ArrowRenderer : ToolStripProfessionalRenderer
        {

            public ArrowRenderer() : base(new LeftMenuColorTable())
            {
            }

            protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
            {
                var item = e.Item as ToolStripMenuItem;
                if (item != null)
                    e.TextColor = Color.White;

                base.OnRenderItemText(e);
            }

            protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
            {
                var item = e.Item as ToolStripMenuItem;
                if (item != null)
                    e.ArrowColor = Color.White;

                base.OnRenderArrow(e);
            }

            protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
            {
                var item = e.Item as ToolStripMenuItem;
                // Sets BackColor on the item itself, so the colour stays on the item after this
                // paint.
                if (item != null)
                    e.Item.BackColor = Color.Black;

                base.OnRenderMenuItemBackground(e);
            }
        }

        /// <summary>
        /// Colour table that makes the menu border, drop-down background and image margin black.
        /// The hover colour is the only entry that is not black.
        /// </summary>
        public class LeftMenuColorTable : ProfessionalColorTable
        {
            //To change menu Items Background Color
            public override Color MenuItemSelected
            {
                get { return ColorTranslator.FromHtml("#494f52"); }
            }

            public override Color MenuBorder
            {
                get { return Color.Black; }
            }

            public override Color MenuItemBorder
            {
                get { return Color.Black; }
            }

            public override Color ToolStripDropDownBackground
            {
                get { return Color.Black; }
            }

            public override Color ImageMarginGradientBegin
            {
                get { return Color.Black; }
            }

            public override Color ImageMarginGradientMiddle
            {
                get { return Color.Black; }
            }

            public override Color ImageMarginGradientEnd
            {
                get { return Color.Black; }
            }

        }


        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Created in InitializeComponent and owned by components, so Dispose releases it.
        /// </summary>
        public System.Windows.Forms.NotifyIcon notifyIcon;

        public OpenFileDialog openFileDialog;


        /// <summary>
        /// Current tray menu, replaced by each SetTrayMenu call; null until the first call.
        /// </summary>
        private ContextMenuStrip m_menu;

        #region Windows Form Designer generated code

        const int CP_NOCLOSE_BUTTON = 0x200;
        /// <summary>
        /// Designer settings; the constructor later overrides the size, opacity, text, location and
        /// start position.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager
                resources = new System.ComponentModel.ComponentResourceManager(typeof(BlurScreen.ControlPanel));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "BlurScreen";
            this.notifyIcon.Visible = true;
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.NotifyIcon_BalloonTipClicked);
            this.notifyIcon.Click += new System.EventHandler(this.NotifyIcon_Click);
            this.notifyIcon.MouseClick += new MouseEventHandler(this.NotifyIcon_MouseClick);
            // 
            // ControlPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Ivory;
            this.ClientSize = new System.Drawing.Size(143, 38);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(150, 150);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ControlPanel";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = " ";
            this.TransparencyKey = System.Drawing.Color.White;
            this.ResumeLayout(false);
        }


        #endregion

    }
}
