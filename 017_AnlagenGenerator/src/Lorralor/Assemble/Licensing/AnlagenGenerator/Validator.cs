/*
 * Checks the product licence with DeployLX's SecureLicenseManager against one manual licence file
 * beside the executing assembly. It keeps the resulting SecureLicense and a no-licence flag.
 * GetInstance creates one shared Validator, whose constructor runs the check. EnterNewKey repeats
 * the check, then shows the registration form and replaces the stored licence if the form returns
 * one. Both paths log the licence id and serial number and show a message box when the licence was
 * unlocked during that check; failures are caught and set NoLicense.
 */
using System;
using System.IO;
using System.Reflection;

namespace Lorralor.Assemble.Licensing.AnlagenGenerator
{
    public class Validator
    {
        public Validator()
        {
            try
            {
                DeployLX.Licensing.v5.LicenseValidationRequestInfo lvr = new DeployLX.Licensing.v5.LicenseValidationRequestInfo();
                DeployLX.Licensing.v5.LicenseFile licFile = new DeployLX.Licensing.v5.LicenseFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringDecoder.Decode(908753548)));
                lvr.LicenseFile = licFile;
                lvr.OnlyCheckManualLicenseFile = true;

                // Validate gets this instance and the Validator type. Its result backs
                // SharedLicense, so the log line and the unlock check below read from it.
                _license = DeployLX.Licensing.v5.SecureLicenseManager.Validate(this, typeof(Validator), lvr);
                Lorralor.Core.Logging.Log.Debug(StringDecoder.Decode(908753592) + SharedLicense.LicenseId + StringDecoder.Decode(908753620) + SharedLicense.SerialNumber);
                if (SharedLicense.WasUnlockedThisTime)
                    ShowUnlocked();
            }
            catch (DeployLX.Licensing.v5.NoLicenseException)
            {
                // A missing licence is recorded in NoLicense rather than rethrown.
                _noLicense = true;
            }
            catch (Exception x)
            {
                _noLicense = true;
                // Any other failure is also treated as no licence and is logged with the
                // exception.
                Lorralor.Core.Logging.Log.Error(StringDecoder.Decode(908753449), x);
            }
        }

        /// <summary>
        /// Lock object guarding creation of the shared instance in GetInstance.
        /// </summary>
        private static object _slock = new object();

        /// <summary>
        /// Tells the user that the licence is now unlocked.
        /// </summary>
        private static void ShowUnlocked()
        {
            // The message and caption both come from localized resources looked up by key.
            System.Windows.MessageBox.Show(Lorralor.Core.Globalization.Languages.GetResourceString(StringDecoder.Decode(908753628)), Lorralor.Core.Globalization.Languages.GetResourceString(StringDecoder.Decode(908753431)), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        public static string GetExecutingDirectory()
        {
            // This uses the entry assembly, not the executing one, so the result is the launching
            // program's folder; LocalPath turns the CodeBase file URI into a path.
            var location = new Uri(Assembly.GetEntryAssembly().GetName().CodeBase);
            return new FileInfo(location.LocalPath).Directory.FullName;
        }

        public bool EnterNewKey()
        {
            try
            {
                DeployLX.Licensing.v5.LicenseValidationRequestInfo lvr = new DeployLX.Licensing.v5.LicenseValidationRequestInfo();
                // The same file as the constructor's check, in the folder of the executing assembly.
                DeployLX.Licensing.v5.LicenseFile licFile = new DeployLX.Licensing.v5.LicenseFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringDecoder.Decode(908753548)));
                lvr.LicenseFile = licFile;
                lvr.OnlyCheckManualLicenseFile = true;

                // Validation runs before the form, so if the form returns null the licence from
                // Validate stays in place.
                _license = DeployLX.Licensing.v5.SecureLicenseManager.Validate(this, typeof(Validator), lvr);
                DeployLX.Licensing.v5.SecureLicense lic = SharedLicense.ShowRegistrationForm(this, typeof(Validator), lvr);
                if (lic != null)
                    _license = lic;
                Lorralor.Core.Logging.Log.Debug(StringDecoder.Decode(908753592) + SharedLicense.LicenseId + StringDecoder.Decode(908753620) + SharedLicense.SerialNumber);
                if (SharedLicense.WasUnlockedThisTime)
                    ShowUnlocked();

                // True means only that no exception was raised along the way.
                return true;
            }
            catch (DeployLX.Licensing.v5.NoLicenseException)
            {
                _noLicense = true;
            }
            catch (Exception x)
            {
                _noLicense = true;
                Lorralor.Core.Logging.Log.Error(StringDecoder.Decode(908753449), x);
            }
            
            return false;
        }
        public DeployLX.Licensing.v5.SecureLicense SharedLicense
        {
            get
            {
                return _license;
            }
        }

        public static Validator GetInstance()
        {
            // One shared instance, made on first use: the licence is checked once per process.
            lock (_slock)
            {
                // The null check and the creation both run inside the lock, so concurrent first
                // calls build only one Validator.
                if (_val == null)
                    _val = new Validator();
                return _val;
            }
        }

        public bool NoLicense
        {
            get
            {
                return _noLicense;
            }
        }

        private DeployLX.Licensing.v5.SecureLicense _license;
        private static Validator _val;
        private bool _noLicense;
    }
}
