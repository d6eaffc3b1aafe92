/*
 * Hosts a drawing that can be zoomed and dragged inside a ScrollViewer. On first render it
 * rebuilds the horizontal scroll bar's row into a dock panel that holds a print button, a page
 * selector and a scale selector. Mouse handlers on the scroll viewer share m_lastDragPoint for
 * panning. Wheel actions and scale changes record an anchor point on the grid, and
 * OnScrollViewerScrollChanged uses it once the extent changes to scroll that point back under the
 * pointer or the viewport center. Page and scale properties forward to the selectors and fall back
 * to defaults until those selectors exist. CreatePrintingVisual draws separately, scaling paper
 * sizes from ScrollPrintViewPrinting.ToMm onto the printer's printable area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Printing;
using System.Windows.Markup;
using System.Windows.Automation;

namespace MgView
{
	public partial class MgViewer : UserControl
	{
		/// <summary>
		/// Grid point that sat at the viewport center right after the last scale change; it is
		/// never cleared, so later extent changes with no wheel anchor re-center on it.
		/// </summary>
		Point? m_lastCenterPositionOnTarget;
		/// <summary>
		/// Grid point under the mouse at the last wheel action; the next extent change consumes it
		/// and clears it.
		/// </summary>
		Point? m_lastMousePositionOnTarget;
		/// <summary>
		/// Pointer position in scroll viewer coordinates during a drag; null means no drag is in
		/// progress.
		/// </summary>
		Point? m_lastDragPoint;
        /// <summary>
        /// Called after the page selector changes page; its return value goes back to the selector.
        /// </summary>
        public Func<object, int, bool> OnSelectedPageChangedEvent = null;
		public Action<object, EventArgs> OnPrintoutEvent = null;
        /// <summary>
        /// The scale selector, page selector and print button stay null until OnRender builds the
        /// bar, unless the PageCount setter creates the page selector earlier.
        /// </summary>
        ScaleSelector m_ss = null;
        PageSelector m_ps = null;
		Button m_btn = null;
		public MgViewer()
		{
			InitializeComponent();

			scrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
			scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
			scrollViewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
			scrollViewer.PreviewMouseWheel += OnPreviewMouseWheel;
			scrollViewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
			scrollViewer.MouseMove += OnMouseMove;
		}
		/// <summary>
		/// Reads 0 and ignores writes until grid exists; the grid width is also the divisor in the
		/// zoom anchor math.
		/// </summary>
		public double PageWidth { get { return grid != null ? grid.Width : 0; } set { if (grid != null) grid.Width = value; } }
		public double PageHeight { get { return grid != null ? grid.Height : 0; } set { if (grid != null) grid.Height = value; } }
		/// <summary>
		/// Pans by the movement since the previous event: moving the mouse 30 px right scrolls the
		/// offset 30 px left, so the content follows the pointer.
		/// </summary>
		void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (m_lastDragPoint.HasValue)
			{
				Point posNow = e.GetPosition(scrollViewer);

                double dX = posNow.X - m_lastDragPoint.Value.X;
				double dY = posNow.Y - m_lastDragPoint.Value.Y;

				// Updated before scrolling so each delta is measured from the last event, not from
				// the start of the drag.
				m_lastDragPoint = posNow;
				scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);

			}
		}
		/// <summary>
		/// A drag starts only when the press lands inside the viewport, so presses on the scroll
		/// bars do not pan; capture keeps MouseMove arriving while the pointer is outside.
		/// </summary>
		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point posNow = e.GetPosition(scrollViewer);

            if (posNow.X <= scrollViewer.ViewportWidth && 
                posNow.Y < scrollViewer.ViewportHeight)
            {
                scrollViewer.Cursor = Cursors.SizeAll;
                m_lastDragPoint = posNow;

                Mouse.Capture(scrollViewer);
            }
		}

		/// <summary>
		/// Wheel input goes to the first matching target in this order: page selector, scale
		/// selector (or Ctrl anywhere), horizontal scroll bar, then vertical scrolling; each stage
		/// sets Handled so later stages are skipped.
		/// </summary>
		void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
            // Only with more than one page and the pointer over the selector; wheel up moves to
            // the next page value and wheel down to the previous one.
            if(m_ps != null &&
                m_ps.PageCount > 1 &&
                VisualTreeHelper.HitTest(m_ps, e.GetPosition(m_ps))!=null)
            {
				m_lastMousePositionOnTarget = Mouse.GetPosition(grid);

				if (e.Delta > 0)
				{
					m_ps.Value++;
				}
				if (e.Delta < 0)
				{
					m_ps.Value--;
				}
				e.Handled = true;
            }

            if (!e.Handled)
            {
                // Requires Ctrl alone; Ctrl+Shift does not count.
                bool bIsCtrlDown = (Keyboard.Modifiers == ModifierKeys.Control);
                if (bIsCtrlDown || m_ss!=null)
                {
                    HitTestResult result; 
                    if (m_ss != null)
                        result = VisualTreeHelper.HitTest(m_ss, e.GetPosition(m_ss));
                    else
                        result = null;

                    // Ctrl zooms wherever the pointer is, otherwise the pointer must be over the
                    // scale selector; each notch moves ScaleOrgn by 10.
                    if (m_ss != null && (bIsCtrlDown || result != null))
                    {
                        m_lastMousePositionOnTarget = Mouse.GetPosition(grid);

                        if (e.Delta > 0)
                        {
                            m_ss.ScaleOrgn += 10;
                        }
                        if (e.Delta < 0)
                        {
                            m_ss.ScaleOrgn -= 10;
                        }
                        e.Handled = true;
                    }
                }
            }
            
            // Shared by both scroll branches, but only one of them runs because the horizontal
            // branch sets Handled.
            double d = 0;
            if(!e.Handled)
            {
				ScrollBar scb = ScrollViewerHorizontalScrollBar;
				if (scb != null && VisualTreeHelper.HitTest(scb, e.GetPosition(scb)) != null)
				{
					m_lastMousePositionOnTarget = Mouse.GetPosition(grid);

					if (e.Delta > 0)
					{
						// The step is a tenth of the viewport with a floor of 20: a 600 px
						// viewport scrolls 60, a 150 px one scrolls 20.
						d -= Math.Max(scrollViewer.ViewportWidth / 10, 20);
					}
					if (e.Delta < 0)
					{
						d += Math.Max(scrollViewer.ViewportWidth / 10, 20);
					}
					scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + d);
					e.Handled = true;
				}
            }
            
            if (!e.Handled)
            {
				// The anchor only matters if the extent later changes, and it stays set until that
				// change consumes it.
				m_lastMousePositionOnTarget = Mouse.GetPosition(grid);

				if (e.Delta > 0)
				{
                    
					d -= Math.Max(scrollViewer.ViewportHeight / 10, 20);
				}
				if (e.Delta < 0)
				{
					d += Math.Max(scrollViewer.ViewportHeight / 10, 20);
				}
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + d);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Ends any drag and releases the capture taken on button down.
		/// </summary>
		void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			scrollViewer.Cursor = Cursors.Arrow;
			scrollViewer.ReleaseMouseCapture();
			m_lastDragPoint = null;
		}

		/// <summary>
		/// Scale selector callback: applies a uniform scale and records the grid point at the
		/// viewport center, so OnScrollViewerScrollChanged can keep that point centered.
		/// </summary>
		void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			scaleTransform.ScaleX = e.NewValue;
			scaleTransform.ScaleY = e.NewValue;
			var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2,
																			 scrollViewer.ViewportHeight / 2);
			m_lastCenterPositionOnTarget = scrollViewer.TranslatePoint(centerOfViewport, grid);
		}

		/// <summary>
		/// Example: the anchor was grid (100,50) and the pointer now maps to grid (80,40), so dX is
		/// -20; with extent width 2000 and grid width 1000 the multiplier is 2, and the offset
		/// grows by 40 to bring (100,50) back under the pointer.
		/// </summary>
		void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Only extent changes, as from zooming, are handled; ordinary scrolling passes
			// through.
			if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
			{
				Point? targetBefore = null;
				Point? targetNow = null;

				// A pending wheel anchor takes precedence over the stored center point.
				if (!m_lastMousePositionOnTarget.HasValue)
				{
					if (m_lastCenterPositionOnTarget.HasValue)
					{
						var centerOfViewport = new Point(scrollViewer.ViewportWidth / 2,
																						 scrollViewer.ViewportHeight / 2);
						Point centerOfTargetNow = scrollViewer.TranslatePoint(centerOfViewport, grid);

						targetBefore = m_lastCenterPositionOnTarget;
						targetNow = centerOfTargetNow;                        
					}
				}
				else
				{
					targetBefore = m_lastMousePositionOnTarget;
					targetNow = Mouse.GetPosition(grid);

					m_lastMousePositionOnTarget = null;
				}

				if (targetBefore.HasValue)
				{
					double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
					double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

					double multiplicatorX = e.ExtentWidth / grid.Width;
					double multiplicatorY = e.ExtentHeight / grid.Height;

					double newOffsetX = scrollViewer.HorizontalOffset -
															 dXInTargetPixels * multiplicatorX;
					double newOffsetY = scrollViewer.VerticalOffset -
															 dYInTargetPixels * multiplicatorY;

					// NaN appears when grid.Width or grid.Height is NaN, as for an unset size, or
					// when a 0 extent is divided by a 0 size; the scroll is then skipped.
					if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
					{
						return;
					}

					scrollViewer.ScrollToHorizontalOffset(newOffsetX);
					scrollViewer.ScrollToVerticalOffset(newOffsetY);
				}
			}
		}

		/// <summary>
		/// Finds the bar by its template part name; throws when there is no template, and returns
		/// null if the part is missing or is not a ScrollBar.
		/// </summary>
		ScrollBar ScrollViewerHorizontalScrollBar
		{
			get
			{
				if (scrollViewer == null || scrollViewer.Template == null) throw new Exception();
				return scrollViewer.Template.FindName("PART_HorizontalScrollBar", scrollViewer) as ScrollBar;
			}
		}
        /// <summary>
        /// Null until the scale selector exists; writes are ignored until then.
        /// </summary>
        public double? Scale
        {
            get {
                return m_ss!=null?m_ss.Scale:null;
            }
            set {
                if (m_ss!=null) m_ss.Scale = (double)value;
            }
        }
		public Visibility PrintoutButtonVisibility {
			get
			{
				return m_btn == null ? Visibility.Collapsed : m_btn.Visibility;
			}
			set
			{
				if (m_btn != null)
					m_btn.Visibility = value;
			}
		}
		/// <summary>
		/// Reads 0 and ignores writes until the page selector exists.
		/// </summary>
		public int CurrentPage
		{
			get
			{
				return m_ps == null ? 0 : m_ps.Value;
			}
			set
			{
				if (m_ps != null)
					m_ps.Value = value;
			}
		}
        /// <summary>
        /// True when there is no page selector; otherwise an index past the end of IsPrintout gives
        /// false.
        /// </summary>
        public bool IsPrintout(int nPage)
        {
            return m_ps == null || (m_ps.IsPrintout.Length > nPage && m_ps.IsPrintout[nPage]);
        }
        public int PrintoutPageCount
        {
            get
            {
                return m_ps.PrintoutPageCount;
            }
        }
		/// <summary>
		/// The getter sums all entries of Pages and returns 1 with no selector; the setter creates
		/// the selector if needed, replaces Pages with a single entry and enables the selector only
		/// for more than one page.
		/// </summary>
		public int PageCount
		{
			get
			{
				return m_ps != null && m_ps.Pages != null ? m_ps.Pages.Sum() : 1;
			}
			set
			{
				if (m_ps == null)
					m_ps = new PageSelector();
				if (m_ps != null)
				{
					m_ps.IsEnabled = value > 1;
					m_ps.Pages = new int[] { value };
				}
			}
		}
        /// <summary>
        /// Each call replaces dgGraph's content with whatever the action draws; disposing the
        /// context commits it.
        /// </summary>
        public void Draw(Action<DrawingContext> action)
        {
            using (var dc = dgGraph.Open())
                action(dc);
        }
        /// <summary>
        /// The action draws in the paper units returned by ToMm, and the scale maps them onto the
        /// printable area; X and Y are scaled separately, so the drawing may stretch to fill.
        /// </summary>
        public Visual CreatePrintingVisual(PrintDialog dialog, Action<DrawingContext, double, double> action)
        {
            var drawingVisual = new DrawingVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                PageMediaSize size = dialog.PrintTicket.PageMediaSize;

                var paperWidth = ScrollPrintViewPrinting.ToMm(size.Width.Value);
                var paperHeight = ScrollPrintViewPrinting.ToMm(size.Height.Value);

                // Landscape swaps the sizes, so A4 portrait 210×297 is drawn as 297×210.
                if (dialog.PrintTicket.PageOrientation == System.Printing.PageOrientation.Landscape)
                {
                    var swap=paperWidth;

                    paperWidth = paperHeight;
                    paperHeight = swap;
                }

                var pageSize = new Rect(0, 0, paperWidth, paperHeight);

                var dResolutionX = dialog.PrintableAreaWidth / pageSize.Width;
                var dResolutionY = dialog.PrintableAreaHeight / pageSize.Height;

                var dNewPositionOffsetX = (dialog.PrintableAreaWidth - dResolutionX * pageSize.Width) / 2;
                var dNewPositionOffsetY = (dialog.PrintableAreaHeight - dResolutionY * pageSize.Height) / 2;

                dc.PushTransform(new TranslateTransform(-pageSize.Left*dResolutionX + dNewPositionOffsetX, -pageSize.Top*dResolutionY + dNewPositionOffsetY));
                dc.PushTransform(new ScaleTransform(dResolutionX, dResolutionY));

                action(dc, paperWidth, paperHeight);

                // Pops the scale first and then the translation, the reverse of the order they
                // were pushed.
                dc.Pop();
                dc.Pop();
            }
            return drawingVisual;
        }
        /// <summary>
        /// Searches only queues on the local print server.
        /// </summary>
        public bool CheckPrintQueueName(string strPrintQueueName)
        {
            var printServer = new LocalPrintServer();
            try
            {
                // This is an exact, case-sensitive name match. The queues and the server are
                // disposed even when the loop returns early.
                using (var queues = printServer.GetPrintQueues())
                    foreach (var pq in queues)
                        using (pq)
                            if (pq.Name == strPrintQueueName)
                                return true;
            }
            finally
            {
                printServer.Dispose();
            }
            return false;
        }
        
		/// <summary>
		/// Invoked after OnRender has built the bottom bar.
		/// </summary>
		public Action OnMgViewerActivated = null;
		/// <summary>
		/// The rebuild runs once: after the scroll bar moves into the dock panel its parent is no
		/// longer a Grid, so later renders skip it.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			var scb = ScrollViewerHorizontalScrollBar;
			if (scb != null && scb.Parent is Grid)
			{
				scb.ToolTip = "左右移動";
				var gridManager = scb.Parent as Grid;
				// The bar must leave the grid before it is added to the dock panel, because an
				// element can have only one parent.
				gridManager.Children.Remove(scb);

				var dp = new DockPanel();
				dp.Background = scb.Background;
				dp.LastChildFill = true;

				// The dock panel takes over the scroll bar's row in the grid.
				Grid.SetRow(dp, Grid.GetRow(scb));

				m_btn = new Button();

				var dpbtn = new DockPanel();

				ImageSource imgSrc = new ImageSourceConverter().ConvertFromString("pack://application:,,,/MgView;component/Resources/printer_16.png") as ImageSource;
				var img = new Image { Source = imgSrc };
				m_btn.Content = dpbtn;
				m_btn.Width = 54;
				m_btn.Height = 20;
				m_btn.ToolTip = "印刷";
				m_btn.Padding = new Thickness(0);

				dpbtn.Children.Add(img);
				DockPanel.SetDock(img, Dock.Left);
				
				var text = new Label { Content = "印刷" };
				text.Padding = new Thickness(0);
				text.Margin=new Thickness(4,0,0,0);
				text.Height = 16;
				text.VerticalAlignment=System.Windows.VerticalAlignment.Center;
				text.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
				dpbtn.Children.Add(text);

				m_btn.Margin = new Thickness(0, 0, 4, 0);
				dp.Children.Add(m_btn);

				// Clicks are forwarded only when there is a page to print and a handler is set.
				m_btn.Click += (object sender, RoutedEventArgs e) =>
				{
					if (PrintoutPageCount > 0 && OnPrintoutEvent != null)
						OnPrintoutEvent(sender, e);
				};
                
				// Keeps a selector already configured through the PageCount setter; a new one gets
				// PageCount, which reads 1 while m_ps is still null.
				if (m_ps == null)
				{
					m_ps = new PageSelector();
					m_ps.Pages = new int[] { PageCount };
				}
                if(m_ps!=null)
                {
					// Syncs CurrentPage first, then returns false when no handler is attached.
					m_ps.OnSelectedPageChangeEvent = (object sender, int nPage) =>
					{
						CurrentPage = nPage;
                        if (OnSelectedPageChangedEvent == null) 
                            return false;
                        return OnSelectedPageChangedEvent(sender, nPage);
					};
					m_ps.Width = 180;
					m_ps.Height = 20;
                    m_ps.IsEnabled = PageCount > 1;
					dp.Children.Add(m_ps);
                }
                
                if (m_ss == null)
                {
                    m_ss = new ScaleSelector();
                    m_ss.Width = 152;
                    m_ss.Height = 20;
                    m_ss.MinConvScale = 0.4;
                    m_ss.MaxConvScale = 20.0;

					m_ss.ScaleChanged = OnSliderValueChanged;

                    DockPanel.SetDock(m_ss, Dock.Right);

                    dp.Children.Add(m_ss);
                }

				// Added last so LastChildFill lets the scroll bar take the space left between the
				// button, the page selector and the right-docked scale selector.
				dp.Children.Add(scb);

				gridManager.Children.Add(dp);
				
				if (OnMgViewerActivated != null)
					OnMgViewerActivated();
			}
		}
    }
}
