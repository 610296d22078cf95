/*
 * Slides a four-point window (p0..p3) along a sequence, padding the ends by repeating the first
 * and last points. For a, b, c, d, e it yields (a,a,b,c), (a,b,c,d), (b,c,d,e) and (c,d,e,e), then
 * false.
 */
using System.Collections;
using System.Collections.Generic;

namespace Beldero.Utils {
public class CurveSegmentIterator<T> {
	public T	p0, p1, p2, p3;

	private bool							next_segment;
	private IEnumerator<T>		enumerator;

	public CurveSegmentIterator(IEnumerable<T> enumerable) {
		enumerator = enumerable.GetEnumerator();
	}
	public CurveSegmentIterator(IEnumerator<T> enumerator) {
		this.enumerator = enumerator;
	}
	public bool MoveNext() {
		bool	result = enumerator.MoveNext();
		if (result) {
			var	_p3 = enumerator.Current;
			if (next_segment) {
				p0 = p1;
				p1 = p2;
				p2 = p3;
				p3 = _p3;
			} else {
				p0 = _p3;
				// Duplicates the first point so the opening window starts at it.
				p1 = p0;
				result = enumerator.MoveNext();
				if (result) {
					p2 = enumerator.Current;
					result = enumerator.MoveNext();
					if (result) {
						p3 = enumerator.Current;
						next_segment = true;
					} else {
						// With exactly two points the window is (a,a,b,b) and the call still
						// returns true.
						p3 = p2;
					}
				} else {
					p2 = p0;
					p3 = p0;
					return false;
				}
			}
		} else {
			if (!next_segment)
				return false;
			p0 = p1;
			p1 = p2;
			p2 = p3;
			next_segment = false;
		}
		return true;
	}
}
}
