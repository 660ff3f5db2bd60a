/*
 * Holds four mandatory strings for an S3 source; PowerShell prompts for any that is missing and,
 * as none carries AllowEmptyString, rejects null or empty values.
 */
using System.Management.Automation;

namespace PelroTo.Volume.Start
{
    /// <summary>
    /// The parameters Start-SFVolumeRestore adds for -RestoreFrom S3.
    /// </summary>
    public class RestoreFromS3DynamicParameters
    {
        [Parameter(Mandatory = true, HelpMessage = "The access key ID of the S3 account.")]
        public string AccessKeyID { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "The secret access key of the S3 account.")]
        public string SecretAccessKey { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "The S3 host name.")]
        public string Hostname { get; set; }

        [Parameter(Mandatory = true, HelpMessage = "The S3 bucket that holds the backup.")]
        public string Bucket { get; set; }
    }
}
