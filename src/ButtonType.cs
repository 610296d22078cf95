/// <summary>
/// Drawing button kinds numbered 0 to 6, from color through home.
/// </summary>
public enum ButtonType {

	color   = 0,
	random  = 1,
	eraser  = 2,
	next    = 3,
	prev    = 4,
	cheat 	= 5,
	home	= 6
}
