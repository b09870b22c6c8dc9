using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Diagnostics;

namespace ZENTEFEN.Controls
{
	#region NoExplorer
	/// <summary>
	/// Tab Control Class helping to implement the tab conrol.
	/// </summary>
	public class ETabControl : TabControl
	{
		#region TabPageOrderChangedEventArgs
		/// <summary>
		/// Provides Arguments for our own event to listen to.
		/// </summary>
		public class TabPageOrderChangedEventArgs : EventArgs
		{
			private int oldIndex;
			private int newIndex;
			private TabPage tabPage;

			/// <summary>
			/// Initializes a new instance of the <see cref="TabPageOrderChangedEventArgs"/> class.
			/// </summary>
			/// <param name="oldIndex">The old index the <see cref="TabPage"/> had before reodering.</param>
			/// <param name="newIndex">The new index the <see cref="TabPage"/> has now.</param>
			/// <param name="tabPage">The actual <see cref="TabPage"/> which is moved around.</param>
			public TabPageOrderChangedEventArgs(int oldIndex, int newIndex, TabPage tabPage)
			{
				this.OldIndex = oldIndex;
				this.NewIndex = newIndex;
				this.TabPage = tabPage;
			}

			/// <summary>
			/// Gets or sets the old index the <see cref="TabPage"/> had before reordering.
			/// </summary>
			public int OldIndex
			{
				get { return this.oldIndex; }
				set { this.oldIndex = value; }
			}

			/// <summary>
			/// Gets or sets the new index the <see cref="TabPage"/> has now.
			/// </summary>
			public int NewIndex
			{
				get { return this.newIndex; }
				set { this.newIndex = value; }
			}

			/// <summary>
			/// Gets or sets the actual <see cref="TabPage"/> which is moved around.
			/// </summary>
			public TabPage TabPage
			{
				get { return this.tabPage; }
				set { this.tabPage = value; }
			}
		}
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ETabControl"/> class.
		/// </summary>
		public ETabControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ETabControl"/> class.
		/// </summary>
		/// <param name="allowReorderingOfTabPages">Switch to turn on and off the reodering of the tab pages.</param>
		public ETabControl(bool allowReorderingOfTabPages)
			: this()
		{
			AllowReorderingOfTabPages = allowReorderingOfTabPages;
		}

		public ETabControl(bool allowReorderingOfTabPages, bool selectOnRightClick)
			: this(allowReorderingOfTabPages)
		{
			SelectOnRightClick = selectOnRightClick;
		}
		#endregion

		#region properties
		bool selectOnRightClick = false;
		/// <summary>
		/// Gets or sets the contract if a TabPage should be selected on right mouse click or not
		/// </summary>
		public bool SelectOnRightClick
		{
			get { return selectOnRightClick; }
			set { selectOnRightClick = value; }
		}

		bool allowReorderingOfTabPages = false;
		/// <summary>
		/// Gets or sets the contract if the <see cref="ETabControl"/> allows reordering of <see cref="TabPage"/>s by 
		/// using drag and drop.
		/// </summary>
		public bool AllowReorderingOfTabPages
		{
			get { return this.allowReorderingOfTabPages; }
			set
			{
				if(this.allowReorderingOfTabPages != value)
					this.AllowDrop = this.allowReorderingOfTabPages = value;
			}
		}
		#endregion
		#region overrides
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region hide code

