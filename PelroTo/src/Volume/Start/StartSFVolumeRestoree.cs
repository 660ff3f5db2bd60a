/*
 * Starts a bulk volume write that restores a volume from backup data, sending StartBulkVolumeWrite
 * with VolumeID and Format. For S3 or Swift, the request also gets a script name and a
 * ScriptParameters table with a range and a read section. The S3 credentials, host and bucket come
 * from dynamic parameters that are offered only when RestoreFrom is S3. BeforeRequest then looks
 * up the volume's name on the connection and adds a prefix to the read section, so it relies on
 * ProcessRecord having set that section first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Objects;
using PelroTo.Core.Helpers;
using PelroTo.Exceptions;

namespace PelroTo.Volume.Start
{
    [Cmdlet(Verb.Start, "SFVolumeRestore", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class StartSFVolumeRestoree : SFCmdlet, IDynamicParameters
    {
        /// <summary>
        /// Created with the cmdlet and returned from GetDynamicParameters, so PowerShell binds the
        /// S3 settings into this same instance that _setS3Params reads.
        /// </summary>
        private RestoreFromS3DynamicParameters _contextRestoreFromS3 = new RestoreFromS3DynamicParameters();

        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The ID of the volume to be read.")]
        public long VolumeID {get;set;}

        [Parameter(Mandatory = true, Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The format of the volume data. Can be: uncompressed or native.")]
        [ValidateSet("uncompressed", "native", IgnoreCase = false)]
        public string Format {get;set;}

        [Parameter(Mandatory = true, Position = 2, HelpMessage = "The source of object data that was created from a previous backup. Can be: PelroTo, Swift, or S3.")]
        [ValidateSet("PelroTo", "Swift", "S3", IgnoreCase = false)]
        public string RestoreFrom {get;set;}

        protected override void BeginProcessing() 
        {
            base.BeginProcessing(); 
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            StartBulkVolumeWriteRequest request = new StartBulkVolumeWriteRequest{
                VolumeID = VolumeID,
                Format = Format
            };

            // PelroTo falls to the default case, so no script or script parameters are set and
            // the request carries only VolumeID and Format.
            switch (RestoreFrom)
            {
                case "S3":
                    _setS3Params(request);
                    break;
                case "Swift":
                    _setSwiftParams(request);
                    break;
                default:
                    break;
            }

            // Have to call this off of the base class because the cmdlet name does not match the method name
            var sfResults = base.SendRequest<StartBulkVolumeWriteResult>("StartBulkVolumeWrite", request, true);

            // Each response's Result is taken, and the true flag writes them one by one.
            WriteObject(sfResults.Select(obj => obj.Result), true);
        }

        /// <summary>
        /// Builds the same range table and script name as the S3 path; the read table carries only
        /// the swift endpoint and the format, and BeforeRequest adds the prefix later.
        /// </summary>
        private void _setSwiftParams(StartBulkVolumeWriteRequest request)
        {
            // build script parameters
            Hashtable scriptParameters = new Hashtable();
            Hashtable range = new Hashtable();
			range.Add("lba", 0);
			range.Add("blocks", 244224);
			scriptParameters.Add("range", range);
            Hashtable read = new Hashtable();
			read.Add("endpoint", "swift");
            read.Add("format", Format);
            scriptParameters.Add("read", read);
            request.Script = "bv_internal.py";
            request.ScriptParameters = scriptParameters;
        }

        /// <summary>
        /// Copies the four dynamic S3 values into the read table beside the endpoint and format;
        /// the prefix is added later by BeforeRequest.
        /// </summary>
        private void _setS3Params(StartBulkVolumeWriteRequest request)
        {
            // build script parameters
            Hashtable scriptParameters = new Hashtable();
            Hashtable range = new Hashtable();
			range.Add("lba", 0);
			range.Add("blocks", 244224);
			scriptParameters.Add("range", range);
            Hashtable read = new Hashtable();
            read.Add("awsAccessKeyID", _contextRestoreFromS3.AccessKeyID);
            read.Add("awsSecretAccessKey", _contextRestoreFromS3.SecretAccessKey);
            read.Add("endpoint", "s3");
            read.Add("format", Format);
            read.Add("hostname", _contextRestoreFromS3.Hostname);
            read.Add("bucket", _contextRestoreFromS3.Bucket);
            scriptParameters.Add("read", read);
            request.Script = "bv_internal.py";
            request.ScriptParameters = scriptParameters;
        }

        /// <summary>
        /// For a StartBulkVolumeWriteRequest restoring from S3 or Swift, reads the volume's name
        /// through ListActiveVolumes on the given connection. It then stores a prefix of connection
        /// name, slash, volume name, dash and volume ID in the read table; connection "c1" and
        /// volume "db" with ID 5, for example, give "c1/db-5". Requests of other types, and the
        /// PelroTo source, pass through unchanged.
        /// </summary>
        public override void BeforeRequest(ref RpcBase request, ref string method, SFConnection connection)
        {
			if (request is StartBulkVolumeWriteRequest)
			{
				StartBulkVolumeWriteRequest typedRequest = (StartBulkVolumeWriteRequest)request;
                if (RestoreFrom == "S3" || RestoreFrom == "Swift")
                {
                    // we need to go get the volume name for the S3 backup
                    var listActiveVolumesRequest = new ListActiveVolumesRequest();
                    listActiveVolumesRequest.StartVolumeID = VolumeID;
                    // The listing starts at VolumeID with a limit of one, and the check below
                    // rejects any returned volume whose ID differs from VolumeID.
                    listActiveVolumesRequest.Limit = 1;
                    var sfResults = SingleConnectionRequest<ListActiveVolumesResult>("ListActiveVolumes", connection, listActiveVolumesRequest);
                    if (sfResults.Result == null 
                        || sfResults.Result.Volumes.Count() != 1
                        || sfResults.Result.Volumes.First().VolumeID != VolumeID)
                    {
                        // Also thrown for an empty result, for example when no active volume has
                        // that ID or a higher one.
                        throw new RequestException(string.Format("Unable to find active volume for VolumeID: {0}", VolumeID));
                    }
                    string volumeName = sfResults.Result.Volumes.First().Name;

                    // The read table was placed in ScriptParameters by _setS3Params or
                    // _setSwiftParams; a missing key gives null and the error below.
                    Hashtable sp = (Hashtable)typedRequest.ScriptParameters["read"];
                    if (sp == null)
                    {
                        throw new RequestException("Improper mix of script parameters in 'restore from' request. Unable to find Hashtable 'read' in ScriptParameters Hashtable.");
                    }
                    // Writes into the same Hashtable object that the request holds, so the change
                    // reaches the request without reassigning anything.
                    sp["prefix"] = string.Format("{0}/{1}-{2}", connection.Name, volumeName, VolumeID);
                }
			}
        }

        public object GetDynamicParameters()
        {
            // The S3 settings appear as parameters only when RestoreFrom is already bound to "S3";
            // otherwise returning null means there are no dynamic parameters.
            if (RestoreFrom == "S3")
            {
                return _contextRestoreFromS3;
            }
            return null;
        }
    }
}
