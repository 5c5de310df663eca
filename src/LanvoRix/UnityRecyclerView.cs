using System;
using UnityEngine;
using System.Collections.Generic;

namespace LanvoRix
{
	/// <summary>
	/// A recyclerview style scrollview for NGUI
	/// Related problems: https://forum.unity.com/threads/ngui-somewhat-equivalent-to-recyclerview.376569/
	/// </summary>
	public class UnityRecyclerView : MonoBehaviour
	{
		public UIScrollView scrollView;
		public UIPanel clippingPanel;
		public Transform itemParent;
		public GameObject itemTemplate;
		public int itemSpacing;

		/// <summary>
		/// The amount of extra menu items to show. That is, the maximum
		/// number of menu items will be the number to fill the boundaries,
		/// plus some extras.
		///
		/// The reason for extra items is to prevent them from being visibible
		/// at the start or end of the movement when they are returned to their
		/// starting position.
		/// </summary>
		public int offScreenItems = 3;

		/// <summary>
		/// One pooled row: the GameObject plus the data index it currently shows. The widget and
		/// transform are cached once, because rows are repositioned on every recycle.
		/// </summary>
		private class RecycleItem
		{
			public int global_index;
			public GameObject go;
			public UIWidget cached_widget;
			public Transform cached_transform;

			public RecycleItem(int index, GameObject item)
			{
				global_index = index;
				go = item;
				cached_widget = go.GetComponent<UIWidget>();
				cached_transform = go.transform;
			}
		}

		/// <summary>
		/// Kept sorted by global_index in ascending order. First/LastVisibleElement and the
		/// recycling loops rely on that order, and MoveItem keeps it by only inserting at the front
		/// or appending.
		/// </summary>
		List<RecycleItem> _visibleItems = new List<RecycleItem>();

		/// <summary>
		/// Total number of data items; valid global indices are 0 to _maxPosition - 1.
		/// </summary>
		int _maxPosition;

		float _lastScrollPosition = 0;

		bool _scrollPositionDirty = false;

		Action<GameObject, int> _itemInitCallback;

		Action<GameObject, int> _itemOnScrollCallback;

		GameObject _startStretcher;
		GameObject _endStretcher;

		/// <summary>
		/// The size of the content of one Item, in its scrolling direction
		/// </summary>
		private int ItemWidth
		{
			get { return itemTemplate.GetComponent<UIWidget>().width; }
		}

		/// <summary>
		/// The size of the content of one Item, in its scrolling direction
		/// </summary>
		private int ItemHeight
		{
			get { return itemTemplate.GetComponent<UIWidget>().height; }
		}

		/// <summary>
		/// The size of the content of one Item, in its scrolling direction
		/// </summary>
		private int ItemSize
		{
			get
			{
				switch (scrollView.movement)
				{
					case UIScrollView.Movement.Horizontal:
					{
						return ItemWidth;
					}
					case UIScrollView.Movement.Vertical:
					{
						return ItemHeight;
					}
					default:
					{
						return Mathf.Max(ItemWidth, ItemHeight);
					}
				}
			}
		}

		/// <summary>
		/// The size of the scroll view portal, in its scrolling direction
		/// </summary>
		private float ScrollViewSize
		{
			get
			{
				switch (scrollView.movement)
				{
					case UIScrollView.Movement.Horizontal:
					{
						return clippingPanel.GetViewSize().x;
					}
					case UIScrollView.Movement.Vertical:
					{
						return clippingPanel.GetViewSize().y;
					}
					default:
					{
						//not supported
						Vector2 panel = clippingPanel.GetViewSize();
						return Mathf.Max(panel.x, panel.y);
					}
				}
			}
		}