		private void InitializeComponent()
		{
			// avoid flickering
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Is called every time a <see cref="TabPage"/> is dragged arround.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnDragOver(DragEventArgs e)
		{
			// call base method
			base.OnDragOver (e);

			// case: reodering of TabPages is allowed and is currently running
			if(!this.AllowReorderingOfTabPages) return;

			// get mouse position
			Point Pos = new Point(e.X, e.Y);
			Pos = this.PointToClient(Pos);

			// get TabPage which was dragged into
			TabPage Page = this.GetTabPageByTab(Pos);

			// test case if no TabPage was dragged into
			if(Page==null)
			{
				e.Effect = DragDropEffects.None;
				return;
			}

			// test if dragging is allowed at all
			if(!e.Data.GetDataPresent(typeof(TabPage)))
				return;

			// get single item of dragged collection of pages
			TabPage SourcePage = (TabPage) e.Data.GetData(typeof(TabPage));

			// test if thed destination TabPage is not allowed to be dragged
			if(!this.TabPages.Contains(SourcePage))
			{
				e.Effect = DragDropEffects.None;
				return;
			}

			e.Effect = DragDropEffects.Move;

			// get index of dragged page
			int oldIndex = FindIndex(SourcePage);
			int newIndex = this.FindIndex(Page);

			// test case if both indecies are identical 
			if(oldIndex==newIndex) return;

			// get the bounds of the old and new TabPage
			Rectangle oldBounds = this.GetTabRect(oldIndex);
			Rectangle newBounds = this.GetTabRect(newIndex);

			// if we are still in the same row...
			// ...and the new page is further right than the
			// old one do not change the order until the 
			// mouse position goes past the middle of the new page
			if((oldBounds.Top)==(newBounds.Top))
				if(oldIndex<newIndex)
				{
					if(Pos.X<(oldBounds.Left+newBounds.Width))
						return;
				}
				else
					if(Pos.X>(newBounds.Left+newBounds.Width))
					return;

			#region changing order of pages
			// do not know why, but we have to do the following lines:
			this.SuspendLayout();

			// distinguish if we want to drag the page left or right
			bool isDraggedLeft;
			if(newIndex<oldIndex) 
				isDraggedLeft = true;
			else isDraggedLeft = false;

			// temporarily suppress layout of the control while doin reordering
			this.SuspendLayout();

			// tell EForm to sapare our activities while reodering were performed
			this.IsReorderingTabPages = true;

			#region if dragged Left...
			if(isDraggedLeft)
			{
				// init Queue with source page
				Queue myQueue = new Queue();
				TabPage tp = SourcePage;
				myQueue.Enqueue(tp);

				// go from Destination page to Max enqueueing all page
				for(int i=newIndex; i<this.TabPages.Count;i++)
				{
					// but check first whether the page is the source page
					if(this.TabPages[i]==tp) continue;

					myQueue.Enqueue(this.TabPages[i]);					
				}

				// move the page (replacing TabPages[i] one by one loses pages on Mono)
				this.TabPages.Remove(tp);
				this.TabPages.Insert(newIndex, tp);

				// force selection of Source page
				this.SelectedTab = tp;
			}
				#endregion
				#region ... or to right
			else
			{
				// init Queue with source page
				Queue myQueue = new Queue();
				TabPage tp = SourcePage;

				myQueue.Enqueue(tp);

				// go from Destination page to Max enqueueing all page
				for(int i=newIndex;i>=0;i--)
				{
					// but check first whether the page is the source page
					if(this.TabPages[i]==tp) continue;

					myQueue.Enqueue(this.TabPages[i]);					
				}

				// move the page (replacing TabPages[i] one by one loses pages on Mono)
				this.TabPages.Remove(tp);
				this.TabPages.Insert(newIndex, tp);

				// force selection of Source page
				this.SelectedTab = tp;
			}
			#endregion

			// turn off the special treatment of page reodering
			this.IsReorderingTabPages = false;

			this.ResumeLayout(false);
			this.ResumeLayout();
			#endregion

			// Throw event
			OnTabPageOrderChanged(new TabPageOrderChangedEventArgs(oldIndex, newIndex, SourcePage));
		}		   

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// call base method
			base.OnMouseMove (e);

			// test case if Reodering of TabPages is not allowed
			if(!this.AllowReorderingOfTabPages) return;

			// test case that less than two TabPage are present
			if(this.TabPages.Count<2) return;

			if((e.Button & MouseButtons.Left)==MouseButtons.Left)
			{
				if (rectDragBoxFromMouseDown != Rectangle.Empty &&
					!rectDragBoxFromMouseDown.Contains(e.Location))
				{
					// indicate dragging is pending
					this.isDragging = true;
					this.dragOffset = e.Location;
					this.Invalidate();
					// find tab page we want to drag
					System.Windows.Forms.TabPage tab = this.GetTabPageByTab(e.Location);

					if(tab!=null)
					{
						System.Windows.Forms.DragDropEffects  dropEffect = this.DoDragDrop(tab, System.Windows.Forms.DragDropEffects.Move);
					}
					
					this.CalcRectDragBox(e.Location);
					this.isDragging = false;
					this.dragOffset = Point.Empty;
					this.Invalidate();
				}
			}
		}
		#region Supportive methods
		private Rectangle rectDragBoxFromMouseDown;
		private Point dragOffset;

