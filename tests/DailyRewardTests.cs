/*
 * Builds a fresh daily reward scene for each test and checks that collecting pays into its game
 * state and that reward items show the right icon, amount, panel, day label, checkmark and widget
 * depths, also during their collect animation and countdown. Rewards are made by writing private
 * fields with Host.Set, and the helpers read an item's direct children by name.
 */
using UnityEngine;
using Xunit;

public class DailyRewardTests : SceneTest
{
    private readonly DailyRewardScene _scene;

    public DailyRewardTests()
    {
        _scene = new DailyRewardScene();
    }

    private static DailyReward Reward(string currency, float value)
    {
        return Host.Set(Host.Set(new DailyReward(), "_currency", currency), "_value", value);
    }

    /// <summary>
    /// Looks only at direct children and gives null when none has the name.
    /// </summary>
    private static GameObject Part(Component item, string name)
    {
        foreach (Transform child in item.transform)
        {
            if (child.name == name)
                return child.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Gives the names of the active icons in the order Gold, XP, Cash, then a bar and the amount
    /// label's text, e.g. Gold Icon|1,500.
    /// </summary>
    private string Shown(DailyRewardItem item)
    {
        string icons = "";
        foreach (string icon in new[] { "Gold Icon", "XP Icon", "Cash Icon" })
            icons += Part(item, icon).activeSelf ? icon : "";
        return icons + "|" + Part(item, "Amount").GetComponent<UILabel>().text;
    }

    private string Depths(DailyRewardItem item)
    {
        string depths = "";
        foreach (string part in new[] { "Panel", "Amount", "Checkmark", "Day" })
            depths += Part(item, part).GetComponent<UIWidget>().depth + " ";
        return depths.Trim();
    }

    [Fact]
    public void CollectingPaysTheRewardIntoTheGameState()
    {
        Reward("Gold", 25f).CollectReward();
        Reward("Cash", 3f).CollectReward();
        Reward("XP", 250f).CollectReward();
        Assert.Equal(25m, _scene.gameState.GetValue("Gold"));
        Assert.Equal(3m, _scene.gameState.GetValue("Cash"));
        Assert.Equal(250m, _scene.gameState.GetValue("XP"));
    }

    [Fact]
    public void ALevelUpPaysTheXpOfThoseLevelsFromThePresentXp()
    {
        // Levels start at 0, 100, 300, 600 and 1000 XP.
        Reward("LevelUp", 1f).CollectReward();
        // 0 XP is the first level, so one level up reaches the 100 where the second starts.
        Assert.Equal(100m, _scene.gameState.GetValue("XP"));
        // From 100 XP, 1.5 levels on is halfway through the level from 300 to 600, so 450.
        Reward("LevelUp", 1.5f).CollectReward();
        Assert.Equal(450m, _scene.gameState.GetValue("XP"));
        // From level 3.5: to 4.75 crosses into the next level's 400.
        Reward("LevelUp", 1.25f).CollectReward();
        Assert.Equal(900m, _scene.gameState.GetValue("XP"));
    }

    [Fact]
    public void ASequenceItemShowsItsRewardAndItsState()
    {
        DailyRewardSequenceItem item = _scene.sequenceItem;
        UISprite panel = Part(item, "Panel").GetComponent<UISprite>();
        GameObject day = Part(item, "Day");
        item.Show(Reward("Gold", 1500f), "panel_today", DailyRewardItem.ItemState.Active, "Day 2");
        // The amount has a thousands separator, and an active item has a white panel, a visible
        // day label and an empty checkmark.
        Assert.Equal("Gold Icon|1,500", Shown(item));
        Assert.Equal("panel_today", panel.spriteName);
        Assert.Equal(Color.white, panel.color);
        Assert.True(day.activeSelf);
        Assert.Equal("Day 2", day.GetComponent<UILabel>().text);
        Assert.Equal(0f, Part(item, "Checkmark").GetComponent<UISprite>().fillAmount);
        Assert.Equal("10 11 12 13", Depths(item));

        item.PlayCollectAnimation();
        // The collect animation lifts all four depths by 40, and the Show below puts them back at
        // 10 to 13.
        Assert.Equal("50 51 52 53", Depths(item));
        Assert.Equal(0.8f, item.AnimationDuration);
        Host.Run(0.25f, 0.05f);
        Assert.Equal(0.5f, Part(item, "Pop").transform.localScale.x, 3);
        Assert.Equal(0.3125f, Part(item, "Glow").transform.localScale.x, 3);

        item.Show(Reward("LevelUp", 1.5f), "panel_done", DailyRewardItem.ItemState.Collected, "Day 1");
        // A level-up reward uses the XP icon with the amount in levels, and a collected item is
        // greyed, hides its day and fills its checkmark.
        Assert.Equal("XP Icon|1.5 levels", Shown(item));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), panel.color);
        Assert.False(day.activeSelf);
        Assert.Equal(1f, Part(item, "Checkmark").GetComponent<UISprite>().fillAmount);
        Assert.Equal("10 11 12 13", Depths(item));
    }

    [Fact]
    public void AnUnknownCurrencyShowsNoIconAndNoAmount()
    {
        _scene.sequenceItem.Show(Reward("Cash", 5f), "panel", DailyRewardItem.ItemState.Inactive, "Day 3");
        Assert.Equal("Cash Icon|5", Shown(_scene.sequenceItem));
        _scene.sequenceItem.Show(Reward("Gems", 5f), "panel", DailyRewardItem.ItemState.Inactive, "Day 3");
        // An unknown currency hides every icon, leaves the amount empty and logs an error.
        Assert.Equal("|", Shown(_scene.sequenceItem));
        Assert.True(Logged(LogType.Error, "Could not find item style for the given currencies: Gems"));
    }

    [Fact]
    public void TodaysItemCountsItsAmountDownAndTellsOnce()
    {
        int finished = 0;
        _scene.todayItem.FinishedCountDownEvent += item => finished++;
        _scene.todayItem.Show(Reward("Gold", 1200f), DailyRewardItem.ItemState.Active, "Today");
        Assert.Equal("Gold Icon|1,200", Shown(_scene.todayItem));

        _scene.todayItem.PlayCountDown();
        Host.Run(0.5f, 0.05f);
        // Half a second in, 1200 has counted down to 600; the next run goes half a second past 0
        // to check that the event fires only once.
        Assert.Equal("Gold Icon|600", Shown(_scene.todayItem));
        Assert.Equal(0, finished);
        Host.Run(1f, 0.05f);
        Assert.Equal("Gold Icon|0", Shown(_scene.todayItem));
        Assert.Equal(1, finished);
    }

    [Fact]
    public void ATweenStartsFromItsStartValueAndAnUneditedCurvePlaysNothing()
    {
        _scene.todayAmount.TweenTo(100f, 0f, 1f);
        Host.Run(0.5f, 0.05f);
        // Halfway through the one-second tween the label reads 50, midway between 0 and 100.
        Assert.Equal("50", _scene.todayAmount.GetComponent<UILabel>().text);

        GameObject amount = new GameObject("Amount");
        amount.SetActive(false);
        // The curve is set while the object is inactive, so the helper starts with an empty curve
        // once activated, and the run must log no exception.
        Host.Set(amount.AddComponent<CurrencyTweenHelper>(), "curve", new AnimationCurve());
        amount.SetActive(true);
        Host.Run(0.5f, 0.05f);
        Assert.DoesNotContain(Logs, l => l.Key == LogType.Exception);
    }
}
