/// <summary>
/// Action button carrying an int the click handler can read back.
/// </summary>
public class UIActionButtonWithInt : UIActionButton
{
    public int IntValue { get; set; }
}
