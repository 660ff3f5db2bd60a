/*
 * Sends GetRawStats after BeginProcessing checks the cluster connection, and writes each
 * response's result, a Hashtable, to the pipeline.
 */
using PelroTo.Core;
using PelroTo.Core.Helpers;
using System.Collections;
using System.Management.Automation;

namespace PelroTo.Cluster.Get
{
    [Cmdlet("Get", "SFRawStats")]
    public class GetSFRawStats : SFCmdlet
    {
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            CheckConnection(7, Core.Helpers.PelroToUtilities.SFEndPoint.Cluster, null, true);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();
            // Each target's Hashtable is written separately, so several clusters give several
            // objects.
            foreach(PelroTo.Core.Objects.SFWrapper<System.Collections.Hashtable> rawStats in SendRequest<System.Collections.Hashtable>("GetRawStats", null, true))
            {
                WriteObject(rawStats.Result, true);
            }
        }
    }
}
