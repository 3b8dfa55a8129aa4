/*
 * Checks that StateStore values persist across instances and that odd file contents read as
 * defaults instead of failing.
 */
using System.IO;
using Runtime.App;
using Xunit;

namespace Runtime.Tests;

public sealed class StateTests
{
    [Fact]
    public void Each_kind_of_value_survives_a_new_store()
    {
        var store = TestSetup.FreshStore();
        store.Set("s", "text");
        store.Set("i", 7);
        store.Set("d", 2.5);
        store.Set("b", true);

        var again = new StateStore();
        Assert.Equal("text", again.GetString("s"));
        Assert.Equal(7, again.GetInt("i"));
        Assert.Equal(2.5, again.GetDouble("d"));
        Assert.True(again.GetBool("b"));
    }

    [Fact]
    public void A_hand_edited_or_broken_file_reads_safely()
    {
        TestSetup.FreshStore();
        // A quoted "3" still reads as 3, but a quoted "yes" reads as false.
        File.WriteAllText(TestSetup.StateFile, "{\"trialRuns\": \"3\", \"licensed\": \"yes\"}");
        var edited = new StateStore();
        Assert.Equal(3, edited.GetInt("trialRuns"));
        Assert.False(edited.GetBool("licensed"));

        // Text that isn't JSON gives defaults, here 0.
        File.WriteAllText(TestSetup.StateFile, "not json {");
        Assert.Equal(0, new StateStore().GetInt("trialRuns"));
    }

    [Fact]
    public void Removing_a_missing_key_writes_nothing()
    {
        var store = TestSetup.FreshStore();
        // Remove of an absent key must not create the file that FreshStore deleted.
        store.Remove("absent");
        Assert.False(File.Exists(TestSetup.StateFile));
    }
}
