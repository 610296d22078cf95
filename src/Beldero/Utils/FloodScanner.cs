using System;
using System.Collections.Generic;

namespace Beldero.Utils {
	// Visits the 4-connected region around (sx,sy) inside inclusive bounds where evaluate(x,y) is true,
	// each pixel once, scanline by scanline.
	public static class FloodScanner {
		public static void FloodScan(int sx, int sy, int xmin, int ymin, int xmax, int ymax, Func<int, int, bool> evaluate) {
			if (sx < xmin || sx > xmax || sy < ymin || sy > ymax) return;
			int w = xmax - xmin + 1;
			var seen = new bool[w * (ymax - ymin + 1)];
			var stack = new Stack<Vector2i>();
			stack.Push(new Vector2i(sx, sy));
			while (stack.Count != 0) {
				var p = stack.Pop();
				int row = (p.y - ymin) * w - xmin;
				if (seen[p.x + row] || !evaluate(p.x, p.y)) continue;
				int x0 = p.x, x1 = p.x;
				seen[p.x + row] = true;
				while (x0 > xmin && !seen[x0 - 1 + row] && evaluate(x0 - 1, p.y)) seen[--x0 + row] = true;
				while (x1 < xmax && !seen[x1 + 1 + row] && evaluate(x1 + 1, p.y)) seen[++x1 + row] = true;
				for (int dy = -1; dy <= 1; dy += 2) {
					int y = p.y + dy;
					if (y < ymin || y > ymax) continue;
					int r = (y - ymin) * w - xmin;
					for (int x = x0; x <= x1; ++x)
						if (!seen[x + r]) stack.Push(new Vector2i(x, y));
				}
			}
		}
	}
}
