namespace ADHelperCmdlet
{
    using System;
    using System.DirectoryServices;
    using System.Management.Automation;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text.RegularExpressions;

    [Cmdlet(VerbsDiagnostic.Test, "ADUserPassword")]
    public class ADPasswordValidator: PSCmdlet
    {
        protected override void ProcessRecord()
        {
            string toValiateServerAddress = this.CheckModifyServerAddress(this.LDAPServerAddress);
            string decryedPassword = this.DecryptSecureString(this.Password);
            this.OperationResult = this.ValidateUserPassword(toValiateServerAddress, this.UserName, decryedPassword);

            if (!this._isTestInstanceRunning)
            {
                this.WriteObject(this.OperationResult);
            }
        }

        internal void RunProcessRecord()
        {
            this._isTestInstanceRunning = true;
            this.ProcessRecord();
        }

        private string DecryptSecureString(SecureString secureString)
        {
            IntPtr binaryStr = IntPtr.Zero;

            try
            {
                binaryStr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(binaryStr);
            }
            catch (Exception exception)
            {
                throw new Exception("Cannot decrypt securestring at password validator", exception);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(binaryStr);
            }
        }

        internal string CheckModifyServerAddress(string lDAPServerAddress)
        {
            if (string.IsNullOrWhiteSpace(lDAPServerAddress))
            {
                return lDAPServerAddress;
            }

            string toValiadeServerAddress = lDAPServerAddress.Trim();

            if (toValiadeServerAddress.StartsWith(ADPasswordValidator.LDPAS_Prefix, StringComparison.OrdinalIgnoreCase))
            {
                toValiadeServerAddress = toValiadeServerAddress.Remove(0, ADPasswordValidator.LDPAS_Prefix.Length);
                toValiadeServerAddress = ADPasswordValidator.LDAP_Prefix + toValiadeServerAddress;
                var portNumberPattern = new Regex(":+(\\d+)$");
                if (!portNumberPattern.IsMatch(toValiadeServerAddress))
                {
                    toValiadeServerAddress += ":636";
                }

                this.UseTLS = true;
            }

            if (!toValiadeServerAddress.StartsWith(ADPasswordValidator.Valid_FullServerPrefix, StringComparison.Ordinal))
            {
                if (toValiadeServerAddress.StartsWith(ADPasswordValidator.Valid_FullServerPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    toValiadeServerAddress = toValiadeServerAddress.Remove(0, ADPasswordValidator.LDAP_Prefix.Length);
                    toValiadeServerAddress = ADPasswordValidator.LDAP_Prefix + toValiadeServerAddress;
                }
                else
                {
                    toValiadeServerAddress = ADPasswordValidator.Valid_FullServerPrefix + toValiadeServerAddress;
                }
            }

            return toValiadeServerAddress;
        }

        internal bool ValidateUserPassword(string serverAddress, string username, string passwrod)
        {
            try
            {
                DirectoryEntry directoryEntity;

                if (this.UseTLS || serverAddress.EndsWith(":636"))
                {
                    directoryEntity = new DirectoryEntry(serverAddress, username, passwrod, AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                }
                else
                {
                    directoryEntity = new DirectoryEntry(serverAddress, username, passwrod);
                }

                using (directoryEntity)
                {
                    object nativeObject = directoryEntity.NativeObject;
                }

                return true;
            }
            catch (DirectoryServicesCOMException comException)
            {
                if (comException.ExtendedErrorMessage.Contains(" 773,"))
                {
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        [Parameter(HelpMessage = "Username to validate", Mandatory = true)]
        public string UserName { get; set; }

        [Parameter(HelpMessage = "Password to validate", Mandatory = true)]
        public SecureString Password { get; set; }

        [Parameter(HelpMessage = "LDAP://<my LDAP server>", Mandatory = true)]
        public string LDAPServerAddress { get; set; }

        internal bool OperationResult { get; private set; }

        private bool UseTLS;

        private const string LDPAS_Prefix = "LDAPS";

        private const string LDAP_Prefix = "LDAP";

        private const string Valid_FullServerPrefix = "LDAP://";

        private bool _isTestInstanceRunning;
    }
}
