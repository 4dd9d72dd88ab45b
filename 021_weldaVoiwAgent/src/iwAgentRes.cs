/*
 * Defines WinForms building blocks for the agent's user interface. It provides a picture box and a
 * label that can take keyboard focus, and an accessible object that presents the picture box to
 * assistive tools as a named push button. It also provides three base classes: a borderless agent
 * form with a tray icon and two context menus, an about/update user control, and a message box
 * user control. Each base class builds its controls in InitializeComponent, taking localized text
 * and layout from its own resources through ComponentResourceManager. The controls are exposed as
 * protected fields so subclasses can wire up events.
 */
using System.ComponentModel;
using System.Windows.Forms;
using weldaVo.Common.Properties;

namespace weldaVo.iwAgent
{
    public class CustomPictureBox : PictureBox
    {
        public CustomPictureBox()
        {
            // The Selectable style lets this control receive focus, which a plain PictureBox does
            // not. Together with TabStop, this puts it in the keyboard tab order.
            this.SetStyle(ControlStyles.Selectable, true);
            this.TabStop = true;
        }
        protected override AccessibleObject CreateAccessibilityInstance()
        {
            // Returns the custom accessible object so assistive tools read the name and role
            // defined below.
            return new CustomPictureBoxAccessibleObject(this);
        }
    }

    internal class CustomPictureBoxAccessibleObject : Control.ControlAccessibleObject
    {
        public CustomPictureBoxAccessibleObject(CustomPictureBox owner)
            : base(owner)
        {

        }

        public override string Name
        {
            get
            {
                // An explicit AccessibleName takes priority. The control's Text is used only when
                // that name is null, so an empty AccessibleName is returned unchanged.
                string name = base.Owner.AccessibleName;
                if (name != null)
                    return name;
                else
                {
                    return ((CustomPictureBox)base.Owner).Text;
                }
            }
            set
            {
                base.Name = value;
            }
        }
        public override AccessibleRole Role
        {
            get
            {
                // Always reports PushButton, so the image is announced as something that can be
                // pressed.
                return AccessibleRole.PushButton;
            }
        }
    }
    public class CustomLabel : Label
    {
        public CustomLabel()
        {
            // Makes the label focusable and tabbable, in the same way as the picture box.
            this.SetStyle(ControlStyles.Selectable, true);
            this.TabStop = true;
        }
    }

    //
    // Summary:
    //     Base class for forms.
    //
    public class LocalizableFormAgent : Form
    {       
        /// <summary>
        /// Owns the menus, tray icon and timer created with it, so they are released when the form
        /// is disposed.
        /// </summary>
        private IContainer components;
        protected ContextMenuStrip contextMenuStripConfigure;
        protected ToolStripMenuItem toolStripMenuItemClearAll;
        protected ToolStripSeparator toolStripSeparator1;
        protected ToolStripMenuItem toolStripMenuItemOptionAllNotifications;
        protected ToolStripMenuItem toolStripMenuItemOptionAttentionOnly;
        protected ToolStripMenuItem toolStripMenuItemOptionNoNotifications;
        protected ContextMenuStrip contextMenuStripAgent;
        protected NotifyIcon notifyIconAgent;
        protected Timer timerAgent;
        protected Panel panelCaption;
        protected Panel panelView;
        protected Panel panelWorkarea;
        protected Panel panelAutoupdate;
        protected ToolStripSeparator toolStripSeparator2;
        protected ToolStripMenuItem toolStripMenuItemUpdateSettings;
        protected ToolStripMenuItem toolStripMenuItemAboutUpdate;
        protected ToolStripMenuItem toolStripMenuItemCheckUpdates;
        protected ToolStripSeparator toolStripSeparator3;
        protected ToolStripMenuItem toolStripMenuItemTrayOpen;
        protected ToolStripSeparator toolStripSeparator4;
        protected ToolStripMenuItem toolStripMenuItemTrayUpdateSettings;
        protected ToolStripMenuItem toolStripMenuItemTrayCheckUpdates;
        protected ToolStripSeparator toolStripSeparator5;
        protected ToolStripMenuItem toolStripMenuItemTrayAbout;
        protected ToolStripSeparator toolStripSeparator6;
        protected ToolStripMenuItem toolStripMenuItemTrayRestart;
        protected ToolStripMenuItem toolStripMenuItemWhatIsNew;
        protected ToolStripMenuItem toolStripMenuItemTroubleshoot;
        protected ToolStripSeparator toolStripSeparator7;
        protected ToolStripMenuItem toolStripMenuItemTrayTroubleshoot;
        protected ToolStripMenuItem toolStripMenuItemTrayDebug;
        protected ToolStripMenuItem toolStripMenuItemTrayDump;
        protected ToolStripMenuItem toolStripMenuItemTrayCloudRole;
        protected ToolStripSeparator toolStripSeparator8;
        protected ToolStripMenuItem toolStripMenuItemDebug;
        protected ToolStripMenuItem toolStripMenuItemDump;
        protected ToolStripMenuItem toolStripMenuItemCloudRole;

