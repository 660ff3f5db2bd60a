/*
 * Each test hands S.Text or S.Error an expression built on the account, banner and async-result
 * cmdlets, and compares the string it gets back. The starting data has accounts 1 (tenant1) and 2
 * (tenant2).
 */
using Xunit;

namespace PelroTo.Tests
{
    public class AccountTests : ModuleTest
    {
        [Fact]
        public void GetSFAccount_FiltersByIdAndWildcardName()
        {
            Assert.Equal("tenant2", S.Text("(Get-SFAccount 2).Username"));
            // The upper-case pattern TENANT* matches both lower-case usernames, so the match
            // ignores case.
            Assert.Equal("1,2", S.Text("(Get-SFAccount -Username TENANT*).AccountID -join ','"));
        }

        [Fact]
        public void GetSFAccountEfficiency_WritesTheEfficiency() =>
            Assert.Equal("1.5", S.Text("(Get-SFAccountEfficiency 1).Compression"));

        [Fact]
        public void NewSFAccount_StoresTheAccountAndWritesIt()
        {
            // The new account gets id 3, the next after the two existing accounts.
            Assert.Equal("3", S.Text("(New-SFAccount newbie initSecret0099 -Confirm:$false).AccountID"));
            Assert.Equal("initSecret0099", S.Text("(Get-SFAccount -Username newbie).InitiatorSecret"));
        }

        [Fact]
        public void SetSFAccount_ChangesEveryPipedAccountAndRegeneratesANullSecret()
        {
            // A $null initiator secret is replaced by a new one, while an empty string for either
            // secret is refused with an error.
            Assert.Equal("locked", S.Text("(Set-SFAccount 1 -Status locked -InitiatorSecret $null -Confirm:$false).Status"));
            Assert.NotEqual("initSecret0001", S.Text("(Get-SFAccount 1).InitiatorSecret"));
            Assert.Contains("can not be an empty string", S.Error("Set-SFAccount 1 -TargetSecret '' -Confirm:$false"));
            Assert.Contains("can not be an empty string", S.Error("Set-SFAccount 1 -InitiatorSecret '' -Confirm:$false"));
            // Out-Null discards the piped output, so the text comes only from reading back both
            // accounts, each now locked.
            Assert.Equal("locked,locked", S.Text("Get-SFAccount 1,2 | Set-SFAccount -Status locked -Confirm:$false | Out-Null; (Get-SFAccount).Status -join ','"));
        }

        [Fact]
        public void RemoveSFAccount_TakesTheAccountAway() =>
            Assert.Equal("1", S.Text("Remove-SFAccount 2 -Confirm:$false; (Get-SFAccount).AccountID"));

        [Fact]
        public void SetSFLoginBanner_StoresTheBanner() =>
            Assert.Equal("hello True", S.Text("Set-SFLoginBanner hello -Enabled -Confirm:$false | % { \"$($_.LoginBanner.Banner) $($_.LoginBanner.Enabled)\" }"));

        [Fact]
        public void GetSFASyncResult_ReportsABulkWriteStarted() =>
            Assert.Equal("running", S.Text("$h = (Start-SFVolumeRestore 1 native PelroTo -Confirm:$false).AsyncHandle; (Get-SFASyncResult -ASyncResultID $h)['status']"));
    }
}
