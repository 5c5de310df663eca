// A recycled list: a clipped scroll view 400 units long with its scroll bar, and the template of
// its rows, 100 units deep with 10 between them.
using LanvoRix;
using UnityEngine;

/// <summary>
/// Builds a soft-clipped scroll view, a scroll bar on the axis of the given movement, an empty
/// Items parent, a row template, and a recycler that fills Items from the template. The clip region
/// is 300 by 400 for a vertical list and 400 by 100 for a horizontal one. Rows are 100 high, and
/// 300 wide when vertical or 100 wide otherwise. Moving the scroll bar sets the recycler's scroll
/// position to the bar's value.
/// </summary>
public class ListScene
{
    public readonly UnityRecyclerView recycler;
    public readonly UIScrollView scrollView;
    public readonly UIProgressBar scrollBar;
    public readonly GameObject rowTemplate;

    public ListScene(UIScrollView.Movement movement)
    {
        bool vertical = movement == UIScrollView.Movement.Vertical;
        GameObject view = new GameObject("Scroll View");
        scrollView = view.AddComponent<UIScrollView>();
        scrollView.movement = movement;
        UIPanel panel = scrollView.panel;
        panel.clipping = UIPanel.clipStyle.SoftClip;
        // The first two values are the region's centre and the last two its size, so the vertical
        // region spans x from 0 to 300 and y from -400 to 0, with its top-left corner at the
        // origin like the rows' pivot.
        panel.baseClipRegion = vertical ? new Vector4(150f, -200f, 300f, 400f) : new Vector4(200f, -50f, 400f, 100f);
        scrollBar = new GameObject("Scroll Bar").AddComponent<UIProgressBar>();
        if (vertical)
            scrollView.verticalScrollBar = scrollBar;
        else
            scrollView.horizontalScrollBar = scrollBar;

        GameObject items = new GameObject("Items");
        items.transform.parent = view.transform;

        rowTemplate = Host.Prefab("Row");
        UILabel row = rowTemplate.AddComponent<UILabel>();
        row.width = vertical ? 300 : 100;
        row.height = 100;
        row.pivot = UIWidget.Pivot.TopLeft;

        recycler = new GameObject("Recycler").AddComponent<UnityRecyclerView>();
        recycler.scrollView = scrollView;
        recycler.clippingPanel = panel;
        recycler.itemParent = items.transform;
        recycler.itemTemplate = rowTemplate;
        recycler.itemSpacing = 10;
        scrollBar.onChange.Add(() => recycler.ScrollPosition = scrollBar.value);
    }
}
