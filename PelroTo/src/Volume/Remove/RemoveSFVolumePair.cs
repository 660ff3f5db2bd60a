/*
 * Removes a volume's replication pairing by sending one RemoveVolumePair request per record, after
 * BeginProcessing has checked the connection, and writes the Result of each returned response.
 * VolumeID is a single value, so piping several volumes runs ProcessRecord once for each.
 */
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Element.Api;
using PelroTo.Core.Helpers;
using PelroTo.Core.Objects;

namespace PelroTo.Volume.Remove
{
    [Cmdlet(Verb.Remove, "SFVolumePair", SupportsShouldProcess = true, ConfirmImpact = ConfirmImpact.High)]
    public class RemoveSFVolumePair : SFCmdlet
    {
        [Parameter(Mandatory = true, Position = 0, ValueFromPipeline = true,
                ValueFromPipelineByPropertyName = true, HelpMessage = "ID of the volume on which to stop the replication process.")]
        public long VolumeID { get; set; }

        protected override void BeginProcessing() 
        {
            base.BeginProcessing();
            CheckConnection(7f, PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord() 
        {
            base.ProcessRecord();

            RemoveVolumePairRequest settings = new RemoveVolumePairRequest();
            settings.VolumeID = VolumeID;

            var sfResults = this.SendRequest<RemoveVolumePairResult>("RemoveVolumePair", settings, true);

            // SendRequest returns a collection of responses; each response's Result object is
            // written on its own, without the wrapper.
            foreach(var result in sfResults)
            {
                WriteObject(result.Result);
            }
        }
    }
}
