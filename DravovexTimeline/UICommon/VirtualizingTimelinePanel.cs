using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dravovex.DataProcess;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Dravovex.Common;

namespace Dravovex.Timeline.UICommon
{
	/// <summary>
	/// Lays out realized containers in one row along the timeline axis and squeezes the items near
	/// either end into stacks. For Left/Right docks the row runs vertically. Only the items in
	/// view, plus PreLoadCount on each side, are realized.
	/// </summary>
	public class VirtualizingTimelinePanel : VirtualizingPanel
	{

		public static readonly DependencyProperty ChildSizeProperty = DependencyProperty.RegisterAttached
			("ChildSize", typeof(Size), typeof(VirtualizingTimelinePanel), new FrameworkPropertyMetadata(Setting.TimelineItemSize, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public Size ChildSize
		{
			get
			{
				return (Size)GetValue(ChildSizeProperty);
			}
			set
			{
				SetValue(ChildSizeProperty, value);
			}
		}

		public static readonly DependencyProperty ChildMarginProperty = DependencyProperty.RegisterAttached
			("ChildMargin", typeof(Thickness), typeof(VirtualizingTimelinePanel), new FrameworkPropertyMetadata(Setting.TimelineItemMargin, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public Thickness ChildMargin
		{
			get
			{
				return (Thickness)GetValue(ChildMarginProperty);
			}
			set
			{
				SetValue(ChildMarginProperty, value);
			}
		}
		/// <summary>
		/// Positions, stack edges and the visible range come from this value, not from the size
		/// passed to MeasureOverride or ArrangeOverride.
		/// </summary>
		public static readonly DependencyProperty ViewportSizeProperty = DependencyProperty.RegisterAttached
			("ViewportSize", typeof(Size), typeof(VirtualizingTimelinePanel), new FrameworkPropertyMetadata(new Size(800, 128), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public Size ViewportSize
		{
			get
			{
				return (Size)GetValue(ViewportSizeProperty);
			}
			set
			{
				SetValue(ViewportSizeProperty, value);
			}
		}

		/// <summary>
		/// Width kept for each edge stack before scaling. It is also the default TranslateOffset.X,
		/// so the first item starts just right of the left stack.
		/// </summary>
		static double StackWidth = 30d;
		/// <summary>
		/// Scroll position before ScaleRatio is applied. Only OnScaledOffsetChanged writes it.
		/// </summary>
		public static readonly DependencyProperty TranslateOffsetProperty = DependencyProperty.RegisterAttached
			("TranslateOffset", typeof(Point), typeof(VirtualizingTimelinePanel),
			new FrameworkPropertyMetadata(new Point(StackWidth, 0), FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
		private Point TranslateOffset
		{
			get
			{
				return (Point)GetValue(TranslateOffsetProperty);
			}
			set
			{
				SetValue(TranslateOffsetProperty, value);
			}
		}

		public static readonly DependencyProperty ScaleRatioProperty = DependencyProperty.RegisterAttached("ScaleRatio", typeof(double), typeof(VirtualizingTimelinePanel),
			new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public double ScaleRatio
		{
			get { return (double)GetValue(ScaleRatioProperty); }
			set { SetValue(ScaleRatioProperty, value); }
		}

		public static readonly DependencyProperty SpreadRatioProperty = DependencyProperty.RegisterAttached("SpreadRatio", typeof(double), typeof(VirtualizingTimelinePanel),
			new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public double SpreadRatio
		{
			get { return (double)GetValue(SpreadRatioProperty); }
			set { SetValue(SpreadRatioProperty, value); }
		}

		public static readonly DependencyProperty SpreadCenterProperty = DependencyProperty.RegisterAttached("SpreadCenter", typeof(double), typeof(VirtualizingTimelinePanel),
			new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public double SpreadCenter
		{
			get { return (double)GetValue(SpreadCenterProperty); }
			set { SetValue(SpreadCenterProperty, value); }
		}


		public static readonly DependencyProperty ScaledOffsetProperty = DependencyProperty.RegisterAttached("ScaledOffset", typeof(double), typeof(VirtualizingTimelinePanel),
			new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, OnScaledOffsetChanged));
		public double ScaledOffset
		{
			// Derived from TranslateOffset and never read from the stored value, so it follows
			// ScaleRatio. X = -200 at ratio 0.5 reads as -100.
			get { return TranslateOffset.X * ScaleRatio; }
			set { SetValue(ScaledOffsetProperty, value); }
		}
		/// <summary>
		/// Stores the offset divided by ScaleRatio, which must not be zero: 30 at ratio 0.5 gives X
		/// = 60. The callback runs only when the stored value changes, so assigning the last value
		/// again does nothing.
		/// </summary>
		private static void OnScaledOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			VirtualizingTimelinePanel panel = sender as VirtualizingTimelinePanel;
			if (panel != null)
			{
				panel.TranslateOffset = new Point((double)e.NewValue / panel.ScaleRatio, panel.TranslateOffset.Y);
			}
		}

		/// <summary>
		/// Cross-axis point that stays put when ScaleRatio shrinks items, because items start at
		/// ScaleCenterY * (1 - ScaleRatio). With 128 and ratio 0.5 the top lands at 64, and a point
		/// 128 down still maps to 128.
		/// </summary>
		public static readonly DependencyProperty ScaleCenterYProperty = DependencyProperty.RegisterAttached("ScaleCenterY", typeof(double), typeof(VirtualizingTimelinePanel), new FrameworkPropertyMetadata(128d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public double ScaleCenterY
		{
			get { return (double)GetValue(ScaleCenterYProperty); }
			set { SetValue(ScaleCenterYProperty, value); }
		}

		public static readonly DependencyProperty PreLoadCountProperty = DependencyProperty.RegisterAttached
			("PreLoadCount", typeof(int), typeof(VirtualizingTimelinePanel),
			new FrameworkPropertyMetadata(3, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
		public int PreLoadCount
		{
			get { return (int)GetValue(PreLoadCountProperty); }
			set { SetValue(PreLoadCountProperty, value); }
		}

		/// <summary>
		/// IsItemsHost makes the owning ItemsControl generate its containers into this panel.
		/// </summary>
		public VirtualizingTimelinePanel()
		{
			IsItemsHost = true;
			Loaded += new System.Windows.RoutedEventHandler(VirtualizingTimelinePanel_Loaded);
		}

		/// <summary>
		/// Bottom/Right docks use the configured center as is. Top/Left measure it from the other
		/// side of the item.
		/// </summary>
		public void ResetUI()
		{
			if (Setting.DockDir == System.Windows.Controls.Dock.Bottom || Setting.DockDir == System.Windows.Controls.Dock.Right)
				ScaleCenterY = Setting.TimelineItemScaleCenter;
			else//Top/Left
				ScaleCenterY = Setting.TimelineItemSize.Width - Setting.TimelineItemScaleCenter;
		}

		public int FirstVisibleItemIndex
		{
			get
			{
				// Worked before scaling, so ScaleRatio cancels out. A 128 slot at X = -300 gives
				// floor(2.34) = 2. A positive X, like the default 30, gives -1, and callers clamp
				// that to 0.
				return (int)Math.Floor(-TranslateOffset.X / (ChildSize.Width + ChildMargin.Left + ChildMargin.Right));
			}
		}
		public double ScaledChildWidth
		{
			get
			{
				// One slot, margins included, after scaling. A 100 item with 14 margins at ratio
				// 0.5 gives 64.
				return (ChildSize.Width + ChildMargin.Left + ChildMargin.Right) * ScaleRatio;
			}
		}




		public int LastVisibleItemIndex
		{
			get
			{
				// Not clamped to the item count. A 100 item, 14 margins, X = 0, width 800 and
				// ratio 1 give ceil(728 / 128) = 6.
				return (int)Math.Ceiling((-TranslateOffset.X - ((ChildSize.Width - ChildMargin.Left) - ChildMargin.Right) + ViewportSize.Width / ScaleRatio)
					/ (ChildSize.Width + ChildMargin.Left + ChildMargin.Right));
			}
		}

		public bool IsCurOffsetValid
		{
			get
			{
				bool bValid = false;
				if (this.OffsetMin <= TranslateOffset.X
					&& TranslateOffset.X <= this.OffsetMax)
					bValid = true;
				return bValid;
			}
		}
		/// <summary>
		/// When every item fits, this equals OffsetMax and nothing scrolls. Otherwise room is left
		/// for the right stack: ten 128 slots in 800 at ratio 1 give 800 - 1280 - 30 = -510.
		/// </summary>
		public double OffsetMin
		{
			get
			{
				var itemsControl = System.Windows.Controls.ItemsControl.GetItemsOwner(this);
				int iChildCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;
				double offsetMin = this.ViewportSize.Width - (iChildCount * (ChildSize.Width + ChildMargin.Left + (ChildMargin.Right)) * ScaleRatio);
				if (offsetMin > 0)
					return StackWidth * ScaleRatio;
				return offsetMin - StackWidth * ScaleRatio;
			}
		}
		public double OffsetMax
		{
			get
			{
				return StackWidth * ScaleRatio;
			}
		}
		public double NextPageOffset
		{
			get
			{
				// Moves one viewport less one item, so one item stays in view across pages. -1000
				// with 800 and a 100 item gives -300, capped at OffsetMax.
				double dNextPageOffset = ScaledOffset + ViewportSize.Width - ChildSize.Width * ScaleRatio;
				if (OffsetMax < dNextPageOffset)
					dNextPageOffset = OffsetMax;
				return dNextPageOffset;
			}
		}
		public double PreviousPageOffset
		{
			get
			{
				double dPrePageOffset = ScaledOffset - ViewportSize.Width + ChildSize.Width * ScaleRatio;
				if (dPrePageOffset < OffsetMin)
					dPrePageOffset = OffsetMin;
				return dPrePageOffset;
			}
		}

		public double ItemCount
		{
			get
			{
				var itemsControl = System.Windows.Controls.ItemsControl.GetItemsOwner(this);
				return itemsControl.Items.Count;
			}
		}

		protected void VirtualizingTimelinePanel_Loaded(object sender, RoutedEventArgs e)
		{
			ScaledOffset = Setting.MainWinTimelineCanvasLeft;
			ResetUI();
		}


		/// <summary>
		/// Returns the center of the entity's item along the timeline axis.
		/// </summary>
		/// <param name="entity"></param>
		/// <returns></returns>
		private double GetChildLocation(MRUEntity entity)
		{
			ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
			if (itemsControl != null)
			{
				int itemIndex = 0;
				MRUEntity curEntity;
				for (int i = 0; i < itemsControl.Items.Count; i++)
				{
					curEntity = itemsControl.Items[i] as MRUEntity;
					// Items are compared with ==. If none matches, itemIndex stays 0 and the first
					// item's location is returned.
					if (curEntity != null && curEntity == entity)
					{
						itemIndex = i;
						break;
					}
				}
				bool isCovered = false;
				int zIndex = 0;
				var rectChild = CalcChildRect(itemIndex, ref isCovered, ref zIndex);
				var childWidth = ChildSize.Width + ChildMargin.Left + (ChildMargin.Right);
				if (Setting.DockDir == Dock.Top || Setting.DockDir == Dock.Bottom)
					return rectChild.X + rectChild.Width / 2;
				else//Left/Right
					return rectChild.Y + rectChild.Height / 2;
			}
			return 0;
		}

		public Point GetChildScreenLocation(MRUEntity entity)
		{
			// The position is scaled from ViewportSize.Width to the working-area width, offset by
			// the area origin, then divided by the scale from GetScaleValueByDPI.
			var childScreenLocation = new Point();
			double locationX = GetChildLocation(entity);

			TaskBarState taskbarState = App.GetTaskBarState();
			Size scaleValue = (App.app.MainWindow as TimelineMainWin).GetScaleValueByDPI();
			System.Windows.Forms.Screen screen = ScreenHelper.FindScreen(ref Setting.ScreenIndex);
			TimelineMainWin mainWin = System.Windows.Application.Current.MainWindow as TimelineMainWin;
			switch (Setting.DockDir)
			{
				case System.Windows.Controls.Dock.Top:
					if (!APIHelper.IsLandScape() && ScreenHelper.IsVegaLayoutEnable() && ScreenHelper.IsAllowDisplayOnTwoScreens())
					{
						RECT rect = ScreenHelper.GetAppropriatedRect();
						childScreenLocation.X = (rect.left + locationX * rect.Width / ViewportSize.Width) / scaleValue.Width;
					}
					else
					{
						System.Drawing.Rectangle rect = ScreenHelper.GetWorkingArea(screen);
						childScreenLocation.X = (rect.Left + locationX * ScreenHelper.GetWorkingArea(screen).Width / ViewportSize.Width) / scaleValue.Width;
					}
					// Window bottom in pixels, raised by the height freed when ScaleRatio shrinks
					// the items, converted by the window's pixel-to-viewport width ratio.
					childScreenLocation.Y = (ScreenHelper.GetWorkingArea(screen).Top + mainWin.CurrentSize.Height * scaleValue.Height - ViewportSize.Height * (1 - ScaleRatio)
						* (mainWin.CurrentSize.Width * scaleValue.Width / ViewportSize.Width)) / scaleValue.Height;
					break;
				case System.Windows.Controls.Dock.Bottom:
					childScreenLocation.X = (ScreenHelper.GetWorkingArea(screen).Left + locationX * ScreenHelper.GetWorkingArea(screen).Width / ViewportSize.Width) / scaleValue.Width;

					childScreenLocation.Y = (ScreenHelper.GetWorkingArea(screen).Bottom - mainWin.CurrentSize.Height * scaleValue.Height + ViewportSize.Height * (1 - ScaleRatio)
						* (mainWin.CurrentSize.Width * scaleValue.Width / ViewportSize.Width)) / scaleValue.Height;
					break;
				case System.Windows.Controls.Dock.Left:
				default:
					break;
			}
			return childScreenLocation;
		}

		public double? CalcNewOffsetByTime(DateTime time)
		{
			if (Setting.IsCreationMode)
				return CalcNewOffsetByCreateTime(time);
			else
				return CalcNewOffsetByLastAccessTime(time);
		}

		public bool IsChildDataContext(MRUEntity entity)
		{
			// True only for entities whose container is currently realized.
			foreach (ContentPresenter presenter in Children)
			{
				if (presenter.DataContext == entity)
					return true;
			}
			return false;
		}



		public TimelineItem GetChildItemAtPos(Point pos)
		{
			// Only a hit on an Image whose grandparent is a ContentPresenter counts. Each
			// container's first visual child is taken to be the TimelineItem.
			var hitTestResult = InputHitTest(pos);
			Image image;
			DependencyObject parent;
			ContentPresenter presenter;
			TimelineItem curItem;
			TimelineItem targetItem = null;

			if (hitTestResult != null)
			{
				image = hitTestResult as Image;
				if (image != null)
				{
					parent = VisualTreeHelper.GetParent(image);
					if (parent != null)
					{
						presenter = VisualTreeHelper.GetParent(parent) as ContentPresenter;
						if (presenter != null && presenter.DataContext != null)
						{
							foreach (UIElement element in Children)
							{
								curItem = VisualTreeHelper.GetChild(element, 0) as TimelineItem;
								if (curItem != null && curItem.Entity == presenter.DataContext)
								{
									targetItem = curItem;
									break;
								}
							}
						}
					}

				}
			}
			return targetItem;
		}

		public void RefreshChildContents()
		{
			TimelineItem curItem;
			foreach (UIElement element in Children)
			{
				curItem = VisualTreeHelper.GetChild(element, 0) as TimelineItem;
				if (curItem != null)
					curItem.RefreshContent();
			}
			// Called directly so label hiding is redone against the refreshed text.
			ArrangeOverride(new Size(0, 128));
		}

		private double? CalcNewOffsetByLastAccessTime(DateTime lastAccessTime)
		{
			// The first item in list order whose date is on or before time is put at OffsetMax.
			// Index 3 with a 64 slot and OffsetMax 30 gives -162. If none matches, the last item
			// goes there. Null with no owner or no items. Not clamped to OffsetMin.
			var itemsControl = ItemsControl.GetItemsOwner(this);
			if (itemsControl != null)
			{
				if (itemsControl.Items.Count == 0)
				{
					return null;
				}
				double entityIndex = 0;
				MRUEntity curEntity = null;
				for (int i = 0; i < itemsControl.Items.Count; i++)
				{
					curEntity = itemsControl.Items[i] as MRUEntity;
					if (curEntity != null)
					{
						if (curEntity.LastAccessTime.Date <= lastAccessTime)
						{
							entityIndex = i;
							return (-entityIndex) * ScaledChildWidth + OffsetMax;
						}
					}
				}
				return (1 - itemsControl.Items.Count) * ScaledChildWidth + OffsetMax;
			}
			return null;
		}
		private double? CalcNewOffsetByCreateTime(DateTime createTime)
		{
			// Same search as CalcNewOffsetByLastAccessTime, on CreateTime.
			var itemsControl = ItemsControl.GetItemsOwner(this);
			if (itemsControl != null)
			{
				if (itemsControl.Items.Count == 0)
				{
					return null;
				}
				double entityIndex = 0;
				for (int i = 0; i < itemsControl.Items.Count; i++)
				{
					MRUEntity entity = itemsControl.Items[i] as MRUEntity;
					if (entity != null)
					{
						if (entity.CreateTime.Date <= createTime)
						{
							entityIndex = i;
							return (-entityIndex) * ScaledChildWidth + OffsetMax;
						}
					}
				}
				return (1 - itemsControl.Items.Count) * ScaledChildWidth + OffsetMax;
			}
			return null;
		}


		protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
		{
			// Drops containers of removed, replaced or moved items so children stay in step with
			// generator positions. Add and Reset are left to the next measure.
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Move:
					RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
					break;
			}
		}
		protected Rect CalcChildRect(int itemIndex, ref bool isCovered, ref int zIndex)
		{
			// Position steps by a full slot while width leaves out the margins, so the margins
			// show as gaps. The item counts as covered unless it ends at least 108 wide before
			// scaling. zIndex is that width, so less-squeezed items draw on top.
			isCovered = true;
			var rectChild = new Rect(TranslateOffset.X * ScaleRatio + itemIndex * ScaledChildWidth,//Offset
					  ScaleCenterY * (1 - ScaleRatio),
					  ChildSize.Width * ScaleRatio,
					  ChildSize.Height * ScaleRatio);//Location & Size

			var stackWidth = StackWidth * ScaleRatio;
			double maxScale = 1.0 / 6;
			//left covered
			if (rectChild.X < stackWidth)
			{
				// Overshoot past the left stack edge is cut to one sixth: X = -90 at ratio 1
				// becomes 10.
				rectChild.X = maxScale * (rectChild.X - stackWidth) + stackWidth;

				// The shrink factor ((100 + X) / (100 + stack))^2 is 1 at the edge and (110/130)^2
				// ≈ 0.72 at X = 10. Y then recentres the smaller item.
				rectChild.Width = rectChild.Width * ((100 + rectChild.X) / (100 + stackWidth)) * ((100 + rectChild.X) / (100 + stackWidth));

				double tempheight = rectChild.Height;
				rectChild.Height = rectChild.Height * ((100 + rectChild.X) / (100 + stackWidth)) * ((100 + rectChild.X) / (100 + stackWidth));

				rectChild.Y = ScaleCenterY * (1 - ScaleRatio) + (tempheight - rectChild.Height) / 2;
			}
			//right covered
			else if (rectChild.Right > ViewportSize.Width - stackWidth)
			{
				// Overshoot past the right stack edge is halved. Right 870, width 100, viewport
				// 800 and stack 30 give X = 720.
				rectChild.X = 3 * maxScale * (rectChild.Right - ViewportSize.Width + stackWidth) + ViewportSize.Width - stackWidth - rectChild.Width;

				var tempwidth = rectChild.Width;
				// With ChildSize equal to Setting.TimelineItemSize the factor is 1 at the stack
				// edge, so size has no jump there. At X = 720 it is (280/330)^2 ≈ 0.72.
				rectChild.Width = rectChild.Width * ((200 + ViewportSize.Width - rectChild.X) / (200 + stackWidth + Setting.TimelineItemSize.Width * ScaleRatio))
					* ((200 + ViewportSize.Width - rectChild.X) / (200 + stackWidth + Setting.TimelineItemSize.Width * ScaleRatio));

				var tempheight = rectChild.Height;
				rectChild.Height = rectChild.Height * ((200 + ViewportSize.Width - rectChild.X) / (200 + stackWidth + Setting.TimelineItemSize.Height * ScaleRatio))
					* ((200 + ViewportSize.Width - rectChild.X) / (200 + stackWidth + Setting.TimelineItemSize.Height * ScaleRatio));

				rectChild.Y = ScaleCenterY * (1 - ScaleRatio) + (tempheight - rectChild.Height) / 2;
			}

			if (rectChild.X < 0 - 0 * ScaleRatio)
				rectChild.X = 0 - 0 * ScaleRatio;
			if (rectChild.Right > ViewportSize.Width + 0 * ScaleRatio)
				rectChild.X = ViewportSize.Width + 0 * ScaleRatio - rectChild.Width;

			if (rectChild.Width >= 108d * ScaleRatio)
				isCovered = false;
			zIndex = (int)(rectChild.Width / ScaleRatio);

			// Applied after clamping. A ratio of 1 leaves X alone and 0 puts every item at
			// SpreadCenter. Center 400, X 100 and ratio 0.5 give 250.
			rectChild.X = SpreadCenter - (SpreadCenter - rectChild.X) * SpreadRatio;

			if (Setting.DockDir == System.Windows.Controls.Dock.Top || Setting.DockDir == System.Windows.Controls.Dock.Bottom)
				return rectChild;
			else
				return new Rect(rectChild.Y, rectChild.X, rectChild.Height, rectChild.Width);
		}
		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
		{
			// Each child up to and including the new one loses one ZIndex step. ArrangeOverride
			// later overwrites ZIndex from CalcChildRect.
			if (visualAdded != null)
			{
				var count = Children.Count;
				UIElement uiElement = null;
				for (int i = 0; i < count; i++)
				{
					uiElement = Children[i] as UIElement;
					uiElement.SetValue(ZIndexProperty, (int)uiElement.GetValue(ZIndexProperty) - 1);
					if (uiElement.Equals(visualAdded))
						break;
				}
			}
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);
		}

		/// <summary>
		/// Children must be in item order, as SetUpLogicalChildren keeps them.
		/// </summary>
		protected override Size ArrangeOverride(Size newVisualRange)
		{
			var itemGenerator = this.ItemContainerGenerator;

			int startIndex = this.FirstVisibleItemIndex;

			startIndex -= this.PreLoadCount;

			startIndex = startIndex >= 0 ? startIndex : 0;

			int endIndex = LastVisibleItemIndex;

			endIndex += this.PreLoadCount;

			var itemsControl = System.Windows.Controls.ItemsControl.GetItemsOwner(this);
			if (itemsControl != null)
			{
				var itemsCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

				if (endIndex >= itemsCount)
					endIndex = itemsCount - 1;
			}
			if (itemGenerator != null && Children.Count > 0)
			{
				var childItemWidth = ChildSize.Width + (ChildMargin.Left) + ChildMargin.Right;
				var childScale = ScaleRatio;

				TimelineItem childEarlierItem = null;
				ScreenHelper.FindScreen(ref Setting.ScreenIndex);

				for (int uiChildIndex = 0; uiChildIndex < this.Children.Count; uiChildIndex++)
				{
					var element = this.Children[uiChildIndex];
					var curItem = VisualTreeHelper.GetChild(element, 0) as TimelineItem;
					// Reset first, because the checks below may hide the label again.
					curItem.DescriptorVisible = System.Windows.Visibility.Visible;
					var index = itemGenerator.IndexFromGeneratorPosition(new GeneratorPosition(uiChildIndex, 0));
					bool isCovered = false;
					int zIndex = 0;

					if (element != null)
					{
						Rect rectChild = CalcChildRect(index, ref isCovered, ref zIndex);

						element.SetValue(ZIndexProperty, zIndex);

						// Opacity follows the width before scaling: 64 gives 0.5.
						element.Opacity = zIndex / 128.0;

						element.Arrange(rectChild);
					}

					//Hide this descriptor since its date is same with the one at its left.
					if (uiChildIndex > 0)
					{
						// A label matching its left neighbour's, ignoring case, is hidden. The
						// exception is the item just shown in place of a covered neighbour.
						var earlierElement = this.Children[uiChildIndex - 1];
						if (earlierElement != null)
						{
							var earlierItem = VisualTreeHelper.GetChild(earlierElement, 0) as TimelineItem;
							if (curItem != null && earlierItem != null)
							{
								if (string.Compare(curItem.LbDescription.Text.ToString(), earlierItem.LbDescription.Text.ToString(), true)==0)
								{
									if (curItem != childEarlierItem)
									{
										curItem.DescriptorVisible = System.Windows.Visibility.Hidden;
									}
								}


							}
						}

					}

					// A covered item passes its label to the next child and marks it, so the
					// duplicate check leaves it visible.
					if(isCovered)
					{
						curItem.DescriptorVisible = System.Windows.Visibility.Hidden;
						if(uiChildIndex < this.Children.Count - 1)
						{
							var laterElement = this.Children[uiChildIndex+1];
							var laterItem = VisualTreeHelper.GetChild(laterElement,0) as TimelineItem;
							if(laterItem!=null)
							{
								laterItem.DescriptorVisible = System.Windows.Visibility.Visible;
								childEarlierItem = laterItem;
							}
						}

					}
				}
			}

			return base.ArrangeOverride(newVisualRange);
		}

		protected override Size MeasureOverride(Size constraintSize)
		{
			SetUpLogicalChildren(constraintSize);
			return base.MeasureOverride(constraintSize);
		}

		protected void SetUpLogicalChildren(Size newViewport)
		{
			UIElementCollection children = this.InternalChildren;
			var childItemWidth = ChildSize.Width + (ChildMargin.Left) + ChildMargin.Right;
			var childScale = ScaleRatio;

			int startIndex = this.FirstVisibleItemIndex;
			startIndex -= this.PreLoadCount;
			startIndex = startIndex >= 0 ? startIndex : 0;

			int endIndex = LastVisibleItemIndex;
			endIndex += this.PreLoadCount;

			var itemsControl = System.Windows.Controls.ItemsControl.GetItemsOwner(this);
			if (itemsControl != null && itemsControl.HasItems)
			{
				var itemsCount = itemsControl.Items.Count;
				if (endIndex >= itemsCount)
					endIndex = itemsCount - 1;

				var itemGenerator = this.ItemContainerGenerator;

				var currentIndexPosition = itemGenerator.GeneratorPositionFromIndex(startIndex);
				// Offset 0 means startIndex already has a container at Index. Otherwise a new one
				// goes right after it.
				var childPosition = currentIndexPosition.Offset == 0 ? currentIndexPosition.Index : currentIndexPosition.Index + 1;

				// true makes the generator also return realized containers, with isNewlyRealized
				// false.
				using (IDisposable disp = itemGenerator.StartAt(currentIndexPosition, GeneratorDirection.Forward, true))
				{
					for (int itemIndex = startIndex; itemIndex <= endIndex; itemIndex++, childPosition++)
					{

						bool isNewlyRealized;
						UIElement child = itemGenerator.GenerateNext(out isNewlyRealized) as UIElement;
						if (child != null)
						{
							if (isNewlyRealized)
							{
								// Inserting at childPosition keeps children in item order, which
								// the generator-position lookups rely on.
								if (children.Count <= childPosition)
								{
									// Add it as the last child
									this.AddInternalChild(child);
								}
								else
								{
									// Add the child element at a certain index
									this.InsertInternalChild(childPosition, child);
								}
								itemGenerator.PrepareItemContainer(child);
							}

							int zIndex = 0;
							bool isCovered = false;
							Rect rectChild = CalcChildRect(itemIndex, ref isCovered, ref zIndex);

							// Measured at its drawn size, shrink included.
							child.Measure(new Size(rectChild.Width, rectChild.Height));
						}
					}
				}

				// Runs backwards so removals don't shift unchecked children. The generator entry
				// goes along with the child.
				for (int uiChildIndex = children.Count - 1; uiChildIndex >= 0; uiChildIndex--)
				{
					UIElement child = this.Children[uiChildIndex];
					var childGeneratorPos = new GeneratorPosition(uiChildIndex, 0);
					int itemIndex = itemGenerator.IndexFromGeneratorPosition(childGeneratorPos);
					if (itemIndex < startIndex || itemIndex > endIndex)
					{
						itemGenerator.Remove(childGeneratorPos, 1);
						this.RemoveInternalChildRange(uiChildIndex, 1);
					}
				}
			}

		}


	}
}
