/*
 * Decides the licensing state of the running program from a license record found by a product
 * identifier taken from StringTable, and turns that state into status text. Each public method
 * builds its own IntegrityBlob with that identifier. When Load fails, the methods call
 * RefreshLicense, which builds a blob with a key also drawn from StringTable and then runs Verify
 * and Close. Expiry is judged by comparing the blob's ExpiryDateUtc, plus 1 minute 17 seconds,
 * with the link time stamped in the executable's PE header. GetLicenseMessage calls
 * GetLicenseState and GetDaysRemaining, and each of them loads a blob again.
 */
using System;
using System.IO;
using System.Reflection;
using MailBee.Mime;
using MailBee.SmtpMail;
using PelleTec.Logic;
using Rebex.Net;

namespace App.Archive
{
    public static class LicenseValidator
    {
        public static LicenseState CachedStatus;

        /// <summary>
        /// Takes the license key from the string table rather than from a caller, then verifies and
        /// closes the blob; the other methods call this whenever their own Load fails.
        /// </summary>
        public static void RefreshLicense()
        {
            string product_id = StringTable.Get(20924);
            IntegrityBlob blob = new IntegrityBlob
            {
                Identifier = product_id,
                Kind = LicenseKind.Default,
                LicenseKey = StringTable.Get(21294)
            };
            blob.Verify();
            blob.Close();
        }

        /// <summary>
        /// Only a blob whose Capabilities is 0 is judged by date; any other value returns Unknown
        /// with both out dates set to DateTime.MinValue. Example: expiry 10:00:00 and build time
        /// 10:01:00 give 10:01:17 &gt; 10:01:00, so the result is Active and the blob is verified
        /// and closed.
        /// </summary>
        public static TrialCheckResult CheckTrialStatus(string license_key, out DateTime expiry_date_UTC, out DateTime dev_version_build_date_UTC)
        {
            string product_id = StringTable.Get(20924);
            IntegrityBlob blob = new IntegrityBlob
            {
                Identifier = product_id,
                Kind = LicenseKind.Default,
                LicenseKey = license_key
            };

            if (blob.Capabilities == 0)
            {
                Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                // TimeSpan(days, hours, minutes, seconds) gives a 77-second margin that is added
                // to the expiry before the comparison.
                TimeSpan expiry_date_UTC_offset_from_build = new TimeSpan(0, 0, 1, 17);
                dev_version_build_date_UTC = GetLinkerTimestamp(thisExe);
                expiry_date_UTC = blob.ExpiryDateUtc;
                if (blob.ExpiryDateUtc + expiry_date_UTC_offset_from_build > dev_version_build_date_UTC)
                {
                    blob.Verify();
                    blob.Close();
                    return TrialCheckResult.Active;
                }
                else
                {
                    return TrialCheckResult.Expired;
                }
            }
            else
            {
                dev_version_build_date_UTC = DateTime.MinValue;
                expiry_date_UTC = DateTime.MinValue;
                return TrialCheckResult.Unknown;
            }
        }

        public static string GetLicenseMessage()
        {
            string product_id = StringTable.Get(20924);
            IntegrityBlob blob = new IntegrityBlob
            {
                Identifier = product_id,
                Kind = LicenseKind.Default
            };
            if (!blob.Load())
            {
                RefreshLicense();
                return AppStrings.Error_getting_the_version_of_this_program_from_the_program_file;
            }

            // GetLicenseState loads a separate blob; the blob loaded here only supplies
            // StatusMessage, both for Unknown and for any state the switch does not list.
            switch (GetLicenseState())
            {
                case LicenseState.Valid:
                    return AppStrings.Version_is + GetDaysRemaining() + AppStrings._FREE_VERSION;
                case LicenseState.Expired:
                    return AppStrings._DEVELOPMENT_VERSION_that_has_expired;
                case LicenseState.Unknown:
                    return blob.StatusMessage;
            }
            return blob.StatusMessage;
        }

        public static int GetDaysRemaining()
        {
            string product_id = StringTable.Get(20924);
            IntegrityBlob blob = new IntegrityBlob
            {
                Identifier = product_id,
                Kind = LicenseKind.Default
            };
            // After RefreshLicense the blob is loaded a second time, and that Load result is not
            // checked, so DaysRemaining is read whatever the outcome.
            if (!blob.Load())
            {
                RefreshLicense();
                blob.Load();
            }
            return blob.DaysRemaining;
        }

        public static LicenseState GetLicenseState()
        {
            string product_id = StringTable.Get(20924);
            IntegrityBlob blob = new IntegrityBlob
            {
                Identifier = product_id,
                Kind = LicenseKind.Default
            };
            if (!blob.Load())
            {
                RefreshLicense();
                return LicenseState.Unknown;
            }

            if (blob.Capabilities == 0)
            {
                Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                TimeSpan expiry_date_UTC_offset_from_build = new TimeSpan(0, 0, 1, 17);
                DateTime build_date_UTC = GetLinkerTimestamp(thisExe);
                // A count strictly between 0 and 30, for example 12, returns Valid before the
                // build-date test, so such a blob is never reported Expired; 0, negative values
                // and 30 or more fall through to the date comparison.
                if (blob.DaysRemaining < 30 && blob.DaysRemaining > 0)
                {
                    blob.Close();
                    return LicenseState.Valid;
                }
                // Expired only when expiry plus 77 seconds is strictly earlier than the build
                // time; equal times stay Valid.
                if (blob.ExpiryDateUtc + expiry_date_UTC_offset_from_build < build_date_UTC)
                {
                    blob.Close();
                    return LicenseState.Expired;
                }
                blob.Close();
                return LicenseState.Valid;
            }
            blob.Close();
            return LicenseState.Unknown;
        }

        /// <summary>
        /// Reads the first 2048 bytes of the assembly file. The 32-bit value at 0x3C is the PE
        /// header offset, and 8 bytes past it, after the 4-byte signature, 2-byte machine and
        /// 2-byte section count, lies the link time in seconds since the Unix epoch; for example,
        /// 86400 gives one day after the epoch. A header offset above 2036 makes BitConverter
        /// throw. The result is converted to the local time zone.
        /// </summary>
        private static DateTime GetLinkerTimestamp(System.Reflection.Assembly thisExe)
        {
            TimeZoneInfo target = null;
            byte[] buffer = new byte[2048];
            using (var s = new FileStream(thisExe.Location, FileMode.Open, FileAccess.Read))
                s.Read(buffer, 0, 2048);
            var offset_to_pe_header = BitConverter.ToInt32(buffer, 0x3c);
            var linker_timestamp = BitConverter.ToInt32(buffer, offset_to_pe_header + 8);
            var build_time_UTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(linker_timestamp);
            var tz = target ?? TimeZoneInfo.Local;
            return TimeZoneInfo.ConvertTimeFromUtc(build_time_UTC, tz);
        }

        public enum TrialCheckResult
        {
            Active = 0,
            Expired = 1,
            Unknown = 2
        }

        /// <summary>
        /// Valid also covers blobs with 1 to 29 days remaining; Unknown covers a failed Load and a
        /// nonzero Capabilities.
        /// </summary>
        public enum LicenseState
        {
            Valid = 0,
            Expired = 1,
            Unknown = 2
        }
    }
}
