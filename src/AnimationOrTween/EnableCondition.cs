/*
 * Choices for a disabled target: do nothing, enable then play, or ignore its state.
 */
namespace AnimationOrTween {
    public enum EnableCondition {
        DoNothing = 0,
        EnableThenPlay = 1,
        IgnoreDisabledState = 2
    }
}
