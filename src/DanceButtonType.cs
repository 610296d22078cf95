/// <summary>
/// Dance button kinds numbered from 0: controls, then B_1A–B_8A and B_1N–B_8N.
/// </summary>
public enum DanceButtonType {
	rec = 0,
	stop,
	play,
	pause,
	home,
	radio,
	B_1A,
	B_2A,
	B_3A,
	B_4A,
	B_5A,
	B_6A,
	B_7A,
	B_8A,
	B_1N,
	B_2N,
	B_3N,
	B_4N,
	B_5N,
	B_6N,
	B_7N,
	B_8N
}
