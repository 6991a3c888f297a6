namespace DominoAddin
{
    partial class RoomPickerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoomPickerForm));
            this.buttonOK = new System.Windows.Forms.Button();
            this.datePicker = new System.Windows.Forms.DateTimePicker();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.label3 = new System.Windows.Forms.Label();
            this.radioButtonRoomSizeAny = new System.Windows.Forms.RadioButton();
            this.radioButtonRoomSizeByNumAttendees = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.findRoomsStartTimePicker = new System.Windows.Forms.ComboBox();
            this.findRoomsTimezonePicker = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.findRoomMeetingLenghtPicker = new System.Windows.Forms.ComboBox();
            this.labelRoomsAvailabilitySummaryInfo = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.findRoomsSitePicker = new System.Windows.Forms.ComboBox();
            this.labelMeetingLen = new System.Windows.Forms.Label();
            this.textBoxNumberOfAttendees = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelRoomSize = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // datePicker
            // 
            resources.ApplyResources(this.datePicker, "datePicker");
            this.datePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.datePicker.Name = "datePicker";
            this.datePicker.ValueChanged += new System.EventHandler(this.datePicker_ValueChanged);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.List;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // radioButtonRoomSizeAny
            // 
            resources.ApplyResources(this.radioButtonRoomSizeAny, "radioButtonRoomSizeAny");
            this.radioButtonRoomSizeAny.Checked = true;
            this.radioButtonRoomSizeAny.Name = "radioButtonRoomSizeAny";
            this.radioButtonRoomSizeAny.TabStop = true;
            this.radioButtonRoomSizeAny.UseVisualStyleBackColor = true;
            this.radioButtonRoomSizeAny.CheckedChanged += new System.EventHandler(this.radioButtonRoomSizeAny_CheckedChanged);
            // 
            // radioButtonRoomSizeByNumAttendees
            // 
            resources.ApplyResources(this.radioButtonRoomSizeByNumAttendees, "radioButtonRoomSizeByNumAttendees");
            this.radioButtonRoomSizeByNumAttendees.Name = "radioButtonRoomSizeByNumAttendees";
            this.radioButtonRoomSizeByNumAttendees.TabStop = true;
            this.radioButtonRoomSizeByNumAttendees.UseVisualStyleBackColor = true;
            this.radioButtonRoomSizeByNumAttendees.CheckedChanged += new System.EventHandler(this.radioButtonRoomSizeByNumAttendees_CheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // findRoomsStartTimePicker
            // 
            resources.ApplyResources(this.findRoomsStartTimePicker, "findRoomsStartTimePicker");
            this.findRoomsStartTimePicker.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.findRoomsStartTimePicker.FormattingEnabled = true;
            this.findRoomsStartTimePicker.Name = "findRoomsStartTimePicker";
            this.findRoomsStartTimePicker.SelectedIndexChanged += new System.EventHandler(this.findRoomsStartTimePicker_SelectedIndexChanged);
            // 
            // findRoomsTimezonePicker
            // 
            resources.ApplyResources(this.findRoomsTimezonePicker, "findRoomsTimezonePicker");
            this.findRoomsTimezonePicker.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.findRoomsTimezonePicker.FormattingEnabled = true;
            this.findRoomsTimezonePicker.Name = "findRoomsTimezonePicker";
            this.findRoomsTimezonePicker.SelectedIndexChanged += new System.EventHandler(this.findRoomsTimezonePicker_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // findRoomMeetingLenghtPicker
            // 
            resources.ApplyResources(this.findRoomMeetingLenghtPicker, "findRoomMeetingLenghtPicker");
            this.findRoomMeetingLenghtPicker.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.findRoomMeetingLenghtPicker.FormattingEnabled = true;
            this.findRoomMeetingLenghtPicker.Name = "findRoomMeetingLenghtPicker";
            this.findRoomMeetingLenghtPicker.SelectedIndexChanged += new System.EventHandler(this.findRoomMeetingLenghtPicker_SelectedIndexChanged);
            // 
            // labelRoomsAvailabilitySummaryInfo
            // 
            resources.ApplyResources(this.labelRoomsAvailabilitySummaryInfo, "labelRoomsAvailabilitySummaryInfo");
            this.labelRoomsAvailabilitySummaryInfo.Name = "labelRoomsAvailabilitySummaryInfo";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // findRoomsSitePicker
            // 
            resources.ApplyResources(this.findRoomsSitePicker, "findRoomsSitePicker");
            this.findRoomsSitePicker.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.findRoomsSitePicker.FormattingEnabled = true;
            this.findRoomsSitePicker.Name = "findRoomsSitePicker";
            this.findRoomsSitePicker.SelectedIndexChanged += new System.EventHandler(this.findRoomsSitePicker_SelectedIndexChanged);
            // 
            // labelMeetingLen
            // 
            resources.ApplyResources(this.labelMeetingLen, "labelMeetingLen");
            this.labelMeetingLen.Name = "labelMeetingLen";
            // 
            // textBoxNumberOfAttendees
            // 
            resources.ApplyResources(this.textBoxNumberOfAttendees, "textBoxNumberOfAttendees");
            this.textBoxNumberOfAttendees.Name = "textBoxNumberOfAttendees";
            this.textBoxNumberOfAttendees.TextChanged += new System.EventHandler(this.textBoxNumberOfAttendees_TextChanged);
            this.textBoxNumberOfAttendees.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxNumberOfAttendees_KeyPress);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.textBoxNumberOfAttendees, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.radioButtonRoomSizeAny, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.radioButtonRoomSizeByNumAttendees, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelRoomSize, 0, 0);
            this.tableLayoutPanel1.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labelRoomSize
            // 
            resources.ApplyResources(this.labelRoomSize, "labelRoomSize");
            this.labelRoomSize.Name = "labelRoomSize";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.datePicker, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelMeetingLen, 6, 0);
            this.tableLayoutPanel2.Controls.Add(this.findRoomsStartTimePicker, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.findRoomsTimezonePicker, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.label1, 4, 0);
            this.tableLayoutPanel2.Controls.Add(this.findRoomMeetingLenghtPicker, 5, 0);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.label2, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.findRoomsSitePicker, 1, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // RoomPickerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.tableLayoutPanel3);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.labelRoomsAvailabilitySummaryInfo);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RoomPickerForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RoomPickerForm_FormClosing);
            this.Load += new System.EventHandler(this.RoomPickerForm_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.DateTimePicker datePicker;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton radioButtonRoomSizeAny;
        private System.Windows.Forms.RadioButton radioButtonRoomSizeByNumAttendees;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox findRoomsStartTimePicker;
        private System.Windows.Forms.ComboBox findRoomsTimezonePicker;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox findRoomMeetingLenghtPicker;
        private System.Windows.Forms.Label labelRoomsAvailabilitySummaryInfo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox findRoomsSitePicker;
        private System.Windows.Forms.Label labelMeetingLen;
        private System.Windows.Forms.TextBox textBoxNumberOfAttendees;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label labelRoomSize;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
    }
}