		bool isDragging = false;
		/// <summary>
		/// Gets a boolean indicating whether dragging is
		/// currently taking place or not.
		/// </summary>
		public bool IsDragging
		{
			get{ return this.isDragging; }
		}

		/// <summary>
		/// Gets the <see cref="TabPage"/> which header is located at the position of the incoming point.
		/// </summary>
		/// <param name="pt">Point indicating the position of a TabPage's header.</param>
		/// <returns>TabPage whose header is located at the incoming position.</returns>
		private TabPage GetTabPageByTab(Point pt)
		{
			TabPage result = null;

			for(int i=0;i<this.TabPages.Count;i++)
			{
				if(this.GetTabRect(i).Contains(pt))
				{
					result = this.TabPages[i];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the index of a certain <see cref="TabPage"/> object.
		/// </summary>
		/// <param name="page">TabPage object whose index is to be received.</param>
		/// <returns>Index of the incoming TabPage object.</returns>
		private int FindIndex(TabPage page)
		{
			for(int i=0;i<this.TabPages.Count;i++)
			{
				if(this.TabPages[i]==page) return i;
			}
			return -1;
		}

		/// <summary>
		/// Calculates a rectangle, which does not trigger the call of <see cref="MouseMove"/>-event handler.
		/// </summary>
		/// <param name="p">Point which triggered the recent <see cref="MouseMove"/>-event.-</param>
		protected void CalcRectDragBox(Point p)
		{
			Size dragSize = SystemInformation.DragSize;

			rectDragBoxFromMouseDown = new Rectangle(new Point(p.X - dragSize.Width / 2,
				p.Y - dragSize.Height / 2), dragSize);
		}
		#endregion
		#endregion

		#region own code
		#region events

		/// <summary>
		/// Event is thrown when the order of the TabPages has changed.
		/// </summary>
		public event EventHandler<TabPageOrderChangedEventArgs> TabPageOrderChanged;

		/// <summary>
		/// Event is throw every time a tab page order has changed. 
		/// </summary>
		/// <param name="e">Parameter conveys the index of the TabPage before and after the order has changed as well.</param>
		protected virtual void OnTabPageOrderChanged(TabPageOrderChangedEventArgs e)
		{
			if(this.TabPageOrderChanged!=null)
				this.TabPageOrderChanged(this, e);
		}
		#endregion
		/// <summary>
		/// Event is thrown when another TabPage gets selected.
		/// </summary>
		public event EventHandler SelectedTabPageChanged;

		/// <summary>
		/// Theirs the indicator between our fake selection and the actual selection.
		/// </summary>
		bool isReorderingTabPages = false;

		/// <summary>
		/// Gets or sets a contract, which tells us that we are currently performing 
		/// reordering of the TabPages.
		/// </summary>
		public bool IsReorderingTabPages
		{
			get{ return this.isReorderingTabPages; }
			protected set{ this.isReorderingTabPages = value;}
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged (e);

			// case: we are not reodering the TabPages
			if(!this.IsReorderingTabPages)
			{
				// fire event
				if(this.SelectedTabPageChanged!=null)
					this.SelectedTabPageChanged(this, e);
			}
		} 

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// case right click should select TabPage
			if (this.SelectOnRightClick && (e.Button & MouseButtons.Right)==MouseButtons.Right)
			{
				TabPage tp = GetTabPageByTab(e.Location);
				if (tp != null)
					this.SelectTab(tp);
			}

			base.OnMouseDown (e);
			
			// prevent dragn' dropping TabPages if the mouse moves slowly
			this.CalcRectDragBox(e.Location);
		}
		#endregion
	}
	#endregion
}