        public LocalizableFormAgent()
            : base()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls are created first and layout is suspended while resource values are applied.
        /// The resource keys match the field names, and "$this" refers to the form itself. The form
        /// ends up with no border, no control box and no taskbar entry. The tray icon shows
        /// contextMenuStripAgent. Each menu has its own Troubleshoot item holding Debug, Dump and
        /// CloudRole entries. The timer is given a 5000 ms interval but is not started here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(weldaVo.iwAgent.LocalizableFormAgent));
            this.contextMenuStripConfigure = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemOptionAttentionOnly = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemOptionAllNotifications = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemOptionNoNotifications = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemClearAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemUpdateSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCheckUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemTroubleshoot = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDump = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemCloudRole = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemAboutUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemWhatIsNew = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripAgent = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemTrayOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemTrayUpdateSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTrayCheckUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemTrayTroubleshoot = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTrayDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTrayDump = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTrayCloudRole = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemTrayAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemTrayRestart = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIconAgent = new System.Windows.Forms.NotifyIcon(this.components);
            this.timerAgent = new System.Windows.Forms.Timer(this.components);
            this.panelCaption = new System.Windows.Forms.Panel();
            this.panelView = new System.Windows.Forms.Panel();
            this.panelWorkarea = new System.Windows.Forms.Panel();
            this.panelAutoupdate = new System.Windows.Forms.Panel();
            this.contextMenuStripConfigure.SuspendLayout();
            this.contextMenuStripAgent.SuspendLayout();
            this.panelView.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStripConfigure
            // 
            resources.ApplyResources(this.contextMenuStripConfigure, "contextMenuStripConfigure");
            this.contextMenuStripConfigure.DropShadowEnabled = false;
            this.contextMenuStripConfigure.ImageScalingSize = new System.Drawing.Size(18, 18);
            this.contextMenuStripConfigure.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemOptionAttentionOnly,
            this.toolStripMenuItemOptionAllNotifications,
            this.toolStripMenuItemOptionNoNotifications,
            this.toolStripSeparator1,
            this.toolStripMenuItemClearAll,
            this.toolStripSeparator2,
            this.toolStripMenuItemUpdateSettings,
            this.toolStripMenuItemCheckUpdates,
            this.toolStripSeparator3,
            this.toolStripMenuItemTroubleshoot,
            this.toolStripSeparator7,
            this.toolStripMenuItemAboutUpdate,
            this.toolStripMenuItemWhatIsNew});
            this.contextMenuStripConfigure.Name = "contextMenuStripConfigure";
            this.contextMenuStripConfigure.ShowImageMargin = false;
            this.contextMenuStripConfigure.TabStop = true;
            // 
            // toolStripMenuItemOptionAttentionOnly
            // 
            resources.ApplyResources(this.toolStripMenuItemOptionAttentionOnly, "toolStripMenuItemOptionAttentionOnly");
            this.toolStripMenuItemOptionAttentionOnly.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripMenuItemOptionAttentionOnly.Name = "toolStripMenuItemOptionAttentionOnly";
            this.toolStripMenuItemOptionAttentionOnly.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // toolStripMenuItemOptionAllNotifications
            // 
            resources.ApplyResources(this.toolStripMenuItemOptionAllNotifications, "toolStripMenuItemOptionAllNotifications");
            this.toolStripMenuItemOptionAllNotifications.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripMenuItemOptionAllNotifications.Name = "toolStripMenuItemOptionAllNotifications";
            this.toolStripMenuItemOptionAllNotifications.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // toolStripMenuItemOptionNoNotifications
            // 
            resources.ApplyResources(this.toolStripMenuItemOptionNoNotifications, "toolStripMenuItemOptionNoNotifications");
            this.toolStripMenuItemOptionNoNotifications.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripMenuItemOptionNoNotifications.Name = "toolStripMenuItemOptionNoNotifications";
            this.toolStripMenuItemOptionNoNotifications.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Always;
            // 
            // toolStripMenuItemClearAll
            // 
            resources.ApplyResources(this.toolStripMenuItemClearAll, "toolStripMenuItemClearAll");
            this.toolStripMenuItemClearAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripMenuItemClearAll.Name = "toolStripMenuItemClearAll";
            this.toolStripMenuItemClearAll.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Overflow = System.Windows.Forms.ToolStripItemOverflow.Always;
            // 
            // toolStripMenuItemUpdateSettings
            // 
            resources.ApplyResources(this.toolStripMenuItemUpdateSettings, "toolStripMenuItemUpdateSettings");
            this.toolStripMenuItemUpdateSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripMenuItemUpdateSettings.Name = "toolStripMenuItemUpdateSettings";
            this.toolStripMenuItemUpdateSettings.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // toolStripMenuItemCheckUpdates
            // 
            resources.ApplyResources(this.toolStripMenuItemCheckUpdates, "toolStripMenuItemCheckUpdates");
            this.toolStripMenuItemCheckUpdates.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripMenuItemCheckUpdates.Name = "toolStripMenuItemCheckUpdates";
            this.toolStripMenuItemCheckUpdates.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Overflow = System.Windows.Forms.ToolStripItemOverflow.Always;
            // 
            // toolStripMenuItemTroubleshoot
            // 
            this.toolStripMenuItemTroubleshoot.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemDebug,
            this.toolStripMenuItemDump,
            this.toolStripMenuItemCloudRole});
            this.toolStripMenuItemTroubleshoot.Name = "toolStripMenuItemTroubleshoot";
            resources.ApplyResources(this.toolStripMenuItemTroubleshoot, "toolStripMenuItemTroubleshoot");
            // 
            // toolStripMenuItemDebug
            // 
            this.toolStripMenuItemDebug.Name = "toolStripMenuItemDebug";
            resources.ApplyResources(this.toolStripMenuItemDebug, "toolStripMenuItemDebug");
            // 
            // toolStripMenuItemDump
            // 
            this.toolStripMenuItemDump.Name = "toolStripMenuItemDump";
            resources.ApplyResources(this.toolStripMenuItemDump, "toolStripMenuItemDump");
            // 
            // toolStripMenuItemCloudRole
            // 
            this.toolStripMenuItemCloudRole.Name = "toolStripMenuItemCloudRole";
            resources.ApplyResources(this.toolStripMenuItemCloudRole, "toolStripMenuItemCloudRole");
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // toolStripMenuItemAboutUpdate
            // 
            resources.ApplyResources(this.toolStripMenuItemAboutUpdate, "toolStripMenuItemAboutUpdate");
            this.toolStripMenuItemAboutUpdate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripMenuItemAboutUpdate.Name = "toolStripMenuItemAboutUpdate";
            this.toolStripMenuItemAboutUpdate.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // toolStripMenuItemWhatIsNew
            // 
            resources.ApplyResources(this.toolStripMenuItemWhatIsNew, "toolStripMenuItemWhatIsNew");
            this.toolStripMenuItemWhatIsNew.Name = "toolStripMenuItemWhatIsNew";
            this.toolStripMenuItemWhatIsNew.Padding = new System.Windows.Forms.Padding(25, 0, 0, 0);
            // 
            // contextMenuStripAgent
            // 
            resources.ApplyResources(this.contextMenuStripAgent, "contextMenuStripAgent");
            this.contextMenuStripAgent.ImageScalingSize = new System.Drawing.Size(16, 16);
            this.contextMenuStripAgent.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemTrayOpen,
            this.toolStripSeparator4,
            this.toolStripMenuItemTrayUpdateSettings,
            this.toolStripMenuItemTrayCheckUpdates,
            this.toolStripSeparator5,
            this.toolStripMenuItemTrayTroubleshoot,
            this.toolStripSeparator8,
            this.toolStripMenuItemTrayAbout,
            this.toolStripSeparator6,
            this.toolStripMenuItemTrayRestart});
            this.contextMenuStripAgent.Name = "contextMenuStripAgent";
            // 
            // toolStripMenuItemTrayOpen
            // 
            this.toolStripMenuItemTrayOpen.Name = "toolStripMenuItemTrayOpen";
            resources.ApplyResources(this.toolStripMenuItemTrayOpen, "toolStripMenuItemTrayOpen");
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // toolStripMenuItemTrayUpdateSettings
            // 
            this.toolStripMenuItemTrayUpdateSettings.Name = "toolStripMenuItemTrayUpdateSettings";
            resources.ApplyResources(this.toolStripMenuItemTrayUpdateSettings, "toolStripMenuItemTrayUpdateSettings");
            // 
            // toolStripMenuItemTrayCheckUpdates
            // 
            this.toolStripMenuItemTrayCheckUpdates.Name = "toolStripMenuItemTrayCheckUpdates";
            resources.ApplyResources(this.toolStripMenuItemTrayCheckUpdates, "toolStripMenuItemTrayCheckUpdates");
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // toolStripMenuItemTrayTroubleshoot
            // 
            this.toolStripMenuItemTrayTroubleshoot.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemTrayDebug,
            this.toolStripMenuItemTrayDump,
            this.toolStripMenuItemTrayCloudRole});
            this.toolStripMenuItemTrayTroubleshoot.Name = "toolStripMenuItemTrayTroubleshoot";
            resources.ApplyResources(this.toolStripMenuItemTrayTroubleshoot, "toolStripMenuItemTrayTroubleshoot");
            // 
            // toolStripMenuItemTrayDebug
            // 
            this.toolStripMenuItemTrayDebug.Name = "toolStripMenuItemTrayDebug";
            resources.ApplyResources(this.toolStripMenuItemTrayDebug, "toolStripMenuItemTrayDebug");
            // 
            // toolStripMenuItemTrayDump
            // 
            this.toolStripMenuItemTrayDump.Name = "toolStripMenuItemTrayDump";
            resources.ApplyResources(this.toolStripMenuItemTrayDump, "toolStripMenuItemTrayDump");
            // 
            // toolStripMenuItemTrayCloudRole
            // 
            this.toolStripMenuItemTrayCloudRole.Name = "toolStripMenuItemTrayCloudRole";
            resources.ApplyResources(this.toolStripMenuItemTrayCloudRole, "toolStripMenuItemTrayCloudRole");
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // toolStripMenuItemTrayAbout
            // 
            this.toolStripMenuItemTrayAbout.Name = "toolStripMenuItemTrayAbout";
            resources.ApplyResources(this.toolStripMenuItemTrayAbout, "toolStripMenuItemTrayAbout");
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // toolStripMenuItemTrayRestart
            // 
            this.toolStripMenuItemTrayRestart.Name = "toolStripMenuItemTrayRestart";
            resources.ApplyResources(this.toolStripMenuItemTrayRestart, "toolStripMenuItemTrayRestart");
            // 
            // notifyIconAgent
            // 
            this.notifyIconAgent.ContextMenuStrip = this.contextMenuStripAgent;
            resources.ApplyResources(this.notifyIconAgent, "notifyIconAgent");
            // 
            // timerAgent
            // 
            this.timerAgent.Interval = 5000;
            // 
            // panelCaption
            // 
            this.panelCaption.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panelCaption, "panelCaption");
            this.panelCaption.Name = "panelCaption";
            // 
            // panelView
            // 
            this.panelView.Controls.Add(this.panelWorkarea);
            this.panelView.Controls.Add(this.panelAutoupdate);
            resources.ApplyResources(this.panelView, "panelView");
            this.panelView.Name = "panelView";
            // 
            // panelWorkarea
            // 
            this.panelWorkarea.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.panelWorkarea, "panelWorkarea");
            this.panelWorkarea.Name = "panelWorkarea";
            // 
            // panelAutoupdate
            // 
            resources.ApplyResources(this.panelAutoupdate, "panelAutoupdate");
            this.panelAutoupdate.Name = "panelAutoupdate";
            // 
            // LocalizableFormAgent
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ControlBox = false;
            this.Controls.Add(this.panelView);
            this.Controls.Add(this.panelCaption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LocalizableFormAgent";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.contextMenuStripConfigure.ResumeLayout(false);
            this.contextMenuStripAgent.ResumeLayout(false);
            this.panelView.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// Base layout for the about/update view: a grey title panel holding a check-updates button, a
    /// title label and a back image, above a list of products.
    /// </summary>
    public class LocalizableUserControlAboutUpdate : UserControl
    {
        private IContainer components;
        protected Panel panelTitle;
        protected CustomLabel labelTitle;
        protected CustomPictureBox pictureBoxBack;
        protected Button buttonCheckUpdates;
        protected ListBox listBoxProducts;
        public LocalizableUserControlAboutUpdate()
            : base()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The list box is owner-drawn with a fixed item height, so its items appear only when a
        /// DrawItem handler paints them. Sorted orders them by their string form. The back image
        /// takes its accessible name from the shared localized Back string, so the Name getter
        /// above returns that text rather than Text.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocalizableUserControlAboutUpdate));
            this.panelTitle = new System.Windows.Forms.Panel();
            this.buttonCheckUpdates = new System.Windows.Forms.Button();
            this.labelTitle = new weldaVo.iwAgent.CustomLabel();
            this.pictureBoxBack = new weldaVo.iwAgent.CustomPictureBox();
            this.listBoxProducts = new System.Windows.Forms.ListBox();
            this.panelTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBack)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTitle
            // 
            resources.ApplyResources(this.panelTitle, "panelTitle");
            this.panelTitle.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panelTitle.Controls.Add(this.buttonCheckUpdates);
            this.panelTitle.Controls.Add(this.labelTitle);
            this.panelTitle.Controls.Add(this.pictureBoxBack);
            this.panelTitle.Name = "panelTitle";
            // 
            // buttonCheckUpdates
            // 
            resources.ApplyResources(this.buttonCheckUpdates, "buttonCheckUpdates");
            this.buttonCheckUpdates.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.buttonCheckUpdates.FlatAppearance.BorderSize = 0;
            this.buttonCheckUpdates.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(59)))), ((int)(((byte)(105)))), ((int)(((byte)(242)))));
            this.buttonCheckUpdates.Name = "buttonCheckUpdates";
            this.buttonCheckUpdates.UseVisualStyleBackColor = true;
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.labelTitle.Name = "labelTitle";
            // 
            // pictureBoxBack
            // 
            resources.ApplyResources(this.pictureBoxBack, "pictureBoxBack");
            this.pictureBoxBack.Name = "pictureBoxBack";
