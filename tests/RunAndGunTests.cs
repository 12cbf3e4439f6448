/*
 * Checks that loading logged the RunAndGun patching message. Entering the run or fall state keeps
 * the item up and stops the run, but a player without an item holder is left running.
 */
using Xunit;

public class RunAndGunTests
{
    public RunAndGunTests() => Host.Start();

    [Fact]
    public void LoadAppliesThePatches()
    {
        Assert.Contains("[Message: RunAndGun] Patching complete", Host.LoadLog);
    }

    [Fact]
    public void RunAndFallKeepTheItemUpAndStopTheRun()
    {
        var player = StandInLevel.Build();
        new PLOC_Run(player).Enter();
        Assert.False(player.FPItemHolder.ItemDownTrigger);
        Assert.False(player.Locomotion.IsRunning);

        new PLOC_Fall(player).Enter();
        Assert.False(player.FPItemHolder.ItemDownTrigger);
        Assert.False(player.Locomotion.IsRunning);
    }

    [Fact]
    public void WithoutItemHolderNothingIsTouched()
    {
        var player = StandInLevel.Build();
        // With no item holder, neither state touches the locomotion, so IsRunning stays true.
        player.FPItemHolder = null;
        new PLOC_Run(player).Enter();
        Assert.True(player.Locomotion.IsRunning);
        new PLOC_Fall(player).Enter();
        Assert.True(player.Locomotion.IsRunning);
    }
}
