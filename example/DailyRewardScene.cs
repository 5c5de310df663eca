// The daily rewards: the game state, a day of the reward sequence and today's reward. Each item has
// its three currency icons, a checkmark, a day label, two tweens and its widgets.
using UnityEngine;

/// <summary>
/// Builds the objects for the daily reward screens. It reuses the game state when one exists, then
/// assembles a sequence item and a today item, setting their private references by name through
/// Host.Set. Item creates the item's GameObject, moves the given widgets under it, adds a
/// checkmark, a day label, two scale tweens and three icon objects, and hands the item its widget
/// list. The today item's amount label also carries a CurrencyTweenHelper, which the item gets as
/// its amount tweener.
/// </summary>
public class DailyRewardScene
{
    public readonly CIGGameState gameState;
    public readonly DailyRewardSequenceItem sequenceItem;
    public readonly DailyRewardTodayItem todayItem;
    public readonly CurrencyTweenHelper todayAmount;

    public DailyRewardScene()
    {
        // Reuses the game state when one is available, so a scene built after another shares it
        // instead of adding a second.
        gameState = CIGGameState.IsAvailable ? CIGGameState.Instance : new GameObject("Game State").AddComponent<CIGGameState>();

        // The panel and this amount label are passed to Item, which parents them under the
        // sequence item and puts them first in its widget list, ahead of the checkmark and the day
        // label.
        UISprite panel = Child<UISprite>("Panel");
        UILabel sequenceAmount = Child<UILabel>("Amount");
        sequenceItem = Item<DailyRewardSequenceItem>("Day Item", panel, sequenceAmount);
        Host.Set(sequenceItem, "_panel", panel);
        Host.Set(sequenceItem, "_amountLabel", sequenceAmount);
        Host.Set(sequenceItem, "_collectedColor", new Color(0.5f, 0.5f, 0.5f));

        // A second amount label, separate from the sequence item's: it is parented to the today
        // item and also drives the currency tween.
        UILabel amount = Child<UILabel>("Amount");
        todayAmount = amount.gameObject.AddComponent<CurrencyTweenHelper>();
        Host.Set(todayAmount, "_label", amount);
        todayItem = Item<DailyRewardTodayItem>("Today Item", amount);
        Host.Set(todayItem, "_amountTweener", todayAmount);
    }

    /// <summary>
    /// Adds a T to a new GameObject of the given name; the object has no parent until the caller
    /// sets one.
    /// </summary>
    private static T Child<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    private static T Item<T>(string name, params UIWidget[] widgets) where T : DailyRewardItem
    {
        T item = new GameObject(name).AddComponent<T>();
        foreach (UIWidget widget in widgets)
            widget.transform.parent = item.transform;
        UISprite checkmark = Child<UISprite>("Checkmark");
        UILabel day = Child<UILabel>("Day");
        TweenScale pop = Child<TweenScale>("Pop");
        TweenScale glow = Child<TweenScale>("Glow");
        // Both tweens scale up from zero: pop runs for half a second, glow for 0.8 seconds.
        pop.duration = 0.5f;
        glow.duration = 0.8f;
        pop.from = glow.from = Vector3.zero;
        foreach (Component part in new Component[] { checkmark, day, pop, glow })
            part.transform.parent = item.transform;
        // Disabled after setup, so neither tween plays until something enables it.
        pop.enabled = glow.enabled = false;

        // The order matters: entries 0, 1 and 2 are stored below as the gold, XP and cash icons.
        GameObject[] icons = { new GameObject("Gold Icon"), new GameObject("XP Icon"), new GameObject("Cash Icon") };
        foreach (GameObject icon in icons)
            icon.transform.parent = item.transform;
        Host.Set(item, "_goldIcon", icons[0]);
        Host.Set(item, "_xpIcon", icons[1]);
        Host.Set(item, "_cashIcon", icons[2]);
        Host.Set(item, "_checkmark", checkmark);
        Host.Set(item, "_dayLabel", day);
        Host.Set(item, "_tweeners", new UITweener[] { pop, glow });
        Host.Set(item, "_baseDepth", 10);
        Host.Set(item, "_animationDepth", 50);
        // Sized for the passed widgets plus two. With the sequence item's panel and label that is
        // 2 + 2 = 4 entries; with the today item's one label it is 3.
        UIWidget[] all = new UIWidget[widgets.Length + 2];
        widgets.CopyTo(all, 0);
        all[widgets.Length] = checkmark;
        all[widgets.Length + 1] = day;
        // Host.Set returns the object it was given, so the configured item comes back as T.
        return Host.Set(item, "_widgets", all);
    }
}
