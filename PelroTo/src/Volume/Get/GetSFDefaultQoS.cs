/*
 * Fetches the cluster's default QoS settings with GetDefaultQoS and writes the Result of each
 * returned wrapper, enumerating it if it is a collection, after the connection is checked against
 * cluster version 7.0.
 */
using System.Management.Automation;
using PelroTo.Core.Helpers;
using PelroTo.Element.Api;

namespace PelroTo.Volume.Get
{
    [Cmdlet(VerbsCommon.Get, "SFDefaultQoS")]
    public class GetSFDefaultQoS : PelroTo.Core.SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(clusterMinVersion: 7.0f, endPoints: PelroToUtilities.SFEndPoint.Cluster);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            var results = SendRequest<VolumeQOS>("GetDefaultQoS");

            foreach (var r in results)
            {
                WriteObject(r.Result, true);
            }
        }
    }
}
