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
            string toValidateServerAddress = this.CheckModifyServerAddress(this.LDAPServerAddress);
            string decryptedPassword = this.DecryptSecureString(this.Password);
            this.OperationResult = this.ValidateUserPassword(toValidateServerAddress, this.UserName, decryptedPassword);

            // Test runs read OperationResult instead of getting pipeline output.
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

        /// <summary>
        /// Copies the secure string into unmanaged memory and reads it back as a managed string;
        /// the finally block zeroes and frees the unmanaged copy whether or not the read succeeded.
        /// </summary>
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

        internal string CheckModifyServerAddress(string ldapServerAddress)
        {
            if (string.IsNullOrWhiteSpace(ldapServerAddress))
            {
                return ldapServerAddress;
            }

            string toValidateServerAddress = ldapServerAddress.Trim();

            if (toValidateServerAddress.StartsWith(ADPasswordValidator.LDAPS_Prefix, StringComparison.OrdinalIgnoreCase))
            {
                toValidateServerAddress = toValidateServerAddress.Remove(0, ADPasswordValidator.LDAPS_Prefix.Length);
                toValidateServerAddress = ADPasswordValidator.LDAP_Prefix + toValidateServerAddress;
                // Matches a trailing port such as ":389"; only when there is none is port 636
                // appended.
                var portNumberPattern = new Regex(":+(\\d+)$");
                if (!portNumberPattern.IsMatch(toValidateServerAddress))
                {
                    toValidateServerAddress += ":636";
                }

                // Nothing resets this field, so it stays set for later calls on the same instance.
                this.UseTLS = true;
            }

            if (!toValidateServerAddress.StartsWith(ADPasswordValidator.Valid_FullServerPrefix, StringComparison.Ordinal))
            {
                if (toValidateServerAddress.StartsWith(ADPasswordValidator.Valid_FullServerPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    toValidateServerAddress = toValidateServerAddress.Remove(0, ADPasswordValidator.LDAP_Prefix.Length);
                    toValidateServerAddress = ADPasswordValidator.LDAP_Prefix + toValidateServerAddress;
                }
                else
                {
                    toValidateServerAddress = ADPasswordValidator.Valid_FullServerPrefix + toValidateServerAddress;
                }
            }

            return toValidateServerAddress;
        }

        internal bool ValidateUserPassword(string serverAddress, string username, string password)
        {
            try
            {
                DirectoryEntry directoryEntry;

                // An explicit ":636" suffix also selects secure, encrypted binding even when
                // UseTLS is false.
                if (this.UseTLS || serverAddress.EndsWith(":636"))
                {
                    directoryEntry = new DirectoryEntry(serverAddress, username, password, AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                }
                else
                {
                    directoryEntry = new DirectoryEntry(serverAddress, username, password);
                }

                using (directoryEntry)
                {
                    // Reading NativeObject forces the bind with the given credentials, so a failed
                    // bind shows up as an exception rather than a return value.
                    object nativeObject = directoryEntry.NativeObject;
                }

                return true;
            }
            catch (DirectoryServicesCOMException comException)
            {
                // A directory error whose extended message contains " 773," is still reported as a
                // valid password; any other directory error means invalid.
                if (comException.ExtendedErrorMessage.Contains(" 773,"))
                {
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                // Errors that are not directory errors go on to the caller.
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

        private const string LDAPS_Prefix = "LDAPS";

        private const string LDAP_Prefix = "LDAP";

        private const string Valid_FullServerPrefix = "LDAP://";

        private bool _isTestInstanceRunning;
    }
}
