/*
 * Checks the recycler view, which keeps a small pool of row objects for a clipped scroll view and
 * reuses them as the list scrolls. Each time a row object takes a new index, the init callback
 * runs with that index. Each test builds a list scene, initializes the recycler with callbacks
 * that label rows and record indexes, then reads the shown rows back by place. The content size
 * assertions imply rows 100 units long, 110 apart.
 */
using System.Collections.Generic;
using System.Linq;
using LanvoRix;
using UnityEngine;
using Xunit;

public class RecyclerViewTests : SceneTest
{
    private ListScene _list;
    /// <summary>
    /// Indexes passed to the init callback after setup, in call order. _scrolls counts scroll
    /// callbacks and is never cleared.
    /// </summary>
    private readonly List<int> _inits = new List<int>();
    private int _scrolls;

    private UnityRecyclerView Recycler(UIScrollView.Movement movement, int count)
    {
        _list = new ListScene(movement);
        Host.Frame(0.1f);
        _list.recycler.Initialize(count, (go, i) => { go.GetComponent<UILabel>().text = "Row " + i; _inits.Add(i); }, (go, i) => _scrolls++);
        // The first fill is cleared away, so tests see only inits caused later.
        _inits.Clear();
        return _list.recycler;
    }

    /// <summary>
    /// The rows shown, by the index that each was given, in the order of their places.
    /// </summary>
    private string Rows()
    {
        // Sort top-first when vertical (y grows upward, so it is negated) and left-first when
        // horizontal. Substring(4) drops "Row ".
        bool vertical = _list.scrollView.movement == UIScrollView.Movement.Vertical;
        return string.Join(",", _list.recycler.itemParent.GetComponentsInChildren<UILabel>()
            .Where(l => l.text.StartsWith("Row"))
            .OrderBy(l => vertical ? -l.transform.localPosition.y : l.transform.localPosition.x)
            .Select(l => l.text.Substring(4)));
    }

    private static string Range(int first, int last)
    {
        // Inclusive on both ends: Range(0, 6) gives "0,1,2,3,4,5,6".
        return string.Join(",", Enumerable.Range(first, last - first + 1));
    }

    [Theory]
    [InlineData(UIScrollView.Movement.Vertical)]
    [InlineData(UIScrollView.Movement.Horizontal)]
    public void ScrollingRecyclesRowsToTheOtherEnd(UIScrollView.Movement movement)
    {
        UnityRecyclerView recycler = Recycler(movement, 20);
        // Twenty items but only seven row objects, for indexes 0 to 6.
        Assert.Equal(Range(0, 6), Rows());
        Bounds content = NGUIMath.CalculateRelativeWidgetBounds(recycler.itemParent);
        // Content spans 19 gaps plus one row: 19 * 110 + 100 = 2190.
        Assert.Equal(19 * 110 + 100, movement == UIScrollView.Movement.Vertical ? content.size.y : content.size.x, 3);

        // Two positions are set before the frame. Seven scroll callbacks run, and indexes 7
        // through 14 (Range(7, 8)) are re-inited.
        recycler.ScrollPosition = 0.3f;
        recycler.ScrollPosition = 0.5f;
        Host.Frame(0.1f);
        Assert.Equal(Range(8, 14), Rows());
        Assert.Equal(7, _scrolls);
        Assert.Equal(Enumerable.Range(7, 8), _inits);

        // Moving the scroll bar to its end also drives the list, to rows 13 to 19.
        _list.scrollBar.value = 1f;
        Host.Frame(0.1f);
        Assert.Equal(Range(13, 19), Rows());
        recycler.ScrollPosition = 0f;
        Host.Frame(0.1f);
        Assert.Equal(Range(0, 6), Rows());
    }

    [Fact]
    public void TheRowsFillThePanelAndAFewMoreButNoMoreThanTheList()
    {
        // A list shorter than the pool makes only its own rows. Refilling with 8 stops at seven
        // rows.
        Recycler(UIScrollView.Movement.Vertical, 5);
        Assert.Equal(Range(0, 4), Rows());
        _list.recycler.Initialize(8, (go, i) => go.GetComponent<UILabel>().text = "Row " + i);
        Host.Frame(0.1f);
        Assert.Equal(Range(0, 6), Rows());
    }

