/*
 * Packs a list of sizes into one rectangle using a binary tree of splits, and returns each item's
 * placed Rect in input order. Pack tags each size with its input index, orders them by longest
 * side first, rounds them to whole pixels and inserts them one at a time. Each item goes into the
 * first empty leaf that can hold it, and split_node carves that leaf into the item's cell and the
 * leftover space. When nothing fits, fixed mode throws PackerException, and grow mode has
 * grow_node add a strip to the right of the root or below it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
	public static class TreeBinPacker
	{
		/// <summary>
		/// Read only by should_grow_vertically to break ties between two possible growth
		/// directions. Inside Pack, the bool parameter of the same name hides this field.
		/// </summary>
		public static GrowMode grow_mode = GrowMode.Side;

		public class PackerException : System.Exception
		{
			public PackerException(string message) : base("Rectangle packer: " + message) { }
		}

		public enum GrowMode { Side, Area };

		/// <summary>
		/// Grow mode: the area starts at the first item's size, and w and h come back as the final
		/// packed size, or stay 0 when sizes is empty.
		/// </summary>
		public static Rect[] Pack(IEnumerable<Vector2> sizes, out int w, out int h)
		{
			w = 0;
			h = 0;
			return Pack(sizes, ref w, ref h, true);
		}

		public static Rect[] Pack(IEnumerable<Vector2> sizes, int w, int h)
		{
			return Pack(sizes, ref w, ref h, false);
		}

		public static Rect[] Pack(IEnumerable<Vector2> sizes, ref int w, ref int h, bool grow_mode)
		{
			// Add 'item ids' to the items so we know what is what; sort them.
			List<KeyValuePair<int, Vector2>> id_sizes = new List<KeyValuePair<int, Vector2>>();
			foreach (var i in sizes) id_sizes.Add(new KeyValuePair<int, Vector2>(id_sizes.Count, i));

			id_sizes.Sort((itemA, itemB) => -SizeAreaCmp(itemA.Value, itemB.Value));
			// Longest side first means every later item is no longer on its longer side than the
			// root, so the item never exceeds the root in both width and height and
			// should_grow_vertically has a direction to choose.
			id_sizes.Sort((itemA, itemB) => -SizeMaxCmp(itemA.Value, itemB.Value));

			// Insert the items into the tree
			rect_node root = null;
			foreach (var id_size in id_sizes)
			{
				var item_id = id_size.Key;
				var w_px = Mathf.RoundToInt(id_size.Value.x);
				var h_px = Mathf.RoundToInt(id_size.Value.y);

				if (root == null)
				{
					// Init the tree
					root = new rect_node(-1, grow_mode ? new rectangle(0, 0, w_px, h_px) : new rectangle(0, 0, w, h));
					root.split_node(w_px, h_px, item_id);
					continue;
				}

				// First fit, not best fit: the search goes depth-first and tries child0 before
				// child1.
				var node = root.find_empty_leaf(w_px, h_px);
				if (node != null)
					node.split_node(w_px, h_px, item_id);
				else if (grow_mode)
					root.grow_node(w_px, h_px, item_id);
				else
					throw new PackerException("Images do not fit into a " + w + "x" + h + " rectangle");
			}

			if (root == null) return new Rect[0]; // no sizes: nothing to place

			if (grow_mode)
			{
				// Output dimensions
				w = root.rect.w;
				h = root.rect.h;
			}

			// Generate output
			var result = new Rect[id_sizes.Count];
			// Ids are input indexes, so result[i] is where the i-th element of sizes was placed.
			root.walk((i, r) => result[i] = new Rect(r.x, r.y, r.w, r.h));
			return result;
		}

		private static int SizeAreaCmp(Vector2 vA, Vector2 vB)
		{
			return (vA.x * vA.y).CompareTo(vB.x * vB.y);
		}

		private static int SizeMaxCmp(Vector2 vA, Vector2 vB)
		{
			return Mathf.Max(vA.x, vA.y).CompareTo(Mathf.Max(vB.x, vB.y));
		}

		private struct rectangle
		{
			public int x, y, w, h;

			public rectangle(int x = 0, int y = 0, int w = 0, int h = 0)
			{
				this.x = x;
				this.y = y;
				this.w = w;
				this.h = h;
			}

			/// <summary>
			/// y is an offset from this rectangle's top, not an absolute coordinate: top gets
			/// height y, and bottom gets the remaining h - y.
			/// </summary>
			public void split_vert(int y, out rectangle top, out rectangle bottom)
			{
				top = new rectangle(x, this.y, w, y);
				bottom = new rectangle(x, this.y + y, w, h - y);
			}

			public void split_horz(int x, out rectangle left, out rectangle right)
			{
				left = new rectangle(this.x, y, x, h);
				right = new rectangle(this.x + x, y, w - x, h);
			}

			public int area()
			{
				return w * h;
			}

			public int max_side()
			{
				return Mathf.Max(w, h);
			}

			public bool can_contain(int w, int h)
			{
				return this.w >= w && this.h >= h;
			}

			public bool is_congruent_with(int w, int h)
			{
				return this.w == w && this.h == h;
			}

			/// <summary>
			/// Picks the cut that leaves the larger free strip. For example, a 10x10 node and a 4x6
			/// item give bottom 10x4 = 40 and right 6x10 = 60, so this returns false and the node
			/// splits into 4x10 and 6x10.
			/// </summary>
			public bool should_split_vertically(int w, int h)
			{
				if (this.w == w)
					return true;
				if (this.h == h)
					return false;

				rectangle top, bottom, left, right;

				split_vert(h, out top, out bottom);
				split_horz(w, out left, out right);

				return (bottom.area() > right.area());
			}

			/// <summary>
			/// True adds a strip below, which needs this rectangle to be at least as wide as the
			/// item; false adds one to the right. In Side mode, an 8x4 root and a 3x3 item give 4+3
			/// = 7 &lt; 8+3 = 11, so the root grows down to 8x7.
			/// </summary>
			public bool should_grow_vertically(int w, int h)
			{
				bool can_grow_right = this.w >= w;
				bool can_grow_down = this.h >= h;

				if (!can_grow_right && !can_grow_down)
					throw new PackerException("Unable to grow!");

				// if it can grow only one way, choose that
				if (can_grow_right && !can_grow_down)
					return true;
				if (can_grow_down && !can_grow_right)
					return false;

				if (TreeBinPacker.grow_mode == TreeBinPacker.GrowMode.Area)
				{
					// if it can grow both ways, grow the more squareish rectangle
					return (this.h + h) * this.w < (this.w + w) * this.h;
				}
				else
				{
					return this.h + h < this.w + w;
				}
			}

			public rectangle copy()
			{
				return new rectangle(x, y, w, h);
			}

			public void grow(int w, int h)
			{
				this.w += w;
				this.h += h;
			}
		}

		private class rect_node
		{
			public int img_id = -1;
			public rectangle rect;
			public rect_node child0, child1;

			public rect_node(int img_id, rectangle rect, rect_node child0 = null, rect_node child1 = null)
			{
				this.img_id = img_id;
				this.rect = rect;
				this.child0 = child0;
				this.child1 = child1;
			}

			public rect_node clone()
			{
				rect_node child0 = (this.child0 == null ? null : this.child0.clone());
				rect_node child1 = (this.child1 == null ? null : this.child1.clone());
				return new rect_node(img_id, rect.copy(), child0, child1);
			}

			public bool is_leaf()
			{
				return (child0 == null && child1 == null);
			}

			public bool is_empty_leaf()
			{
				return (is_leaf() && img_id < 0);
			}

			/// <summary>
			/// Recursion goes into child0 until its rect equals the item, and child1 stays an empty
			/// leaf for later items. In the 4x10 case, the equal width then forces a vertical cut
			/// into 4x6 and 4x4.
			/// </summary>
			public void split_node(int img_w, int img_h, int img_id)
			{
				if (!is_leaf())
					throw new PackerException("Attempted to split non-leaf");

				if (!rect.can_contain(img_w, img_h))
					throw new PackerException("Attempted to place an img in a node it doesn't fit");

				if (rect.is_congruent_with(img_w, img_h))
				{
					this.img_id = img_id;
				}
				else
				{
					rectangle child0_rect, child1_rect;

					if (rect.should_split_vertically(img_w, img_h))
						rect.split_vert(img_h, out child0_rect, out child1_rect);
					else
						rect.split_horz(img_w, out child0_rect, out child1_rect);

					child0 = new rect_node(-1, child0_rect);
					child1 = new rect_node(-1, child1_rect);

					child0.split_node(img_w, img_h, img_id);
				}
			}

			public void grow_node(int img_w, int img_h, int img_id)
			{
				if (is_empty_leaf())
					throw new PackerException("Attempted to grow an empty leaf");

				// The deep copy keeps the pre-growth rect and the existing subtree, which become
				// child0 once this node turns into their parent.
				rect_node old_self = clone();
				rect_node dump;

				if (rect.should_grow_vertically(img_w, img_h))
				{
					dump = new rect_node(-1, new rectangle(rect.x, rect.y + rect.h, rect.w, img_h));
					rect.grow(0, img_h);
				}
				else
				{
					dump = new rect_node(-1, new rectangle(rect.x + rect.w, rect.y, img_w, rect.h));
					rect.grow(img_w, 0);
				}

				this.img_id = -1;
				this.child0 = old_self;
				this.child1 = dump;

				dump.split_node(img_w, img_h, img_id);
			}

			public rect_node find_empty_leaf(int img_w, int img_h)
			{
				if (is_empty_leaf())
					return (rect.can_contain(img_w, img_h) ? this : null);

				if (is_leaf())
					return null;

				rect_node result = child0.find_empty_leaf(img_w, img_h);
				return result != null ? result : child1.find_empty_leaf(img_w, img_h);
			}

			/// <summary>
			/// Only occupied leaves reach the callback. Internal nodes always have both children,
			/// because split_node and grow_node set them together.
			/// </summary>
			public void walk(System.Action<int, rectangle> callback)
			{
				if (is_leaf())
				{
					if (img_id >= 0)
						callback(img_id, rect);
				}
				else
				{
					child0.walk(callback);
					child1.walk(callback);
				}
			}
		}
	}
}