		public float ScrollPosition
		{
			set
			{
				// Restoring _lastScrollPosition after the set means the deferred OnScrolled
				// compares against the position before this set, so it can still tell which way
				// the list moved.
				var cachedLastPosition = _lastScrollPosition;
				ScrollBar.value = value;
				_lastScrollPosition = cachedLastPosition;
				_scrollPositionDirty = true;
			}
			get
			{
				var scrollBar = ScrollBar;
				if (scrollBar != null)
				{
					return scrollBar.value;
				}

				return 0;
			}
		}

		/// <summary>
		/// We want to be able to dirty scroll position so that it's updated once, after
		/// all changes are D O N E
		/// </summary>
		private void LateUpdate()
		{
			// Several sets in one frame collapse into a single OnScrolled here.
			if (_scrollPositionDirty)
			{
				_scrollPositionDirty = false;
				OnScrolled();
			}
		}

		private UIProgressBar ScrollBar
		{
			get
			{
				switch (scrollView.movement)
				{
					case UIScrollView.Movement.Horizontal:
					{
						return scrollView.horizontalScrollBar;
					}
					case UIScrollView.Movement.Vertical:
					{
						return scrollView.verticalScrollBar;
					}
					default:
					{
						//not supported
						return null;
					}
				}
			}
		}

		private RecycleItem FirstVisibleElement
		{
			// Throws on an empty list; callers must check _visibleItems.Count first.
			get { return _visibleItems[0]; }
		}

		private RecycleItem LastVisibleElement
		{
			get { return _visibleItems[_visibleItems.Count - 1]; }
		}

		/// <summary>
		/// Setup problems are only logged; nothing is disabled. itemParent falls back to this
		/// object's transform.
		/// </summary>
		private void Start()
		{
			if (scrollView == null)
			{
				Debug.LogError("RecyclerView has no scrollView set!");
			}

			if (!isOrientationValid())
			{
				Debug.LogError(
							"RecyclerView is handling a UIScrollView with an invalid orientation, only Horizontal and Vertical are supported. Check the linked UIScrollView and verify that the movement is set to Horizontal or Vertical.");
			}

			if (itemTemplate == null)
			{
				Debug.LogError("RecyclerView has no item template set!");
			}
			else if (itemTemplate.GetComponent<UIWidget>() == null)
			{
				Debug.LogError("RecyclerView given item template with no UIWidget");
			}

			if (clippingPanel == null || clippingPanel.clipping == UIPanel.clipStyle.None)
			{
				Debug.LogError("RecyclerView must be given a UIPanel with clipping set");
			}

			if (itemParent == null)
			{
				itemParent = transform;
				Debug.LogWarning("RecyclerView item parent not explicitly set - set it to self");
			}
		}

		public void Initialize(int elementsMax, Action<GameObject, int> initCallback, Action<GameObject, int> onScrollCallback = null)
		{
			if (elementsMax < 0)
			{
				Debug.LogError("Called UnityRecyclerView with negative elementsMax");
				return;
			}

			if (initCallback == null)
			{
				Debug.LogError("Called UnityRecyclerView with null callback");
				return;
			}

			// Old rows are destroyed and the view reset before the new count is stored. Stretchers
			// go in before the rows so that PopulateVisibleItems' ResetPosition already sees the
			// full content bounds.
			DestroyAllItems();
			scrollView.ResetPosition();

			_maxPosition = elementsMax;
			_itemInitCallback = initCallback;
			_itemOnScrollCallback = onScrollCallback;
			SetScrollviewStretchers();
			PopulateVisibleItems();
		}

		/// <summary>
		/// Destroy all elements, and restore class fields to default values
		/// </summary>
		public void Reset()
		{
			DestroyAllItems();
			scrollView.ResetPosition();
			DestroyStretchers();

			_maxPosition = 0;
			_itemInitCallback = null;
			_itemOnScrollCallback = null;
			_lastScrollPosition = 0;
		}

