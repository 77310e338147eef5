/*
 * A trigger action that, when it fires, upper-cases a button's current text and makes it bold.
 */
namespace PelraNor.TriggerActions;

public class ButtonTextToUpperCase : TriggerAction<Button>
{
    protected override void Invoke(Button sender)
    {
        sender.Text = sender.Text.ToUpper();
        sender.FontAttributes = FontAttributes.Bold;
    }
}
