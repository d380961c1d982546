/*
 * Shows a modal dialog that collects Post Office credentials (environment, login, password,
 * licenses, an optional custom web services URI and optional DoH credentials) and returns them as
 * a PostOfficeLogin in the Login property. The constructor stores an existing login. Load fills
 * the environment list, shrinks the form and copies that login into the controls. Save trims,
 * validates and builds a new login, then closes with DialogResult.OK. Two layout states are shared
 * between handlers: the license row moves by a fixed offset when the custom URI row shows or
 * hides, and the form height changes by the DoH group's height when that group shows or hides.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Galvelin.Connect.Messenger;
using VelriTia.BusinessLayer.Entities;
using Galvelin.Common.Services;
using Galvelin.Common.UI.WinForms.Helpers;
using Galvelin.Connect;
using Galvelin.Connectivity.Core.Settings.Logins;
using IButtonControl = System.Windows.Forms.IButtonControl;

namespace VelriTia.BusinessLayer
{
    public class GMViewLogin : Form
    {
        /// <summary>
        /// Vertical distance between the licenses label and the custom URI label as the designer
        /// places them; with the designer values 192 and 156 it is 36. RefreshLayout shifts the
        /// license row by exactly this amount.
        /// </summary>
        private readonly int _healthAuthorityLicensesControlOffset;

        private IContainer components;
        private GroupBox groupCredentials;
        private Label label3;
        private TextBox txtPassword;
        private Label label2;
        private TextBox txtLogin;
        private Label lblHealthAuthorityLicenses;
        private TextBox txtHealthAuthorityLicenses;
        private Button cmdOK;
        private Button cmdCancel;
        private ComboBox cbPostOfficeEnvironments;
        private Label lblPostOffice;
        private Label lblCustomPostOfficeWebServiceUri;
        private TextBox txtCustomPostOfficeWebServiceUri;
        private GroupBox groupDohCredentials;
        private Label label8;
        private Label label6;
        private TextBox txtDohPassword;
        private Label label7;
        private TextBox txtDohLogin;

        /// <summary>
        /// Holds the login passed to the constructor until Save succeeds, then a new object built
        /// from the controls; Cancel leaves it unchanged, so callers should read it only after
        /// DialogResult.OK.
        /// </summary>
        public PostOfficeLogin Login { get; private set; }

        public GMViewLogin(PostOfficeLogin login)
        {
            try
            {
                InitializeComponent();
                // Measured right after InitializeComponent, before any layout change moves either
                // label; measured later, it could already include a shift.
                this._healthAuthorityLicensesControlOffset = Math.Abs(this.lblHealthAuthorityLicenses.Location.Y - this.lblCustomPostOfficeWebServiceUri.Location.Y);

                // With null, Login stays null and Load leaves every field empty.
                if (login != null)
                {
                    this.Login = login;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log.Error(ex.ToString());
                MessageDialog.ShowUnexpectedErrorMessage(ex.ToString(), "Unexpected Error Message");
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // cmdCancel.DialogResult is Cancel, so closing here returns Cancel to ShowDialog.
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
                // Trimming first makes whitespace-only entries fail the empty checks and keeps
                // padding out of stored values; the DoH fields are not trimmed here.
                TrimAll();
                if (!ValidateCredentials())
                {
                    return;
                }

                var postOfficeEnvironmentType = GetSelectedPostOfficeEnvironmentType();

                // Builds a fresh login rather than editing the one passed in, so the caller's
                // object is never mutated by this dialog.
                this.Login = new PostOfficeLogin(postOfficeEnvironmentType, this.txtLogin.Text, this.txtPassword.Text).SetLicenses(this.txtHealthAuthorityLicenses.Text);
                // The resource URL is set only for the custom test environment; for other
                // environments it is not set here.
                if (PostOfficeEnvironment.IsCustomTestEnvironment(postOfficeEnvironmentType))
                {
                    this.Login.ResourceUrl = this.txtCustomPostOfficeWebServiceUri.Text;
                }

                // DoH credentials are attached only while the group is shown; two empty fields
                // still produce a profile, holding empty values.
                if (this.groupDohCredentials.Visible)
                {
                    this.Login.PersonalProfile = new Galvelin.Connectivity.Core.Settings.Logins.PersonalProfileSettings
                    {
                        Login = this.txtDohLogin.Text,
                        Password = this.txtDohPassword.Text
                    };
                }

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception exception)
            {
                LoggingService.Log.Error(exception.ToString());
                MessageDialog.ShowUnexpectedErrorMessage(exception.ToString(), "Unexpected Error Message");
            }
        }

        private void TrimAll()
        {
            this.txtLogin.Text = this.txtLogin.Text.Trim();
            this.txtPassword.Text = this.txtPassword.Text.Trim();
            this.txtCustomPostOfficeWebServiceUri.Text = this.txtCustomPostOfficeWebServiceUri.Text.Trim();
            this.txtHealthAuthorityLicenses.Text = this.txtHealthAuthorityLicenses.Text.Trim();
        }

        /// <summary>
        /// Checks fields in form order and stops at the first failure, showing a message and,
        /// except for the URI reachability check, focusing the field to correct. Returns true only
        /// when every check passes.
        /// </summary>
        private bool ValidateCredentials()
        {
            if (string.IsNullOrEmpty(this.cbPostOfficeEnvironments.Text))
            {
                MessageDialog.ShowErrorMessage("Please enter " + PostOfficeEnvironment.ServerName + " to save your credentials.", "Error");
                this.cbPostOfficeEnvironments.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtLogin.Text))
            {
                MessageDialog.ShowErrorMessage("Please enter Login to save your credentials.", "Error");
                this.txtLogin.Focus();
                return false;
            }

            if (string.IsNullOrEmpty(this.txtPassword.Text))
            {
                MessageDialog.ShowErrorMessage("Please enter Password to save your credentials.", "Error");
                this.txtPassword.Focus();
                return false;
            }

            // For a custom test environment the URI must be non-empty and must pass
            // GMManager.TestUri; any message that call returns is appended to the error text.
            if (PostOfficeEnvironment.IsCustomTestEnvironment(this.GetSelectedPostOfficeEnvironmentType()))
            {
                if (string.IsNullOrEmpty(this.txtCustomPostOfficeWebServiceUri.Text))
                {
                    MessageDialog.ShowErrorMessage("Specify your own test " + PostOfficeEnvironment.ServerName + " web services URI.", "Error");
                    this.txtCustomPostOfficeWebServiceUri.Focus();
                    return false;
                }
                string message;
                if (!GMManager.TestUri(this.txtCustomPostOfficeWebServiceUri.Text, out message))
                {
                    MessageDialog.ShowErrorMessage("URI you provided for custom " + PostOfficeEnvironment.ServerName + " web services is invalid. No web service is found." + (!string.IsNullOrEmpty(message) ? " " + message : string.Empty), "Error");
                    return false;
                }
            }

            if (string.IsNullOrEmpty(this.txtHealthAuthorityLicenses.Text))
            {
                MessageDialog.ShowErrorMessage("Please enter Health Authority Licenses to save your credentials.", "Error");
                this.txtHealthAuthorityLicenses.Focus();
                return false;
            }

            // While the DoH group is shown, exactly one of the two DoH values being filled is
            // rejected; both empty or both filled passes.
            if (this.groupDohCredentials.Visible && (string.IsNullOrWhiteSpace(this.txtDohLogin.Text) && !string.IsNullOrWhiteSpace(this.txtDohPassword.Text) || !string.IsNullOrWhiteSpace(this.txtDohLogin.Text) && string.IsNullOrWhiteSpace(this.txtDohPassword.Text)))
            {
                MessageDialog.ShowErrorMessage("Login and password for DoH Personal Profile Access must have value or both have to be empty.", "Error");
                this.txtDohLogin.Focus();
                return false;
            }

            return true;
        }

        private void GMViewLogin_Load(object sender, EventArgs e)
        {
            try
            {
                // The designer ClientSize includes the hidden DoH group (202 high at y 330), so
                // the form is shrunk by that height; the license handler adds it back when it
                // shows the group.
                this.Height -= this.groupDohCredentials.Height;

                this.cbPostOfficeEnvironments.Items.Clear();
                // Environments are sorted by order index, then limited to KSA ones for the KSA
                // version or to non-KSA ones otherwise.
                var postOfficeEnvironmentTypes = PostOfficeEnvironment.AllEnvironmentTypes.Values.OrderBy(x => x.GetOrderIndex()).ToList();
                postOfficeEnvironmentTypes = GlobalSettings.IsKsaVersion ? postOfficeEnvironmentTypes.Where(PostOfficeEnvironment.IsKsaEnvironment).ToList() : postOfficeEnvironmentTypes.Where(x => !PostOfficeEnvironment.IsKsaEnvironment(x)).ToList();
                foreach (var postOfficeEnvironmentType in postOfficeEnvironmentTypes)
                {
                    cbPostOfficeEnvironments.Items.Add(postOfficeEnvironmentType.ToPostOfficeEnvironmentTypeAsString());
                }

                if (GlobalSettings.IsKsaVersion)
                {
                    this.Text = "Login to ABM";
                    this.groupCredentials.Text = @"Enter your credentials to login to ABM";
                    this.lblPostOffice.Text = @"ABM Server:";
                }

                // Runs before any selection exists, so it uses the default Prod or ProdKsa
                // environment to decide whether the URI row shows.
                RefreshLayout();

                if (this.Login == null)
                {
                    return;
                }

                // On a drop-down list, setting Text selects the matching item, which raises
                // SelectedIndexChanged and so relayouts and re-checks the DoH group. The
                // environment must be set before the licenses, because the license TextChanged
                // check reads the selected environment.
                this.cbPostOfficeEnvironments.Text = this.Login.PostOfficeType.ToPostOfficeEnvironmentTypeAsString();
                this.txtLogin.Text = this.Login.Name;
                this.txtPassword.Text = this.Login.Password;
                // Licenses are joined with ", ", which the license handler splits again on commas
                // and spaces; setting the text raises TextChanged, which may show the DoH group
                // before the visibility check below.
                this.txtHealthAuthorityLicenses.Text = string.Join(", ", this.Login.Licenses);
                if (PostOfficeEnvironment.IsCustomTestEnvironment(this.Login.PostOfficeType))
                {
                    this.txtCustomPostOfficeWebServiceUri.Text = this.Login.ResourceUrl;
                }

                //Refresh DoH Credentials
                if (this.groupDohCredentials.Visible)
                {
                    // Filled only when the license text just set made the group visible; otherwise
                    // the stored DoH values are not shown.
                    this.txtDohLogin.Text = this.Login.PersonalProfile?.Login;
                    this.txtDohPassword.Text = this.Login.PersonalProfile?.Password;
                }
            }
            catch (Exception exception)
            {
                LoggingService.Log.Error(exception.ToString());
                MessageDialog.ShowUnexpectedErrorMessage(exception.ToString(), "Unexpected Error Message");
            }
        }

        /// <summary>
        /// Shows the custom URI row only for the custom test environment and moves the license row
        /// to make room. The guards comparing label positions stop a shift from being applied
        /// twice. Example: initially the licenses label is at 192 and the URI label at 156. Hiding
        /// the URI row moves the label to 156, the box from 216 to 180 and its height from 72 to
        /// 108. Showing the row reverses this.
        /// </summary>
        private void RefreshLayout()
        {
            var postOfficeEnvironmentType = GetSelectedPostOfficeEnvironmentType();

            this.lblCustomPostOfficeWebServiceUri.Visible = this.txtCustomPostOfficeWebServiceUri.Visible = PostOfficeEnvironment.IsCustomTestEnvironment(postOfficeEnvironmentType);
            if (this.lblCustomPostOfficeWebServiceUri.Visible)
            {
                if (this.lblCustomPostOfficeWebServiceUri.Location.Y < this.lblHealthAuthorityLicenses.Location.Y)
                {
                    return;
                }

                this.lblHealthAuthorityLicenses.Location = new Point(this.lblHealthAuthorityLicenses.Location.X, this.lblHealthAuthorityLicenses.Location.Y + this._healthAuthorityLicensesControlOffset);
                this.txtHealthAuthorityLicenses.Location = new Point(this.txtHealthAuthorityLicenses.Location.X, this.txtHealthAuthorityLicenses.Location.Y + this._healthAuthorityLicensesControlOffset);
                // The box shrinks by the same offset so its bottom edge stays put while its top
                // moves down.
                this.txtHealthAuthorityLicenses.Size = new Size(this.txtHealthAuthorityLicenses.Width, this.txtHealthAuthorityLicenses.Height - this._healthAuthorityLicensesControlOffset);
            }
            else
            {
                if (this.lblHealthAuthorityLicenses.Location.Y <= this.lblCustomPostOfficeWebServiceUri.Location.Y)
                {
                    return;
                }

                this.lblHealthAuthorityLicenses.Location = new Point(this.lblHealthAuthorityLicenses.Location.X, this.lblHealthAuthorityLicenses.Location.Y - this._healthAuthorityLicensesControlOffset);
                this.txtHealthAuthorityLicenses.Location = new Point(this.txtHealthAuthorityLicenses.Location.X, this.txtHealthAuthorityLicenses.Location.Y - this._healthAuthorityLicensesControlOffset);
                this.txtHealthAuthorityLicenses.Size = new Size(this.txtHealthAuthorityLicenses.Width, this.txtHealthAuthorityLicenses.Height + this._healthAuthorityLicensesControlOffset);
            }
        }

        private PostOfficeEnvironmentTypeEnum GetSelectedPostOfficeEnvironmentType()
        {
            // An empty combo means nothing is selected yet, as in Load before a login is copied
            // in; the production environment for the current version is assumed.
            if (string.IsNullOrWhiteSpace(this.cbPostOfficeEnvironments.Text))
            {
                return GlobalSettings.IsKsaVersion ? PostOfficeEnvironmentTypeEnum.ProdKsa : PostOfficeEnvironmentTypeEnum.Prod;
            }

            // The combo text is used as a key into AllEnvironmentTypes, so for this lookup to
            // succeed the items added in Load must be keys of that map.
            return PostOfficeEnvironment.AllEnvironmentTypes[this.cbPostOfficeEnvironments.Text];
        }

        private void cbPostOfficeEnvironments_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                RefreshLayout();

                //Forcing OnTxtHealthAuthorityLicensesTextChangedHandler executing in order to check if DoH feature has to turned off because of new selected PostOfficeEnvironment
                OnTxtHealthAuthorityLicensesTextChangedHandler(sender, e);
            }
            catch (Exception exception)
            {
                LoggingService.Log.Error(exception.ToString());
                MessageDialog.ShowUnexpectedErrorMessage(exception.ToString(), "Unexpected Error Message");
            }
        }

        /// <summary>
        /// Splits the license text on commas, semicolons and spaces and checks each code against
        /// the TPA and payer repositories; the first match ends the scan. Each branch checks
        /// Visible before changing it, so Height changes only when visibility actually flips and
        /// stays in step with it. Example: "X1, X2" where X2 is a payer code shows the group and
        /// adds its 202 pixels to Height.
        /// </summary>
        private void OnTxtHealthAuthorityLicensesTextChangedHandler(object sender, EventArgs e)
        {
            //If Post Office Environment is HAAD (not KSA version) and at least one license has Tpa or Payer license code the DoH feature has to be turned on
            //If Post Office Environment is different or Tpa or Payer license has not been provided DoH feature has to be turned off
            if (!GlobalSettings.IsKsaVersion && PostOfficeEnvironment.IsHaadEnvironment(GetSelectedPostOfficeEnvironmentType()))
            {
                if (!string.IsNullOrWhiteSpace(this.txtHealthAuthorityLicenses.Text))
                {
                    var licenses = this.txtHealthAuthorityLicenses.Text.Trim().Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var thereIsAtLeastOneTpaOrPayerLicense = false;
                    foreach (var license in licenses)
                    {
                        if (Falcon.Shafafiya.TpaLicensesRepository.IsCodeValid(license) || Falcon.Shafafiya.PayerLicensesRepository.IsCodeValid(license))
                        {
                            thereIsAtLeastOneTpaOrPayerLicense = true;

                            if (this.groupDohCredentials.Visible)
                            {
                                break;
                            }

                            this.groupDohCredentials.Visible = true;
                            this.Height += this.groupDohCredentials.Height;
                            break;
                        }
                    }

                    // A non-empty list with no TPA or payer code hides a shown group.
                    if (!thereIsAtLeastOneTpaOrPayerLicense && this.groupDohCredentials.Visible)
                    {
                        this.groupDohCredentials.Visible = false;
                        this.Height -= this.groupDohCredentials.Height;
                    }
                }
                else
                {
                    if (!this.groupDohCredentials.Visible)
                    {
                        return;
                    }

                    this.groupDohCredentials.Visible = false;
                    this.Height -= this.groupDohCredentials.Height;
                }
            }
            else
            {
                // The KSA version, or any non-HAAD environment, hides the group.
                if (!this.groupDohCredentials.Visible)
                {
                    return;
                }

                this.groupDohCredentials.Visible = false;
                this.Height -= this.groupDohCredentials.Height;
            }
        }

        /// <summary>
        /// Releases the designer components when disposing, then lets Form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The credentials group holds the Post Office fields, with the custom URI row hidden at
        /// first. The DoH group sits below it, also hidden. Save and Cancel are the accept and
        /// cancel buttons. The combo is a drop-down list, so its text is one of its items or empty.
        /// The license box upper-cases input, and every change runs the DoH check.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(GMViewLogin));
            this.groupCredentials = new GroupBox();
            this.lblCustomPostOfficeWebServiceUri = new Label();
            this.txtCustomPostOfficeWebServiceUri = new TextBox();
            this.cbPostOfficeEnvironments = new ComboBox();
            this.lblPostOffice = new Label();
            this.lblHealthAuthorityLicenses = new Label();
            this.txtHealthAuthorityLicenses = new TextBox();
            this.label3 = new Label();
            this.txtPassword = new TextBox();
            this.label2 = new Label();
            this.txtLogin = new TextBox();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            this.groupDohCredentials = new GroupBox();
            this.label8 = new Label();
            this.label6 = new Label();
            this.txtDohPassword = new TextBox();
            this.label7 = new Label();
            this.txtDohLogin = new TextBox();
            this.groupCredentials.SuspendLayout();
            this.groupDohCredentials.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupCredentials
            // 
            this.groupCredentials.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupCredentials.Controls.Add(this.lblCustomPostOfficeWebServiceUri);
            this.groupCredentials.Controls.Add(this.txtCustomPostOfficeWebServiceUri);
            this.groupCredentials.Controls.Add(this.cbPostOfficeEnvironments);
            this.groupCredentials.Controls.Add(this.lblPostOffice);
            this.groupCredentials.Controls.Add(this.lblHealthAuthorityLicenses);
            this.groupCredentials.Controls.Add(this.txtHealthAuthorityLicenses);
            this.groupCredentials.Controls.Add(this.label3);
            this.groupCredentials.Controls.Add(this.txtPassword);
            this.groupCredentials.Controls.Add(this.label2);
            this.groupCredentials.Controls.Add(this.txtLogin);
            this.groupCredentials.ForeColor = SystemColors.ControlText;
            this.groupCredentials.Location = new Point(17, 18);
            this.groupCredentials.Margin = new Padding(5, 6, 5, 6);
            this.groupCredentials.Name = "groupCredentials";
            this.groupCredentials.Padding = new Padding(5, 6, 5, 6);
            this.groupCredentials.Size = new Size(644, 300);
            this.groupCredentials.TabIndex = 0;
            this.groupCredentials.TabStop = false;
            this.groupCredentials.Text = "Enter your credentials to login to Post Office";
            // 
            // lblCustomPostOfficeWebServiceUri
            // 
            this.lblCustomPostOfficeWebServiceUri.AutoSize = true;
            this.lblCustomPostOfficeWebServiceUri.Location = new Point(28, 156);
            this.lblCustomPostOfficeWebServiceUri.Margin = new Padding(4, 0, 4, 0);
            this.lblCustomPostOfficeWebServiceUri.Name = "lblCustomPostOfficeWebServiceUri";
            this.lblCustomPostOfficeWebServiceUri.Size = new Size(144, 18);
            this.lblCustomPostOfficeWebServiceUri.TabIndex = 41;
            this.lblCustomPostOfficeWebServiceUri.Text = "Test web services URI:";
            this.lblCustomPostOfficeWebServiceUri.Visible = false;
            // 
            // txtCustomPostOfficeWebServiceUri
            // 
            this.txtCustomPostOfficeWebServiceUri.Location = new Point(180, 153);
            this.txtCustomPostOfficeWebServiceUri.Margin = new Padding(4, 3, 4, 3);
            this.txtCustomPostOfficeWebServiceUri.Name = "txtCustomPostOfficeWebServiceUri";
            this.txtCustomPostOfficeWebServiceUri.Size = new Size(366, 26);
            this.txtCustomPostOfficeWebServiceUri.TabIndex = 40;
            this.txtCustomPostOfficeWebServiceUri.Visible = false;
            // 
            // cbPostOfficeEnvironments
            // 
            this.cbPostOfficeEnvironments.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbPostOfficeEnvironments.FormattingEnabled = true;
            this.cbPostOfficeEnvironments.Location = new Point(180, 115);
            this.cbPostOfficeEnvironments.Name = "cbPostOfficeEnvironments";
            this.cbPostOfficeEnvironments.Size = new Size(366, 26);
            this.cbPostOfficeEnvironments.TabIndex = 2;
            this.cbPostOfficeEnvironments.SelectedIndexChanged += new EventHandler(this.cbPostOfficeEnvironments_SelectedIndexChanged);
            // 
            // lblPostOffice
            // 
            this.lblPostOffice.AutoSize = true;
            this.lblPostOffice.Location = new Point(28, 118);
            this.lblPostOffice.Margin = new Padding(5, 0, 5, 0);
            this.lblPostOffice.Name = "lblPostOffice";
            this.lblPostOffice.Size = new Size(78, 18);
            this.lblPostOffice.TabIndex = 39;
            this.lblPostOffice.Text = "Post Office:";
            // 
            // lblHealthAuthorityLicenses
            // 
            this.lblHealthAuthorityLicenses.AutoSize = true;
            this.lblHealthAuthorityLicenses.Location = new Point(28, 192);
            this.lblHealthAuthorityLicenses.Margin = new Padding(5, 0, 5, 0);
            this.lblHealthAuthorityLicenses.Name = "lblHealthAuthorityLicenses";
            this.lblHealthAuthorityLicenses.Size = new Size(323, 18);
            this.lblHealthAuthorityLicenses.TabIndex = 38;
            this.lblHealthAuthorityLicenses.Text = "Your Health Authority Licenses (comma separated):";
            // 
            // txtHealthAuthorityLicenses
            // 
            this.txtHealthAuthorityLicenses.CharacterCasing = CharacterCasing.Upper;
            this.txtHealthAuthorityLicenses.Location = new Point(31, 216);
            this.txtHealthAuthorityLicenses.Margin = new Padding(5, 6, 5, 6);
            this.txtHealthAuthorityLicenses.Multiline = true;
            this.txtHealthAuthorityLicenses.Name = "txtHealthAuthorityLicenses";
            this.txtHealthAuthorityLicenses.ScrollBars = ScrollBars.Vertical;
            this.txtHealthAuthorityLicenses.Size = new Size(515, 72);
            this.txtHealthAuthorityLicenses.TabIndex = 3;
            this.txtHealthAuthorityLicenses.TextChanged += new EventHandler(this.OnTxtHealthAuthorityLicensesTextChangedHandler);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(28, 80);
            this.label3.Margin = new Padding(5, 0, 5, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(71, 18);
            this.label3.TabIndex = 36;
            this.label3.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(180, 77);
            this.txtPassword.Margin = new Padding(5, 6, 5, 6);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(366, 26);
            this.txtPassword.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(28, 42);
            this.label2.Margin = new Padding(5, 0, 5, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(45, 18);
            this.label2.TabIndex = 34;
            this.label2.Text = "Login:";
            // 
            // txtLogin
            // 
            this.txtLogin.Location = new Point(180, 39);
            this.txtLogin.Margin = new Padding(5, 6, 5, 6);
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.Size = new Size(366, 26);
            this.txtLogin.TabIndex = 0;
            // 
            // cmdOK
            // 
            this.cmdOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmdOK.Location = new Point(692, 27);
            this.cmdOK.Margin = new Padding(4);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(115, 43);
            this.cmdOK.TabIndex = 4;
            this.cmdOK.Text = "&Save";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new Point(692, 78);
            this.cmdCancel.Margin = new Padding(4);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(115, 43);
            this.cmdCancel.TabIndex = 5;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
            // 
            // groupDohCredentials
            // 
            this.groupDohCredentials.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupDohCredentials.Controls.Add(this.label8);
            this.groupDohCredentials.Controls.Add(this.label6);
            this.groupDohCredentials.Controls.Add(this.txtDohPassword);
            this.groupDohCredentials.Controls.Add(this.label7);
            this.groupDohCredentials.Controls.Add(this.txtDohLogin);
            this.groupDohCredentials.ForeColor = SystemColors.ControlText;
            this.groupDohCredentials.Location = new Point(17, 330);
            this.groupDohCredentials.Margin = new Padding(5, 6, 5, 6);
            this.groupDohCredentials.Name = "groupDohCredentials";
            this.groupDohCredentials.Padding = new Padding(5, 6, 5, 6);
            this.groupDohCredentials.Size = new Size(644, 202);
            this.groupDohCredentials.TabIndex = 6;
            this.groupDohCredentials.TabStop = false;
            this.groupDohCredentials.Text = "Enter your credentials for DoH Personal Profile Access";
            this.groupDohCredentials.Visible = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(28, 37);
            this.label8.Margin = new Padding(5, 0, 5, 0);
            this.label8.Name = "label8";
            this.label8.Size = new Size(494, 72);
            this.label8.TabIndex = 42;
            this.label8.Text = "You can enter credentials for DoH Personal Profile Access if you want to enable \r\nautomatic validation of your Person.Register transactions.\r\n\r\nOtherwise keep fields below empty.";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(28, 164);
            this.label6.Margin = new Padding(5, 0, 5, 0);
            this.label6.Name = "label6";
            this.label6.Size = new Size(71, 18);
            this.label6.TabIndex = 36;
            this.label6.Text = "Password:";
            // 
            // txtDohPassword
            // 
            this.txtDohPassword.Location = new Point(109, 161);
            this.txtDohPassword.Margin = new Padding(5, 6, 5, 6);
            this.txtDohPassword.Name = "txtDohPassword";
            this.txtDohPassword.PasswordChar = '*';
            this.txtDohPassword.Size = new Size(437, 26);
            this.txtDohPassword.TabIndex = 1;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(28, 126);
            this.label7.Margin = new Padding(5, 0, 5, 0);
            this.label7.Name = "label7";
            this.label7.Size = new Size(45, 18);
            this.label7.TabIndex = 34;
            this.label7.Text = "Login:";
            // 
            // txtDohLogin
            // 
            this.txtDohLogin.Location = new Point(109, 123);
            this.txtDohLogin.Margin = new Padding(5, 6, 5, 6);
            this.txtDohLogin.Name = "txtDohLogin";
            this.txtDohLogin.Size = new Size(437, 26);
            this.txtDohLogin.TabIndex = 0;
            // 
            // GMViewLogin
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new SizeF(8F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(839, 544);
            this.Controls.Add(this.groupDohCredentials);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.groupCredentials);
            this.Font = new Font("Calibri", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GMViewLogin";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Login to Post Office";
            this.Load += new EventHandler(this.GMViewLogin_Load);
            this.groupCredentials.ResumeLayout(false);
            this.groupCredentials.PerformLayout();
            this.groupDohCredentials.ResumeLayout(false);
            this.groupDohCredentials.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
