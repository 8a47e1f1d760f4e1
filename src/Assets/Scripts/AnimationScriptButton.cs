/// <summary>
/// A button that blinks to invite a tap; setOnState / setOffState also end the blinking
/// </summary>
public class AnimationScriptButton : AnimationScriptItem
{
    public override void setOnState()
    {
        // This stops the base class's blink coroutine, which would otherwise overwrite the sprite
        // on its next step. setNewOnState and setNewOffState leave any blink running.
        StopCoroutine("blink");
        setNewOnState();
    }

    public override void setOffState()
    {
        StopCoroutine("blink");
        setNewOffState();
    }

    public void setNewOnState()
    {
        show(onDefault);
    }

    public void setNewOffState()
    {
        show(offDefault);
    }
}