		public void OnScrolled()
		{
			if (_visibleItems.Count == 0)
			{
				return;
			}

			float oldScrollPosition = _lastScrollPosition;
			float newScrollPosition = _lastScrollPosition = ScrollPosition;
			// A larger scroll bar value means the content moved toward its end. Rows that have
			// left the start are moved to just after the last row, until the first row is visible
			// again or the data runs out.
			if (newScrollPosition > oldScrollPosition)
			{
				//spawn new up the top and shuffle to bottom
				while (LastVisibleElement.global_index < _maxPosition - 1 && !ElementIsVisible(FirstVisibleElement))
				{
					MoveItem(0, false, LastVisibleElement.global_index + 1);
				}
			}
			else if (newScrollPosition < oldScrollPosition)
			{
				//spawn new at the bottom and shuffle to top
				while (FirstVisibleElement.global_index - 1 >= 0 && !ElementIsVisible(LastVisibleElement))
				{
					MoveItem(_visibleItems.Count - 1, true, FirstVisibleElement.global_index - 1);
				}
			}

			//if fixed size cells (e.g. chores/morale) then don't send every visible cell on every change if the _itemOnScrollCallback is used to update text
			//instead user can switch this off and not use this onscroll function to update.
			if (_itemOnScrollCallback != null)
			{
				// Runs on every visible row on every scroll change, not only on recycled rows.
				for (int i = 0, length = _visibleItems.Count; i < length; i++)
				{
					_itemOnScrollCallback(_visibleItems[i].go, _visibleItems[i].global_index);
				}
			}
		}

		/// <summary>
		/// Call when an item is destroyed (but not when new items are added).
		///
		/// The corresponding View will be destroyed.
		/// </summary>
		/// <param name="index"></param>
		public void OnItemRemoved(int index)
		{
			// The count is still decremented when the index is out of range; the warning does not
			// stop the removal.
			if (index < 0 || index >= _maxPosition)
			{
				Debug.LogWarning("Trying to remove item " + index + " while the list contains only " + _maxPosition + " items!");
			}
			_maxPosition--;
			if (_maxPosition > 0)
			{
				// The end stretcher follows the new last index so the scrollable length shrinks by
				// one row.
				_endStretcher.transform.localPosition = GetPositionForIndex(_maxPosition - 1);
			}

			//removed item comes after all visible cells, nothing to update
			if (LastVisibleElement.global_index < index)
			{
				return;
			}

			//remove any extra cells that were visible
			while (_visibleItems.Count > _maxPosition)
			{
				Destroy(LastVisibleElement.go);
				_visibleItems.RemoveAt(_visibleItems.Count - 1);
			}

			//move all items up the list by one
			for (int i = 0; i < _visibleItems.Count; i++)
			{
				var item = _visibleItems[i];
				// A row whose index no longer exists is reused in front of the first row. Rows at
				// or after the removed index show data that shifted down by one, so they are
				// re-initialized in place.
				if (item.global_index >= _maxPosition)
				{
					//this one won't exist
					MoveItem(i, true, FirstVisibleElement.global_index - 1);
				}
				else if (item.global_index >= index)
				{
					//update it
					_itemInitCallback(item.go, item.global_index);
				}
			}
			// If the content now fits, snap back to the start. Otherwise pull the content back by
			// however far the end has moved inside the panel.
			if(contentFitsScrollView())
			{
				scrollView.ResetPosition();
			}
			else
			{
				Vector3 overScroll = getOverScroll();
				if(overScroll.x > 0 || overScroll.y < 0)
				{
					scrollView.MoveRelative(overScroll);
				}	
			}
		}

		public bool isOrientationValid()
		{
			return scrollView != null && 
				(scrollView.movement == UIScrollView.Movement.Horizontal ||
				scrollView.movement == UIScrollView.Movement.Vertical);
		}

