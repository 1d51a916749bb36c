using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Valnelix.UI {
   /// <summary>
   /// Static helpers for drag and drop. All drags share one expand timer, one hovered node and one
   /// dragged-object list.
   /// </summary>
   public static class Dragging {
      public delegate bool DropConditionCallBack_lili(ListViewItem lvi, ListView targetlist, ListViewItem targetitem);
      public delegate bool DropConditionCallBack_lind(ListViewItem lvi, TreeView targettree, TreeNode targetnode);
      public delegate bool DropConditionCallBack_ndli(TreeNode nd, ListView targetlist, ListViewItem targetitem);
      public delegate bool DropConditionCallBack_ndnd(TreeNode nd, TreeView targettree, TreeNode targetnode);
      private static TreeNode _expandingNode = null;
      private static Timer _expandTimer;
      private static List<Object> DraggedObjects = new List<object>();

      /// <summary>
      /// Does nothing after the first call. Once a node is hovered for 750 ms, the tick may expand
      /// it.
      /// </summary>
      public static void InitTimer() {
         if(_expandTimer != null) {
            return;
         }
         _expandTimer = new Timer();
         _expandTimer.Tick += new EventHandler(ExpandTimer_Tick);
         _expandTimer.Interval = 750;
      }

      /// <summary>
      /// Expands only a node that is still selected and collapsed. Otherwise the timer keeps
      /// running and retries on the next tick. Exceptions are swallowed so that a tick never fails.
      /// </summary>
      private static void ExpandTimer_Tick(object sender, EventArgs e) {
         try {
            if(_expandingNode == null || !_expandingNode.IsSelected || _expandingNode.IsExpanded) {
               return;
            }
            _expandingNode.Expand();
            _expandTimer.Stop();
         } catch { }
      }

      /// <summary>
      /// Returns null when no item is under the point.
      /// </summary>
      public static ListViewItem GetTargetItem(ListView targetlist, int x, int y) {
         ListViewItem lvi = targetlist.GetItemAt(x, y);
         return lvi;
      }

      /// <summary>
      /// Drag coordinates are in screen space, so they are converted to list client space first.
      /// </summary>
      public static ListViewItem GetTargetItem(ListView targetlist, DragEventArgs e) {
         Point p = targetlist.PointToClient(new Point(e.X, e.Y));
         return GetTargetItem(targetlist, p.X, p.Y);
      }

      /// <summary>
      /// Restarts the expand countdown only when the hovered node changes. Staying on the same node
      /// keeps the running timer. Hovering over empty space leaves the timer stopped.
      /// </summary>
      private static TreeNode GetTargetNode(TreeView targettree, int x, int y) {
         InitTimer();
         TreeNode nd = targettree.GetNodeAt(x, y);
         if(nd != _expandingNode) {
            _expandTimer.Stop();
         }
         _expandingNode = nd;
         if(nd != null) {
            _expandTimer.Start();
         }
         return nd;
      }

      private static TreeNode _GetTargetNode(TreeView targettree, DragEventArgs e) {
         Point p = targettree.PointToClient(new Point(e.X, e.Y));
         return GetTargetNode(targettree, p.X, p.Y);
      }

      public static TreeNode StartGetTargetNode(TreeView targettree, DragEventArgs e) {
         Point p = targettree.PointToClient(new Point(e.X, e.Y));
         return GetTargetNode(targettree, p.X, p.Y);
      }

      /// <summary>
      /// Use this at drop time. It stops the expand timer and only does a hit test, so no node
      /// expands after the drop.
      /// </summary>
      public static TreeNode GetTargetNode(TreeView targettree, DragEventArgs e) {
         if(_expandTimer != null) {
            _expandTimer.Stop();
         }
         Point p = targettree.PointToClient(new Point(e.X, e.Y));
         return targettree.GetNodeAt(p.X, p.Y);
      }

      /// <summary>
      /// Records the Tags of all selected items, but the drag data holds only lvi.
      /// </summary>
      public static void Start(ListViewItem lvi) {
         DraggedObjects.Clear();
         foreach(ListViewItem item in lvi.ListView.SelectedItems) {
            DraggedObjects.Add(item.Tag);
         }
         lvi.ListView.DoDragDrop(lvi, DragDropEffects.Move);
      }

      public static void Start(TreeNode nd) {
         Start(nd, DragDropEffects.Move);
      }

      public static void Start(TreeNode nd, DragDropEffects effects) {
         DraggedObjects.Clear();
         DraggedObjects.Add(nd.Tag);
         nd.TreeView.DoDragDrop(nd, effects);
      }

      public static ListViewItem GetDraggedItem(DragEventArgs e) {
         return (ListViewItem)e.Data.GetData(typeof(ListViewItem));
      }

      public static TreeNode GetDraggedNode(DragEventArgs e) {
         return (TreeNode)e.Data.GetData(typeof(TreeNode));
      }

      /// <summary>
      /// Returns every selected item of the source list, or the dragged item alone if nothing is
      /// selected. Returns an empty list when the drag data is not a ListViewItem.
      /// </summary>
      public static List<ListViewItem> GetDraggedItems(DragEventArgs e) {
         List<ListViewItem> items = new List<ListViewItem>();
         ListViewItem li = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
         if(li != null) {
            foreach(ListViewItem lvi in li.ListView.SelectedItems) {
               items.Add(lvi);
            }
            if(items.Count == 0) { items.Add(li); }
         }
         return items;
      }

      /// <summary>
      /// Checks whether the dragged ListViewItem or TreeNode may be dropped on the target list
      /// </summary>
      /// <param name="cbli">Condition callback for a dragged ListViewItem</param>
      /// <param name="cbnd">Condition callback for a dragged TreeNode</param>
      /// <returns>
      /// If the callback returns true the Effect is set to DragDropEffects.Copy or DragDropEffects.Move
      /// If the callback returns false the Effect is set to DragDropEffects.None
      /// 
      /// Returns the result of the callback (true/false) or false if there wasn't a ListViewItem or TreeNode with a callback
      /// </returns>
      public static bool Check(ListView targetlist, DragEventArgs e, DropConditionCallBack_lili cbli, DropConditionCallBack_ndli cbnd) {
         ListViewItem lvi = GetDraggedItem(e);
         ListViewItem targetitem = GetTargetItem(targetlist, e);
         TreeNode nd = GetDraggedNode(e);
         bool br;

         // When both kinds of data are present, the ListViewItem callback takes priority.
         if(lvi != null && cbli != null) {
            br = cbli(lvi, targetlist, targetitem);
         } else if(nd != null && cbnd != null) {
            br = cbnd(nd, targetlist, targetitem);
         } else {
            br = false;
         }
         targetlist.SelectedItems.Clear();
         if(br) {
            // Key state bit 4 is Shift, so Shift-drag copies and a plain drag moves.
            e.Effect = ((e.KeyState & 4) != 0) ? DragDropEffects.Copy : DragDropEffects.Move;
         } else {
            e.Effect = DragDropEffects.None;
         }
         return br;
      }

      public static bool Check(TreeView targettree, DragEventArgs e, DropConditionCallBack_lind cbli, DropConditionCallBack_ndnd cbnd) {
         ListViewItem lvi = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
         TreeNode nd = (TreeNode)e.Data.GetData(typeof(TreeNode));
         // Uses the hit test that arms the expand timer, so hovering over a node can expand it.
         TreeNode targetnode = _GetTargetNode(targettree, e);
         bool br=true;

         if(lvi != null && cbli != null) {
            br = cbli(lvi, targettree, targetnode);
         } else if(nd != null && cbnd != null) {
            br = cbnd(nd, targettree, targetnode);
         } else {
            br = false;
         }
         if(br) {
            // Selecting the target is what lets ExpandTimer_Tick expand this node after 750 ms.
            targettree.SelectedNode = targetnode;
            e.Effect = ((e.KeyState & 4) != 0) ? DragDropEffects.Copy : DragDropEffects.Move;
         } else {
            e.Effect = DragDropEffects.None;
         }
         return true;
      }
   }
}
