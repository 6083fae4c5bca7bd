/*
 * A dialog that builds one password-file line from a username, a password typed twice and, in
 * Digest mode, a realm. Every edit to those boxes and every change of mode or encoding calls
 * _tUserData_Changed, which checks the input and rebuilds the line. The line is shown without a
 * line break in the read-only result box and kept with a trailing '\n' in PasswdLine. In Basic
 * mode the line is "user:encoded", using one of four encodings. In Digest mode it is
 * "user:realm:hex" from ComputeMd5Hex. Ctrl+Enter in an input box types the line into the editor
 * box given to the constructor and clears the fields for the next user.
 */
extern alias ape;
using System;
using System.Windows.Forms;
using System.Drawing;
using Talvotra.Ape.Common;
using PasswordHasher = ape::Hashing.PasswordHasher;

namespace Talvotra.Ape.Editor.Controls
{
	internal class PasswdForm : Form
	{
        /// <summary>
        /// Holds the latest generated line ending in '\n', or "" while the input is invalid or just
        /// after a Ctrl+Enter insert.
        /// </summary>
        public string PasswdLine;
        /// <summary>
        /// The editor box that Ctrl+Enter writes into; when it is null the shortcut does nothing.
        /// </summary>
        protected TextBoxBase _textBox;
		private System.ComponentModel.IContainer components = null;
        private Button _buttonInsert;
        private Button _buttonCancel;
        private GroupBox groupBox1;
        private RadioButton _rbDigest;
        private RadioButton _rbBasic;
        private GroupBox _gbEncryptType;
        private RadioButton _rbSHA1;
        private RadioButton _rbMD5;
        private Label _lUserName;
        private Label _lPassword;
        private TextBox _tUsername;
        private TextBox _tPassword;
        private TextBox _tRealm;
        private Label _lRealm;
        private RadioButton _rbCrypt;
        private RadioButton _rbPlain;
        private TextBox _tResult;
        private Label _lResult;
        private Label label1;
        private TextBox _tConfirm;
        private Label _lConfirm;

        public PasswdForm(TextBoxBase tb)
		{
			InitializeComponent();
            UITools.SetGoodFont(this);
            _textBox = tb;
        }

        private void _buttonInsert_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Insert is enabled only when the username is non-empty with no leading or trailing
        /// whitespace and Password equals Confirm. For example, " bob" turns red and disables
        /// Insert, and two empty password boxes count as matching.
        /// </summary>
        private void _tUserData_Changed(object sender, EventArgs e)
        {
            bool b1 = false;
            bool b2 = false;

            // An empty username only disables Insert and leaves the colours as they were.
            if (_tUsername.Text.Length == 0)
                b1 = false;
            else if (_tUsername.Text.Trim() != _tUsername.Text)
            {
                b1 = false;
                _lUserName.ForeColor = Color.Red;
                _tUsername.ForeColor = Color.Red;
            }
            else
            {
                b1 = true;
                _lUserName.ForeColor = SystemColors.WindowText;
                _tUsername.ForeColor = SystemColors.WindowText;
            }
            if (_tPassword.Text != _tConfirm.Text)
            {
                _lConfirm.ForeColor = Color.Red;
                _tConfirm.ForeColor = Color.Red;
                b2 = false;
            }
            else
            {
                _lConfirm.ForeColor = SystemColors.WindowText;
                _tConfirm.ForeColor = SystemColors.WindowText;
                b2 = true;
            }
            _buttonInsert.Enabled =  b1 && b2;
   
            if (_buttonInsert.Enabled)
            {
                 string passwdData;
                if (_rbBasic.Checked)
                {
                    // Basic mode: the checked encoding radio button chooses the hashing call, and
                    // plain text is used when none of MD5, Crypt or SHA1 is checked.
                    if (_rbMD5.Checked)
                        passwdData = PasswordHasher.Md5Crypt(_tPassword.Text, PasswordHasher.GenerateSalt());
                    else if (_rbCrypt.Checked)
                        passwdData = ape::Http.UnixCrypt.CryptWithRandomSalt(_tPassword.Text);
                    else if (_rbSHA1.Checked)
                        passwdData = PasswordHasher.Sha1Crypt(_tPassword.Text);
                    else
                        passwdData = _tPassword.Text;
                    
                    PasswdLine = string.Format("{0}:{1}", _tUsername.Text, passwdData);
                }
                else
                {
                    // Digest mode: the realm goes into both the hash input and the line, and may
                    // be empty.
                    passwdData = PasswordHasher.ComputeMd5Hex(_tUsername.Text, _tRealm.Text, _tPassword.Text);
                    PasswdLine = string.Format("{0}:{1}:{2}", _tUsername.Text, _tRealm.Text, passwdData);
                }

                // focus handling
                RadioButton rb = sender as RadioButton;
                // Senders are compared by Name, and focus moves back to the username only after a
                // change from these radio buttons.
                if (rb != null && (rb.Name == _rbMD5.Name || rb.Name == _rbSHA1.Name || rb.Name == _rbPlain.Name) )
                    _tUsername.Focus();

                _tResult.Text = PasswdLine;
                PasswdLine += '\n';
            }
            else
            {
                _tResult.Text = "";
                PasswdLine = "";
            }
        }