		/// <summary>
		/// Populates the visible items initially.
		/// </summary>
		private void PopulateVisibleItems()
		{
			// Example: view size 400, row size 100, spacing 10 gives ceil(400 / 110) = 4 rows,
			// plus 3 off-screen rows = 7. The result is capped by _maxPosition in the loop below.
			int maxVisible = Mathf.CeilToInt((ScrollViewSize / (ItemSize + itemSpacing)));
			int maxItems = maxVisible + offScreenItems;

			for (int i = 0; i < maxItems; i++)
			{
				if (i >= _maxPosition)
				{
					break;
				}
				GameObject go = Instantiate(itemTemplate);
				go.transform.parent = itemParent;
				go.transform.localScale = Vector3.one;
				_visibleItems.Add(new RecycleItem(i, go));
				go.transform.localPosition = GetPositionForIndex(i);
				_itemInitCallback(go, i);
			}

			scrollView.ResetPosition();
		}

		private void DestroyAllItems()
		{
			// The list is copied and cleared first, so it is already empty while the rows are
			// destroyed.
			List<RecycleItem> itemsToDestroy = new List<RecycleItem>(_visibleItems);
			_visibleItems.Clear();

			foreach (RecycleItem item in itemsToDestroy)
			{
				Destroy(item.go);
			}

			itemsToDestroy.Clear();
		}

		/// <summary>
		/// vis_oldIndex is a position in _visibleItems, and g_newIndex is a data index. An
		/// out-of-range g_newIndex leaves the row untouched. moveToStart must pair with the index
		/// just before the first row, or the list order breaks.
		/// </summary>
		private void MoveItem(int vis_oldIndex, bool moveToStart, int g_newIndex)
		{
			if (g_newIndex >= _maxPosition)
			{
				Debug.LogError(string.Format("UnityRecyclerView tried to init item {0} in a list of size {1}", g_newIndex, _maxPosition));
				return;
			}

			//reposition
			var item = _visibleItems[vis_oldIndex];
			_visibleItems.RemoveAt(vis_oldIndex);
			if (moveToStart)
			{
				_visibleItems.Insert(0, item);
			}
			else
			{
				_visibleItems.Add(item);
			}

			item.global_index = g_newIndex;
			item.go.transform.localPosition = GetPositionForIndex(g_newIndex);
			_itemInitCallback(item.go, g_newIndex);

		}

		private void SetScrollviewStretchers()
		{
			DestroyStretchers();

			// Stretchers are empty widgets of row size at the first and last index. They make the
			// scroll view's content bounds span the whole list while only a few rows exist. An empty
			// list has both at index 0, so none lies above the first row.
			_startStretcher = AddStretcher(GetPositionForIndex(0));

			_endStretcher = AddStretcher(GetPositionForIndex(Mathf.Max(_maxPosition - 1, 0)));
		}

		private void DestroyStretchers()
		{
			if (_startStretcher != null)
			{
				Destroy(_startStretcher);
			}

			if (_endStretcher != null)
			{
				Destroy(_endStretcher);
			}
		}

		private GameObject AddStretcher(Vector3 position)
		{
			GameObject stretcher = new GameObject();
			stretcher.layer = gameObject.layer;
			UIWidget stretchWidget = stretcher.AddComponent<UIWidget>();
			UIWidget itemWidget = itemTemplate.GetComponent<UIWidget>();
			stretchWidget.height = itemWidget.height;
			stretchWidget.width = itemWidget.width;
			stretchWidget.pivot = itemWidget.pivot;
			stretcher.name = "Space Stretcher";
			stretcher.transform.parent = itemParent;
			stretcher.transform.localScale = Vector3.one;
			stretcher.transform.localPosition = position;
			return stretcher;
		}

