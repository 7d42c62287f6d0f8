// Stand-in for DeployLX Licensing v5 (commercial, not served): the members that the licence Validator
// (017) and its callers use. It holds no key format and unlocks nothing: every validation gives a
// locked licence and the registration form registers nothing, so the licence check stays in force.
using System;
using System.IO;

namespace DeployLX.Licensing.v5
{
    public class LicenseFile
    {
        public LicenseFile(string location)
        {
            Location = location;
        }

        public string Location { get; }
    }

    public class LicenseValidationRequestInfo
    {
        public LicenseFile LicenseFile { get; set; }

        public bool OnlyCheckManualLicenseFile { get; set; }
    }

    public class NoLicenseException : Exception
    {
        public NoLicenseException(string message) : base(message)
        {
        }
    }

    public class SecureLicense
    {
        internal SecureLicense(string licenseId)
        {
            LicenseId = licenseId;
        }

        public string LicenseId { get; }

        // A locked licence carries no serial number and no registered user.
        public string SerialNumber { get; }

        public string Username { get; }

        public bool IsUnlocked { get { return false; } }

        public bool IsActivated { get { return false; } }

        public bool WasUnlockedThisTime { get { return false; } }

        /// <summary>
        /// No form is shown and no key is taken: null means nothing was registered.
        /// </summary>
        public SecureLicense ShowRegistrationForm(object instance, Type licensedType, LicenseValidationRequestInfo info)
        {
            return null;
        }
    }

    public static class SecureLicenseManager
    {
        /// <summary>
        /// Gives the locked licence of the requested file (named after it); without a file in the
        /// request there is no licence at all.
        /// </summary>
        public static SecureLicense Validate(object instance, Type licensedType, LicenseValidationRequestInfo info)
        {
            if (info == null || info.LicenseFile == null)
                throw new NoLicenseException("No licence file was given for " + licensedType);
            return new SecureLicense(Path.GetFileName(info.LicenseFile.Location));
        }
    }
}
