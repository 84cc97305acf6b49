/*
 * A dialog for editing customer and vessel settings held in the shared Config_class instance, plus
 * public methods that register scheduled tasks and a logon Run entry for the program's executable.
 * On load, render copies the config fields into the text boxes. OK runs update, which writes the
 * boxes back and validates, and the form saves and closes only when validation passes. The
 * scheduling methods work without showing the form: each calls InitTasks first to build a fresh
 * TaskSchedule and resolve the executable path, which addRunOnLogon then reuses through exeFile.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

namespace GUIPatchReporter
{
    public class Configuration : Form
    {
        /// <summary>
        /// Shared instance: render reads it and update writes into it before validating, so a
        /// rejected OK leaves the edited values in memory but unsaved.
        /// </summary>
        public Config_class config;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label label7;
        private Label label1;
        private TextBox txtCallSign;
        private TextBox txtcustContactEmail;
        private Label label2;
        private TextBox txtcustContactPerson;
        private Label label3;
        private TextBox txtcustName;
        private Label label4;
        private TextBox txtIMO;
        private Label label5;
        private TextBox txtvesselName;
        private Label label6;

        private Button btnSave;
        private Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;

        private System.ComponentModel.Container components = null;

        private _GUIlog log;
        private _hlpPaint hlpPaint;        

        /// <summary>
        /// Null until InitTasks runs; each scheduling call replaces it with a new TaskSchedule.
        /// </summary>
        private TaskSchedule task;

        /// <summary>
        /// Unquoted path resolved by InitTasks; the quoted form goes to task.exeFile.
        /// </summary>
        private string exeFile;
        
        public Configuration()
        {
            bool returnValue = false;

            // If InitializeComponent or either getInstance call throws, returnValue stays false
            // and the finally block disposes the base form before the exception propagates.
            try
            {
                InitializeComponent();

                this.log = _GUIlog.getInstance();

                this.config = Config_class.getInstance();

                this.task = null;

                returnValue = true;
            }
            finally
            {
                if (!returnValue)
                {
                    base.Dispose(true);
                }
            }
        }
        void disposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtCallSign = new System.Windows.Forms.TextBox();
            this.txtcustContactEmail = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtcustContactPerson = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtcustName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtIMO = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtvesselName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(38, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Call Sign:";
            this.txtCallSign.Location = new System.Drawing.Point(95, 19);
            this.txtCallSign.Name = "txtCallSign";
            this.txtCallSign.Size = new System.Drawing.Size(215, 20);
            this.txtCallSign.TabIndex = 1;
            this.txtcustContactEmail.Location = new System.Drawing.Point(95, 49);
            this.txtcustContactEmail.Name = "txtcustContactEmail";
            this.txtcustContactEmail.Size = new System.Drawing.Size(215, 20);
            this.txtcustContactEmail.TabIndex = 3;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Contact Email:";
            this.txtcustContactPerson.Location = new System.Drawing.Point(95, 75);
            this.txtcustContactPerson.Name = "txtcustContactPerson";
            this.txtcustContactPerson.Size = new System.Drawing.Size(215, 20);
            this.txtcustContactPerson.TabIndex = 5;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Contact Person:";
            this.txtcustName.Location = new System.Drawing.Point(95, 101);
            this.txtcustName.Name = "txtcustName";
            this.txtcustName.Size = new System.Drawing.Size(215, 20);
            this.txtcustName.TabIndex = 7;
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 104);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Customer name:";
            this.txtIMO.Location = new System.Drawing.Point(95, 127);
            this.txtIMO.MaxLength = 7;
            this.txtIMO.Name = "txtIMO";
            this.txtIMO.Size = new System.Drawing.Size(67, 20);
            this.txtIMO.TabIndex = 9;
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(59, 130);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(30, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "IMO:";
            this.txtvesselName.Location = new System.Drawing.Point(95, 153);
            this.txtvesselName.Name = "txtvesselName";
            this.txtvesselName.Size = new System.Drawing.Size(215, 20);
            this.txtvesselName.TabIndex = 11;
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 156);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(72, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "Vessel Name:";
            this.btnSave.Location = new System.Drawing.Point(284, 287);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 12;
            this.btnSave.Text = "OK";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            this.btnCancel.Location = new System.Drawing.Point(203, 287);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtCallSign);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtcustContactEmail);
            this.groupBox1.Controls.Add(this.txtvesselName);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.txtcustContactPerson);
            this.groupBox1.Controls.Add(this.txtIMO);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.txtcustName);
            this.groupBox1.Location = new System.Drawing.Point(12, 81);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(347, 195);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Requiered Customer Settings";
            this.flowLayoutPanel1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.flowLayoutPanel1.Controls.Add(this.label7);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(517, 68);
            this.flowLayoutPanel1.TabIndex = 16;
            this.flowLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.flowLayoutPanel1_Paint);
            this.label7.AutoSize = true;
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.ForeColor = System.Drawing.Color.White;
            this.label7.Location = new System.Drawing.Point(3, 10);
            this.label7.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(188, 42);
            this.label7.TabIndex = 0;
            this.label7.Text = "Properties";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(385, 329);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "Configuration";
            this.Text = "Fleet Agent Configuration";
            this.Load += new System.EventHandler(this.MyForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        void render()
        {
            txtCallSign.Text = config.callSign;
            txtcustContactEmail.Text = config.custContactEmail;
            txtcustContactPerson.Text = config.custContactPerson;
            txtcustName.Text = config.custName;
            txtIMO.Text = config.IMO;
            txtvesselName.Text = config.vesselName;
        }

        bool update()
        {
            // All six fields are copied before validation, so isMetadataValid judges the full set
            // as the user entered it.
            config.callSign = txtCallSign.Text;
            config.custContactEmail = txtcustContactEmail.Text;
            config.custContactPerson = txtcustContactPerson.Text;
            config.custName = txtcustName.Text;
            config.IMO = txtIMO.Text;
            config.vesselName = txtvesselName.Text;

            bool returnValue = config.isMetadataValid();

            if (!returnValue)
            {
                // Shows config.invalidMetadata as the reason, and the dialog stays open.
                _GUIlog.msgbox("Fleet Agent Configuration", config.invalidMetadata);
            }
            return returnValue;
        }
        void InitTasks()
        {
            this.task = new TaskSchedule();
            // Example: a TARGETDIR of C:\App becomes C:\App\ and then C:\App\GUI Patch
            // Reporter.exe; a value already ending in a backslash gets no second one.
            this.exeFile = this.config.TARGETDIR;

            if (!this.exeFile.EndsWith(@"\"))
            {
                this.exeFile += @"\";
            }
            this.exeFile = this.exeFile + @"GUI Patch Reporter.exe";

            // When that file is absent, the running executable is registered instead, and the path
            // is logged as an error.
            if (!System.IO.File.Exists(this.exeFile))
            {
                log.write("WARNING: Task file missing: " + this.exeFile + ", Changing to current exe file", LogType.Error);
                this.exeFile = System.Windows.Forms.Application.ExecutablePath;
                this.task.exeFile = "\"" + System.Windows.Forms.Application.ExecutablePath + "\"";
            }
            else
            {
                // Quotes keep a path with spaces as one command in the task action.
                string exeFileQuote = "\"";
                task.exeFile = exeFileQuote + exeFile + exeFileQuote ;
            }

        }

        public void scheduleTaskBoot()
        {
            log.EnableConsolePrint();
            try
            {
                InitTasks();

                // A boot trigger takes precedence in TaskSchedule, so no interval is needed here.
                this.task.arguments = "/bootup";
                this.task.taskName = "Fleet Agent LogBootTime";
                this.task.description = "Keepup Fleet Agent Log windows boot time";
                this.task.triggerBoot = true;
                this.task.install();                
            }
            catch (Exception ex)
            {
                Color c = Color.Red;
                this.log.write("Error creating task: " + ex.Message, c);
            }
        }

        public void scheduleTaskStart(int minutes)
        {

            log.EnableConsolePrint();
            // Clamps to 1..10080 minutes (one week): 0 becomes 1 and 20000 becomes 10080.
            if (minutes < 1)
        	{
        		minutes = 1;
        	}
            if (minutes > 1440*7)
        	{
        		minutes = 1440*7;
        	}

            try
            {
                InitTasks();

                // Must follow InitTasks, because addRunOnLogon reads the exeFile it sets.
                this.addRunOnLogon();

                this.task.arguments = "/schedule";
                this.task.taskName = "Fleet Agent";
                this.task.description = "Run Keepup Fleet Agent checking for dashboard updates.";
                this.task.triggerInterval = minutes;
                this.task.install();

                // The second task reuses the same TaskSchedule, so exeFile, user and maxRunTime
                // carry over; runAsInteractive switches registration to the Users group, and it
                // repeats every 61 minutes.
                if (this.task.taskSchedulerVersion2)
                {
                    this.task.arguments = "/updateonly";
                    this.task.description = "Run Keepup Fleet Agent update self.";
                    this.task.taskName = "Fleet Agent Update";
                    this.task.runAsInteractive = true;
                    this.task.triggerInterval = 61;                    
                    this.task.install();
                }
            }
            catch (Exception ex)
            {
                Color c = Color.Red;
                this.log.write("Error creating task: " + ex.Message, c);
            }
        }

        public void addRunOnLogon()
        {
            // Writes the quoted exeFile followed by /updateonly, so InitTasks must already have
            // run for the path to be set.
            _Registry reg = new _Registry("HKEY_LOCAL_MACHINE", @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            reg.Write("FleetAgentUpdate", "\"" + this.exeFile + "\"" + " /updateonly");

        }

        private void MyForm_Load(object sender, EventArgs e)
        {
            ReflectionHelper.enableDoubleBuffed(this);

            // The header panel's Paint handler uses this helper.
            hlpPaint = new _hlpPaint();

            render();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            bool r = update();

            // Save and close happen only on a valid update; otherwise the form stays open for
            // correction.
            if (r) config.save();

            if (r) Close();        
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void flowLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {
            hlpPaint.FormPaint((Control)sender, ref e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components is disposed first, and the finally block still disposes the base form
                // if that throws.
                try
                {
                    disposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

    }
}