		/// <summary>
		/// Vertical lists grow downward along negative y. Example: height 100, spacing 10, index 3
		/// gives (0, -330, 0).
		/// </summary>
		private Vector3 GetPositionForIndex(int index)
		{
			switch (scrollView.movement)
			{
				case UIScrollView.Movement.Horizontal:
				{
					return new Vector3(index * (ItemWidth + itemSpacing), 0, 0);
				}
				case UIScrollView.Movement.Vertical:
				{
					return new Vector3(0, -index * (ItemHeight + itemSpacing), 0);
				}
				default:
				{
					Debug.LogWarning("Orientation of UnityRecyclerView is neither Vertical nor Horizontal. Check the linked UIScrollView and verify that the movement is set to Horizontal or Vertical.");
					return new Vector3(0, 0, 0);
				}
			}
		}

		private bool contentFitsScrollView()
		{
			Vector2 panelSize = scrollView.panel.GetViewSize();
			// These bounds cover every child of itemParent, stretchers included, so they span the
			// whole list.
			Vector3 viewSize = NGUIMath.CalculateRelativeWidgetBounds(itemParent).size;
			Vector2 clipSoftness = scrollView.panel.clipSoftness;
			
			//if contentPivot == UIWidget.Pivot.Center, NGUI treats clipSoftness not as it should
			if(scrollView.contentPivot == UIWidget.Pivot.Center)
			{
				clipSoftness = new Vector2(0,0);
			}

			switch (scrollView.movement)
			{
				case UIScrollView.Movement.Horizontal:
				{
					return panelSize.x - clipSoftness.x >= viewSize.x;
				}
				case UIScrollView.Movement.Vertical:
				{
					return panelSize.y - clipSoftness.y >= viewSize.y;
				}
				default:
				{
					Debug.LogWarning("Orientation of UnityRecyclerView is neither Vertical nor Horizontal. Check the linked UIScrollView and verify that the movement is set to Horizontal or Vertical.");
					return panelSize.x >= viewSize.x && panelSize.y >= viewSize.y;
				}
			}
		}

		//we move the content by the value the end stretcher is inside the clipping panel: to the right
		//for horizontal lists (positive x), and down for vertical ones, which grow downward (negative y)
		private Vector3 getOverScroll()
		{
			var endStretcherWidget = _endStretcher.GetComponent<UIWidget>();
			Vector3[] corners = endStretcherWidget.worldCorners;
			Vector3[] panelCorners = clippingPanel.worldCorners;

			Vector3 endElementPos, clippingPanelMin, clippingPanelSoftness;
			
			float endElementRight = 0;
			float clippingPanelRight = 0;
			float clippingPanelClipSoftness = 0;
			float endElementBottom = 0;
			float clippingPanelBottom = 0;
			float clippingPanelYClipSoftness = 0;
			switch (scrollView.movement)
			{
				case UIScrollView.Movement.Horizontal:
				{
					endElementRight = corners[3].x;
					clippingPanelRight = panelCorners[3].x;
					clippingPanelClipSoftness = clippingPanel.clipSoftness.x;
				}
				break;

				case UIScrollView.Movement.Vertical:
				{
					endElementBottom = corners[3].y;
					clippingPanelBottom = panelCorners[3].y;
					clippingPanelYClipSoftness = -clippingPanel.clipSoftness.y;
				}
				break;

				default:
				{
					/* Already warned rest of the file */
					break;
				}
			}
			endElementPos = new Vector3(endElementRight, endElementBottom, 0);
			clippingPanelMin = new Vector3(clippingPanelRight, clippingPanelBottom, 0);
			clippingPanelSoftness = new Vector3(clippingPanelClipSoftness, clippingPanelYClipSoftness, 0);
			endElementPos = clippingPanel.worldToLocal.MultiplyVector(endElementPos);
			clippingPanelMin = clippingPanel.worldToLocal.MultiplyVector(clippingPanelMin) - clippingPanelSoftness;
			return clippingPanelMin - endElementPos;
		}

		private bool ElementIsVisible(RecycleItem element)
		{
			//since things are spawn before their location is initiliazed, checking bounds crossing gives wrong results
			//just check the center visibility - it will have the same result since all cells have the same width/height
			return clippingPanel.IsVisible(element.cached_widget);
		}
	}
}