#pragma warning disable CS0612
            this.pictureBoxBack.AccessibleName = weldaVo.Common.Properties.LocalizableResources.Back;
#pragma warning restore CS0612
            // 
            // listBoxProducts
            // 
            resources.ApplyResources(this.listBoxProducts, "listBoxProducts");
            this.listBoxProducts.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listBoxProducts.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBoxProducts.FormattingEnabled = true;
            this.listBoxProducts.Name = "listBoxProducts";
            this.listBoxProducts.Sorted = true;
            // 
            // LocalizableUserControlAboutUpdate
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.listBoxProducts);
            this.Controls.Add(this.panelTitle);
            this.Name = "LocalizableUserControlAboutUpdate";
            this.panelTitle.ResumeLayout(false);
            this.panelTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBack)).EndInit();
            this.ResumeLayout(false);

        }
    }

    /// <summary>
    /// Base layout for an inline message: an icon, a focusable text label, an OK button and a
    /// focusable Cancel label.
    /// </summary>
    public class LocalizableUserControlMessageBox : UserControl
    {
        private IContainer components;
        protected CustomLabel labelText;
        protected PictureBox pictureBoxIcon;
        protected Button buttonOK;
        protected CustomLabel labelCancel;
        //
        // Summary:
        //     Default constructor.
        public LocalizableUserControlMessageBox()
            : base()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The icon is a plain PictureBox with TabStop set to false. Keyboard focus therefore moves
        /// only among the text, OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocalizableUserControlMessageBox));
            this.labelText = new weldaVo.iwAgent.CustomLabel();
            this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelCancel = new weldaVo.iwAgent.CustomLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // labelText
            // 
            resources.ApplyResources(this.labelText, "labelText");
            this.labelText.Name = "labelText";
            this.labelText.TabStop = true;
            // 
            // pictureBoxIcon
            // 
            resources.ApplyResources(this.pictureBoxIcon, "pictureBoxIcon");
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.TabStop = false;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(59)))), ((int)(((byte)(105)))), ((int)(((byte)(242)))));
            this.buttonOK.FlatAppearance.BorderSize = 0;
            this.buttonOK.ForeColor = System.Drawing.Color.White;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = false;
            // 
            // labelCancel
            // 
            resources.ApplyResources(this.labelCancel, "labelCancel");
            this.labelCancel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(59)))), ((int)(((byte)(105)))), ((int)(((byte)(242)))));
            this.labelCancel.Name = "labelCancel";
            this.labelCancel.TabStop = true;
            // 
            // LocalizableUserControlMessageBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(253)))), ((int)(((byte)(247)))), ((int)(((byte)(221)))));
            this.Controls.Add(this.labelCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.pictureBoxIcon);
            this.Name = "LocalizableUserControlMessageBox";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
