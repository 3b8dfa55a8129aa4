/*
 * Checks LicenceManager's trial count and its activation and deactivation outcomes, with state
 * kept in the shared state file and the server address read from RUNTIME_LICENCE_API. A second
 * manager or store built afterwards shows what reached the file rather than what stayed in memory.
 */
using System;
using System.Threading.Tasks;
using Runtime.App;
using Xunit;

namespace Runtime.Tests;

public sealed class LicenceTests
{
    [Fact]
    public void Five_runs_spend_the_trial_and_the_count_is_kept()
    {
        var licence = new LicenceManager(TestSetup.FreshStore());
        // CanRun stays true until the last of TrialRunLimit runs is recorded.
        for (int i = 0; i < LicenceManager.TrialRunLimit; i++)
        {
            Assert.True(licence.CanRun);
            licence.RecordRun();
        }
        Assert.False(licence.CanRun);
        Assert.Equal(0, licence.TrialRunsLeft);

        // A new manager on a new store reads the spent count back from the file.
        var again = new LicenceManager(new StateStore());
        Assert.Equal(LicenceManager.TrialRunLimit, again.TrialRunsUsed);
        Assert.False(again.CanRun);
    }

    [Fact]
    public async Task Activation_is_refused_with_a_message_for_each_cause()
    {
        var licence = new LicenceManager(TestSetup.FreshStore());

        // A closed port: an empty key must not get as far as trying it.
        Environment.SetEnvironmentVariable("RUNTIME_LICENCE_API", $"http://127.0.0.1:{TestSetup.FreePort()}/v1/licenses/");
        // A key of only spaces counts as empty.
        await licence.ActivateAsync("   ");
        Assert.StartsWith("Paste the licence key", licence.Message);

        // With nothing listening on the port, the attempt fails as unreachable.
        await licence.ActivateAsync("ABCD-1234");
        Assert.StartsWith("Couldn't reach the licence server", licence.Message);
        Assert.True(licence.MessageIsError);

        Environment.SetEnvironmentVariable("RUNTIME_LICENCE_API", TestSetup.Prefix + "v1/licenses/");
        await licence.ActivateAsync("ABCD-1234-EFGH-5678");
        Assert.Contains("wasn't recognised", licence.Message);
        Assert.True(licence.MessageIsError);
        // A refused key leaves the manager unlicensed, idle and without a stored key.
        Assert.False(licence.IsLicensed);
        Assert.False(licence.Activating);
        Assert.Equal("", licence.MaskedKey);
    }

    [Fact]
    public async Task Deactivate_clears_the_stored_key_and_says_the_pc_is_released()
    {
        Environment.SetEnvironmentVariable("RUNTIME_LICENCE_API", TestSetup.Prefix + "v1/licenses/");
        var store = TestSetup.FreshStore();
        store.Set("licenceKey", "ABCD-1234-EFGH-5678");
        store.Set("licenceInstanceId", "instance");
        var licence = new LicenceManager(store);
        Assert.NotEqual("", licence.MaskedKey);

        await licence.DeactivateAsync();

        Assert.Equal("", licence.MaskedKey);
        // Read through a new store, so the instance id is gone from the file too, not only from
        // memory.
        Assert.Null(new StateStore().GetString("licenceInstanceId"));
        Assert.Equal("This PC has been released from the licence.", licence.Message);
        Assert.False(licence.IsLicensed);
    }
}
