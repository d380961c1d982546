/*
 * A modal WinForms dialog that lists the post office logins kept in the shared connectivity
 * settings repository and lets the user add, edit and delete them. On load it rereads the
 * repository and fills the grid with the logins whose environment matches the KSA flag. Add, edit
 * and delete change the in-memory login settings and then rebuild the grid. Save writes the
 * repository only when the login list is not empty, and Cancel rereads it instead of saving. The
 * grid selection decides whether the edit and delete links are enabled, and a selected row is
 * mapped back to its login by name and environment text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using VelriTia.BusinessLayer.Entities;
using Galvelin.Connectivity.Core.Settings.Logins;
using Galvelin.Connect;
using Galvelin.Connectivity.Core.Settings.Storage;
using Galvelin.Common.Services;
using Galvelin.Common.Templates;
using Galvelin.Common.UI.WinForms.Helpers;
using Galvelin.Common.UI.WinForms.Enums;
using VelriTia.BusinessLayer.Properties;
using Galvelin.Connect.Messenger;

namespace VelriTia.BusinessLayer
{
	public class GMViewAllCredentials : Form
	{
		#region Namespace Variables

		private IContainer components;
		private Button cmdOK;
		private Button cmdCancel;
		/// <summary>
		/// Rows hold only display strings, not login objects, so the selected login is found again
		/// through the settings.
		/// </summary>
		private DataGridView gridPostOfficeCredentials;
		private LinkLabel linkAddCredential;
		private LinkLabel linkEdit;
		private LinkLabel linkDelete;
        private DataGridViewTextBoxColumn colLogin;
        private DataGridViewTextBoxColumn colHaadLicenses;
        /// <summary>
        /// Its header is renamed in KSA builds when the form loads.
        /// </summary>
        private DataGridViewTextBoxColumn colPostOfficeEnvironment;

		#endregion Namespace Variables

		#region Constructors

		/// <summary>
		/// Errors from building the controls are logged and shown, and the constructor still
		/// completes.
		/// </summary>
		public GMViewAllCredentials()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}

		#endregion Constructors 

		#region Methods

		private void cmdCancel_Click(object sender, EventArgs e)
		{
			try
			{
				// The repository is reread and not saved, so changes made in this dialog are not
				// written to it.
				GlobalSettings.ConnectivitySettingsRepository.ReadFromRepository();
				this.Close();
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}

		private void cmdOK_Click(object sender, EventArgs e)
		{
			try
			{
				if (GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Logins.IsNullOrEmpty())
				{
					MessageDialog.ShowErrorMessage(
                        "Please enter " + PostOfficeEnvironment.ServerName + " login before saving.",
						"Error");
					// Returning without setting DialogResult keeps the dialog open, because the
					// Save button has no DialogResult of its own.
					return;
				}

				GlobalSettings.ConnectivitySettingsRepository.SaveToRepository();
				// Setting DialogResult on a modal form closes it, so no Close call is needed.
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}


        private void GMViewAllCredentials_Load(object sender, EventArgs e)
        {
            try
            {
                if (GlobalSettings.IsKsaVersion)
                {
                    this.Text = "Login to ABM";
                    this.colPostOfficeEnvironment.HeaderText = "ABM Server";
                }

                // Reading before filling makes the grid show the stored state rather than
                // in-memory changes left from an earlier use.
                GlobalSettings.ConnectivitySettingsRepository.ReadFromRepository();
                PopulateGrid();
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
            }
        }


		private void PopulateGrid()
		{
			// The grid is rebuilt from scratch after every add, edit or delete.
			this.gridPostOfficeCredentials.Rows.Clear();

            IEnumerable<PostOfficeLogin> logins;

            // The two queries differ only in the negation. KSA builds list only KSA environments,
            // other builds list all the rest, and both sort by login name.
            if (GlobalSettings.IsKsaVersion)
                logins =
                    from login in GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Logins
                    where PostOfficeEnvironment.IsKsaEnvironment(login.PostOfficeType)
                    orderby login.Name
                    select login;
            else
                logins =
                    from login in GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Logins
                    where !PostOfficeEnvironment.IsKsaEnvironment(login.PostOfficeType)
                    orderby login.Name
                    select login;

			foreach (var login in logins)
			{
                // A row is skipped when its environment has no display text, because
                // GetSelectedLogin needs that text to look up the environment type again.
                if (string.IsNullOrWhiteSpace(login.PostOfficeType.ToPostOfficeEnvironmentTypeAsString()))
					continue;

                // The cells are filled before the row is added: Mono selects the first row as it is
                // added, and SelectionChanged reads its values.
                var row = new DataGridViewRow();
                // Cells follow the column order. Licenses "A" and "B" become "A, B".
                row.CreateCells(this.gridPostOfficeCredentials,
                    login.Name,
                    string.Join(", ", login.Licenses),
                    login.PostOfficeType.ToPostOfficeEnvironmentTypeAsString());
                this.gridPostOfficeCredentials.Rows.Add(row);
			}

            // Fill mode shares the width by FillWeight: 100, 200 and 150. Login gets 2/9 of the
            // width, licenses 4/9 and environment 3/9.
            this.gridPostOfficeCredentials.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		}

		private void gridPostOfficeCredentials_SelectionChanged(object sender, EventArgs e)
		{
			try
			{
				// The links are enabled only when the selected row resolves to a stored login, and
				// they are disabled when the grid is cleared.
				EnableLinks(this.GetSelectedLogin() != null);
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}

		private void EnableLinks(bool enable)
		{
			this.linkEdit.Enabled = this.linkDelete.Enabled = enable;
		}

		private PostOfficeLogin GetSelectedLogin()
		{
			// MultiSelect is off and full rows are selected, so at most one row is checked.
			if (this.gridPostOfficeCredentials.SelectedRows.Count <= 0)
				return null;

			var selectedRow = this.gridPostOfficeCredentials.SelectedRows[0];
			var login = selectedRow.Cells[this.colLogin.Index].Value.ToString();
			// The environment text is turned back into its type through AllEnvironmentTypes, and
			// the login is then found by type and name.
			var postOfficeType = PostOfficeEnvironment.AllEnvironmentTypes[selectedRow.Cells[this.colPostOfficeEnvironment.Index].Value.ToString()];

			return GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Find(postOfficeType, login);
		}


		private void linkEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				OpenLoginForEdit();
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}

		private void OpenLoginForEdit()
		{
			var login = GetSelectedLogin();
			if (login == null)
				return;

			using (var form = new GMViewLogin(login))
			{
				if (form.ShowDialog() != DialogResult.OK)
					return;

				// The duplicate check runs only when the key changed, because an unchanged name
				// and type would find the login being edited.
				if (login.Name != form.Login.Name ||
					login.PostOfficeType != form.Login.PostOfficeType)
				{
					if (GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Find(form.Login.PostOfficeType, form.Login.Name) != null)
					{
						MessageDialog.ShowErrorMessage(
                            "Login " + form.Login.Name + " already exists for the same " + PostOfficeEnvironment.ServerName + " environment. Duplicated logins are not allowed. No changes are made to this login.",
							"Error");

						return;
					}
				}

				// Removing and then adding replaces the stored entry with the login the edit form
				// returns.
				GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Remove(login);
				GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Add(form.Login);
				PopulateGrid();
			}
		}

		private void linkAddCredential_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Passing null opens the login form for a new entry.
				using (var form = new GMViewLogin(null))
				{
					if (form.ShowDialog() != DialogResult.OK)
						return;
					if (form.Login == null)
						return;

					// A login with the same environment type and name is rejected, so each pair
					// stays unique.
					if (GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Find(form.Login.PostOfficeType, form.Login.Name) != null)
					{
						MessageDialog.ShowErrorMessage(
                            "Login " + form.Login.Name + " already exists for the same " + PostOfficeEnvironment.ServerName + " environment. Duplicated logins are not allowed. No changes are made to this login.",
							"Error");
						return;
					}

					GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Add(form.Login);
					PopulateGrid();
				}
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}

		private void linkDelete_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				var login = GetSelectedLogin();
				if (login == null)
					return;

                var sb = new StringBuilder();
                sb.AppendFormat("Are you sure you want to delete login {0}?", login.Name);

				// Only Yes deletes. Any other result leaves the login in place.
				if (MessageDialog.Show(
					sb.ToString(),
					"Confirmation",
					Resources.MessengerIcon,
					MessageDialogButtonsEnum.YesNo,
					System.Drawing.SystemIcons.Warning) != DialogResult.Yes)
					return;

				// The removal stays in memory until Save writes the repository.
				GlobalSettings.ConnectivitySettingsRepository.ConnectivitySettings.LoginsSettings.Remove(login);
				PopulateGrid();
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}

		/// <summary>
		/// A double-click does the same as the Edit link.
		/// </summary>
		private void gridPostOfficeCredentials_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				OpenLoginForEdit();
			}
			catch (Exception ex)
			{
				LoggingService.Log.Error(ex.ToString());
				MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The Edit and Delete links start disabled until a selection enables them. The Cancel
		/// button returns DialogResult.Cancel and is also the form's CancelButton, so Escape runs
		/// the same handler.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GMViewAllCredentials));
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.gridPostOfficeCredentials = new System.Windows.Forms.DataGridView();
            this.linkAddCredential = new System.Windows.Forms.LinkLabel();
            this.linkEdit = new System.Windows.Forms.LinkLabel();
            this.linkDelete = new System.Windows.Forms.LinkLabel();
            this.colLogin = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colHaadLicenses = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colPostOfficeEnvironment = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridPostOfficeCredentials)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(794, 18);
            this.cmdOK.Margin = new System.Windows.Forms.Padding(4);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(115, 43);
            this.cmdOK.TabIndex = 1;
            this.cmdOK.Text = "&Save";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(794, 69);
            this.cmdCancel.Margin = new System.Windows.Forms.Padding(4);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(115, 43);
            this.cmdCancel.TabIndex = 2;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // gridPostOfficeCredentials
            // 
            this.gridPostOfficeCredentials.AllowUserToAddRows = false;
            this.gridPostOfficeCredentials.AllowUserToDeleteRows = false;
            this.gridPostOfficeCredentials.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridPostOfficeCredentials.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridPostOfficeCredentials.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridPostOfficeCredentials.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colLogin,
            this.colHaadLicenses,
            this.colPostOfficeEnvironment});
            this.gridPostOfficeCredentials.Location = new System.Drawing.Point(17, 18);
            this.gridPostOfficeCredentials.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.gridPostOfficeCredentials.MultiSelect = false;
            this.gridPostOfficeCredentials.Name = "gridPostOfficeCredentials";
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridPostOfficeCredentials.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.gridPostOfficeCredentials.RowHeadersWidth = 25;
            this.gridPostOfficeCredentials.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridPostOfficeCredentials.Size = new System.Drawing.Size(756, 293);
            this.gridPostOfficeCredentials.TabIndex = 0;
            this.gridPostOfficeCredentials.SelectionChanged += new System.EventHandler(this.gridPostOfficeCredentials_SelectionChanged);
            this.gridPostOfficeCredentials.DoubleClick += new System.EventHandler(this.gridPostOfficeCredentials_DoubleClick);
            // 
            // linkAddCredential
            // 
            this.linkAddCredential.AutoSize = true;
            this.linkAddCredential.Location = new System.Drawing.Point(562, 314);
            this.linkAddCredential.Name = "linkAddCredential";
            this.linkAddCredential.Size = new System.Drawing.Size(97, 18);
            this.linkAddCredential.TabIndex = 2;
            this.linkAddCredential.TabStop = true;
            this.linkAddCredential.Text = "Add new login";
            this.linkAddCredential.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkAddCredential_LinkClicked);
            // 
            // linkEdit
            // 
            this.linkEdit.AutoSize = true;
            this.linkEdit.Enabled = false;
            this.linkEdit.Location = new System.Drawing.Point(14, 314);
            this.linkEdit.Name = "linkEdit";
            this.linkEdit.Size = new System.Drawing.Size(66, 18);
            this.linkEdit.TabIndex = 1;
            this.linkEdit.TabStop = true;
            this.linkEdit.Text = "Edit login";
            this.linkEdit.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkEdit_LinkClicked);
            // 
            // linkDelete
            // 
            this.linkDelete.AutoSize = true;
            this.linkDelete.Enabled = false;
            this.linkDelete.Location = new System.Drawing.Point(689, 314);
            this.linkDelete.Name = "linkDelete";
            this.linkDelete.Size = new System.Drawing.Size(84, 18);
            this.linkDelete.TabIndex = 3;
            this.linkDelete.TabStop = true;
            this.linkDelete.Text = "Delete login";
            this.linkDelete.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDelete_LinkClicked);
            // 
            // colLogin
            // 
            this.colLogin.HeaderText = "Login";
            this.colLogin.Name = "colLogin";
            this.colLogin.ReadOnly = true;
            this.colLogin.Width = 191;
            // 
            // colHaadLicenses
            // 
            this.colHaadLicenses.FillWeight = 200F;
            this.colHaadLicenses.HeaderText = "Licenses";
            this.colHaadLicenses.Name = "colHaadLicenses";
            this.colHaadLicenses.ReadOnly = true;
            this.colHaadLicenses.Width = 192;
            // 
            // colPostOfficeEnvironment
            // 
            this.colPostOfficeEnvironment.FillWeight = 150F;
            this.colPostOfficeEnvironment.HeaderText = "Post Office";
            this.colPostOfficeEnvironment.Name = "colPostOfficeEnvironment";
            this.colPostOfficeEnvironment.ReadOnly = true;
            this.colPostOfficeEnvironment.Width = 130;
            // 
            // GMViewAllCredentials
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(922, 371);
            this.Controls.Add(this.linkDelete);
            this.Controls.Add(this.linkEdit);
            this.Controls.Add(this.linkAddCredential);
            this.Controls.Add(this.gridPostOfficeCredentials);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Font = new System.Drawing.Font("Calibri", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GMViewAllCredentials";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login to Post Office";
            this.Load += new System.EventHandler(this.GMViewAllCredentials_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridPostOfficeCredentials)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion Methods
	}
}
