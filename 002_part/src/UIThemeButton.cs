/// <summary>
/// Theme shop button; init shows the theme's name and takes its state at that moment.
/// </summary>
public class UIThemeButton : UIActionButtonWithInt
{
	public Theme Theme { get; private set; }

	public Theme.State State { get; private set; }

	public int Price
	{
		get { return Theme.Price; }
	}

	public void init(Theme theme)
	{
		Theme = theme;
		State = theme.get_state();
		LabelText = theme.Name;
	}
}
