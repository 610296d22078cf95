/*
 * Random source that returns every integer from minValue to maxValue inclusive once, in shuffled
 * order, then reshuffles for another round; only the parameterless Next is overridden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RandomNotRepeat: System.Random {
	int _min, _max;
	Stack<int> list;
	public RandomNotRepeat(int minValue, int maxValue) {
		_max = maxValue;
		_min = minValue;
		genList();
	}

	protected void genList () {
		System.Random rand = new System.Random();
		List<int> allItems = new List<int>();
		for(int i = _min; i <= _max; i++) {
			allItems.Add(i);
		}

		list = new Stack<int>();
		while(allItems.Count > 0) {
			// Taking a random remaining value and removing it gives a uniform shuffle; values are
			// distinct, so Remove drops exactly that one.
			int item = allItems[rand.Next(0, allItems.Count)];
			list.Push(item);
			allItems.Remove(item);
		}
	}

	public override int Next () {
		if (list.Count > 0) {
			return list.Pop();
		} else {
			// If minValue exceeds maxValue the new stack is also empty and Pop throws
			// InvalidOperationException.
			genList();
			return list.Pop();
		}
	}
}