    [Fact]
    public void AListRefilledAfterItWasEmptyStartsWithItsFirstRowAtTheTop()
    {
        UnityRecyclerView recycler = Recycler(UIScrollView.Movement.Vertical, 0);
        Host.Frame(0.1f);
        recycler.Initialize(6, (go, i) => go.GetComponent<UILabel>().text = "Row " + i);
        recycler.ScrollPosition = 0f;
        Host.Frame(0.1f);
        UILabel first = recycler.itemParent.GetComponentsInChildren<UILabel>().First(l => l.text == "Row 0");
        // Corner 1 is the top-left, so the first row's top edge must meet the panel's top edge.
        Assert.Equal(_list.scrollView.panel.worldCorners[1].y, first.worldCorners[1].y, 3);
    }

    [Fact]
    public void RemovingShiftsTheRowsAfterItOnly()
    {
        UnityRecyclerView recycler = Recycler(UIScrollView.Movement.Vertical, 20);
        // Index 15 lies past the shown rows, so nothing is re-inited. Removing 2 re-inits only the
        // shown rows from 2 on, which are 2 to 6.
        recycler.OnItemRemoved(15);
        Assert.Empty(_inits);
        recycler.OnItemRemoved(2);
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, _inits);
        Host.Frame(0.1f);
        Assert.Equal(Range(0, 6), Rows());

        recycler.ScrollPosition = 0.5f;
        Host.Frame(0.1f);
        _inits.Clear();
        // In the middle of the list all seven shown rows follow the removal.
        recycler.OnItemRemoved(3);
        Assert.Equal(7, _inits.Count);
        // 20 - 3 removals leaves 17 items: 16 * 110 + 100.
        Assert.Equal(16 * 110 + 100, NGUIMath.CalculateRelativeWidgetBounds(recycler.itemParent).size.y, 3);
    }

    [Fact]
    public void RemovingAtTheEndKeepsTheViewWithinTheShorterList()
    {
        UnityRecyclerView recycler = Recycler(UIScrollView.Movement.Vertical, 20);
        recycler.ScrollPosition = 1f;
        Host.Frame(0.1f);
        // At the end, removing the last item pulls the view back one row, to rows 12 to 18.
        recycler.OnItemRemoved(19);
        Host.Frame(0.1f);
        Assert.Equal(Range(12, 18), Rows());
        UILabel last = recycler.itemParent.GetComponentsInChildren<UILabel>().First(l => l.text == "Row 18");
        // Corner 0 is the bottom-left, so the last row's bottom edge sits on the panel's bottom
        // edge.
        Assert.Equal(last.worldCorners[0].y, _list.scrollView.panel.worldCorners[0].y, 3);

        recycler.Initialize(5, (go, i) => go.GetComponent<UILabel>().text = "Row " + i);
        recycler.OnItemRemoved(4);
        Host.Frame(0.1f);
        Assert.Equal(Range(0, 3), Rows());
        // Reset removes every row object from the item parent.
        recycler.Reset();
        Host.Frame(0.1f);
        Assert.Empty(recycler.itemParent.GetComponentsInChildren<UIWidget>());
    }

    [Fact]
    public void ABadSetupIsLogged()
    {
        // Four separate faults, each logged after the first frame: a movement that is neither
        // vertical nor horizontal, no clipping, a template without a UIWidget and no item parent.
        _list = new ListScene(UIScrollView.Movement.Unrestricted);
        _list.scrollView.panel.clipping = UIPanel.clipStyle.None;
        _list.recycler.itemTemplate = new GameObject("No Widget");
        _list.recycler.itemParent = null;
        Host.Frame(0.1f);
        Assert.True(Logged(LogType.Error, "invalid orientation"));
        Assert.True(Logged(LogType.Error, "template with no UIWidget"));
        Assert.True(Logged(LogType.Error, "UIPanel with clipping set"));
        Assert.True(Logged(LogType.Warning, "item parent not explicitly set"));

        UnityRecyclerView empty = new GameObject("Empty").AddComponent<UnityRecyclerView>();
        Host.Frame(0.1f);
        Assert.True(Logged(LogType.Error, "no scrollView set"));
        Assert.True(Logged(LogType.Error, "no item template set"));

        // Initialize checks its count and its callback, logging on a negative count and on a null
        // callback.
        empty.Initialize(-1, (go, i) => { });
        Assert.True(Logged(LogType.Error, "negative elementsMax"));
        empty.Initialize(3, null);
        Assert.True(Logged(LogType.Error, "null callback"));
    }
}
