/*
 * Modal dialog that edits an encoded data source configuration string through a PropertyGrid. On
 * load, the string in _configString is decoded into a WebConfigItem shown in the grid. OK
 * re-encodes the item into _configString, and Cancel leaves it unchanged. The test button tries a
 * connection built from the grid's current values without saving them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace altaTec.Data.UI
{
	public class WebConfigEditorForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button okButton;
        /// <summary>
        /// Item bound to the grid; created on Load, so it is null until the form has loaded.
        /// </summary>
        private WebConfigItem configItem = null;
        private string _configString = "";
        /// <summary>
        /// Gets or sets the web configuration string.
        /// </summary>
        /// <value>The web configuration string.</value>
        public string WebConfigString
        {
            get { return _configString; }
            set { _configString = value; }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            // Shares its backing field with WebConfigString, so both properties read and write the
            // same text.
            get { return _configString; }
            set { _configString = value; }
        }

        private System.Windows.Forms.Button tryConnButton;

        private System.ComponentModel.Container components = null;

        public WebConfigEditorForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


        private void WebConfigEditorForm_Load(object sender, System.EventArgs e)
        {
            // Load runs after InitializeComponent, so FixedDialog here replaces the FixedSingle
            // border set in the designer code.
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            try
            {
                // Any decode failure, including an empty string, leaves the grid showing a new
                // default item.
                configItem = WebConfigManager.Decode(_configString);
            }
            catch (Exception err)
            {
                configItem = new WebConfigItem();
            }
            // A string Tag is copied into the item, where Encode checks it when building the
            // stored text.
            if (this.Tag is string)
            {
                configItem.Tag = Convert.ToString(this.Tag);
            }
            propertyGrid1.PropertySort = PropertySort.Categorized;
            propertyGrid1.ToolbarVisible = false;

            propertyGrid1.SelectedObject = configItem;

        }



        private void closeButton_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Callers read back the encoded text, not the item.
            _configString = WebConfigManager.Encode(configItem);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void tryConnButton_Click(object sender, System.EventArgs e)
        {
            // The manager gets a freshly encoded string, so unsaved grid edits are what gets
            // tested.
            eDbManager db = new eDbManager(WebConfigManager.Encode(configItem));
            try
            {
                if ((
                    configItem.Provider == eDbcnProviders.altaTecDbServiceForOracle
                    || configItem.Provider == eDbcnProviders.altaTecDbServiceForSql
                    || configItem.Provider==eDbcnProviders.altaTecDbService2ForSql
                    ))
                {
                    int iOut = -1;
                    // For the three web service providers, the Database field must parse as an
                    // integer; otherwise the message is shown by the catch below and no connection
                    // is tried.
                    if (!int.TryParse(configItem.Database, out iOut))
                    {
                        throw new Exception("当使用WEB SERVICE连接数据库时，数据库名应填写数字！");
                    }
                }
                eDbOperator dbo = db.CreateDbOperator();
                string re = dbo.TryConnect();
                // Any result other than ReturnValue.OK is shown as a warning, with the returned
                // text as the message.
                if (re == ReturnValue.OK)
                {
                    MessageBox.Show("连接成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(re, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.closeButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.tryConnButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Location = new System.Drawing.Point(1, 2);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(352, 311);
            this.propertyGrid1.TabIndex = 0;
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(252, 319);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(67, 24);
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "取消";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(48, 319);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(67, 24);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "确定";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // tryConnButton
            // 
            this.tryConnButton.Location = new System.Drawing.Point(154, 319);
            this.tryConnButton.Name = "tryConnButton";
            this.tryConnButton.Size = new System.Drawing.Size(67, 24);
            this.tryConnButton.TabIndex = 3;
            this.tryConnButton.Text = "测试连接";
            this.tryConnButton.UseVisualStyleBackColor = true;
            this.tryConnButton.Click += new System.EventHandler(this.tryConnButton_Click);
            // 
            // WebConfigEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(354, 355);
            this.Controls.Add(this.tryConnButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.propertyGrid1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebConfigEditorForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "数据源设置";
            this.Load += new System.EventHandler(this.WebConfigEditorForm_Load);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
