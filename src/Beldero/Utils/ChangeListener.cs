using System;
using System.Collections.Generic;

namespace Beldero.Utils {
// Inside a class this is a listener for a changing value, user can register OnChange action to it
// On every Update() the new value is compared with previously stored value, if they differ OnChange is called
public class ChangeListener<T> {
public			T				saved;
private			Action			on_change;
public bool initialized;
public bool changed;
			public				ChangeListener(Action on_change) 			{ this.on_change=on_change; }	// saved will be initialized with first value
			public				ChangeListener(Action on_change, T init) 	{ this.on_change=on_change; saved=init; initialized=true; } // saved initialized with 'init'
	public	void				Update(T new_value) { changed=false; if (initialized) { if (EqualityComparer<T>.Default.Equals(new_value, saved)) return; changed=true;on_change(); saved=new_value; } else { saved=new_value; on_change(); initialized=true; } }
}
}