        /// <summary>
        /// Wired to _rbBasic.CheckedChanged, which fires on both check and uncheck. The form is
        /// resized in steps of 5 pixels, Height/5 times: with the group box 125 high that is 25
        /// steps, or 125 pixels. The encoding box is shown after growing and hidden before
        /// shrinking.
        /// </summary>
        private void _AuthType_Changed(object sender, EventArgs e)
        {
            if (_rbBasic.Checked)
            {
                _lRealm.Visible = false;
                _tRealm.Visible = false;
                for (int i = 0; i < (_gbEncryptType.Height / 5); i++)
                {
                    this.Size = new Size(Width , Height + 5);
                    Refresh();
                }
                _gbEncryptType.Visible = true;
            }
            else
            {
                _lRealm.Visible = true;
                _tRealm.Visible = true;
                _gbEncryptType.Visible = false;
                for (int i = 0; i < (_gbEncryptType.Height / 5); i++)
                {
                    this.Size = new Size(Width, Height - 5);
                    Refresh();
                }
            }
            // The line format depends on the mode, so it is rebuilt straight away.
            _tUserData_Changed(sender, e);
            _tUsername.Focus();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyData must be exactly Ctrl+Enter with no other modifier, and it acts only while
            // Insert is enabled, so PasswdLine is never empty here.
            if ((Keys.Control | Keys.Enter) == e.KeyData && _textBox != null && _buttonInsert.Enabled)
            {
                // Replaces whatever is selected in the editor, or inserts at the caret when
                // nothing is selected.
                _textBox.SelectedText = this.PasswdLine;
                _tUsername.Text = "";
                _tPassword.Text = "";
                _tConfirm.Text = "";
                _tRealm.Text = "";
                _tResult.Text = "";
                PasswdLine = "";
                _tUsername.Focus();
                // Marks the key as handled so the input box does not process it further.
                e.Handled = true;
            }
        }


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
				    components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this._buttonInsert = new System.Windows.Forms.Button();
            this._buttonCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._rbDigest = new System.Windows.Forms.RadioButton();
            this._rbBasic = new System.Windows.Forms.RadioButton();
            this._gbEncryptType = new System.Windows.Forms.GroupBox();
            this._rbCrypt = new System.Windows.Forms.RadioButton();
            this._rbPlain = new System.Windows.Forms.RadioButton();
            this._rbSHA1 = new System.Windows.Forms.RadioButton();
            this._rbMD5 = new System.Windows.Forms.RadioButton();
            this._lUserName = new System.Windows.Forms.Label();
            this._lPassword = new System.Windows.Forms.Label();
            this._tUsername = new System.Windows.Forms.TextBox();
            this._tPassword = new System.Windows.Forms.TextBox();
            this._tRealm = new System.Windows.Forms.TextBox();
            this._lRealm = new System.Windows.Forms.Label();
            this._tResult = new System.Windows.Forms.TextBox();
            this._lResult = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._tConfirm = new System.Windows.Forms.TextBox();
            this._lConfirm = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this._gbEncryptType.SuspendLayout();
            this.SuspendLayout();
            // 
            // _buttonInsert
            // 
            this._buttonInsert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._buttonInsert.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._buttonInsert.Enabled = false;
            this._buttonInsert.Location = new System.Drawing.Point(329, 373);
            this._buttonInsert.Name = "_buttonInsert";
            this._buttonInsert.Size = new System.Drawing.Size(75, 23);
            this._buttonInsert.TabIndex = 9;
            this._buttonInsert.Text = "&Insert";
            this._buttonInsert.UseVisualStyleBackColor = true;
            this._buttonInsert.Click += new System.EventHandler(this._buttonInsert_Click);
            // 
            // _buttonCancel
            // 
            this._buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonCancel.Location = new System.Drawing.Point(248, 373);
            this._buttonCancel.Name = "_buttonCancel";
            this._buttonCancel.Size = new System.Drawing.Size(75, 23);
            this._buttonCancel.TabIndex = 10;
            this._buttonCancel.Text = "&Cancel";
            this._buttonCancel.UseVisualStyleBackColor = true;
            this._buttonCancel.Click += new System.EventHandler(this._buttonCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this._rbDigest);
            this.groupBox1.Controls.Add(this._rbBasic);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(391, 72);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Authentication type";
            // 
            // _rbDigest
            // 
            this._rbDigest.AutoSize = true;
            this._rbDigest.Location = new System.Drawing.Point(11, 44);
            this._rbDigest.Name = "_rbDigest";
            this._rbDigest.Size = new System.Drawing.Size(60, 19);
            this._rbDigest.TabIndex = 5;
            this._rbDigest.Text = "&Digest";
            this._rbDigest.UseVisualStyleBackColor = true;
            // 
            // _rbBasic
            // 
            this._rbBasic.AutoSize = true;
            this._rbBasic.Checked = true;
            this._rbBasic.Location = new System.Drawing.Point(11, 19);
            this._rbBasic.Name = "_rbBasic";
            this._rbBasic.Size = new System.Drawing.Size(55, 19);
            this._rbBasic.TabIndex = 4;
            this._rbBasic.TabStop = true;
            this._rbBasic.Text = "&Basic";
            this._rbBasic.UseVisualStyleBackColor = true;
            this._rbBasic.CheckedChanged += new System.EventHandler(this._AuthType_Changed);
            // 
            // _gbEncryptType
            // 
            this._gbEncryptType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._gbEncryptType.Controls.Add(this._rbCrypt);
            this._gbEncryptType.Controls.Add(this._rbPlain);
            this._gbEncryptType.Controls.Add(this._rbSHA1);
            this._gbEncryptType.Controls.Add(this._rbMD5);
            this._gbEncryptType.Location = new System.Drawing.Point(12, 90);
            this._gbEncryptType.Name = "_gbEncryptType";
            this._gbEncryptType.Size = new System.Drawing.Size(391, 125);
            this._gbEncryptType.TabIndex = 4;
            this._gbEncryptType.TabStop = false;
            this._gbEncryptType.Text = "Encryption type";
            // 
            // _rbCrypt
            // 
            this._rbCrypt.AutoSize = true;
            this._rbCrypt.Location = new System.Drawing.Point(11, 44);
            this._rbCrypt.Name = "_rbCrypt";
            this._rbCrypt.Size = new System.Drawing.Size(52, 19);
            this._rbCrypt.TabIndex = 9;
            this._rbCrypt.Text = "&Crypt";
            this._rbCrypt.UseVisualStyleBackColor = true;
            // 
            // _rbPlain
            // 
            this._rbPlain.AutoSize = true;
            this._rbPlain.Location = new System.Drawing.Point(11, 94);
            this._rbPlain.Name = "_rbPlain";
            this._rbPlain.Size = new System.Drawing.Size(75, 19);
            this._rbPlain.TabIndex = 8;
            this._rbPlain.Text = "&Plain text";
            this._rbPlain.UseVisualStyleBackColor = true;
            this._rbPlain.CheckedChanged += new System.EventHandler(this._tUserData_Changed);
            // 
            // _rbSHA1
            // 
            this._rbSHA1.AutoSize = true;
            this._rbSHA1.Location = new System.Drawing.Point(11, 69);
            this._rbSHA1.Name = "_rbSHA1";
            this._rbSHA1.Size = new System.Drawing.Size(56, 19);
            this._rbSHA1.TabIndex = 7;
            this._rbSHA1.Text = "&SHA1";
            this._rbSHA1.UseVisualStyleBackColor = true;
            this._rbSHA1.CheckedChanged += new System.EventHandler(this._tUserData_Changed);
            // 
            // _rbMD5
            // 
            this._rbMD5.AutoSize = true;
            this._rbMD5.Checked = true;
            this._rbMD5.Location = new System.Drawing.Point(11, 19);
            this._rbMD5.Name = "_rbMD5";
            this._rbMD5.Size = new System.Drawing.Size(96, 19);
            this._rbMD5.TabIndex = 6;
            this._rbMD5.TabStop = true;
            this._rbMD5.Text = "Apache &MD5";
            this._rbMD5.UseVisualStyleBackColor = true;
            this._rbMD5.CheckedChanged += new System.EventHandler(this._tUserData_Changed);
            // 
            // _lUserName
            // 
            this._lUserName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._lUserName.AutoSize = true;
            this._lUserName.Location = new System.Drawing.Point(9, 230);
            this._lUserName.Name = "_lUserName";
            this._lUserName.Size = new System.Drawing.Size(65, 15);
            this._lUserName.TabIndex = 5;
            this._lUserName.Text = "Username";
            // 
            // _lPassword
            // 
            this._lPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._lPassword.AutoSize = true;
            this._lPassword.Location = new System.Drawing.Point(9, 257);
            this._lPassword.Name = "_lPassword";
            this._lPassword.Size = new System.Drawing.Size(61, 15);
            this._lPassword.TabIndex = 6;
            this._lPassword.Text = "Password";
            // 
            // _tUsername
            // 
            this._tUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._tUsername.Location = new System.Drawing.Point(80, 227);
            this._tUsername.Name = "_tUsername";
            this._tUsername.Size = new System.Drawing.Size(323, 20);
            this._tUsername.TabIndex = 0;
            this._tUsername.TextChanged += new System.EventHandler(this._tUserData_Changed);
            this._tUsername.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            // 
            // _tPassword
            // 
            this._tPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._tPassword.Location = new System.Drawing.Point(80, 254);
            this._tPassword.Name = "_tPassword";
            this._tPassword.PasswordChar = '*';
            this._tPassword.Size = new System.Drawing.Size(323, 20);
            this._tPassword.TabIndex = 1;
            this._tPassword.TextChanged += new System.EventHandler(this._tUserData_Changed);
            this._tPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            // 
            // _tRealm
            // 
            this._tRealm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._tRealm.Location = new System.Drawing.Point(80, 306);
            this._tRealm.Name = "_tRealm";
            this._tRealm.Size = new System.Drawing.Size(323, 20);
            this._tRealm.TabIndex = 3;
            this._tRealm.Visible = false;
            this._tRealm.TextChanged += new System.EventHandler(this._tUserData_Changed);
            this._tRealm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            // 
            // _lRealm
            // 
            this._lRealm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._lRealm.AutoSize = true;
            this._lRealm.Location = new System.Drawing.Point(9, 309);
            this._lRealm.Name = "_lRealm";
            this._lRealm.Size = new System.Drawing.Size(44, 15);
            this._lRealm.TabIndex = 9;
            this._lRealm.Text = "Realm";
            this._lRealm.Visible = false;
            // 
            // _tResult
            // 
            this._tResult.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._tResult.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this._tResult.Location = new System.Drawing.Point(80, 332);
            this._tResult.Name = "_tResult";
            this._tResult.ReadOnly = true;
            this._tResult.Size = new System.Drawing.Size(323, 20);
            this._tResult.TabIndex = 12;
            this._tResult.TabStop = false;
            // 
            // _lResult
            // 
            this._lResult.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._lResult.AutoSize = true;
            this._lResult.Location = new System.Drawing.Point(9, 335);
            this._lResult.Name = "_lResult";
            this._lResult.Size = new System.Drawing.Size(42, 15);
            this._lResult.TabIndex = 11;
            this._lResult.Text = "Result";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label1.Location = new System.Drawing.Point(9, 378);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(181, 15);
            this.label1.TabIndex = 13;
            this.label1.Text = "Ctrl+Enter to insert and continue";
            // 
            // _tConfirm
            // 
            this._tConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._tConfirm.Location = new System.Drawing.Point(80, 280);
            this._tConfirm.Name = "_tConfirm";
            this._tConfirm.PasswordChar = '*';
            this._tConfirm.Size = new System.Drawing.Size(323, 20);
            this._tConfirm.TabIndex = 2;
            this._tConfirm.TextChanged += new System.EventHandler(this._tUserData_Changed);
            this._tConfirm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            // 
            // _lConfirm
            // 
            this._lConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lConfirm.AutoSize = true;
            this._lConfirm.Location = new System.Drawing.Point(9, 283);
            this._lConfirm.Name = "_lConfirm";
            this._lConfirm.Size = new System.Drawing.Size(50, 15);
            this._lConfirm.TabIndex = 14;
            this._lConfirm.Text = "Confirm";
            // 
            // PasswdForm
            // 
            this.AcceptButton = this._buttonInsert;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._buttonCancel;
            this.ClientSize = new System.Drawing.Size(415, 403);
            this.Controls.Add(this._lConfirm);
            this.Controls.Add(this._tConfirm);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._tResult);
            this.Controls.Add(this._lResult);
            this.Controls.Add(this._tRealm);
            this.Controls.Add(this._lRealm);
            this.Controls.Add(this._tPassword);
            this.Controls.Add(this._tUsername);
            this.Controls.Add(this._lPassword);
            this.Controls.Add(this._lUserName);
            this.Controls.Add(this._gbEncryptType);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._buttonCancel);
            this.Controls.Add(this._buttonInsert);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswdForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create User Password";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this._gbEncryptType.ResumeLayout(false);
            this._gbEncryptType.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
