using UnityEngine;
using Xunit;

public class SmokeTest
{
    [Fact]
    public void StrikeRollsIntoPocket()
    {
        Ball ball = Play.ToLevel(0);
        string printed = Play.Strike(0, 300);
        Play.WaitFor(() => LevelsManager.LoadedLevel.currentSubLevel == 1, 15);
        Assert.Contains("sound: strike", printed);
    }

    [Fact]
    public void SecondLaunchSkipsConsent()
    {
        Play.ToMenu();
        Play.Launch(keepProgress: true);
        Play.Do("wait 4");
        Assert.Equal(1, Engine.LoadedScene);
    }
}
