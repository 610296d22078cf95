/// <summary>
/// Choice button kinds, back, dance and drawing, numbered 0 to 2.
/// </summary>
public enum ButtonChooseType {
	back_button = 0,
	dance_button = 1,
	drawing_button = 2

}
